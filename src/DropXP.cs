/*
 * Grants a fixed amount of XP to the player's leveling component when damage from a Player- or
 * Companion-tagged attacker leaves this character at zero health.
 */
using UnityEngine;

[RequireComponent(typeof(Character))]
public class DropXP : MonoBehaviour
{
	[SerializeField]
	private int			m_amount;

	private Character	m_character;

	void Start()
	{
		m_character = GetComponent<Character>();
        m_character.DamageTaken += HandleDamageTaken;
	}

    private void HandleDamageTaken(Character attacker, int amount)
    {
        if (m_character.Health == 0 && attacker != null)
        {
            if (attacker.tag == "Player" || attacker.tag == "Companion")
            {
                var player = PlayerController.GetInstance();
                // A kill by a companion still credits the player object, not the companion.
                var levelingCharacter = player.GetComponent<ILevelingCharacter>();

                levelingCharacter.GainXP(m_amount);
            }
        }
    }

    void OnValidate()
	{
		m_amount = Mathf.Max(m_amount, 0);
	}
}

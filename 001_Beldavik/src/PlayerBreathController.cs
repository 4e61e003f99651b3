using UnityEngine;

/// <summary>
/// The player's air supply for swimming under water, from 0 to 100; air potions restore it.
/// </summary>
public class PlayerBreathController : MonoBehaviour
{
    public const int MAX_AIR = 100;

    [SerializeField]
    private float m_airSupply = MAX_AIR;

    public void RestoreAir(int amount)
    {
        m_airSupply = Mathf.Clamp(m_airSupply + amount, 0f, MAX_AIR);
    }
}

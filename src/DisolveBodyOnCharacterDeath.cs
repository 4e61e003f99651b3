using System.Collections;
using UnityEngine;

/// <summary>
/// Takes a dead character's body out of the world: once its health runs out it waits, dissolves the
/// body (its DisolveBodyEffect, if it has one) and then deactivates the character or, with
/// DestroyMode.Destroy (spawned characters), destroys it.
/// </summary>
[RequireComponent(typeof(Character))]
public class DisolveBodyOnCharacterDeath : MonoBehaviour
{
    public enum DestroyMode { Deactivate, Destroy }

    public DestroyMode destroyMode;

    [SerializeField]
    private float m_delay = 3f;
    [SerializeField]
    private DisolveBodyEffect m_effect;

    private Character m_character;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_character.HealthDepleted += HandleHealthDepleted;
    }

    private void OnDestroy()
    {
        m_character.HealthDepleted -= HandleHealthDepleted;
    }

    private void HandleHealthDepleted(Character character)
    {
        StartCoroutine(Dissolve());
    }

    private IEnumerator Dissolve()
    {
        yield return new WaitForSeconds(m_delay);

        if (m_effect != null)
        {
            m_effect.Play();
            while (m_effect.IsDissolving)
            {
                yield return null;
            }
        }

        if (destroyMode == DestroyMode.Destroy)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}

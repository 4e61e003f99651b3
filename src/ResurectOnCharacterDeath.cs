/*
 * After the character's health runs out, this waits m_delay seconds and then destroys its own
 * object. If spawn points and a prefab are set, it first instantiates the prefab at one spawn
 * point picked at random.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Ragdoll))]
public class ResurectOnCharacterDeath : MonoBehaviour
{
    [SerializeField]
    Transform[] m_spawnPoints;
    [SerializeField]
    GameObject m_prefab;
    [SerializeField, MinValue(0.0f)]
    float m_delay = 5.0f;

    void Awake()
    {
        var character = GetComponent<Character>();
        // A Character component must be on the same object. The handler starts the delay
        // coroutine.
        character.HealthDepleted += (obj => StartCoroutine(OnDead()));
    }

    System.Collections.IEnumerator OnDead()
    {
        yield return new WaitForSeconds(m_delay);
        
        if (m_spawnPoints.Length > 0 && m_prefab != null)
        {
            var randSpawnPoint = UnityEngine.Random.Range(0, m_spawnPoints.Length);
            GameObject.Instantiate(m_prefab, m_spawnPoints[randSpawnPoint].position, m_spawnPoints[randSpawnPoint].rotation);
        }

        GameObject.Destroy(gameObject);
    }
}

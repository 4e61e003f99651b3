/*
 * On Start, raises the PlayerCharacter on this GameObject to m_startLevel by granting, once for
 * each missing level, exactly the XP left to the next threshold.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class AssignStartLevelToPlayer : MonoBehaviour
    {
        [MinValue(1)]
        [SerializeField]
        private int m_startLevel; 

        private void Start()
        {
            PlayerCharacter playerCharacter = GetComponent<PlayerCharacter>();

            for(int i = playerCharacter.Level; i < m_startLevel; ++i)
            {
                playerCharacter.GainXP(playerCharacter.NextLevelExperience - playerCharacter.Experience);
            }
        }
    }
}

/*
 * A trigger pickup that grants experience to a Player-tagged collider that enters it, then hides
 * itself and returns after 15 seconds. The entering object must have an ILevelingCharacter on the
 * same GameObject as its collider. The collider and renderer are switched off together and
 * switched back on by the delayed call to EnableCollidersAndRenderer.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class AssignExperienceToPlayer : MonoBehaviour
    {
        [SerializeField]
        private bool m_fixedXPAmount;

        [SerializeField]
        private int m_xpAmount;

        private void OnTriggerEnter(Collider other)
        {
            if(other.tag == "Player")
            {
                ILevelingCharacter levelingCharacter = other.GetComponent<ILevelingCharacter>();
                // The formula uses integer division, so a level span of 100 gives 33 + 10 = 43 XP.
                if(m_fixedXPAmount)
                {
                    levelingCharacter.GainXP(m_xpAmount);
                }
                else
                {
                    // Rewards a third of the experience span of the current level, plus ten.
                    levelingCharacter.GainXP(((levelingCharacter.NextLevelExperience -
                        levelingCharacter.PreviousLevelExperience) / 3) + 10);
                }

                // With the collider off, the pickup cannot trigger again during the cooldown.
                GetComponent<Collider>().enabled = false;
                GetComponent<Renderer>().enabled = false;

                // Invoke finds the method by its string name, so renaming
                // EnableCollidersAndRenderer stops the pickup from coming back.
                Invoke("EnableCollidersAndRenderer", 15);
            }
        }

        private void EnableCollidersAndRenderer()
        {
            GetComponent<Collider>().enabled = true;
            GetComponent<Renderer>().enabled = true;
        }
    }
}

/*
 * Turns particle collisions into Collided events for characters other than the player. Unity calls
 * OnParticleCollision, which finds the struck CharacterHitbox, skips hitboxes with no root or
 * rooted at the player, and raises Collided with the root's Character.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Ranger
{
    public class RainOfArrowsParticleCollisionHelper : MonoBehaviour
    {
        public event UnityAction<Character> Collided;

        public void OnParticleCollision(GameObject other)
        {
            CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();

            if (hitbox != null &&
                hitbox.Root != null &&
                hitbox.Root != PlayerController.GetGameObject())
            {
                Character character = hitbox.Root.GetComponent<Character>();

                if (character != null)
                {
                    if (Collided != null)
                    {
                        Collided(character);
                    }
                }
            }
        }
    }
}

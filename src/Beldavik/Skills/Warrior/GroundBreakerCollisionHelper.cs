/*
 * Trigger listener on the impact effect. For each entering collider whose hitbox root is not the
 * player and carries a Character, it raises Collided with that character.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Warrior
{
   public class GroundBreakerCollisionHelper : MonoBehaviour
   {
      public event UnityAction<Character> Collided;

      public void OnTriggerEnter(Collider other) {
         CharacterHitbox hitBox = other.GetComponent<CharacterHitbox>();
         if (hitBox != null && hitBox.Root != null && hitBox.Root != PlayerController.GetGameObject()) {
            Character enemyCharacter = hitBox.Root.GetComponent<Character>();
            if (enemyCharacter != null && Collided != null) {
               Collided(enemyCharacter);
            }
         }
      }
   }
}

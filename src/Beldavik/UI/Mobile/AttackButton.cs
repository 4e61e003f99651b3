/*
 * Forwards the on-screen attack button's events to MobileInputAdapter: a single attack call, plus
 * separate start and end attack calls.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class AttackButton : MonoBehaviour
    {
        public void Attack()
        {
            MobileInputAdapter.Attack();
        }
        public void StartAttack()
        {
            MobileInputAdapter.StartAttack();
        }
        public void EndAttack()
        {
            MobileInputAdapter.EndAttack();
        }
    }
}

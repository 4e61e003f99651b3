/*
 * On Start, adds the serialized gold amount once to the Inventory on the PlayerController
 * instance.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class AssignStartGoldToPlayer : MonoBehaviour
    {
        public int gold;

        private void Start()
        {
            PlayerController.GetInstance().GetComponent<Inventory>().AddGold(gold);
        }
    }
}

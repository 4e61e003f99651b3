/*
 * Asks the AI's DragonCombatModule custom element to assign a random target and succeeds. If the
 * AI has no such element, the node fails.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    [RAINAction]
    public class DragonChangeTarget : RAINAction
    {
        public DragonChangeTarget()
        {
        }

        public override ActionResult Execute(AI ai)
        {
            DragonCombatModule combatModule = ai.GetCustomElement<DragonCombatModule>();

            if (combatModule != null)
            {
                combatModule.AssignRandomTarget();
                return ActionResult.SUCCESS;
            }
            else
            {
                return ActionResult.FAILURE;
            }
        }
    }
}

/*
 * A node that fails on every tick and has no other effect.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    [RAINAction]
    public class Break : RAINAction
    {
        public Break()
        {
        }

        public override ActionResult Execute(AI ai)
        {
            return ActionResult.FAILURE;
        }
    }
}

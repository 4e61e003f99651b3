/*
 * Picks a knock-back point Radius units from the body and stores it in working memory under the
 * Destination variable. The direction comes from Utility.DirectionXZ for the body and the
 * opponent, or is the reverse of the body's facing when no opponent is set. Unlike the flee node,
 * there is no random turn, and a missing opponent does not fail the node. A point that no navmesh
 * covers makes the node write the body's own position and fail.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;
using RAIN.Navigation.Graph;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    [RAINAction]
    public class ChooseKnockBackDestination : RAINAction
    {
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Opponent = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Radius = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Destination = new Expression();

        public ChooseKnockBackDestination()
        {
        }

        public override void Start(AI ai)
        {
        }

        public override ActionResult Execute(AI ai)
        {
            Vector3? destination = GetKnockBackDestination(ai);
            if (destination.HasValue)
            {
                ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, destination.Value);
                return ActionResult.SUCCESS;
            }
            else
            {
                // On failure the body's current position is written, so the variable never keeps
                // an earlier destination.
                ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, ai.Body.transform.position);
                return ActionResult.FAILURE;
            }
        }

        public override void Stop(AI ai)
        {
        }

        private Vector3? GetKnockBackDestination(AI ai)
        {
            var navigationManager = RAIN.Navigation.NavigationManager.Instance;
            float radius = this.Radius.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            // Never null: without an opponent the direction is -forward, which has a vertical part
            // if the body is tilted.
            Vector3 direction = this.GetKnockBackDirection(ai);
            // With a radius of 2 and no opponent, a body at the origin facing +Z gets the
            // destination (0, 0, -2).
            var destination = ai.Body.transform.position + direction * radius;
            // This needs ai.Navigator to be a BasicNavigator, or the cast throws. Any graph found
            // means the point sits on a tagged navmesh within MaxHeightOffset.
            var graphs = navigationManager.GraphForPoint(destination,
                                                         ai.Motor.MaxHeightOffset,
                                                         RAIN.Navigation.NavigationManager.GraphType.Navmesh,
                                                         ((RAIN.Navigation.BasicNavigator)ai.Navigator).GraphTags);
            if (graphs.Count > 0)
            {
                return destination;
            }
            else
            {
                return null;
            }
        }

        private Vector3 GetKnockBackDirection(AI ai)
        {
            var opponent = this.Opponent.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);

            if (opponent != null)
            {
                return Utility.DirectionXZ(ai.Body.transform.position, opponent.transform.position);
            }
            else
            {
                return -ai.Body.transform.forward;
            }
        }
    }
}

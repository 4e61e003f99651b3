/*
 * Picks a point to flee to and stores it in working memory under the Destination expression's
 * variable name. It takes the horizontal direction that Utility.DirectionXZ gives for the body and
 * the pursuer, turns it by a random angle of up to 90 degrees either way, and steps Radius units
 * along it from the body. The point is kept only if a navmesh graph covers it. Otherwise, or when
 * there is no pursuer, the body's own position is written and the node fails.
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
    public class ChooseFleeDestination : RAINAction
    {
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Pursuer = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Radius = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Destination = new Expression();

        public ChooseFleeDestination()
        {
        }

        public override void Start(AI ai)
        {
        }

        public override ActionResult Execute(AI ai)
        {
            // A null result covers two cases: no pursuer was set, or the chosen point lies off
            // every navmesh.
            Vector3? destination = GetFleeDestination(ai);
            if (destination.HasValue)
            {
                ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, destination.Value);
                return ActionResult.SUCCESS;
            }
            else
            {
                // On failure the variable gets a spot the body already stands on, so it does not
                // keep a stale earlier destination.
                ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, ai.Body.transform.position);
                return ActionResult.FAILURE;
            }
        }

        public override void Stop(AI ai)
        {
        }

        private Vector3? GetFleeDestination(AI ai)
        {
            var navigationManager = RAIN.Navigation.NavigationManager.Instance;
            float radius = this.Radius.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            Vector3? direction = this.GetFleeDirection(ai);

            if (!direction.HasValue)
            {
                return null;
            }

            var destination = ai.Body.transform.position + direction.Value * radius;
            // The cast requires ai.Navigator to be a RAIN BasicNavigator; any other navigator type
            // throws InvalidCastException here. Graphs are searched within the motor's
            // MaxHeightOffset and limited to navmeshes carrying the navigator's graph tags.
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

        private Vector3? GetFleeDirection(AI ai)
        {
            var pursuer = this.Pursuer.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);

            if (pursuer != null)
            {
                var dir = Utility.DirectionXZ(ai.Body.transform.position, pursuer.transform.position);
                // Random.value lies in [0, 1], so the yaw lies in [-90, 90] degrees. For example,
                // a value of 0.25 gives -45.
                dir = Quaternion.Euler(0, Mathf.Lerp(-90.0f, 90.0f, Random.value), 0) * dir;
                return dir;
            }
            else
            {
                return null;
            }
        }
    }
}

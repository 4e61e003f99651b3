/*
 * Picks a random point exactly Radius units from an anchor in a horizontal direction. If a navmesh
 * covers it, the point is stored in working memory under the Destination variable. The anchor
 * expression may yield a Vector3, a Transform, a GameObject or a NavigationTarget; anything else,
 * including null, falls back to the body's position. A point off the navmesh fails the node and
 * leaves the Destination variable as it was, so the node can simply be run again.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;
using RAIN.Navigation.Graph;
using RAIN.Navigation.Targets;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    [RAINAction]
    public class ChooseWanderDestination : RAINAction
    {
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Radius = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Anchor = new Expression();
        [RAINSerializableField(Visibility = FieldVisibility.Public)]
        public Expression Destination = new Expression();

        public ChooseWanderDestination()
        {
        }

        public override void Start(AI ai)
        {
        }

        public override ActionResult Execute(AI ai)
        {
            var navigationManager = RAIN.Navigation.NavigationManager.Instance;
            var radius = this.Radius.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);

            // Zeroing y on a point inside the unit sphere and normalizing gives a random unit
            // direction in the XZ plane. If the sampled x and z are both near zero, normalized
            // returns the zero vector and the destination equals the anchor.
            var direction = Random.insideUnitSphere;
            direction.y = 0.0f;
            var destination = this.GetAnchor(ai) + direction.normalized * radius;
            // The cast to BasicNavigator throws for any other navigator type. The lookup is
            // limited to navmesh graphs with the navigator's tags, within the motor's
            // MaxHeightOffset.
            var graphs = navigationManager.GraphForPoint(destination,
                                                         ai.Motor.MaxHeightOffset,
                                                         RAIN.Navigation.NavigationManager.GraphType.Navmesh,
                                                         ((RAIN.Navigation.BasicNavigator)ai.Navigator).GraphTags);
            if (graphs.Count > 0)
            {
                ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, destination);
                return ActionResult.SUCCESS;
            }
            else
            {
                return ActionResult.FAILURE;
            }

        }

        public override void Stop(AI ai)
        {
        }

        private Vector3 GetAnchor(AI ai)
        {
            // The anchor is evaluated as object so that each supported anchor type can be matched
            // below.
            var anchor = this.Anchor.Evaluate<object>(ai.DeltaTime, ai.WorkingMemory);

            if (anchor != null)
            {
                if (anchor is Vector3)
                {
                    return (Vector3)anchor;
                }
                else if (anchor is Transform)
                {
                    return ((Transform)anchor).position;
                }
                else if (anchor is GameObject)
                {
                    return ((GameObject)anchor).transform.position;
                }
                else if (anchor is NavigationTarget)
                {
                    return ((NavigationTarget)anchor).Position;
                }
            }

            return ai.Body.transform.position;
        }
    }
}

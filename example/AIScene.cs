// The start, the AI: a wolf on a navigation mesh runs a small behaviour tree of the game's own actions: it
// picks a wander point on the mesh, walks there (the tree's move node), idles, then waits a random time.
using System;
using Beldavik.AI.Action;
using Beldavik.AI.Decision;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Navigation.NavMesh;
using RAIN.Representation;
using UnityEngine;
using AI = RAIN.Core.AI;

public static class AIScene
{
    public static void Run()
    {
        Console.WriteLine("== AI: a wolf wandering ==");
        BTAsset wander = BTAsset.Create("Wander", () => new Succeed().With(
            new ChooseWanderDestination { Radius = new Expression("4"), Anchor = new Expression("wanderAnchor"), Destination = new Expression("destination") },
            new MoveNode { MoveTarget = new Expression("destination") },
            new Idle(),
            new RandomTimer { MinTime = new Expression("0.5"), MaxTime = new Expression("1.5") }));
        AI ai = null;
        Host.Load(() =>
        {
            var navMesh = new GameObject("NavMesh").AddComponent<NavMeshRig>();
            Host.Set(navMesh, "m_size", new Vector3(12f, 0f, 12f));
            var den = new GameObject("Den");
            var wolf = new GameObject("Wolf");
            var rig = new GameObject("AI").AddComponent<AIRig>();
            rig.transform.SetParent(wolf.transform, false);
            ai = rig.AI;
            ai.Motor.Speed = 2f;
            ai.Mind.BehaviorTree = wander;
            ai.WorkingMemory.SetItem("wanderAnchor", den.transform);
        });
        for (int i = 0; i < 12; i++)
        {
            Host.Run(0.5f, 0.05f);
            Console.WriteLine($"[{Time.time:0.00}s] wolf at {ai.Body.transform.position}, going to {ai.WorkingMemory.GetItem<Vector3>("destination")}");
        }
    }
}

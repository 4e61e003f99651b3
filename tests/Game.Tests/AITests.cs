/*
 * Tests for behaviour-tree actions and decisions, each run on a throwaway agent built by the
 * helpers below. Each action sits inside a Record, so the test reads the sequence of results the
 * action returned tick by tick. Agent loads a body with a rig and the tree, and Animate adds the
 * states that the animation-driven actions wait on. The tests then put values into working memory,
 * advance the scene with the host's step and run calls, and check the recorded results, animator
 * parameters and chosen destinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldavik.AI.Action;
using Beldavik.AI.Decision;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Navigation.NavMesh;
using RAIN.Representation;
using UnityEngine;
using Xunit;
using AI = RAIN.Core.AI;
using Result = RAIN.Action.RAINAction.ActionResult;

public class AITests : SceneTest
{
    /// <summary>Test side: runs its child once through to its end, keeping each tick's result.</summary>
    class Record : RAINDecision
    {
        /// <summary>
        /// One entry per tick on which the child ran, in order. A finished child leaves its final
        /// result as the last entry.
        /// </summary>
        public readonly List<Result> Results = new List<Result>();

        public Record(RAINAction child) { _children.Add(child); }

        /// <summary>
        /// Empty counts as RUNNING, so the first Execute always runs the child.
        /// </summary>
        public Result Last { get { return Results.Count == 0 ? Result.RUNNING : Results[Results.Count - 1]; } }

        public override Result Execute(AI ai)
        {
            // Once the child has returned anything but RUNNING, later ticks repeat that result
            // without running the child again. For example, after [RUNNING, RUNNING, FAILURE]
            // every further tick returns FAILURE. A test that needs the child to run again must
            // clear Results.
            if (Last != Result.RUNNING) return Last;
            Results.Add(_children[0].Run(ai));
            return Last;
        }
    }

    class Receiver : MonoBehaviour
    {
        /// <summary>
        /// Incremented once per OnAlarm message reaching the body, so the test can count
        /// deliveries.
        /// </summary>
        public int alarms;
        /// <summary>
        /// Named to match the message text that the SendMessage test sends.
        /// </summary>
        void OnAlarm() { alarms++; }
    }

    /// <summary>
    /// Shorthand used for every action parameter. Bare names such as "opponent" are read from
    /// working memory.
    /// </summary>
    static Expression E(string text) { return new Expression(text); }

    /// <summary>An agent at a point, its rig on its body, running the tree; its animator is given the state.</summary>
    static AI Agent(RAINAction root, Vector3 position = default(Vector3))
    {
        // Set only inside the Load callback. It is read after Load returns, so the callback must
        // have run by then.
        AIRig rig = null;
        Host.Load(() =>
        {
            var body = new GameObject("Agent");
            body.transform.position = position;
            // Added before the rig so that Animate and the animation-driven actions find an
            // Animator on the body.
            body.AddComponent<Animator>();
            rig = body.AddComponent<AIRig>();
            // The root is captured by the lambda, so the tests keep their own references to the
            // Record nodes inside it.
            rig.AI.Mind.BehaviorTree = BTAsset.Create("tree", () => root);
        });
        return rig.AI;
    }

    /// <summary>Gives the animator a state that its trigger starts and that holds the flag while it plays, as the
    /// controller asset would.</summary>
    static Animator Animate(AI ai, string state, string trigger, string flag, float length = 0.5f)
    {
        Animator animator = ai.Body.GetComponent<Animator>();
        var toggle = ScriptableObject.CreateInstance<ToggleParameterOnState>();
        Host.Set(toggle, "m_parameterName", flag);
        // Idle is added first and is where the animator waits until the trigger fires.
        Host.AddState(animator, "Idle", 1f, true);
        Host.AddState(animator, state, length, false, null, toggle);
        Host.AddTransition(animator, "Idle", state, trigger: trigger);
        // The exit transition returns to Idle when the state ends, which is when the flag is
        // cleared and the waiting action can finish.
        Host.AddTransition(animator, state, "Idle", onExit: true);
        return animator;
    }

    static GameObject Place(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    static void NavMesh(Vector3 centre, Vector3 size)
    {
        Host.Load(() =>
        {
            var rig = Place("NavMesh", centre).AddComponent<NavMeshRig>();
            // The size sets the extent of the walkable area around the centre. Points outside it
            // are off the graph.
            Host.Set(rig, "m_size", size);
        });
    }

    [Fact]
    public void FailAndSucceedRunTheirChildrenInOrderAndInvertTurnsTheResult()
    {
        // The timer lasts exactly 0.3 s because its minimum and maximum are equal. Fail then
        // returns FAILURE whatever its children return.
        var fail = new Record(new Fail().With(new RandomTimer { MinTime = E("0.3"), MaxTime = E("0.3") }, new Idle()));
        var succeed = new Record(new Succeed().With(new Break(), new Idle()));
        var inverted = new Record(new Invert().With(new Break()));
        var invertedIdle = new Record(new Invert().With(new Idle()));
        Agent(new Succeed().With(fail, succeed, inverted, invertedIdle));

        // Two ticks of 0.1 s both fall inside the 0.3 s timer. Succeed runs its children in order,
        // so the second Record has not started yet.
        Host.Run(0.2f, 0.1f);
        Assert.Equal(new[] { Result.RUNNING, Result.RUNNING }, fail.Results);
        Assert.Empty(succeed.Results);
        // The timer ends within this run. The remaining Records each finish on the tick they
        // start: Break inverted gives SUCCESS and Idle inverted gives FAILURE.
        Host.Run(0.3f, 0.1f);
        Assert.Equal(Result.FAILURE, fail.Last);
        Assert.Equal(new[] { Result.SUCCESS }, succeed.Results);
        Assert.Equal(new[] { Result.SUCCESS }, inverted.Results);
        Assert.Equal(new[] { Result.FAILURE }, invertedIdle.Results);
    }

    [Fact]
    public void RandomChanceConstraintRunsItsChildInvertedOnlyWhenTheRollPasses()
    {
        // A fixed seed makes the random roll the same on every run.
        UnityEngine.Random.seed = 7;
        var never = new Record(new RandomChanceConstraint { Chance = E("100") }.With(new Break()));
        var passes = new Record(new RandomChanceConstraint { Chance = E("-20") }.With(new Break()));
        // With no child and a chance of 0, the expected result is SUCCESS.
        var empty = new Record(new RandomChanceConstraint { Chance = E("0") });
        Agent(new Succeed().With(never, passes, empty));

        // Every child finishes on the first tick, so one step is enough.
        Host.Step(0.1f);
        Assert.Equal(Result.FAILURE, never.Last);
        Assert.Equal(Result.SUCCESS, passes.Last);
        Assert.Equal(Result.SUCCESS, empty.Last);
    }

    [Fact]
    public void SwordAttackFiresTheTriggerFacesItsTargetAndRunsWhileTheAnimatorAttacks()
    {
        var attack = new Record(new SwordAttack { FaceTarget = E("opponent"), TransitionLength = E("0.25") });
        AI ai = Agent(attack);
        Animator animator = Animate(ai, "Attack", "Attack", "IsAttacking");
        // The opponent lies along +x from the agent at the origin, so facing it means a forward
        // direction within 1° of Vector3.right.
        ai.WorkingMemory.SetItem("opponent", Place("Opponent", new Vector3(3f, 0f, 0f)));

        Host.Run(0.4f, 0.1f);
        Assert.Equal("Attack", Host.CurrentState(animator));
        Assert.Equal(Result.RUNNING, attack.Last);
        Assert.InRange(Vector3.Angle(ai.Body.transform.forward, Vector3.right), 0f, 1f);
        // The 0.5 s state is still playing at 0.4 s. It must end within another second, and
        // clearing the flag then lets the action succeed.
        Assert.True(Host.RunUntil(() => attack.Last != Result.RUNNING, 1f, 0.1f));
        Assert.Equal(Result.SUCCESS, attack.Last);
        Assert.False(animator.GetBool("IsAttacking"));
    }

    [Fact]
    public void DefenceActionsSetTheirParametersAndEndWithTheAnimator()
    {
        var block = new Record(new BlockAttack { BlockID = E("2") });
        // The opponent is placed straight ahead along +z of the agent at the origin, and the test
        // expects a DodgeAngle of 180.
        var dodge = new Record(new Dodge { RelativeToOpponent = E("true"), Opponent = E("opponent"), TransitionLength = E("0.25") });
        var taunt = new Record(new TauntOpponent { TransitionLength = E("0.1") });
        var creature = new Record(new CreatureAttack { TransitionLength = E("0.1") });
        AI ai = Agent(new Succeed().With(block, dodge, taunt, creature));
        // Only the dodge gets an animator state. The taunt and creature actions are checked only
        // through the parameters they set.
        Animator animator = Animate(ai, "Dodge", "Dodge", "IsDodging");
        ai.WorkingMemory.SetItem("opponent", Place("Opponent", new Vector3(0f, 0f, 2f)));

        Host.Run(0.3f, 0.1f);
        Assert.Equal(new[] { Result.SUCCESS }, block.Results);
        Assert.Equal(2, animator.GetInteger("BlockID"));
        Assert.Equal(180f, animator.GetFloat("DodgeAngle"));
        Assert.Equal(Result.RUNNING, dodge.Last);
        // Taunt has not started because Succeed waits for the running dodge.
        Assert.Empty(taunt.Results);
        Assert.True(Host.RunUntil(() => taunt.Last == Result.SUCCESS, 1f, 0.1f));
        Assert.Equal(Result.SUCCESS, dodge.Last);
        Assert.True(animator.GetBool("Taunt"));
        // CreatureAttack is expected to set its Attack flag and succeed within this further 0.3 s.
        Host.Run(0.3f, 0.1f);
        Assert.Equal(Result.SUCCESS, creature.Last);
        Assert.True(animator.GetBool("Attack"));
    }

    [Fact]
    public void HitRangeCheckWaitsOrFailsOutOfReachAndFailsWhenUnset()
    {
        var wait = new Record(new HitRangeCheck { DistanceToTarget = E("distanceToOpponent"), HitRange = E("2"), ReturnImmediately = E("false") });
        var now = new Record(new HitRangeCheck { DistanceToTarget = E("distanceToOpponent"), HitRange = E("2"), ReturnImmediately = E("true") });
        // ReturnImmediately is left unset here. The test expects this to give FAILURE, the same as
        // true.
        var unset = new Record(new HitRangeCheck { DistanceToTarget = E("distanceToOpponent"), HitRange = E("2") });
        // Order matters: now and unset finish on the first tick, so wait is the child still
        // polling afterwards.
        AI ai = Agent(new Succeed().With(now, unset, wait));
        // A distance of 5 is out of reach for a hit range of 2.
        ai.WorkingMemory.SetItem("distanceToOpponent", 5f);

        Host.Run(0.2f, 0.1f);
        Assert.Equal(Result.FAILURE, now.Last);
        Assert.Equal(Result.FAILURE, unset.Last);
        Assert.Equal(Result.RUNNING, wait.Last);
        // A distance equal to the hit range counts as in reach, so the waiting check succeeds on
        // the next tick.
        ai.WorkingMemory.SetItem("distanceToOpponent", 2f);
        Host.Step(0.1f);
        Assert.Equal(Result.SUCCESS, wait.Last);
    }

    [Fact]
    public void DestinationsArePointsOnANavigationGraphAwayFromTheOpponent()
    {
        // A 20 by 20 graph around the origin covers every point the three choices can produce.
        NavMesh(Vector3.zero, new Vector3(20f, 0f, 20f));
        var anchor = Place("Anchor", new Vector3(2f, 0f, 0f));
        var wander = new Record(new ChooseWanderDestination { Radius = E("3"), Anchor = E("wanderAnchor"), Destination = E("destination") });
        var flee = new Record(new ChooseFleeDestination { Pursuer = E("opponent"), Radius = E("4"), Destination = E("fleeTo") });
        var knock = new Record(new ChooseKnockBackDestination { Opponent = E("opponent"), Radius = E("2"), Destination = E("knockTo") });
        AI ai = Agent(new Succeed().With(wander, flee, knock), new Vector3(1f, 0f, 0f));
        ai.WorkingMemory.SetItem("wanderAnchor", anchor.transform);
        ai.WorkingMemory.SetItem("opponent", Place("Opponent", new Vector3(3f, 0f, 0f)));

        Host.Step(0.1f);
        Assert.Equal(Result.SUCCESS, wander.Last);
        // The wander point is exactly the radius, 3, from the anchor at (2,0,0). The comparison is
        // to 3 decimal places.
        Assert.Equal(3f, Vector3.Distance(anchor.transform.position, ai.WorkingMemory.GetItem<Vector3>("destination")), 3);
        Assert.Equal(Result.SUCCESS, flee.Last);
        Vector3 fleeTo = ai.WorkingMemory.GetItem<Vector3>("fleeTo");
        Assert.Equal(4f, Vector3.Distance(ai.Body.transform.position, fleeTo), 3);
        // The opponent is at x = 3 and the agent at x = 1, so a flee point with x no greater than
        // the agent's is not toward the opponent.
        Assert.True(fleeTo.x <= 1.001f);
        Assert.Equal(Result.SUCCESS, knock.Last);
        // Knock-back moves the radius along the direction from the opponent to the agent: from 1 -
        // 2 along -x, giving (-1,0,0).
        Near(new Vector3(-1f, 0f, 0f), ai.WorkingMemory.GetItem<Vector3>("knockTo"));
    }

    [Fact]
    public void OffTheGraphWanderingLeavesTheDestinationAndKnockBackStaysPut()
    {
        // The graph is a 4 by 4 patch around x = 100, far from the agent at (0,0,5).
        NavMesh(new Vector3(100f, 0f, 0f), new Vector3(4f, 0f, 4f));
        var wander = new Record(new ChooseWanderDestination { Radius = E("3"), Destination = E("destination") });
        var knock = new Record(new ChooseKnockBackDestination { Radius = E("3"), Destination = E("knockTo") });
        // Neither choice has an anchor or opponent set in this test.
        AI ai = Agent(new Succeed().With(wander, knock), new Vector3(0f, 0f, 5f));
        // Vector3.one is stored beforehand so the test can tell whether a choice wrote its
        // destination.
        ai.WorkingMemory.SetItem("destination", Vector3.one);
        ai.WorkingMemory.SetItem("knockTo", Vector3.one);

        Host.Step(0.1f);
        Assert.Equal(Result.FAILURE, wander.Last);
        // The failed wander leaves the old destination untouched.
        Near(Vector3.one, ai.WorkingMemory.GetItem<Vector3>("destination"));
        Assert.Equal(Result.FAILURE, knock.Last);
        // The failed knock-back is expected to write the agent's own position.
        Near(new Vector3(0f, 0f, 5f), ai.WorkingMemory.GetItem<Vector3>("knockTo"));
    }

    [Fact]
    public void RandomTimerWaitsWithinItsRangeAndSendMessageReachesTheBody()
    {
        var timer = new Record(new RandomTimer { MinTime = E("0.5"), MaxTime = E("1") });
        var idle = new Record(new Idle());
        var broken = new Record(new Break());
        // The message is written as a quoted literal, unlike the memory names used elsewhere.
        var send = new Record(new SendMessage { Message = E("\"OnAlarm\"") });
        AI ai = Agent(new Succeed().With(idle, broken, timer, send));
        var receiver = ai.Body.AddComponent<Receiver>();

        // Idle and Break finish on the first tick. The 0.5 to 1 s timer is still running after
        // these ticks, so the send step has not run.
        Host.Run(0.5f, 0.1f);
        Assert.Equal(Result.SUCCESS, idle.Last);
        Assert.Equal(Result.FAILURE, broken.Last);
        Assert.Equal(Result.RUNNING, timer.Last);
        Assert.Equal(0, receiver.alarms);
        // By now more than the 1 s maximum has passed, so the timer has ended. The message is sent
        // exactly once because Record does not rerun a finished action.
        Host.Run(0.6f, 0.1f);
        Assert.Equal(Result.SUCCESS, timer.Last);
        Assert.Equal(1, receiver.alarms);
    }

    [Fact]
    public void DragonBitesAnOpponentInFrontAndInRangeAndRunsUntilTheAttackEnds()
    {
        var bite = new Record(new DragonBiteAttack { AnimationID = E("3"), MinHitRange = E("2"), MaxHitRange = E("6"), TransitionLength = E("0.25") });
        var position = new Record(new DragonChoosePositionForBiteAttack { Destination = E("destination"), MinHitRange = E("2"), MaxHitRange = E("6") });
        AI ai = Agent(new Succeed().With(position, bite));
        Animator animator = Animate(ai, "Attack", "Attack", "IsAttacking");
        var opponent = Place("Opponent", new Vector3(0f, 0f, 10f));
        ai.WorkingMemory.SetItem("opponent", opponent);

        Host.Step(0.1f);
        Assert.Equal(Result.SUCCESS, position.Last);
        // With the opponent at (0,0,10), the chosen point is (0,0,6), on the line from the agent
        // toward the opponent.
        Near(new Vector3(0f, 0f, 6f), ai.WorkingMemory.GetItem<Vector3>("destination"));
        // The opponent at distance 10 is beyond MaxHitRange 6, so the bite fails.
        Assert.Equal(Result.FAILURE, bite.Last);

        opponent.transform.position = new Vector3(0f, 0f, 4f);
        // Clearing makes Last RUNNING again, so Record runs the bite on the next tick. The
        // opponent at 4 ahead is now within 2 to 6.
        bite.Results.Clear();
        Host.Run(0.3f, 0.1f);
        Assert.Equal(3, animator.GetInteger("AttackID"));
        Assert.Equal("Attack", Host.CurrentState(animator));
        Assert.Equal(Result.RUNNING, bite.Last);
        Assert.True(Host.RunUntil(() => bite.Last == Result.SUCCESS, 1f, 0.1f));
    }

    [Fact]
    public void DragonTailAttacksPickTheirSideAndTheirReach()
    {
        var tail = new Record(new DragonTailAttack { RightSideAnimationID = E("1"), LeftSideAnimationID = E("2"), MinHitRange = E("1"), MaxHitRange = E("5") });
        var rear = new Record(new DragonRearTailAttack { AnimationID = E("4"), MinHitRange = E("1"), MaxHitRange = E("5") });
        var side = new Record(new DragonChoosePositionForTailAttack { Destination = E("destination"), MinHitRange = E("3") });
        AI ai = Agent(new Succeed().With(rear, side, tail));
        // The opponent lies at negative x and slightly ahead of the agent, which faces +z.
        ai.WorkingMemory.SetItem("opponent", Place("Opponent", new Vector3(-3f, 0f, 0.5f)));

        var behindRear = new Record(new DragonRearTailAttack { AnimationID = E("4"), MinHitRange = E("1"), MaxHitRange = E("5") });
        var behindSide = new Record(new DragonChoosePositionForTailAttack { Destination = E("destination"), MinHitRange = E("3") });
        // The second agent's opponent is 2 units directly behind it along -z.
        AI behind = Agent(new Succeed().With(behindSide, behindRear), new Vector3(10f, 0f, 0f));
        behind.WorkingMemory.SetItem("opponent", Place("Behind", new Vector3(10f, 0f, -2f)));

        var fireball = new Record(new DragonFireballAttack { AnimationID = E("5") });
        // The fireball agent has nothing in working memory.
        Agent(fireball);

        // A single step ticks all three agents.
        Host.Step(0.1f);
        Assert.Equal(Result.FAILURE, rear.Last);
        Assert.Equal(Result.FAILURE, side.Last);
        Assert.Equal(Result.RUNNING, tail.Last);
        // Attack ID 2 is the left-side animation ID, chosen for the opponent at negative x.
        Assert.Equal(2, ai.Body.GetComponent<Animator>().GetInteger("AttackID"));
        Assert.Equal(Result.RUNNING, behindRear.Last);
        Assert.Equal(4, behind.Body.GetComponent<Animator>().GetInteger("AttackID"));
        Assert.Equal(Result.SUCCESS, behindSide.Last);
        // The behind-agent's destination is offset 3 (MinHitRange) along x from its own x of 10.
        Assert.Equal(3f, Mathf.Abs(behind.WorkingMemory.GetItem<Vector3>("destination").x - 10f), 3);
        Assert.Equal(Result.FAILURE, fireball.Last);
    }
}

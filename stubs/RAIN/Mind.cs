// Replacement for the RAIN AI library: RAIN.Minds, the mind that runs the AI's behaviour tree every tick;
// RAIN.BehaviorTrees, the tree asset and the tree's own nodes (move, sequencer, selector, constraint); RAIN.Animation, the base of an AI's animator.
using System;
using UnityEngine;
using AI = RAIN.Core.AI;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Motion;
using RAIN.Representation;

namespace RAIN.Minds
{
    /// <summary>Runs the behaviour tree from its root on every tick; the AI gets its own nodes from the asset.</summary>
    [Serializable]
    public class RAINMind
    {
        [SerializeField] private BTAsset m_behaviorTree;
        [NonSerialized] private RAINAction m_root;

        /// <summary>Host side: the tree asset the mind runs, as the inspector would set it.</summary>
        public BTAsset BehaviorTree
        {
            get { return m_behaviorTree; }
            set { m_behaviorTree = value; m_root = null; }
        }

        internal void Think(AI ai)
        {
            if (m_root == null && m_behaviorTree != null) m_root = m_behaviorTree.Build();
            if (m_root != null) m_root.Run(ai);
        }
    }
}

namespace RAIN.BehaviorTrees
{
    /// <summary>
    /// Host side: a behaviour tree asset. The editor saves a tree as an asset that each AI's mind reads into
    /// nodes of its own; here the host builds those nodes in code, with the function given to Create.
    /// </summary>
    public class BTAsset : ScriptableObject
    {
        private Func<RAINAction> m_build;

        public static BTAsset Create(string name, Func<RAINAction> build)
        {
            BTAsset asset = CreateInstance<BTAsset>();
            asset.name = name;
            asset.m_build = build;
            return asset;
        }

        internal RAINAction Build()
        {
            return m_build();
        }
    }

    /// <summary>The tree's move node: moves the body toward the target that MoveTarget names (a memory variable
    /// holding a point or an object) at the motor's speed; SUCCESS on arrival, FAILURE with no target.</summary>
    public class MoveNode : RAINAction
    {
        public Expression MoveTarget = new Expression();

        public override ActionResult Execute(AI ai)
        {
            MoveLookTarget target = MoveLookTarget.GetTargetFromVariable(ai.WorkingMemory, MoveTarget.VariableName);
            if (!target.IsValid) return ActionResult.FAILURE;
            ai.Motor.MoveTarget = target;
            return ai.Motor.Move() ? ActionResult.SUCCESS : ActionResult.RUNNING;
        }
    }
}

namespace RAIN.BehaviorTrees
{
    /// <summary>Runs its children in order, each to its end, going on while they end with the result given and
    /// stopping at the first that ends otherwise. A running child is resumed on the next tick.</summary>
    public abstract class OrderedNode : RAINDecision
    {
        [NonSerialized] private int m_current;

        protected abstract ActionResult GoOnWhen { get; }

        public override void Start(AI ai)
        {
            m_current = 0;
        }

        public override ActionResult Execute(AI ai)
        {
            for (; m_current < _children.Count; m_current++)
            {
                ActionResult result = _children[m_current].Run(ai);
                if (result != GoOnWhen) return result;
            }
            return GoOnWhen;
        }
    }

    /// <summary>The tree's sequencer: fails at the first child that fails; SUCCESS once all have succeeded.</summary>
    public class SequencerNode : OrderedNode
    {
        protected override ActionResult GoOnWhen { get { return ActionResult.SUCCESS; } }
    }

    /// <summary>The tree's constraint: when its Constraint (a memory variable or a literal) is true as it begins, it
    /// runs its children as a sequencer does; otherwise it fails.</summary>
    public class ConstraintNode : SequencerNode
    {
        public Expression Constraint = new Expression();

        [NonSerialized] private bool m_passed;

        public override void Start(AI ai)
        {
            base.Start(ai);
            m_passed = Constraint.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);
        }

        public override ActionResult Execute(AI ai)
        {
            return m_passed ? base.Execute(ai) : ActionResult.FAILURE;
        }
    }

    /// <summary>The tree's selector: runs its children until one succeeds; FAILURE when none does.</summary>
    public class SelectorNode : OrderedNode
    {
        protected override ActionResult GoOnWhen { get { return ActionResult.FAILURE; } }
    }
}

namespace RAIN.Animation
{
    /// <summary>The AI's animator part. Nothing is animated through it here; the game's own animator
    /// (Beldavik.UMAMecanimAnimator) derives from it.</summary>
    [Serializable]
    public class RAINAnimator
    {
    }
}

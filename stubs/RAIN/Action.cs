// Replacement for the RAIN AI library: RAIN.Action, the behaviour tree's nodes. A node's Run carries out its
// lifecycle: Start once when the node begins, Execute each tick while it returns RUNNING, Stop when it ends.
using System;
using System.Collections.Generic;
using AI = RAIN.Core.AI;

namespace RAIN.Action
{
    /// <summary>A node of a behaviour tree; the game's actions derive from it.</summary>
    public class RAINAction
    {
        public enum ActionResult
        {
            SUCCESS,
            FAILURE,
            RUNNING
        }

        [NonSerialized] private bool m_running;

        public virtual void Start(AI ai)
        {
        }

        public virtual ActionResult Execute(AI ai)
        {
            return ActionResult.SUCCESS;
        }

        public virtual void Stop(AI ai)
        {
        }

        /// <summary>Runs the node for one tick: it starts if it is not running, and stops once it is done.</summary>
        public ActionResult Run(AI ai)
        {
            if (!m_running)
            {
                m_running = true;
                Start(ai);
            }
            ActionResult result = Execute(ai);
            if (result != ActionResult.RUNNING)
            {
                m_running = false;
                Stop(ai);
            }
            return result;
        }
    }

    /// <summary>A node with children; the game's decisions derive from it and run their children.</summary>
    public class RAINDecision : RAINAction
    {
        protected List<RAINAction> _children = new List<RAINAction>();

        /// <summary>Host side: gives the node its children in order, as the tree asset holds them.</summary>
        public RAINDecision With(params RAINAction[] children)
        {
            _children.AddRange(children);
            return this;
        }
    }

    /// <summary>Marks a class as an action of the behaviour tree editor.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RAINActionAttribute : Attribute
    {
    }

    /// <summary>Marks a class as a decision of the behaviour tree editor.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RAINDecisionAttribute : Attribute
    {
    }
}

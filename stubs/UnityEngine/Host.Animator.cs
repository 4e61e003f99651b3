// The host's part of the engine's stand-in, for animation: not the engine's API, but what the
// animator controller asset and the animation clips would give, and the host (the example, the
// tests) gives instead. An Animator gets its states (a clip length, looping or not, its
// StateMachineBehaviours, the sub-state machine it sits in), sub-state machines with their own
// behaviours, transitions driven by its parameters or by a state's end, a default state, root
// motion per state and events at points of a state's clip. The host can also play a state, raise
// an animation event by name, and read what the animator is doing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Adds a state to the animator's controller: its clip's length in seconds, whether it loops, the
        /// sub-state machine it sits in (none: the base layer; made if new) and its behaviours. The first node added
        /// to a machine is its default state.</summary>
        public static void AddState(Animator animator, string name, float length = 1f, bool loop = false, string stateMachine = null, params StateMachineBehaviour[] behaviours)
        {
            animator.OwnController().AddState(name, length, loop, stateMachine, behaviours);
        }

        /// <summary>Adds a sub-state machine (or, for one that exists, moves it and adds behaviours): its behaviours get
        /// OnStateMachineEnter/Exit as it is entered and left, and the state callbacks of every state inside it.</summary>
        public static void AddStateMachine(Animator animator, string name, string parent = null, params StateMachineBehaviour[] behaviours)
        {
            animator.OwnController().AddMachine(name, parent, behaviours);
        }

        /// <summary>Adds a transition from a state (or from any state inside a sub-state machine; null: from Any State) to
        /// a state (or a sub-state machine's default state). Every condition given must hold: a trigger that is set (and
        /// is then consumed), a bool parameter with the given value, the state's exit time reached (onExit, at
        /// exitTime in loops of its clip), and a test of the animator's parameters. A transition from Any State that
        /// has no trigger never goes to the state already playing.</summary>
        public static void AddTransition(Animator animator, string from, string to, string trigger = null, string boolName = null, bool boolValue = true,
            bool onExit = false, float exitTime = 1f, Func<Animator, bool> condition = null)
        {
            animator.OwnController().AddTransition(new AnimatorController.Transition
            {
                from = from, to = to, trigger = trigger, boolName = boolName, boolValue = boolValue,
                onExit = onExit, exitTime = exitTime, condition = condition
            });
        }

        /// <summary>Gives a state root motion, as its clip would: a velocity in the object's own space (units per
        /// second) and a turn in Euler degrees per second; both scaled by the frame's time and the animator's speed.</summary>
        public static void SetRootMotion(Animator animator, string state, Vector3 velocity, Vector3 angularVelocity = default(Vector3))
        {
            AnimatorController.State s = animator.OwnController().GetState(state);
            s.velocity = velocity;
            s.angularVelocity = angularVelocity;
        }

        /// <summary>Puts an event in a state's clip at a normalized time (0 its start, 1 its end): as the state plays past
        /// it (each loop), the function is called as by <see cref="AnimationEvent(GameObject, string, object)"/>.</summary>
        public static void AddAnimationEvent(Animator animator, string state, float normalizedTime, string function, object argument = null)
        {
            AnimatorController.State s = animator.OwnController().GetState(state);
            s.events.Add(new AnimatorController.ClipEvent { time = normalizedTime, function = function, argument = argument });
        }

        /// <summary>Plays a state (or a sub-state machine's default state) from a normalized time, as Animator.Play does:
        /// at the animator's next evaluation in a frame, the current state is left and this one entered.</summary>
        public static void Play(Animator animator, string state, float normalizedTime = 0f)
        {
            if (animator.m_controller == null || animator.m_controller.Resolve(state) == null)
            {
                throw new ArgumentException("No state or state machine " + state + " on " + animator.name);
            }
            animator.m_pending = state;
            animator.m_pendingTime = normalizedTime;
        }

        /// <summary>The name of the state the animator is playing, or null before it has started.</summary>
        public static string CurrentState(Animator animator)
        {
            return animator.m_state == null ? null : animator.m_state.name;
        }

        /// <summary>Raises an animation event on an object, as a clip would: every script on it with a method of that
        /// name (private ones too, with no argument or one) is called; tells whether any was.</summary>
        public static bool AnimationEvent(GameObject gameObject, string function, object argument = null)
        {
            bool received = Engine.Send(gameObject, function, argument);
            if (!received) Debug.LogError("AnimationEvent '" + function + "' on '" + gameObject.name + "' has no receiver!", gameObject);
            return received;
        }
    }
}

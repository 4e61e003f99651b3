// Stand-in for the Unity engine: the Animator (its parameters, speed and root motion; IK goals are taken, not kept), the
// state machine the host's part gives it in place of the controller asset (states, sub-state
// machines, transitions), StateMachineBehaviour with its callbacks, and AnimatorStateInfo, written
// from the game's calls. Each frame, after Update and before LateUpdate, every enabled Animator on
// an active object that has states advances its current state, calls its behaviours, takes a
// transition whose conditions hold, then sends OnAnimatorMove and OnAnimatorIK to its object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only RightHand is declared here, with the value it has in Unity; Unity's AvatarIKGoal also
    /// has LeftFoot, RightFoot and LeftHand.
    /// </summary>
    public enum AvatarIKGoal { RightHand = 3 }

    /// <summary>What a state machine behaviour is told about the state it is called for.</summary>
    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Only the normalized time is carried in this stub; Unity's AnimatorStateInfo also tells
        /// the state's length, speed, loop flag and name hashes, with IsName and IsTag.
        /// </summary>
        internal float m_normalizedTime;

        /// <summary>The state's time in loops of its clip: 0 at its start, 1 at its end, past 1 once it has played on.</summary>
        public float normalizedTime { get { return m_normalizedTime; } }
    }

    /// <summary>
    /// Only the enter, update, exit and state-machine callbacks are called in this stub; Unity also
    /// calls OnStateMove and OnStateIK on a state's behaviours.
    /// </summary>
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public class Animator : Behaviour
    {
        float m_speed = 1f;
        bool m_applyRootMotion;

        // The controller is an asset: clones of this animator share it, as they would share the asset.
        internal AnimatorController m_controller;

        // Parameters; a trigger is a bool that a transition clears when it takes it. A clone starts with its original's.
        Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
        Dictionary<string, float> m_floats = new Dictionary<string, float>();
        Dictionary<string, int> m_ints = new Dictionary<string, int>();

        [NonSerialized] Vector3 m_deltaPosition = Vector3.zero;
        [NonSerialized] Quaternion m_deltaRotation = Quaternion.identity;

        // The running state machine, this animator's own.
        [NonSerialized] internal AnimatorController.State m_state;
        [NonSerialized] internal float m_time;
        [NonSerialized] bool m_eventsFromStart;
        [NonSerialized] internal string m_pending;
        [NonSerialized] internal float m_pendingTime;
        [NonSerialized] readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> m_instances =
            new Dictionary<StateMachineBehaviour, StateMachineBehaviour>(ReferenceEqualityComparer.Instance);

        static HashSet<Animator> s_running = new HashSet<Animator>();

        static Animator()
        {
            Engine.AfterUpdate += EvaluateAll;
        }

        // Parameters ---------------------------------------------------------------------------

        public void SetBool(string name, bool value) { m_bools[name] = value; }

        /// <summary>
        /// A name never set reads false here, with no warning, and the setters add any name they
        /// are given. Unity warns when a parameter the controller does not define is read or set,
        /// and does not add it.
        /// </summary>
        public bool GetBool(string name)
        {
            bool value;
            return m_bools.TryGetValue(name, out value) && value;
        }

        public void SetTrigger(string name) { m_bools[name] = true; }

        public void ResetTrigger(string name) { m_bools[name] = false; }

        public void SetFloat(string name, float value) { m_floats[name] = value; }

        public float GetFloat(string name)
        {
            float value;
            return m_floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetInteger(string name, int value) { m_ints[name] = value; }

        public int GetInteger(string name)
        {
            int value;
            return m_ints.TryGetValue(name, out value) ? value : 0;
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public bool applyRootMotion
        {
            get { return m_applyRootMotion; }
            set { m_applyRootMotion = value; }
        }

        /// <summary>The root's move of this frame, in world space; zero when the state has no root motion.</summary>
        public Vector3 deltaPosition { get { return m_deltaPosition; } }

        /// <summary>The root's turn of this frame; identity when the state has no root motion.</summary>
        public Quaternion deltaRotation { get { return m_deltaRotation; } }

        // IK ----------------------------------------------------------------------------------

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }

        // The controller -------------------------------------------------------------------------

        /// <summary>The controller this animator may change: a clone's shared one is copied first.</summary>
        internal AnimatorController OwnController()
        {
            if (m_controller == null) m_controller = new AnimatorController(this);
            else if (!ReferenceEquals(m_controller.m_owner, this)) m_controller = m_controller.CopyFor(this);
            return m_controller;
        }

        /// <summary>This animator's own instance of a behaviour the host gave: the one given, on the animator
        /// it was given to; a copy on any other (a clone), made once.</summary>
        internal StateMachineBehaviour Instance(StateMachineBehaviour template)
        {
            StateMachineBehaviour instance;
            if (m_instances.TryGetValue(template, out instance)) return instance;
            if (ReferenceEquals(m_controller.OwnerOf(template), this))
            {
                // Copies for clones come from the behaviour as the host gave it, not as it has run since.
                m_controller.KeepPristine(template);
                instance = template;
            }
            else
            {
                StateMachineBehaviour source = m_controller.Pristine(template);
                instance = (StateMachineBehaviour)Cloner.CloneAsset(source);
                instance.name = template.name;
            }
            m_instances[template] = instance;
            return instance;
        }

        internal float NormalizedTime(AnimatorController.State state, float time)
        {
            return state.length > 0f ? time / state.length : 1f;
        }

        AnimatorStateInfo Info(AnimatorController.State state)
        {
            var info = new AnimatorStateInfo();
            info.m_normalizedTime = NormalizedTime(state, m_time);
            return info;
        }

        // The frame -------------------------------------------------------------------------------

        static void EvaluateAll()
        {
            var running = new HashSet<Animator>();
            foreach (Animator a in Engine.Active<Animator>())
            {
                if (a.m_destroyed || !a.m_enabled || !a.m_awoken || !a.gameObject.activeInHierarchy) continue;
                if (a.m_controller == null || !a.m_controller.HasStates) continue;
                running.Add(a);
                // One that was off starts again from its default state, as the engine resets it.
                if (!s_running.Contains(a)) a.m_state = null;
                a.Evaluate(Time.deltaTime);
            }
            s_running = running;
        }

        bool Running { get { return !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }

        void Evaluate(float deltaTime)
        {
            AnimatorController controller = m_controller;
            float step = deltaTime * m_speed;
            AnimatorController.State moved = null;
            m_deltaPosition = Vector3.zero;
            m_deltaRotation = Quaternion.identity;

            if (m_pending != null)
            {
                AnimatorController.State target = controller.Resolve(m_pending);
                float time = m_pendingTime;
                m_pending = null;
                if (target != null) ChangeState(target, time);
                else Debug.LogWarning("Animator.Play: State could not be found", this);
            }
            else if (m_state == null)
            {
                AnimatorController.State first = controller.DefaultState();
                if (first != null) ChangeState(first, 0f);
            }
            else
            {
                AnimatorController.State state = m_state;
                float before = NormalizedTime(state, m_time);
                m_time += step;
                float now = NormalizedTime(state, m_time);
                moved = state;

                AnimatorStateInfo info = Info(state);
                foreach (StateMachineBehaviour b in Receivers(state))
                {
                    StateMachineBehaviour target = b;
                    // The layer index is always 0 because this stub runs one layer, the base
                    // layer. Unity runs every layer of the controller and passes each layer's own
                    // index.
                    Callback(target, () => target.OnStateUpdate(this, info, 0));
                }
                if (!Running) return;

                // The clip's events, then the transitions, from the time the state has reached.
                FireEvents(state, before, now, m_eventsFromStart);
                m_eventsFromStart = false;
                if (!Running) return;

                AnimatorController.Transition t = FindTransition(state, before, now);
                if (t != null)
                {
                    if (t.trigger != null) m_bools[t.trigger] = false;
                    // The change of state is immediate, with no blend. In Unity a transition with
                    // a duration cross-fades the two states over that time, and the old state's
                    // OnStateExit comes when the blend ends.
                    ChangeState(controller.Resolve(t.to), 0f);
                    if (!Running) return;
                }
            }

            if (moved != null && step != 0f)
            {
                m_deltaPosition = m_gameObject.transform.rotation * (moved.velocity * step);
                m_deltaRotation = Quaternion.Euler(moved.angularVelocity * step);
            }
            SendMove();
            if (!Running) return;
            SendIK();
        }

        internal void ChangeState(AnimatorController.State next, float normalizedTime)
        {
            AnimatorController.State old = m_state;
            List<AnimatorController.Machine> oldPath = old != null ? old.Path() : new List<AnimatorController.Machine>();
            List<AnimatorController.Machine> newPath = next.Path();

            if (old != null)
            {
                AnimatorStateInfo info = Info(old);
                foreach (StateMachineBehaviour b in Receivers(old))
                {
                    StateMachineBehaviour target = b;
                    Callback(target, () => target.OnStateExit(this, info, 0));
                }
            }

            int common = 0;
            while (common < oldPath.Count && common < newPath.Count && oldPath[common] == newPath[common]) common++;
            for (int i = oldPath.Count - 1; i >= common; i--)
            {
                int hash = oldPath[i].hash;
                foreach (StateMachineBehaviour b in oldPath[i].behaviours)
                {
                    StateMachineBehaviour target = Instance(b);
                    Callback(target, () => target.OnStateMachineExit(this, hash));
                }
            }

            m_state = next;
            m_time = normalizedTime * next.length;
            m_eventsFromStart = true;

            for (int i = common; i < newPath.Count; i++)
            {
                int hash = newPath[i].hash;
                foreach (StateMachineBehaviour b in newPath[i].behaviours)
                {
                    StateMachineBehaviour target = Instance(b);
                    Callback(target, () => target.OnStateMachineEnter(this, hash));
                }
            }

            AnimatorStateInfo enterInfo = Info(next);
            foreach (StateMachineBehaviour b in Receivers(next))
            {
                StateMachineBehaviour target = b;
                Callback(target, () => target.OnStateEnter(this, enterInfo, 0));
            }
        }

        /// <summary>The behaviours a state's callbacks go to: those of the machines around it, outermost first, then its own.</summary>
        List<StateMachineBehaviour> Receivers(AnimatorController.State state)
        {
            var list = new List<StateMachineBehaviour>();
            foreach (AnimatorController.Machine m in state.Path())
            {
                foreach (StateMachineBehaviour b in m.behaviours) list.Add(Instance(b));
            }
            foreach (StateMachineBehaviour b in state.behaviours) list.Add(Instance(b));
            return list;
        }

        AnimatorController.Transition FindTransition(AnimatorController.State state, float before, float now)
        {
            // Any State's transitions first, then the state's own, then those of the machines around it.
            foreach (AnimatorController.Transition t in m_controller.transitions)
            {
                if (t.from != null) continue;
                if (!t.HasTrigger && m_controller.Resolve(t.to) == state) continue;
                if (Ready(t, state, before, now)) return t;
            }
            foreach (AnimatorController.Transition t in m_controller.transitions)
            {
                if (t.from == state.name && Ready(t, state, before, now)) return t;
            }
            List<AnimatorController.Machine> path = state.Path();
            for (int i = path.Count - 1; i >= 0; i--)
            {
                foreach (AnimatorController.Transition t in m_controller.transitions)
                {
                    if (t.from == path[i].name && Ready(t, state, before, now)) return t;
                }
            }
            return null;
        }

        bool Ready(AnimatorController.Transition t, AnimatorController.State state, float before, float now)
        {
            if (t.trigger != null && !GetBool(t.trigger)) return false;
            if (t.boolName != null && GetBool(t.boolName) != t.boolValue) return false;
            if (t.onExit && !ExitReached(before, now, t.exitTime, state.loop)) return false;
            if (t.condition != null)
            {
                bool holds = false;
                try
                {
                    holds = t.condition(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                    if (Host.ThrowExceptions) throw;
                }
                if (!holds) return false;
            }
            return true;
        }

        /// <summary>Whether an exit time is reached: ever after it for a clip that plays once, each time
        /// round for a looping one.</summary>
        static bool ExitReached(float before, float now, float exitTime, bool loop)
        {
            now += Epsilon;
            if (now < exitTime) return false;
            if (!loop) return true;
            return (float)Math.Floor(now - exitTime) > (float)Math.Floor(before - exitTime) || (before == 0f && exitTime == 0f);
        }

        /// <summary>Whether the state's time passed a point of its clip this frame (each time round when it
        /// loops); from the state's start, a point at its very start counts too.</summary>
        static bool Passed(float before, float now, float point, bool loop, bool fromStart)
        {
            now += Epsilon;
            if (now < point) return false;
            float last = loop ? point + (float)Math.Floor(now - point) : point;
            return fromStart ? last >= before : last > before;
        }

        const float Epsilon = 1e-5f;

        void FireEvents(AnimatorController.State state, float before, float now, bool fromStart)
        {
            foreach (AnimatorController.ClipEvent e in state.events.ToArray())
            {
                if (!Passed(before, now, e.time, state.loop, fromStart)) continue;
                Host.AnimationEvent(m_gameObject, e.function, e.argument);
                if (!Running || m_state != state) return;
            }
        }

        void SendMove()
        {
            bool handled = false;
            foreach (Component c in m_gameObject.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed || !HasMessage(mb, "OnAnimatorMove")) continue;
                handled = true;
                if (mb.m_enabled && mb.m_awoken) Engine.Call(mb, "OnAnimatorMove");
            }
            if (!handled && m_applyRootMotion && Running)
            {
                Transform t = m_gameObject.transform;
                if (m_deltaPosition != Vector3.zero) t.position = t.position + m_deltaPosition;
                if (m_deltaRotation != Quaternion.identity) t.rotation = m_deltaRotation * t.rotation;
            }
        }

        void SendIK()
        {
            foreach (Component c in m_gameObject.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed || !mb.m_enabled || !mb.m_awoken) continue;
                // Here OnAnimatorIK goes to every enabled script that defines it, once a frame,
                // always with layer 0. Unity sends it only for layers whose IK Pass is turned on,
                // once for each such layer.
                if (HasMessage(mb, "OnAnimatorIK")) Engine.CallMethod(mb, "OnAnimatorIK", 0);
            }
        }

        static bool HasMessage(MonoBehaviour mb, string name)
        {
            return Engine.Methods(mb.GetType(), name).Length > 0;
        }

        void Callback(StateMachineBehaviour target, Action call)
        {
            if (target == null) return;
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                if (Host.ThrowExceptions) throw new Exception("Exception in " + target.GetType().Name, e);
            }
        }
    }

    /// <summary>What an animator controller asset holds, as the host's part gives it: states with their
    /// clips' lengths, sub-state machines, behaviours, transitions and clip events.</summary>
    internal sealed class AnimatorController : Object
    {
        internal sealed class Machine
        {
            public string name;
            public Machine parent;
            public string fullPath;
            public int hash;
            public string defaultNode;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

            public List<Machine> Path()
            {
                var list = new List<Machine>();
                for (Machine m = this; m != null && m.parent != null; m = m.parent) list.Insert(0, m);
                return list;
            }
        }

        internal sealed class State
        {
            public string name;
            public float length;
            public bool loop;
            public Machine machine;
            public Vector3 velocity;
            public Vector3 angularVelocity;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public readonly List<ClipEvent> events = new List<ClipEvent>();

            public List<Machine> Path() { return machine.Path(); }
        }

        internal sealed class Transition
        {
            public string from;
            public string to;
            public string trigger;
            public string boolName;
            public bool boolValue;
            public bool onExit;
            public float exitTime;
            public Func<Animator, bool> condition;

            public bool HasTrigger { get { return trigger != null; } }
        }

        internal sealed class ClipEvent
        {
            public float time;
            public string function;
            public object argument;
        }

        const string LayerName = "Base Layer";

        internal readonly Animator m_owner;
        readonly Machine m_root;
        readonly Dictionary<string, State> m_states = new Dictionary<string, State>();
        readonly Dictionary<string, Machine> m_machines = new Dictionary<string, Machine>();
        readonly Dictionary<StateMachineBehaviour, Animator> m_templateOwners =
            new Dictionary<StateMachineBehaviour, Animator>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> m_pristine =
            new Dictionary<StateMachineBehaviour, StateMachineBehaviour>(ReferenceEqualityComparer.Instance);
        internal readonly List<Transition> transitions = new List<Transition>();

        internal AnimatorController(Animator owner)
        {
            m_owner = owner;
            m_root = new Machine { name = LayerName, fullPath = LayerName, hash = Hash(LayerName) };
            name = "AnimatorController";
        }

        internal bool HasStates { get { return m_states.Count > 0; } }

        /// <summary>A copy that another animator may change; the behaviours stay with the animators they were given to.</summary>
        internal AnimatorController CopyFor(Animator owner)
        {
            var copy = new AnimatorController(owner);
            copy.m_root.defaultNode = m_root.defaultNode;
            foreach (Machine m in m_machines.Values)
            {
                var mc = new Machine { name = m.name, fullPath = m.fullPath, hash = m.hash, defaultNode = m.defaultNode };
                mc.behaviours.AddRange(m.behaviours);
                copy.m_machines[m.name] = mc;
            }
            foreach (Machine m in m_machines.Values)
            {
                copy.m_machines[m.name].parent = m.parent == m_root ? copy.m_root : copy.m_machines[m.parent.name];
            }
            foreach (State s in m_states.Values)
            {
                var sc = new State
                {
                    name = s.name, length = s.length, loop = s.loop,
                    velocity = s.velocity, angularVelocity = s.angularVelocity,
                    machine = s.machine == m_root ? copy.m_root : copy.m_machines[s.machine.name]
                };
                sc.behaviours.AddRange(s.behaviours);
                sc.events.AddRange(s.events);
                copy.m_states[s.name] = sc;
            }
            copy.transitions.AddRange(transitions);
            foreach (var pair in m_templateOwners) copy.m_templateOwners[pair.Key] = pair.Value;
            foreach (var pair in m_pristine) copy.m_pristine[pair.Key] = pair.Value;
            return copy;
        }

        /// <summary>Keeps a copy of a behaviour as the host gave it, before its animator first runs it.</summary>
        internal void KeepPristine(StateMachineBehaviour template)
        {
            if (m_pristine.ContainsKey(template)) return;
            // Kept as an asset's data: not live, never woken.
            var copy = (StateMachineBehaviour)Activator.CreateInstance(template.GetType(), true);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[template] = copy;
            Cloner.CopyFields(template, copy, map);
            copy.name = template.name;
            m_pristine[template] = copy;
        }

        internal StateMachineBehaviour Pristine(StateMachineBehaviour template)
        {
            StateMachineBehaviour copy;
            return m_pristine.TryGetValue(template, out copy) ? copy : template;
        }

        internal Animator OwnerOf(StateMachineBehaviour template)
        {
            Animator owner;
            return m_templateOwners.TryGetValue(template, out owner) ? owner : null;
        }

        void Adopt(IEnumerable<StateMachineBehaviour> behaviours, List<StateMachineBehaviour> into)
        {
            if (behaviours == null) return;
            foreach (StateMachineBehaviour b in behaviours)
            {
                if (ReferenceEquals(b, null)) continue;
                if (!m_templateOwners.ContainsKey(b)) m_templateOwners[b] = m_owner;
                into.Add(b);
            }
        }

        internal Machine AddMachine(string machineName, string parentName, IEnumerable<StateMachineBehaviour> behaviours)
        {
            if (string.IsNullOrEmpty(machineName)) throw new ArgumentException("A state machine needs a name.");
            if (m_states.ContainsKey(machineName)) throw new ArgumentException("A state is already named " + machineName);
            Machine parent = parentName == null ? m_root : (m_machines.ContainsKey(parentName) ? m_machines[parentName] : AddMachine(parentName, null, null));
            Machine m;
            if (!m_machines.TryGetValue(machineName, out m))
            {
                m = new Machine { name = machineName };
                m_machines[machineName] = m;
                Place(m, parent);
            }
            else if (parentName != null && m.parent != parent)
            {
                for (Machine p = parent; p != null; p = p.parent)
                {
                    if (p == m) throw new ArgumentException("State machine " + machineName + " cannot be inside itself.");
                }
                Place(m, parent);
            }
            Adopt(behaviours, m.behaviours);
            return m;
        }

        void Place(Machine m, Machine parent)
        {
            m.parent = parent;
            if (parent.defaultNode == null) parent.defaultNode = m.name;
            m.fullPath = parent.fullPath + "." + m.name;
            m.hash = Hash(m.fullPath);
            foreach (Machine inner in m_machines.Values)
            {
                if (inner.parent == m) Place(inner, m);
            }
        }

        internal State AddState(string stateName, float length, bool loop, string machineName, IEnumerable<StateMachineBehaviour> behaviours)
        {
            if (string.IsNullOrEmpty(stateName)) throw new ArgumentException("A state needs a name.");
            if (m_states.ContainsKey(stateName)) throw new ArgumentException("There is already a state " + stateName);
            if (m_machines.ContainsKey(stateName)) throw new ArgumentException("A state machine is already named " + stateName);
            Machine machine = machineName == null ? m_root : AddMachine(machineName, null, null);
            var state = new State { name = stateName, length = length, loop = loop, machine = machine };
            Adopt(behaviours, state.behaviours);
            m_states[stateName] = state;
            if (machine.defaultNode == null) machine.defaultNode = stateName;
            return state;
        }

        internal State GetState(string stateName)
        {
            State s;
            if (!m_states.TryGetValue(stateName, out s)) throw new ArgumentException("No state " + stateName);
            return s;
        }

        internal void AddTransition(Transition t)
        {
            if (t.from != null && !m_states.ContainsKey(t.from) && !m_machines.ContainsKey(t.from)) throw new ArgumentException("No state or state machine " + t.from);
            if (!m_states.ContainsKey(t.to) && !m_machines.ContainsKey(t.to)) throw new ArgumentException("No state or state machine " + t.to);
            transitions.Add(t);
        }

        /// <summary>The state a name leads to: the state itself, or a machine's default state, as its entry does.</summary>
        internal State Resolve(string node)
        {
            for (int guard = 0; node != null && guard < 64; guard++)
            {
                State s;
                if (m_states.TryGetValue(node, out s)) return s;
                Machine m;
                if (!m_machines.TryGetValue(node, out m)) return null;
                node = m.defaultNode;
            }
            return null;
        }

        internal State DefaultState() { return Resolve(m_root.defaultNode); }

        /// <summary>A hash of a state or machine path, the same on every run.</summary>
        internal static int Hash(string text)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in text) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
    }
}

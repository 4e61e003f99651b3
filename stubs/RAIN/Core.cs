// Replacement for the RAIN AI library (namespaces RAIN.*): a small working version with only the members
// the game's files call, written from those callers. This file: RAIN.Core, the rig that holds an agent's AI
// and ticks it every frame, the AI itself, and the base of the game's custom AI elements.
using System;
using System.Collections.Generic;
using UnityEngine;
using RAIN.Animation;
using RAIN.Memory;
using RAIN.Minds;
using RAIN.Motion;
using RAIN.Navigation;
using RAIN.Perception;
using RAIN.Serialization.Serializers;

namespace RAIN.Core
{
    /// <summary>
    /// The component that holds an agent's AI. While it is enabled it ticks the AI every frame; disabled, the
    /// AI stands still. A clone of it (Instantiate) gets its own AI: memory, elements and motor are copied.
    /// </summary>
    public class AIRig : MonoBehaviour, ISerializationCallbackReceiver
    {
        [SerializeField] private AI m_ai = new AI();

        public AI AI
        {
            get { m_ai.m_rig = this; return m_ai; }
        }

        // The AI is initialised as the rig wakes, so its elements are ready before the other scripts' Start.
        private void Awake()
        {
            AI.Init();
        }

        private void Update()
        {
            AI.Tick(Time.deltaTime);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            m_ai.Detach();
        }
    }

    /// <summary>
    /// An agent's AI: its body, working memory, motor, navigator, senses, animator, mind (the behaviour tree)
    /// and the custom elements. The rig's waking runs every element's AIInit once; each tick then runs Pre(), the tree,
    /// then Post().
    /// </summary>
    [Serializable]
    public class AI
    {
        [SerializeField] private GameObject m_body;
        [SerializeField] private bool m_isActive = true;
        [SerializeField] private RAINMemory m_workingMemory = new RAINMemory();
        [SerializeField] private RAINMotor m_motor = new RAINMotor();
        [SerializeField] private BasicNavigator m_navigator = new BasicNavigator();
        [SerializeField] private RAINSenses m_senses = new RAINSenses();
        [SerializeField] private RAINAnimator m_animator;
        [SerializeField] private RAINMind m_mind = new RAINMind();
        [SerializeField] private List<CustomAIElement> m_customElements = new List<CustomAIElement>();

        [NonSerialized] internal AIRig m_rig;
        [NonSerialized] private bool m_initialized;
        [NonSerialized] private float m_deltaTime;

        /// <summary>The agent's body: as set, else the parent of the rig's object, else the rig's own object.</summary>
        public GameObject Body
        {
            get
            {
                if (m_body != null || m_rig == null) return m_body;
                Transform parent = m_rig.transform.parent;
                return parent != null ? parent.gameObject : m_rig.gameObject;
            }
            set { m_body = value; }
        }

        /// <summary>The length of the tick being run.</summary>
        public float DeltaTime { get { return m_deltaTime; } }

        /// <summary>Whether the AI ticks; an inactive AI does nothing.</summary>
        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }

        public RAINMemory WorkingMemory { get { return m_workingMemory; } }

        public RAINMotor Motor
        {
            get { return m_motor; }
            set { m_motor = value; if (value != null) value.m_ai = this; }
        }

        public BasicNavigator Navigator
        {
            get { return m_navigator; }
            set { m_navigator = value; }
        }

        public RAINSenses Senses
        {
            get { return m_senses; }
            set { m_senses = value; }
        }

        public RAINAnimator Animator
        {
            get { return m_animator; }
            set { m_animator = value; }
        }

        /// <summary>Host side: the mind that runs the behaviour tree, as the inspector would set it up.</summary>
        public RAINMind Mind { get { return m_mind; } }

        /// <summary>The custom elements, in order; the host adds them as the inspector would.</summary>
        public List<CustomAIElement> CustomElements { get { return m_customElements; } }

        /// <summary>The first custom element of the given type, or null.</summary>
        public T GetCustomElement<T>() where T : CustomAIElement
        {
            foreach (CustomAIElement element in m_customElements)
            {
                if (element is T) return (T)element;
            }
            return null;
        }

        internal void Tick(float deltaTime)
        {
            if (!m_isActive) return;
            m_deltaTime = deltaTime;
            Init();
            foreach (CustomAIElement element in m_customElements.ToArray()) element.Pre();
            m_mind.Think(this);
            foreach (CustomAIElement element in m_customElements.ToArray()) element.Post();
        }

        internal void Init()
        {
            if (m_initialized) return;
            m_initialized = true;
            m_motor.m_ai = this;
            foreach (CustomAIElement element in m_customElements.ToArray())
            {
                element.AI = this;
                element.AIInit();
            }
        }

        // After a clone: the parts a game class may derive from are not copied by the engine, so each AI gets
        // its own copy here.
        internal void Detach()
        {
            m_motor = RAINSerializer.Copy(m_motor);
            m_animator = RAINSerializer.Copy(m_animator);
            for (int i = 0; i < m_customElements.Count; i++) m_customElements[i] = RAINSerializer.Copy(m_customElements[i]);
        }
    }

    /// <summary>
    /// Base of the game's custom AI elements: AIInit once after AI is set, then Pre and Post on every tick,
    /// before and after the behaviour tree.
    /// </summary>
    [Serializable]
    public class CustomAIElement
    {
        [NonSerialized] private AI m_ai;

        public AI AI
        {
            get { return m_ai; }
            internal set { m_ai = value; }
        }

        public virtual void AIInit()
        {
        }

        public virtual void Pre()
        {
        }

        public virtual void Post()
        {
        }
    }

    /// <summary>Names a custom AI element as the editor lists it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RAINElementAttribute : Attribute
    {
        public RAINElementAttribute(string name) { }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A skill of one class: its ranks in order, each a SkillInstance asset holding that rank's values
/// with the gold and the player level it takes to unlock, the energy a use costs, the cooldown
/// after a use and the animator trigger that starts its animation. A skill that does not start
/// unlocked has no rank (-1) until its first rank is unlocked.
/// </summary>
[CreateAssetMenu(menuName = "Skill")]
public class Skill : ScriptableObject
{
    [Serializable]
    public class Rank
    {
        public SkillInstance instance;
        [MinValue(0)]
        public int price;
        [MinValue(1)]
        public int requiredLevel = 1;
    }

    [SerializeField]
    private int m_id;
    [SerializeField]
    private Sprite m_icon;
    [SerializeField]
    private bool m_startUnlocked;
    [SerializeField, MinValue(0)]
    private int m_energyCost;
    [SerializeField, MinValue(0f)]
    private float m_cooldownTime;
    [SerializeField]
    private string m_animationTrigger;
    [SerializeField]
    private List<Rank> m_ranks = new List<Rank>();

    // The ranks' own copies, made for this game and destroyed with it.
    private SkillInstance[] m_instances;
    private int m_currentRankIndex = -1;
    private float m_cooldown;

    public int ID { get { return m_id; } }
    public Sprite Icon { get { return m_icon; } }
    public bool StartUnlocked { get { return m_startUnlocked; } }
    public int EnergyCost { get { return m_energyCost; } }
    public string AnimationTrigger { get { return m_animationTrigger; } }

    /// <summary>
    /// Only an unlocked skill can go into a slot.
    /// </summary>
    public bool CanBeEquipped { get { return m_currentRankIndex >= 0; } }

    public int CurrentRankIndex { get { return m_currentRankIndex; } }

    /// <summary>
    /// The seconds left until the skill can be used again.
    /// </summary>
    public float Cooldown { get { return m_cooldown; } }

    /// <summary>
    /// The gold the next rank costs; 0 once the last rank is reached.
    /// </summary>
    public int NextRankPrice
    {
        get { return m_currentRankIndex + 1 < m_ranks.Count ? m_ranks[m_currentRankIndex + 1].price : 0; }
    }

    /// <summary>
    /// Makes the ranks' copies (each told OnCreate) and starts at the first rank if the skill
    /// starts unlocked.
    /// </summary>
    public void Initialize()
    {
        m_instances = new SkillInstance[m_ranks.Count];
        for (int i = 0; i < m_ranks.Count; ++i)
        {
            m_instances[i] = m_ranks[i].instance.Clone();
            m_instances[i].OnCreate();
        }

        m_currentRankIndex = m_startUnlocked ? 0 : -1;
        m_cooldown = 0f;
    }

    /// <summary>
    /// Restores a saved rank and cooldown.
    /// </summary>
    public void Initialize(int rankIndex, float cooldown)
    {
        m_currentRankIndex = rankIndex;
        m_cooldown = cooldown;
    }

    public void Dispose()
    {
        if (m_instances != null)
        {
            foreach (SkillInstance instance in m_instances)
            {
                Destroy(instance);
            }
            m_instances = null;
        }
    }

    /// <summary>
    /// Counts the cooldown down by the frame's time.
    /// </summary>
    public void Update()
    {
        m_cooldown = Mathf.Max(m_cooldown - TimeManager.deltaTime, 0f);
    }

    public bool CanUnlockNextRank(PlayerCharacter player)
    {
        return m_currentRankIndex + 1 < m_ranks.Count && player.Level >= m_ranks[m_currentRankIndex + 1].requiredLevel;
    }

    /// <summary>
    /// Raises the rank when the player may; the gold is charged by the caller.
    /// </summary>
    public void UnlockNextRank(PlayerCharacter player)
    {
        if (CanUnlockNextRank(player))
        {
            ++m_currentRankIndex;
        }
    }

    /// <summary>
    /// Starts a use of the current rank: the cooldown begins and the rank's instance wakes. The
    /// caller has checked that the skill is unlocked and not cooling down.
    /// </summary>
    public SkillInstance Use()
    {
        m_cooldown = m_cooldownTime;
        SkillInstance instance = m_instances[m_currentRankIndex];
        instance.OnAwake(this);
        return instance;
    }
}

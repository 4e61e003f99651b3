using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The player's skills and shots. A skill is used by its ID among the current class's skills: one
/// that is locked or not equipped, still cools down or costs more energy than the class has, or
/// one asked for while another skill's animation plays, is refused. Otherwise the energy is spent,
/// the cooldown starts, the rank's instance wakes and the skill's animation is triggered. The
/// animator's skill states tell the player their start and end (their SendMessageOnState:
/// "OnSkillAnimationStart", "OnSkillAnimationEnd") and the clip's event the moment the skill acts
/// ("OnSkillExecute"). The player's death aborts the skill whose animation plays, if it can be
/// aborted.
/// </summary>
public partial class PlayerController
{
    /// <summary>
    /// Raised with each projectile the player fires, once it is on its way.
    /// </summary>
    public event UnityAction<GameObject> ProjectileFired;

    private PlayerClassManager m_classManager;
    private SkillInstance m_skillInstance;

    public PlayerClass CurrentClass
    {
        get
        {
            if (m_classManager == null)
            {
                m_classManager = GetComponent<PlayerClassManager>();
            }

            return m_classManager.CurrentClass;
        }
    }

    /// <summary>
    /// Uses the current class's skill of that ID; tells whether it was started.
    /// </summary>
    public bool UseSkill(int skillID)
    {
        PlayerClass playerClass = CurrentClass;
        Skill skill = SkillDatabase.GetSkill(playerClass.Type, skillID);
        if (m_skillInstance != null || skill == null || !skill.CanBeEquipped || playerClass.skills == null
            || Array.IndexOf(playerClass.skills, skill) < 0 || skill.Cooldown > 0f || playerClass.Energy < skill.EnergyCost)
        {
            return false;
        }

        playerClass.Energy -= skill.EnergyCost;
        m_skillInstance = skill.Use();
        Character.HealthDepleted += HandleCharacterDead;
        GetComponent<Animator>().SetTrigger(skill.AnimationTrigger);
        return true;
    }

    private void OnSkillAnimationStart()
    {
        if (m_skillInstance != null)
        {
            m_skillInstance.OnAnimationStart();
        }
    }

    private void OnSkillExecute()
    {
        if (m_skillInstance != null)
        {
            m_skillInstance.OnExecute();
        }
    }

    private void OnSkillAnimationEnd()
    {
        if (m_skillInstance != null)
        {
            EndSkillAnimation().OnAnimationEnd();
        }
    }

    /// <summary>
    /// Death aborts the skill; one that can't be aborted plays on to its animation's end.
    /// </summary>
    private void HandleCharacterDead(Character character)
    {
        m_skillInstance.Abort();
        if (!m_skillInstance.IsActive)
        {
            EndSkillAnimation();
        }
    }

    private SkillInstance EndSkillAnimation()
    {
        SkillInstance instance = m_skillInstance;
        m_skillInstance = null;
        Character.HealthDepleted -= HandleCharacterDead;
        return instance;
    }

    /// <summary>
    /// The shot's animation event: fires the skill's projectile while one is set, else the held
    /// one of the weapon, level toward the current target or straight ahead, then raises
    /// ProjectileFired.
    /// </summary>
    public void OnFireProjectile()
    {
        CombatProjectile projectile = CurrentClass.overrideProjectile;
        PooledProjectile instance = m_projectileInstance;
        if (projectile != null)
        {
            if (instance != null)
            {
                instance.Expire();
            }
            instance = projectile.Spawn();
        }
        else
        {
            projectile = m_projectile;
        }

        m_projectileInstance = null;
        if (instance == null)
        {
            return;
        }

        Vector3 origin = m_projectileSocket != null ? m_projectileSocket.position : transform.position;
        Character target = GetComponent<CombatController>().CurrentTarget;
        Vector3 destination = target != null ? new Vector3(target.transform.position.x, origin.y, target.transform.position.z)
            : origin + transform.forward;
        projectile.Fire(instance, Character, origin, transform.rotation, destination);

        if (ProjectileFired != null)
        {
            ProjectileFired(instance.gameObject);
        }
    }
}

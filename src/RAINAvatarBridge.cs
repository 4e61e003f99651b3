/*
 * Reconnects the RAIN AI components to the character's Animator whenever the avatar generator
 * creates or updates the character. Start fills any unassigned generator or AI rig reference from
 * this object and its children. It subscribes one handler to both events only when both references
 * are found. The handler passes the first child Animator to the motor, to the animator wrapper and
 * to each custom AI element that implements IRequireRuntimeAnimator.
 */
using RAIN.Core;
using UnityEngine;
using UnityEngine.Events;

public class RAINAvatarBridge : MonoBehaviour
{
    [SerializeField] private RuntimeAvatarGenerator m_avatarGenerator;
    [SerializeField] private AIRig m_aiRig;

    private void Start()
    {
        if(m_avatarGenerator == null)
        {
            m_avatarGenerator = GetComponent<RuntimeAvatarGenerator>();
        }

        if(m_aiRig == null)
        {
            m_aiRig = GetComponentInChildren<AIRig>();
        }

        // Because the handler is subscribed only when both references exist, it can use m_aiRig
        // without a null check.
        if(m_avatarGenerator != null && m_aiRig != null)
        {
            m_avatarGenerator.CharacterCreated += HandleCharacterUpdated;
            m_avatarGenerator.CharacterUpdated += HandleCharacterUpdated;
        }
    }

    private void OnDestroy()
    {
        if(m_avatarGenerator != null)
        {
            m_avatarGenerator.CharacterCreated -= HandleCharacterUpdated;
            m_avatarGenerator.CharacterUpdated -= HandleCharacterUpdated;
        }
    }

    private void HandleCharacterUpdated()
    {
        Beldavik.UMAMecanimMotor motor = m_aiRig.AI.Motor as Beldavik.UMAMecanimMotor;
        Beldavik.UMAMecanimAnimator animator = m_aiRig.AI.Animator as Beldavik.UMAMecanimAnimator;

        // The Animator is looked up on every event rather than cached, so a rebuilt character's
        // new Animator is picked up.
        Animator av = GetComponentInChildren<Animator>();

        if(av != null)
        {
            if(motor != null)
            {
                motor.UnityAnimator = av;
            }

            if(animator != null)
            {
                animator.UnityAnimator = av;
            }

            foreach (CustomAIElement element in m_aiRig.AI.CustomElements)
            {
                if(element is IRequireRuntimeAnimator)
                {
                    IRequireRuntimeAnimator runtimeAnimatorRequired = (IRequireRuntimeAnimator)element;
                    runtimeAnimatorRequired.SetAnimator(av);
                }
            }
        }
    }
}

/*
 * Tracks a knock-down on a character. OnApplyEffect starts it through the IStatusEffectHandler
 * unless the character is dead, frozen or stunned. Update counts the remaining time down each
 * frame and ends the effect through OnKnockDownEnd, and death ends it too. A stun can suspend the
 * effect so it is not removed while the stun lasts, but the timer keeps running meanwhile.
 */
namespace Beldavik.Skills
{
	using UnityEngine;

	public class KnockDownStatus : MonoBehaviour
	{
		private FreezeStatus	m_freezeStatus;
		private StunStatus		m_stunStatus;
		private Character		m_character;
		private IStatusEffectHandler m_effectHandler;
		private float			m_remainingTime;
		private bool			m_isActive;
		private bool			m_isSuspended;

		public bool IsActive
		{
			get { return m_isActive; }
		}

		private void Awake ()
		{
			m_character = GetComponent<Character>();
			m_effectHandler = GetComponent<IStatusEffectHandler> ();
			m_freezeStatus = GetComponent<FreezeStatus> ();
			m_stunStatus = GetComponent<StunStatus> ();

			m_isActive = false;
			m_isSuspended = false;

			if(m_character != null)
			{
				m_character.HealthDepleted += HandleCharacterDead;
			}
		}

		private void HandleCharacterDead (Character character)
		{
			OnRemoveEffect ();
		}

		private void Update ()
		{
			if(m_isActive)
			{
				m_remainingTime -= TimeManager.deltaTime;
				// Time still drains while suspended. For example, a 2 s knock-down suspended for 3
				// s ends on the first Update after OnResumeEffect.
				if(m_remainingTime <= 0f && !m_isSuspended)
				{
					OnRemoveEffect ();
				}
			}
		}

		public void OnApplyEffect(Character attacker, float duration, Vector3 awayFrom)
		{
			if(m_effectHandler == null || m_character.Health <= 0 || HasFreezeStatus () || HasStunStatus ())
			{
				return;
			}

			// Reapplying while active only restarts the timer with the new duration;
			// OnKnockDownBegin is not called again.
			if(IsActive)
			{
				m_remainingTime = duration;
			}
			else if(m_effectHandler.OnKnockDownBegin (attacker, awayFrom))
			{
				m_remainingTime = duration;
				m_isActive = true;
				m_isSuspended = false;
			}
		}

		private bool HasFreezeStatus()
		{
			// The component is looked up again when it is absent, in case it was added after
			// Awake.
			if(m_freezeStatus == null)
			{
				m_freezeStatus = GetComponent<FreezeStatus> ();
			}

			return m_freezeStatus != null ? m_freezeStatus.IsActive : false;
		}

		private bool HasStunStatus()
		{
			if(m_stunStatus == null)
			{
				m_stunStatus = GetComponent<StunStatus> ();
			}

			return m_stunStatus != null ? m_stunStatus.IsActive : false;
		}

		public void OnRemoveEffect()
		{
			if(m_isActive)
			{
				m_isActive = false;
				m_isSuspended = false;
				if(m_effectHandler != null)
				{
					m_effectHandler.OnKnockDownEnd ();
				}
			}
		}

		public void OnSuspendEffect()
		{
			if(m_isActive)
			{
				m_isSuspended = true;
			}
		}

		public void OnResumeEffect()
		{
			m_isSuspended = false;
		}
	}
}

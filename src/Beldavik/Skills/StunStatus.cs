/*
 * Holds a timed stun on a character and coordinates it with the other status components on the
 * same object. Starting a stun ends any slow-down and suspends an active knock-down. Ending it
 * stops the particle effect, notifies the handler and resumes the knock-down. A frozen or dead
 * character cannot be stunned, and SlowDownStatus and KnockDownStatus in turn refuse to start
 * during a stun.
 */
namespace Beldavik.Skills
{
	using UnityEngine;

	public class StunStatus : MonoBehaviour
	{
		private PooledParticleEffect m_particleEffect;
		private FreezeStatus	m_freezeStatus;
		private SlowDownStatus	m_slowDownStatus;
		private KnockDownStatus	m_knockDownStatus;
		private Character		m_character;
		private IStatusEffectHandler m_effectHandler;
		private float			m_duration;
		private float			m_startTime;
		private bool			m_isActive;

		public bool IsActive
		{
			get { return m_isActive; }
		}

		private void Awake ()
		{
			m_character = GetComponent<Character>();
			m_effectHandler = GetComponent<IStatusEffectHandler> ();
			m_freezeStatus = GetComponent<FreezeStatus> ();
			m_slowDownStatus = GetComponent<SlowDownStatus> ();
			m_knockDownStatus = GetComponent<KnockDownStatus> ();

			if(m_character != null)
			{
				m_character.HealthDepleted += HandleCharacterDead;
			}
		}

		private void OnDestroy ()
		{
			if(m_particleEffect != null)
			{
				m_particleEffect.Stop ();
				m_particleEffect = null;
			}
		}
		

		private void HandleCharacterDead (Character character)
		{
			OnRemoveEffect ();
		}

		private void Update ()
		{
			if(m_isActive && TimeManager.time > m_startTime + m_duration)
			{		
				OnRemoveEffect ();
			}
		}

		public void OnApplyEffect(Character attacker, CombatVisualEffect stunEffect, float duration)
		{
			// Clearing the previous stun first also resumes a suspended knock-down. The new stun
			// suspends it again below if it begins.
			OnRemoveEffect();
			if(m_effectHandler == null || m_character.Health <= 0 || HasFreezeStatus ())
			{
				return;
			}

			if(m_effectHandler.OnStunBegin (attacker))
			{
				// These calls run only after the handler accepts the stun, so a refused stun
				// leaves slow-down and knock-down untouched.
				RemoveSlowDownStatus ();
				SuspendKnockDownStatus ();

				if(stunEffect != null)
				{
					m_particleEffect = stunEffect.Play (transform, true);
					if(m_particleEffect != null)
					{
						// The particles get one second beyond the stun, but OnRemoveEffect stops
						// them as soon as the stun ends.
						m_particleEffect.Duration = duration + 1;
						m_particleEffect.Play ();	
					}
				}
				

				m_duration = duration;
				m_startTime = TimeManager.time;
				m_isActive = true;
			}
		}

		public void OnRemoveEffect()
		{
			if(m_isActive)
			{
				m_isActive = false;
				
				if(m_particleEffect != null)
				{
					m_particleEffect.Stop ();
					m_particleEffect = null;
				}
				if(m_effectHandler != null)
				{
					m_effectHandler.OnStunEnd ();
				}
				
				// Without this call, a knock-down suspended by the stun could never time out,
				// since KnockDownStatus only removes itself when it is not suspended.
				ResumeKnockDownStatus ();
			}
		}

		private bool HasFreezeStatus()
		{
			if(m_freezeStatus == null)
			{
				m_freezeStatus = GetComponent<FreezeStatus> ();
			}
			return m_freezeStatus != null ? m_freezeStatus.IsActive : false;
		}

		private void RemoveSlowDownStatus()
		{
			if(m_slowDownStatus == null)
			{
				m_slowDownStatus = GetComponent<SlowDownStatus> ();
			}
			if(m_slowDownStatus != null && m_slowDownStatus.IsActive)
			{
				m_slowDownStatus.OnRemoveEffect ();
			}
		}
		
		private void SuspendKnockDownStatus()
		{
			if(m_knockDownStatus == null)
			{
				m_knockDownStatus = GetComponent<KnockDownStatus> ();
			}
			if(m_knockDownStatus != null && m_knockDownStatus.IsActive)
			{
				m_knockDownStatus.OnSuspendEffect ();
			}
		}

		private void ResumeKnockDownStatus()
		{
			if(m_knockDownStatus == null)
			{
				m_knockDownStatus = GetComponent<KnockDownStatus> ();
			}
			if(m_knockDownStatus != null && m_knockDownStatus.IsActive)
			{
				m_knockDownStatus.OnResumeEffect ();
			}
		}
	}
}

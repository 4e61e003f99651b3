/*
 * Holds a timed slow-down on a character. OnApplyEffect ends any current slow, then asks the
 * IStatusEffectHandler to begin one with the given percentage, unless the character is dead,
 * frozen or stunned. It also records the start time and duration. Update ends the slow once
 * TimeManager.time passes start plus duration, and death ends it as well.
 */
namespace Beldavik.Skills
{
	using UnityEngine;

	public class SlowDownStatus : MonoBehaviour
	{
		private FreezeStatus	m_freezeStatus;
		private StunStatus		m_stunStatus;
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
			m_stunStatus = GetComponent<StunStatus> ();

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
			if(m_isActive && TimeManager.time > m_startTime + m_duration)
			{		
				OnRemoveEffect ();
			}
		}

		public void OnApplyEffect(Character attacker, float duration, int percentage)
		{
			// Reapplying therefore calls OnSlowDownEnd before OnSlowDownBegin, and the new start
			// time and duration replace the old ones.
			OnRemoveEffect();
			if(m_effectHandler == null || m_character.Health <= 0 || HasFreezeStatus () || HasStunStatus ())
			{
				return;
			}

			// If the handler refuses, the effect stays inactive and no timing is recorded.
			if(m_effectHandler.OnSlowDownBegin (attacker, percentage))
			{
				m_duration = duration;
				m_startTime = TimeManager.time;
				m_isActive = true;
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
				if(m_effectHandler != null)
				{
					m_effectHandler.OnSlowDownEnd ();
				}
			}
		}
	}
}

/*
 * Applies damage over time to a character. OnApplyEffect clears any running poison, plays an
 * optional particle effect and starts a coroutine that deals one damage tick per second. The tick
 * loop, OnRemoveEffect and death all stop the particles. m_isActive is true while that coroutine
 * is running.
 */
namespace Beldavik.Skills
{
	using UnityEngine;
	using System.Collections;
	using RAIN.Core;

	public class PoisonStatus : MonoBehaviour
	{
		private PooledParticleEffect m_particleEffect;
		private Character			m_character;
		private bool			m_isActive;

		public bool IsActive
		{
			get { return m_isActive; }
		}
		private void Awake ()
		{
			m_character = GetComponent<Character>();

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

		public void OnApplyEffect(Character enemyCharacter, Character playerCharacter, int damagePerSecond, float duration, CombatVisualEffect poisonEffect)
		{
			// Any previous poison is stopped first, so a new application replaces it instead of
			// running beside it.
			OnRemoveEffect ();
			if(m_character.Health <= 0)
			{
				return;
			}
			if(damagePerSecond <= 0)
			{
				Debug.LogWarning ("Poison damage is ZERO! Aborting.");
				return;
			}
				
			if(poisonEffect != null)
			{
				m_particleEffect = poisonEffect.Play (transform, true);
				if(m_particleEffect != null)
				{
					m_particleEffect.Duration = duration + 1;
					m_particleEffect.Play ();	
				}
			}


			StartCoroutine (ApplyPoison (enemyCharacter, playerCharacter, damagePerSecond, duration));
		}

		public void OnRemoveEffect()
		{
			if(m_isActive)
			{
				StopAllCoroutines ();
				m_isActive = false;
				if(m_particleEffect != null)
				{
					m_particleEffect.Stop ();
					m_particleEffect = null;
				}
			}
		}

		private IEnumerator ApplyPoison(Character enemyCharacter, Character playerCharacter, int damagePerSecond, float duration)
		{
			// Whole seconds are counted against a float duration, which rounds the tick count up.
			// Duration 2.5 gives ticks at elapsed 0, 1 and 2, three in all.
			int elapsedTime = 0;
			m_isActive = true;
			while(enemyCharacter != null && enemyCharacter.Health > 0 && elapsedTime < duration)
			{
				int damageDone = 0;
				RPGUtils.CalculateStatusEffectDamage (enemyCharacter, playerCharacter, StatusEffect.Poisoned, damagePerSecond, out damageDone);
				DamagePopupManager.Show (enemyCharacter.transform, damageDone, (int)DamagePopup.DamagePopupStyle.Poison);
				// The first tick lands at once. Later ticks follow at one-second intervals until
				// the target dies, is destroyed or the time runs out.
				yield return new WaitForSeconds (1);
				elapsedTime++;
			}
			m_isActive = false;
			if(m_particleEffect != null)
			{
				m_particleEffect.Stop ();
				m_particleEffect = null;
			}
		}
	}
}

/*
 * Spawns and despawns a fixed set of AI characters around this object as the player crosses sphere
 * triggers, and remembers each character's health, respawn cooldown and optional pose between
 * visits and across saves. Start builds three child triggers: entering the spawn sphere calls
 * SpawnCharacters, leaving the despawn sphere calls DespawnCharacters, and the combat sphere
 * switches the characters' hitboxes on and off. m_entries and m_characters share one index, so
 * slot i of m_characters is the live instance for entry i or null. m_isSpawned decides which
 * trigger handlers act and whether health regenerates. Save and Load copy the per-entry state to
 * and from a DynamicCharacterSpawnSaveData.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using RAIN.Core;

using Beldavik.Saving;

public class DynamicCharacterSpawn : MonoBehaviour, ISavableComponent
{
	public enum SpawnMode { Random, Fixed }
	public enum IdleMode { Static, Patrol, Wander }
	public enum RespawnMode { Never, AtInterval, EveryTime }

	[System.Serializable]
	public class SpawnEntry
	{
		public GameObject template;
		public RespawnMode respawnMode;
		public float respawnTime;
		public SpawnMode spawnMode;
		public Transform spawnPoint;
		public float spawnRadius;
		public IdleMode idleMode;
		public string patrolPath;
		public float wanderRadius;
        public bool canRegenerateHealth;
		public bool savePosition;

		// Runtime data
		public int healthRegenRate { get; set; }
		public int maxHealth { get; set; }
		public int health { get; set; }
		public float cooldown { get; set; }
		/// <summary>
		/// Health as a 0..1 fraction of maxHealth. It carries health between visits: regeneration
		/// while despawned raises this value, and SpawnCharacters turns it back into whole health
		/// points.
		/// </summary>
		public float normalizedHealth { get; set; }
		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; }
		/// <summary>
		/// When true, SpawnCharacter puts the character at position and rotation and ignores
		/// spawnMode and spawnPoint.
		/// </summary>
		public bool isPositionSaved { get; set; }
	}

	public const int MAX_ENTRIES = 32;

	const int TRIGGER_LAYER = 20;

	[SerializeField]
	float m_combatRadius;
	[SerializeField]
	float m_spawnRadius;
	[SerializeField]
	float m_despawnRadius;
	[SerializeField]
	SpawnEntry[] m_entries;
	/// <summary>
	/// Sized in Awake to match m_entries. A slot becomes null on despawn or death, and
	/// SpawnCharactersAsync only fills null slots.
	/// </summary>
	Character[] m_characters;
	/// <summary>
	/// True from SpawnCharacters until DespawnCharacters. While true, regeneration stops, the spawn
	/// trigger does nothing, and the despawn and combat triggers act.
	/// </summary>
	bool m_isSpawned;

	void Awake()
	{
		m_characters = new Character[m_entries.Length];
		Utility.Populate(m_characters, null);

		m_isSpawned = false;

		for (int i = 0; i < m_entries.Length; ++i)
		{
			// The template must have a Character component, because its stats set the entry's
			// regen rate and max health, and every entry starts at full health with no cooldown.
			var character = m_entries[i].template.GetComponent<Character>();
			
			m_entries[i].healthRegenRate = character.Stats.HealthRegenRate;
			m_entries[i].maxHealth = character.Stats.MaxHealth;
			m_entries[i].health = m_entries[i].maxHealth;
			m_entries[i].cooldown = 0.0f;
			m_entries[i].normalizedHealth = 1.0f;
		}
	}

	void Start()
	{
		CreateSpawnTrigger();
		CreateDespawnTrigger();
		CreateCombatTrigger();
	}

	void Update()
	{
		for (int i = 0; i < m_entries.Length; ++i)
		{
			// The cooldown counts down whether or not the characters are spawned, so an AtInterval
			// entry can come back on a later visit once respawnTime has passed.
			if (m_entries[i].cooldown > 0.0f)
				m_entries[i].cooldown -= Time.deltaTime;

			if ((!m_isSpawned) && m_entries[i].canRegenerateHealth && (m_entries[i].health > 0))
			{
				// This raises only normalizedHealth, and health is rebuilt from it at the next
				// spawn. With regen rate 5, max health 100 and a 0.02 s frame, each frame adds
				// 5*0.02/100 = 0.001. Dead entries (health 0) do not regenerate.
				m_entries[i].normalizedHealth = Mathf.Clamp01(m_entries[i].normalizedHealth + m_entries[i].healthRegenRate * TimeManager.deltaTime / (float)m_entries[i].maxHealth);
			}
		}
	}

	void SpawnCharacters()
	{
						for (int i = 0; i < m_entries.Length; ++i)
						{
								if (m_characters[i] != null)
										continue;

								// A dead entry stays at 0, and so is skipped by
								// SpawnCharactersAsync, unless its respawn mode brings it back.
								// EveryTime restores it on every visit, AtInterval restores it
								// only after the cooldown has run out, and Never leaves it dead.
								if (m_entries[i].health == 0)
								{
										if (m_entries[i].respawnMode == RespawnMode.EveryTime)
												m_entries[i].health = m_entries[i].maxHealth;
                    else if ((m_entries[i].respawnMode == RespawnMode.AtInterval) 
                        && (m_entries[i].cooldown <= 0.0f))
												m_entries[i].health = m_entries[i].maxHealth;
								}
								else
										m_entries[i].health = (int)(m_entries[i].normalizedHealth * m_entries[i].maxHealth);
						}

						// The instances are made in a coroutine, but the flag is set at once, so a
						// second trigger entry in the same frame cannot start a second round.
						StartCoroutine(SpawnCharactersAsync());

						m_isSpawned = true;
	}

	System.Collections.IEnumerator SpawnCharactersAsync()
	{
		for (int i = 0; i < m_entries.Length; ++i)
						if ((m_characters[i] == null) && (m_entries[i].health > 0))
						{
								m_characters[i] = SpawnCharacter(m_entries[i]);
								// One character per frame spreads the instantiation cost across
								// several frames.
								yield return null;
						}
	}

	Character SpawnCharacter(SpawnEntry entry)
	{
						var spawnedCharacter = GameObject.Instantiate(entry.template);

						var character = spawnedCharacter.GetComponent<Character>();
						var aiRig = spawnedCharacter.GetComponentInChildren<AIRig>();

						var disolveBodyOnCharacterDeath = spawnedCharacter.GetComponent<DisolveBodyOnCharacterDeath>();

						// Without its own spawn point, an entry spawns around the spawner's
						// transform.
						var spawnPoint = (entry.spawnPoint != null) ? entry.spawnPoint : transform;

						// Place the character
						spawnedCharacter.transform.parent = gameObject.transform.root;

						if (disolveBodyOnCharacterDeath != null)
								disolveBodyOnCharacterDeath.destroyMode = DisolveBodyOnCharacterDeath.DestroyMode.Destroy;

						if (entry.isPositionSaved)
						{
								spawnedCharacter.transform.position = entry.position;
								spawnedCharacter.transform.rotation = entry.rotation;
						}
						else if (entry.spawnMode == SpawnMode.Random)
						{
								Vector3 rand = UnityEngine.Random.insideUnitSphere;
								rand.y = 0.0f;

								// The sphere sample with y zeroed gives a horizontal direction,
								// which is scaled by spawnRadius times a random value in 0..1.
								// With spawnRadius 10 and a value of 0.3, the character lands 3
								// units from the spawn point on the ground plane.
								spawnedCharacter.transform.position = spawnPoint.position + rand.normalized * (entry.spawnRadius * UnityEngine.Random.value);
								spawnedCharacter.transform.rotation = Quaternion.FromToRotation(spawnPoint.forward, rand);
						}
						else
						{
								spawnedCharacter.transform.position = spawnPoint.position;
								spawnedCharacter.transform.rotation = spawnPoint.rotation;
						}

						// Set up the character parameters
						character.Health = entry.health;
						// HandleCharacterDead removes itself from this event, so each instance
						// reports its death once.
						character.HealthDepleted += HandleCharacterDead;

						// Setup the AI
						switch (entry.idleMode)
						{
						case IdleMode.Patrol:
								aiRig.AI.WorkingMemory.SetItem<bool>("canPatrol", true);
								aiRig.AI.WorkingMemory.SetItem<bool>("canWander", false);
								break;

						case IdleMode.Wander:
								aiRig.AI.WorkingMemory.SetItem<bool>("canPatrol", false);
								aiRig.AI.WorkingMemory.SetItem<bool>("canWander", true);
								break;

						case IdleMode.Static:
								aiRig.AI.WorkingMemory.SetItem<bool>("canPatrol", false);
								aiRig.AI.WorkingMemory.SetItem<bool>("canWander", false);
								break;
						}

						// These working-memory values are the AI's inputs. The wander anchor is
						// the spawner itself, and the follow limit is the combat radius.
						aiRig.AI.WorkingMemory.SetItem<string>("patrolPath", entry.patrolPath);
						aiRig.AI.WorkingMemory.SetItem<float>("wanderRadius", entry.wanderRadius);
						aiRig.AI.WorkingMemory.SetItem<Transform>("wanderAnchor", this.transform);
						aiRig.AI.WorkingMemory.SetItem<float>("maxFollowDistance", m_combatRadius);
						// This is recorded after placement, so it holds the position the character
						// actually spawned at, including a restored saved pose.
						aiRig.AI.WorkingMemory.SetItem<Vector3>("startPosition", spawnedCharacter.transform.position);
						aiRig.AI.WorkingMemory.SetItem<Quaternion>("startRotation", spawnedCharacter.transform.rotation);

						return character;
	}

	void DespawnCharacters()
	{
		// Stops a spawning coroutine that is still running, so no more characters appear after the
		// despawn.
		StopAllCoroutines();

		for (int i = 0; i < m_characters.Length; ++i)
		{
			if (m_characters[i] != null)
			{
				m_entries[i].health = m_characters[i].Health;
				// The health is stored both as points and as a fraction. Regeneration then works
				// on the fraction until the next spawn.
				m_entries[i].normalizedHealth = (float)m_entries[i].health / (float)m_entries[i].maxHealth;
				
				if (m_entries[i].savePosition)
				{
					m_entries[i].position = m_characters[i].transform.position;
					m_entries[i].rotation = m_characters[i].transform.rotation;
					m_entries[i].isPositionSaved = true;
				}
				else
				{
					m_entries[i].isPositionSaved = false;
				}

				GameObject.Destroy(m_characters[i].gameObject);
				m_characters[i] = null;
			}
			else
			{
				// An empty slot at despawn belongs to a character that died or was never spawned,
				// so the entry is recorded as dead.
				m_entries[i].health = 0;
				m_entries[i].normalizedHealth = 0.0f;
				m_entries[i].isPositionSaved = false;
			}
		}

		m_isSpawned = false;
	}

	void CreateSpawnTrigger()
	{
		var go = new GameObject("spawn_trigger");
		var sc = go.AddComponent<SphereCollider>();
		var eventTrigger = go.AddComponent<RedirectTriggerEvent>();

		go.layer = TRIGGER_LAYER;

		go.transform.SetParent(transform, false);
		sc.radius = m_spawnRadius;
		sc.isTrigger = true;

		eventTrigger.Enter += OnSpawnTriggerEnter;
	}

	void CreateCombatTrigger()
	{
		var go = new GameObject("combat_trigger");
		var sc = go.AddComponent<SphereCollider>();
		var eventTrigger = go.AddComponent<RedirectTriggerEvent>();

		go.layer = TRIGGER_LAYER;

		go.transform.SetParent(transform, false);
		sc.radius = m_combatRadius;
		sc.isTrigger = true;

		eventTrigger.Enter += OnCombatTriggerEnter;
		eventTrigger.Exit += OnCombatTriggerExit;
	}

	void CreateDespawnTrigger()
	{
		var go = new GameObject("despawn_trigger");
		var sc = go.AddComponent<SphereCollider>();
		var eventTrigger = go.AddComponent<RedirectTriggerEvent>();

		go.layer = TRIGGER_LAYER;

		go.transform.SetParent(transform, false);
		// The despawn sphere is never smaller than the spawn sphere. With spawn radius 30 and
		// despawn radius 20, both are 30, so the player cannot leave the despawn sphere while
		// still inside the spawn sphere.
		sc.radius = Math.Max(m_spawnRadius, m_despawnRadius);
		sc.isTrigger = true;

		eventTrigger.Exit += OnDespawnTriggerExit;
	}

	void OnSpawnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			if (!m_isSpawned)
			{
				// Spawn the characters
				SpawnCharacters();
			}
		}
	}

	void OnDespawnTriggerExit(Collider other)
	{
		if (other.tag == "Player")
		{
			if (m_isSpawned)
			{
				DespawnCharacters();
				other.GetComponent<PlayerCombatController>().ClearEnemies();
			}
		}
	}

	void OnCombatTriggerEnter(Collider other)
	{
			if (other.tag == "Player")
			{
					if (m_isSpawned)
					{
							foreach (var c in m_characters)
							{
									if (c != null)
									{
											// Hitboxes are looked up on each entry and exit rather
											// than cached, because the characters are created and
											// destroyed on every visit.
											var hitboxes = c.GetComponentsInChildren<CharacterHitbox>();

											foreach (var hitbox in hitboxes)
													hitbox.SetActive(true);
									}
							}
					}
			}
	}

	void OnCombatTriggerExit(Collider other)
	{
			if (other.tag == "Player")
			{
					if (m_isSpawned)
					{
							foreach (var c in m_characters)
							{
									if (c != null)
									{
											var hitboxes = c.GetComponentsInChildren<CharacterHitbox>();

											foreach (var hitbox in hitboxes)
													hitbox.SetActive(false);
									}
							}
					}
			}
	}

	void HandleCharacterDead(Character character)
	{
		character.HealthDepleted -= HandleCharacterDead;

		for (int i = 0; i < m_characters.Length; ++i)
		{
			// The instance is matched by reference. Its slot is cleared and the respawn cooldown
			// starts at respawnTime.
			if (m_characters[i] != null && (m_characters[i] == character))
			{
				m_characters[i] = null;

				m_entries[i].health = 0;
				m_entries[i].normalizedHealth = 0.0f;
				m_entries[i].cooldown = m_entries[i].respawnTime;
			}
		}
	}

	#region ISavableComponent implementation
	public ComponentStorage Save(SavePass savePass)
	{
		var saveData = new DynamicCharacterSpawnSaveData();
		
		saveData.savePass = savePass;
		saveData.health = new int[m_entries.Length];
		saveData.cooldown = new float[m_entries.Length];
		saveData.normalizedHealth = new float[m_entries.Length];
		saveData.position = new Vector3[m_entries.Length];
		saveData.rotation = new Quaternion[m_entries.Length];
		saveData.isSpawned = new bool[m_entries.Length];
		saveData.isPositionSaved = new bool[m_entries.Length];
		
		for (int i = 0; i < m_entries.Length; ++i)
		{
			// A live character's current health and pose are always written and marked as saved,
			// even when its entry's savePosition is false, so Load can bring it back where it
			// stood.
			if (m_characters[i] != null)
			{
				saveData.health[i] = m_characters[i].Health;
				saveData.normalizedHealth[i] = (float)m_characters[i].Health / (float)m_entries[i].maxHealth;
				
				// SAVE THE POSITION OF EVERY CHARACTER
				saveData.position[i] = m_characters[i].transform.position;
				saveData.rotation[i] = m_characters[i].transform.rotation;
				saveData.isSpawned[i] = true;
				saveData.isPositionSaved[i] = true;
			}
			else
			{
				saveData.health[i] = m_entries[i].health;
				saveData.normalizedHealth[i] = m_entries[i].normalizedHealth;
				saveData.isSpawned[i] = false;
				saveData.isPositionSaved[i] = m_entries[i].isPositionSaved;
				
				// The position and rotation stay at default values unless a pose was stored.
				if (m_entries[i].isPositionSaved)
				{
					saveData.position[i] = m_entries[i].position;
					saveData.rotation[i] = m_entries[i].rotation;
				}
			}
			
			saveData.cooldown[i] = m_entries[i].cooldown;
		}

		return saveData;
	}
	
	public void Load (ComponentStorage storage)
	{
		var saveData = storage as DynamicCharacterSpawnSaveData;
		
		for (int i = 0; i < m_entries.Length; ++i)
		{
			// Each field falls back on its own when the stored array is shorter than m_entries:
			// full health, no cooldown, health-derived fraction, origin pose and no saved
			// position.
			m_entries[i].health = ((i < saveData.health.Length)) ? saveData.health[i] : m_entries[i].maxHealth;
			m_entries[i].cooldown = ((i < saveData.cooldown.Length)) ? saveData.cooldown[i] : 0.0f;
			m_entries[i].normalizedHealth = ((i < saveData.normalizedHealth.Length)) ? saveData.normalizedHealth[i] : ((float)m_entries[i].health / (float)m_entries[i].maxHealth);
			m_entries[i].position = ((i < saveData.position.Length)) ? saveData.position[i] : Vector3.zero;
			m_entries[i].rotation = ((i < saveData.rotation.Length)) ? saveData.rotation[i] : Quaternion.identity;
			m_entries[i].isPositionSaved = ((i < saveData.isPositionSaved.Length)) ? saveData.isPositionSaved[i] : false;

			// Characters that were alive when saved are spawned at once through SpawnCharacter,
			// without the one-per-frame coroutine.
			if (i < saveData.isSpawned.Length && (saveData.isSpawned[i]))
				m_characters[i] = SpawnCharacter(m_entries[i]);
		}
	}
	#endregion
}

/*
 * Loads a horse prefab from Resources, places it near the player when summoned, and records or
 * restores its pose through the save system. Each SummonHorseInternal overload first calls
 * LoadHorseInternal to replace the horse when none is loaded or a different resource path is asked
 * for. It then either tells an active horse to follow the player or spawns it. The overloads
 * differ in where the horse appears: behind the player via a coroutine, at a given pose, or at a
 * saved pose. Despawned and Destroyed handlers clear the cached horse and path, so the next summon
 * reloads the prefab.
 */
using System.Collections.Generic;
using RAIN.Navigation;
using UnityEngine;
using Beldavik.Saving;
using Beldavik.SceneManagement;

/// <summary>
/// Scene singleton that owns the one loaded horse. Static members use m_instance without a null
/// check, so a manager must exist before they are called. It saves and restores the horse with
/// the save system while enabled.
/// </summary>
public class HorseManager : MonoBehaviour, ISaveDataCollector
{
	/// <summary>
	/// Both SummonHorse entry points check this and return null when it is false, leaving the
	/// loaded horse untouched; the static constructor starts it at true.
	/// </summary>
	public static bool AllowHorseSummoning { get; set; }

    [SerializeField]    float m_spawnDistance;
    [SerializeField]    float m_respawnDistance;
    [SerializeField]    float m_spawnRadius;

    HorseController					m_loadedHorse;
    string							m_loadHorseResourcePath;
    static HorseManager	            m_instance;

	static HorseManager()
	{
		AllowHorseSummoning = true;
	}
	
	public static HorseController LoadedHorse	{ 
		get { return m_instance.m_loadedHorse; } 
	}
	public static string LoadedHorseResourcePath { 
		get { return m_instance.m_loadHorseResourcePath; } 
	}

    private void Awake()
    {
        // A duplicate manager destroys only its own component, not its GameObject, and the first
        // instance stays in charge.
        if(m_instance == null)
        {
            m_instance = this;
			m_loadedHorse = null;
			m_loadHorseResourcePath = null;
        }
        else
            Destroy(this);
    }

    private void OnDestroy()
    {
        // This guard keeps a destroyed duplicate from clearing the live instance.
        if(m_instance == this)
            m_instance = null;
    }

    private void OnEnable()
    {
        SaveSystem.Register(this);
    }

    private void OnDisable()
    {
        SaveSystem.Unregister(this);
    }

    private void Start()
    {
        // This runs after Awake has set m_instance. If saved horse data names the active scene,
        // Restore respawns the horse at the saved pose.
        SaveSystem.RestoreData(this);
    }

    public void Collect(SaveState saveState, SavePass savePass)
    {
        SaveInternal(saveState);
    }

    public void Restore(SaveState saveState)
    {
        LoadInternal(saveState);
    }

    private HorseController SummonHorseInternal(string prefabPath)
    {
        if(m_loadedHorse == null || prefabPath != m_loadHorseResourcePath)
        {
            // Stopping coroutines cancels any pending SpawnBehindPlayer that still targets the
            // horse about to be replaced.
            StopAllCoroutines();
			LoadHorseInternal(prefabPath);
        }

        if(m_loadedHorse != null)
        {
            // An active horse closer than m_respawnDistance just starts following. A far or
            // inactive horse is respawned behind the player instead.
            if (m_loadedHorse.IsActive && GetDistanceToPlayer(m_loadedHorse) < m_respawnDistance)
                m_loadedHorse.OnFollowPlayer();
            else
                StartCoroutine(SpawnBehindPlayer(m_loadedHorse));
        }

        return m_loadedHorse;
    }

    private HorseController SummonHorseInternal(string prefabPath, Vector3 position, Quaternion rotation, bool followPlayer = true)
    {
        if (m_loadedHorse == null || prefabPath != m_loadHorseResourcePath)
        {
            StopAllCoroutines();
            LoadHorseInternal(prefabPath);
        }

        if (m_loadedHorse != null)
        {
            // The pose and followPlayer are used only when the horse is not already active.
            if (m_loadedHorse.IsActive)
                m_loadedHorse.OnFollowPlayer();
            else
                m_loadedHorse.OnSpawn(position, rotation, followPlayer);
        }

        return m_loadedHorse;
    }

	private HorseController SummonHorseInternal(HorseSaveData saveData)
	{
		if (m_loadedHorse == null || saveData.resourcePath != m_loadHorseResourcePath)
		{
			StopAllCoroutines();
			LoadHorseInternal(saveData.resourcePath);
		}

		if (m_loadedHorse != null)
		{
			// A restored horse spawns at the saved pose without following, and its swim state is
			// reapplied afterwards when one was saved.
			m_loadedHorse.OnSpawn(saveData.position, saveData.rotation, false);

			if (saveData.swimmingSaveData != null)
			{
				m_loadedHorse.OnRestoreSwimState(saveData.swimmingSaveData);
			}
		}

		return m_loadedHorse;
	}

    private System.Collections.IEnumerator SpawnBehindPlayer(HorseController horse)
    {
        var playerController = PlayerController.GetInstance();
        var cameraTransform = playerController.Camera.transform;

        Vector3 spawnPosition = Vector3.zero;
        bool foundSpawnPoint = false;
        // When no navigation graph is loaded, the navmesh pass is skipped entirely.
        bool navMeshExists = NavigationManager.Instance.NavigationGraphs.Count > 0;
        Vector3 playerPosition = playerController.transform.position;
        Vector3 cameraPosition = cameraTransform.position;
        cameraPosition.y = playerPosition.y;
        // Flattening the camera to the player's height makes this a horizontal camera-to-player
        // direction. The search centre sits m_spawnDistance + m_spawnRadius behind the camera
        // along it, so values 10 and 3 put it 13 units back.
        Vector3 cameraForward = playerPosition - cameraPosition;
        Vector3 spawnOffset = cameraPosition - cameraForward.normalized * (m_spawnDistance + m_spawnRadius);

        int tryCount = 0;
        RaycastHit hitInfo;
        while (tryCount < horse.MaxSpawnTryCount && !foundSpawnPoint && navMeshExists)
        {
            // Each try picks a random point within m_spawnRadius of the centre, lifts it to one
            // unit above the flattened camera height and casts straight down for ground.
            spawnPosition = spawnOffset + Random.insideUnitSphere * m_spawnRadius;
            spawnPosition.y = cameraPosition.y + 1.0f;
            if (Physics.Raycast(spawnPosition, Vector3.down, out hitInfo))
            {
                spawnPosition = hitInfo.point;
                // A ground hit counts only if it lies on a standard graph matching the horse
                // navigator's graph tags.
                foundSpawnPoint = IsSpawnPointOnNavmesh(horse, spawnPosition);
            }
            tryCount++;
        }

        if (!foundSpawnPoint)
        {
            // After a two-frame wait, the fallback pass accepts any spot whose box is clear of
            // colliders on the spawn mask, whether or not it is on the navmesh.
            yield return null;
            yield return null;

            tryCount = 0;
            while (tryCount < horse.MaxSpawnTryCount && !foundSpawnPoint)
            {
                spawnPosition = spawnOffset + Random.insideUnitSphere * m_spawnRadius;
                spawnPosition.y = cameraPosition.y + 1.0f;
                if (Physics.Raycast(spawnPosition, Vector3.down, out hitInfo))
                {
                    spawnPosition = hitInfo.point;
                    foundSpawnPoint = IsSpawnPointInEmptyArea(horse, spawnPosition);
                }
                tryCount++;
            }
        }

        // If both passes fail, the horse is not spawned and only a warning is logged.
        if (foundSpawnPoint)
            horse.OnSpawn(spawnPosition, true);
        else
            Debug.LogWarning("Failed to find a valid spawn location for the horse");
    }

    private float GetDistanceToPlayer(HorseController horse)
    {
        var playerController = PlayerController.GetInstance();

        Vector3 playerPos = playerController.transform.position;
        Vector3 horsePos = horse.RootTransform.position;

        return Vector3.Distance(playerPos, horsePos);
    }

    private bool IsSpawnPointOnNavmesh(HorseController horse, Vector3 spawnPosition)
    {
        var navMgr = NavigationManager.Instance;
        var graphs = navMgr.GraphForPoint(spawnPosition, horse.AIRig.AI.Motor.MaxHeightOffset, NavigationManager.GraphType.Standard, ((BasicNavigator)horse.AIRig.AI.Navigator).GraphTags);
        return graphs.Count > 0;
    }

    private bool IsSpawnPointInEmptyArea(HorseController horse, Vector3 spawnPosition)
    {
        // The cast requires StaticCollider to be a BoxCollider. Its local centre is rotated by the
        // collider's current orientation and offset from the ground point, and half its size gives
        // the half-extents; triggers are ignored.
        var horseCollider = (BoxCollider)horse.StaticCollider;
        Quaternion orientation = horseCollider.transform.rotation;
        Vector3 center = spawnPosition + orientation * horseCollider.center;
        Vector3 halfExtents = horseCollider.size * 0.5f;
        return !Physics.CheckBox(center, halfExtents, orientation, horse.SpawnCollisionMask, QueryTriggerInteraction.Ignore);
    }

    private void LoadHorseInternal(string prefabPath)
    {
        // The previous horse is told to destroy itself before the new prefab loads, so at most one
        // horse is kept.
        if(m_loadedHorse != null)
            m_loadedHorse.OnDestroySelf();

        var prefab = Resources.Load<GameObject>(prefabPath);
        if(prefab != null)
        {
            var instance = Instantiate(prefab);
            instance.transform.position = Vector3.zero;
            instance.transform.rotation = Quaternion.identity;

            m_loadedHorse = instance.GetComponentInChildren<HorseController>();
			m_loadHorseResourcePath = prefabPath;

			// A new instance starts despawned at the origin, and the caller's summon then spawns
			// it where needed.
			m_loadedHorse.OnDespawn(false);
			// Both handlers compare against the current m_loadedHorse, so a late event from a
			// replaced horse cannot clear the new one.
			m_loadedHorse.Despawned	+= (HorseController hc) => { if(hc == m_loadedHorse)	{ m_loadedHorse = null; m_loadHorseResourcePath = null; } };
			m_loadedHorse.Destroyed	+= (HorseController hc) => { if(hc == m_loadedHorse)	{ m_loadedHorse = null; m_loadHorseResourcePath = null; } };
        }
    }

	private void SaveInternal(SaveState saveState)
	{
		// Only an active horse is written. Otherwise saveState.horseSaveData is left as it was.
		if(m_loadedHorse != null && m_loadedHorse.IsActive)
		{
			HorseSaveData data	= new HorseSaveData();
			data.resourcePath	= m_loadHorseResourcePath;
			data.position		= m_loadedHorse.RootTransform.position;
			data.rotation		= m_loadedHorse.RootTransform.rotation;
			data.sceneName		= SceneManager.ActiveSceneName;
			data.swimmingSaveData = m_loadedHorse.GetSwimmingSaveData();

			saveState.horseSaveData = data;
		}
	}

	private void LoadInternal(SaveState saveState)
	{
		// Data from another scene is kept for later. Matching data is consumed and cleared, so it
		// restores only once.
		if(saveState.horseSaveData != null && saveState.horseSaveData.sceneName == SceneManager.ActiveSceneName)
		{
			SummonHorseInternal(saveState.horseSaveData);
			saveState.horseSaveData = null;
		}
	}

	public static HorseController SummonHorse(string prefabPath)
    {
		if(AllowHorseSummoning)
			return m_instance.SummonHorseInternal(prefabPath);
		return null;
    }

	public static HorseController SummonHorse(string prefabPath, Vector3 position, Quaternion rotation)
	{
		if(AllowHorseSummoning)
			return m_instance.SummonHorseInternal(prefabPath, position, rotation);
		return null;
	}

	public static void CacheEquippedHorse(string prefabPath)
	{
		// If a different horse is loaded, the new prefab takes over at the old horse's pose
		// without following. If the same path is loaded, nothing happens. If none is loaded, the
		// prefab is only loaded and left despawned.
		if(LoadedHorse != null)
		{
			if(LoadedHorseResourcePath != prefabPath)
			{
				Vector3    spawnPosition    = m_instance.m_loadedHorse.RootTransform.position;
				Quaternion spawnRotation    = m_instance.m_loadedHorse.RootTransform.rotation;
				m_instance.SummonHorseInternal(prefabPath, spawnPosition, spawnRotation, false);
			}
		}
		else
		{
			m_instance.LoadHorseInternal(prefabPath);
		}
	}

	public static void Save(SaveState saveState)
	{
		m_instance.SaveInternal(saveState);
	}

	public static void Load(SaveState saveState)
	{
		m_instance.LoadInternal(saveState);
	}
}

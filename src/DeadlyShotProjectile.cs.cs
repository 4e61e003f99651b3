using UnityEngine;

/// <summary>
/// This script is in charge of calling the methods of AS_ActionPreset class,
/// that apply the action camera effects.
/// </summary>
public class DeadlyShotProjectile : MonoBehaviour, AS_IBullet
{
    [SerializeField]
    private float m_runningRaylength;

    [SerializeField]
    private float m_detectorRayLength;

    [SerializeField]
    private LayerMask m_detectMask;

    private AS_ActionPreset m_actionPreset;
    private PlayerCharacter m_playerCharacter;
	private SkillProjectileController m_projectileController;
    private int m_slowMotionChance;
    private bool m_hitEnemy;
    private bool m_hasBeenFired;


    #region Public propeties
    public int SlowMotionChance
    {
        get { return m_slowMotionChance; }
        set { m_slowMotionChance = value; }
    }
	#endregion
    #region Public methods
    public void OnRestored()
    {
        m_actionPreset = null;
        m_playerCharacter = null;
        m_projectileController = null;
        m_slowMotionChance = 0;
        m_hitEnemy = false;
        m_hasBeenFired = false;
    }

	public void OnExpired()
	{
		if (m_projectileController!= null)
		{
            m_projectileController.Collided -= OnBulletHit;
        }
        if (m_actionPreset != null)
        {
            m_actionPreset.OnBulletDestroy();
        }
	}

    public void OnFired()
    {
        // Rolls 1 to 100; with a chance of 100 it always triggers and with 0 it never does.
        int chanceToApply = Random.Range(0, 100) +1;
        if (chanceToApply <= m_slowMotionChance)
        {
            //Get the camera effects.
            AS_ActionCamera cameraController = AS_ActionCamera.GetInstance();
            //Get the player controller.
            PlayerController playerController = PlayerController.GetInstance();

            m_playerCharacter = playerController.Character;
			// The controller is only set when the roll passes, so OnExpired and GetBulletHiter
			// rely on this branch having run.
			m_projectileController = GetComponent<SkillProjectileController>();

            // Grab an action preset.
            if (cameraController != null)
            {
                m_actionPreset = cameraController.GetRandomActionPreset();

                if (m_actionPreset != null)
                {
                    m_actionPreset.Shoot(gameObject);
                }
            }

            m_hitEnemy = false;
            m_hasBeenFired = true;

            // Detect target for the first time the projectile is created.
            if (m_actionPreset != null)
            {
                // The first scan runs only when a preset was found; it is needed for FirstDetected
                // to reach the preset before flight.
                FirstDetectTarget();
            }

            // Check for collisions.
            m_projectileController.Collided += OnBulletHit;
        }
    }

    private void Update()
    {
        // Re-check for targets that we can hit until we hit an enemy.
        if (m_hasBeenFired && !m_hitEnemy && m_actionPreset != null)
        {
            // Scanning stops after the first valid enemy hit.
            RunningDetectTarget();
        }
    }
    #endregion

    #region Detection methods
    /// <summary>
    /// Detects targets during flight.
    /// </summary>
    private void RunningDetectTarget()
    {
        RaycastHit hit;
        // Only the nearest non-trigger hit within m_runningRaylength is checked, while
        // FirstDetectTarget checks every hit along the ray.
        if (Physics.Raycast(transform.position, transform.forward, out hit, m_runningRaylength, m_detectMask, QueryTriggerInteraction.Ignore))
        {
            AS_IBulletHiter hiter = GetBulletHiter(hit.collider.gameObject);
            if (hiter != null && hiter.Character != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, hiter.Character))
            {
                m_actionPreset.TargetDetected(this, hiter, hit.point);
            }
        }
    }

    /// <summary>
    /// Detects target the first time the projectile is created.
    /// </summary>
    private void FirstDetectTarget()
    {
        RaycastHit[] hits = Physics.RaycastAll(transform.position, transform.forward, m_detectorRayLength, m_detectMask, QueryTriggerInteraction.Ignore);

        foreach (RaycastHit hit in hits)
        {
            AS_IBulletHiter hiter = GetBulletHiter(hit.collider.gameObject);
            if (hiter != null && hiter.Character != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, hiter.Character))
            {
                m_actionPreset.FirstDetected(this, hiter, hit.point);
            }
        }
    }

    /// <summary>
    /// Return a hiter if the gameObject collided represents a specific character.
    /// </summary>
    private AS_IBulletHiter GetBulletHiter(GameObject other)
    {
        CharacterHitbox otherHitbox = other.GetComponent<CharacterHitbox>();
        // The shooter's own hitboxes are ignored; the hiter is taken from the hitbox root, not the
        // collider.
        if (otherHitbox != null && otherHitbox.Character != m_projectileController.Attacker)
        {
            return otherHitbox.Root.GetComponent<AS_IBulletHiter>();
        }
        return null;
    }
    #endregion

    #region Event methods

    /// <summary>
    /// Event called when a projectile hits with some enemy.
    /// </summary>
    void OnBulletHit(SkillProjectileController projectileStatus, GameObject other)
    {
        // Call the action preset running on the bullet.
        if (m_actionPreset != null)
        {
            // If the hiter is valid, call additional script methods.
            AS_IBulletHiter hiter = other.GetComponent<AS_IBulletHiter>();
            // Dead targets are ignored so the camera effect does not trigger on a corpse.
            if (hiter != null && hiter.Character != null && hiter.Character.Health > 0 && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, hiter.Character))
            {
                m_hitEnemy = true;
                m_actionPreset.TargetHit(this, hiter, transform.position);
            }
        }
    }
	#endregion

	#region AS_IBullet interface properties

	GameObject AS_IBullet.gameObject
	{
		get { return gameObject; }
	}

	Transform AS_IBullet.transform
	{
		get { return transform; }
	}
	#endregion
}

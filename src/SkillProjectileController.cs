/*
 * Moves a projectile each frame along a direction relative to its own rotation, and reports
 * trigger hits and expiry to listeners. The collider is off from Awake until OnFired. OnExpired
 * turns it off again and clears the attacker, so the same object can be fired again. A hit on a
 * character hitbox is reported only when an attacker is set and the hitbox belongs to someone
 * else. Any other collider is reported as it is.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class SkillProjectileController : MonoBehaviour, IProjectileController
{
    public delegate void CollisionDelegate(SkillProjectileController projectileController, GameObject other);

    public event CollisionDelegate Collided;
    public event UnityAction<SkillProjectileController> Expired;

    [SerializeField]
    [FormerlySerializedAs("relativeDirection")]
    private Vector3 m_direction;

    [SerializeField]
    [FormerlySerializedAs("speed")]
    private float m_speed;

    [Header("Events")]
    [SerializeField]
    private UnityEvent m_onCollided;

    private Character m_attacker;
    private Collider m_collider;

    public Character Attacker => m_attacker;

    void Awake()
    {
        m_collider = GetComponent<Collider>();
        m_collider.enabled = false;
    }

    private void Update()
    {
        // The direction is local, so Vector3.forward becomes the object's current facing. Speed is
        // units per second, scaled by TimeManager.deltaTime.
        transform.position += transform.rotation * m_direction * m_speed * TimeManager.deltaTime;
    }

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public void OnFired()
    {
        m_collider.enabled = true;
    }

    public void OnRestored()
    {
    }

    public void OnExpired()
    {
        m_collider.enabled = false;
        // The attacker is cleared before Expired is raised, so listeners already see no attacker.
        m_attacker = null;
        RaiseExpiredEvent();
    }

    public void OnTriggerEnter(Collider other)
    {
        var hitbox = other.GetComponent<CharacterHitbox>();
        GameObject collisionTarget = null;
        bool shouldRaiseCollisionEvent = false;
        if (hitbox != null)
        {
            // A hit on the attacker's own hitbox is ignored. With no attacker set, every hitbox
            // hit is dropped.
            if (m_attacker != null && hitbox.Root != m_attacker.gameObject)
            {
                shouldRaiseCollisionEvent = true;
                collisionTarget = hitbox.Root;
            }
        }
        else
        {
            shouldRaiseCollisionEvent = true;
            collisionTarget = other.gameObject;
        }

        if (shouldRaiseCollisionEvent)
        {
            RaiseCollidedEvent(collisionTarget);
        }
    }

    private void RaiseCollidedEvent(GameObject other)
    {
        if (Collided != null)
        {
            Collided.Invoke(this, other);
        }
        m_onCollided.Invoke();
    }

    private void RaiseExpiredEvent()
    {
        if (Expired != null) Expired.Invoke(this);
    }

    // https://docs.unity3d.com/ScriptReference/MonoBehaviour.Reset.html
    void Reset()
    {
        // These are the editor defaults: move along local forward at one unit per second.
        m_direction = Vector3.forward;
        m_speed = 1f;
    }
}

/*
 * When the character's health runs out, this switches it from animation to physics. It turns off
 * the animator, main collider and hitboxes, enables the ragdoll limbs, and gives the ragdoll root
 * an impulse pointing away from the last impact point. If the avatar is generated at runtime, the
 * ragdoll root and limbs are taken from that avatar's settings.
 */
using UnityEngine;
using Beldavik.Customization;

public class Ragdoll : MonoBehaviour
{
    [SerializeField]
    float m_impactForce;
    [SerializeField]
    Animator m_animator;
    [SerializeField]
    Collider m_mainCollider;
    [SerializeField]
    Rigidbody m_ragdollRoot;
    [SerializeField]
    CharacterHitbox[] m_hitboxes;
    [SerializeField]
    RagdollLimb[] m_limbs;

    Vector3 m_impactPosition;

    void Awake()
    {
        var character = GetComponent<Character>();
        
        if (character != null)
            character.HealthDepleted += OnDead;

        var generator = GetComponent<RuntimeAvatarGenerator>();
        
        if (generator != null)
            generator.CharacterCreated += HandleRuntimeCharacterCreated;
    }

    void Update()
    {
        // Every frame resets the impact point to the character's own position, so only a hit in
        // the same frame as death gives a direction.
        m_impactPosition = transform.position;
    }

    void OnDead(Character character)
    {
        if (m_animator == null)
            m_animator = GetComponentInChildren<Animator>();

        if (m_animator != null)
            m_animator.enabled = false;

        if (m_mainCollider != null)
            m_mainCollider.enabled = false;

        foreach (var hitbox in m_hitboxes)
            hitbox.SetActive(false);

        foreach (var limb in m_limbs)
            limb.SetActive(true);

        // Apply an impact force to the ragdoll position
        var impactPosition = transform.position;
        impactPosition.y = m_impactPosition.y;

        // Take a hit at (2,1,0) on a character at (0,1,0). The direction is (-2,0,0), a horizontal
        // push away from the hit, because the heights are made equal first. With no recent hit,
        // the vector is zero and so is the impulse.
        var impactDirection = impactPosition - m_impactPosition;
        var impactVector = impactDirection.normalized * m_impactForce;
        
        m_ragdollRoot.AddForceAtPosition(impactVector, impactPosition, ForceMode.Impulse);
    }

    void HandleRuntimeCharacterCreated()
    {
        var characterPrefabSettings = GetComponentInChildren<AvatarPrefabSettings>();

        if (characterPrefabSettings != null)
        {
            m_ragdollRoot = characterPrefabSettings.ragdollRoot;
            m_limbs = characterPrefabSettings.limbs;
            
            var smr = characterPrefabSettings.GetComponentInChildren<SkinnedMeshRenderer>();
            
            // This rebinds the skinned mesh to the hips bone found under this fixed path in the
            // generated model.
            smr.rootBone = characterPrefabSettings.model.transform.Find("Root/Global/Position/Hips");
        }
    }

    void OnHitByAttack(AttackHitInfo hitInfo)
    {
        m_impactPosition = hitInfo.position;
    }
}

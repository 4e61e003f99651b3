/*
 * Switches one ragdoll body part between kinematic with its collider off and physics-driven with
 * its collider on. Reset fills in its own references and layer.
 */
using UnityEngine;

public class RagdollLimb : MonoBehaviour
{
    const int RAGDOLL_LAYER = 13;

    [SerializeField]
    Rigidbody m_rigidbody;
    [SerializeField]
    Collider m_collider;

    public void SetActive(bool active)
    {
        m_rigidbody.isKinematic = !active;
        m_collider.enabled = active;
    }

    public void ApplyForce(Vector3 force)
    {
        m_rigidbody.AddForce(force, ForceMode.Impulse);
    }

    void Reset()
    {
        m_rigidbody = GetComponent<Rigidbody>();
        m_collider = GetComponent<Collider>();
        gameObject.layer = RAGDOLL_LAYER;
    }
}

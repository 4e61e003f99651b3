// Stand-in for the cinematic bullet-camera kit's component that marks a thing a bullet can hit (its
// AS_IBulletHiter), put on a character's root as the kit's targets are: the camera follows its
// follow target at the hit, or the object itself when none is set.
using UnityEngine;

public class AS_BulletHiter : MonoBehaviour, AS_IBulletHiter
{
    [SerializeField]
    private GameObject m_followTarget;

    public GameObject FollowTarget { get { return m_followTarget != null ? m_followTarget : gameObject; } }
}

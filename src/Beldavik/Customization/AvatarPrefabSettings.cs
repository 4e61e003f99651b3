using UnityEngine;

namespace Beldavik.Customization
{
    /// <summary>
    /// Sits on the root of a generated avatar and points at its parts: the model, and the ragdoll's
    /// root body and limbs, the weapon sockets, the bones and default target of aiming, and the mouth.
    /// </summary>
    public class AvatarPrefabSettings : MonoBehaviour
    {
        public GameObject model;
        public Rigidbody ragdollRoot;
        public RagdollLimb[] limbs;
        public Transform[] weaponSockets;
        public Transform[] aimTransforms;
        public Transform defaultAimTarget;
        public Transform defaultAimTransform;
        public Vector3 defaultAimAxis;
        public Transform mouthSocket;
    }
}

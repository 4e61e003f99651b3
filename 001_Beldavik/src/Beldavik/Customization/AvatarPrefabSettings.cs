using UnityEngine;

namespace Beldavik.Customization
{
    /// <summary>
    /// Sits on the root of a generated avatar and points at its parts: the model, and the ragdoll's
    /// root body and limbs.
    /// </summary>
    public class AvatarPrefabSettings : MonoBehaviour
    {
        public GameObject model;
        public Rigidbody ragdollRoot;
        public RagdollLimb[] limbs;
    }
}

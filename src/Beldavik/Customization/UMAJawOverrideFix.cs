using UnityEngine;

/*

PROBLEM:

Jaw bone has been reported to jitter due to moving translate and rotation values on jaw bone.

FIX:

Script prevents this outcome by forcing the jaw bone's local position and rotation in LateUpdate().

*/

namespace Beldavik.Customization {
    public class UMAJawOverrideFix : MonoBehaviour {

        /// <summary>
        /// Must be assigned; a null jawBone throws every frame.
        /// </summary>
        public Transform jawBone;
        public Vector3 localPosition;
        public Vector3 eulerAngles;

        /// <summary>
        /// Runs in LateUpdate, after animation has posed the bones this frame, so these values win
        /// over the animated ones.
        /// </summary>
        void LateUpdate() {
            jawBone.localPosition = localPosition;
            jawBone.localRotation = Quaternion.Euler(eulerAngles);
        }
        
    }
}

using UnityEngine;

namespace Beldavik
{
    /// <summary>
    /// The RAIN animator of an AI whose body is a generated avatar; it is handed the avatar's
    /// Animator each time the avatar is built.
    /// </summary>
    [System.Serializable]
    public class UMAMecanimAnimator : RAIN.Animation.RAINAnimator
    {
        public Animator UnityAnimator { get; set; }
    }
}

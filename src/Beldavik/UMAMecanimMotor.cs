using UnityEngine;

namespace Beldavik
{
    /// <summary>
    /// The RAIN motor of an AI whose body is a generated avatar; it is handed the avatar's Animator
    /// each time the avatar is built.
    /// </summary>
    [System.Serializable]
    public class UMAMecanimMotor : RAIN.Motion.RAINMotor
    {
        public Animator UnityAnimator { get; set; }
    }
}

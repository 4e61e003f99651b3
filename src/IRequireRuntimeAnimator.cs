using UnityEngine;

/// <summary>
/// A custom AI element that reads the Animator of a generated avatar; RAINAvatarBridge hands it the
/// new one each time the avatar is built.
/// </summary>
public interface IRequireRuntimeAnimator
{
    void SetAnimator(Animator animator);
}

using UnityEngine;

/// <summary>
/// A way the horse moves (on land, swimming): HorseController hands it the animation's root motion
/// while it is the active motor, and tells it when it becomes active and stops being so.
/// </summary>
public interface IHorseMotor
{
    bool IsJumping { get; }

    void OnEnter();
    void OnExit();
    void OnUpdate();
    void Move(Vector3 deltaPosition);
    void Rotate(Quaternion deltaRotation);
}

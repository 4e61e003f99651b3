/*
 * Feeds values set in the inspector into MobileInputAdapter each frame, so input can be driven
 * without a device. The move vector is sent every frame. Each action boolean works as a one-shot
 * trigger that is cleared after its single call.
 */
using UnityEngine;

public class SimulateInput : MonoBehaviour
{
    public Vector2 MoveInput;
    public int SkillID;

    public bool Jump;
    public bool Dismount;
    public bool Interact;
    public bool Dodge;
    public bool ToggleWeapon;
    public bool UnsheatheWeapon;
    public bool UseSkill;

    private void Update()
    {
        // Each axis direction is the sign of the input, or 0 when the input is approximately zero:
        // x = -0.3 gives -1, and x = 0 gives 0.
        float xDir = Mathf.Approximately(MoveInput.x, 0.0f) ? 0.0f : Mathf.Sign(MoveInput.x);
        float yDir = Mathf.Approximately(MoveInput.y, 0.0f) ? 0.0f : Mathf.Sign(MoveInput.y);
        MobileInputAdapter.SetHorizontal(MoveInput.x, xDir);
        MobileInputAdapter.SetVertical(MoveInput.y, yDir);

        if (Jump)
        {
            MobileInputAdapter.Jump();
            Jump = false;
        }
        if (Dismount)
        {
            MobileInputAdapter.DismountHorse();
            Dismount = false;
        }
        if (Interact)
        {
            MobileInputAdapter.Interact();
            Interact = false;
        }
        if (Dodge)
        {
            MobileInputAdapter.Dodge();
            Dodge = false;
        }
        if (ToggleWeapon)
        {
            // The ToggleWeapon flag triggers SheatheWeapon.
            MobileInputAdapter.SheatheWeapon();
            ToggleWeapon = false;
        }
        if (UseSkill)
        {
            // SkillID is read at the moment UseSkill fires, so it must be set before or together
            // with the flag.
            MobileInputAdapter.UseSkill(SkillID);
            UseSkill = false;
        }
    }
}

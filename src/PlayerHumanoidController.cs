using TeamUtility.IO;
using UnityEngine;

/// <summary>
/// The player on foot. Its animator takes the move input ("MoveHorizontal", "MoveVertical") and its
/// motor carries the character controller by the animation's root motion, with gravity; the jump
/// button jumps ("Jump"). In deep water the player floats, without gravity. Landing on a platform
/// that pushes tells it so; going under water and coming up are told to the player's parts
/// ("OnPlayerUnderwaterEnter", "OnPlayerUnderwaterExit").
/// </summary>
[RequireComponent(typeof(HumanoidMotor))]
public class PlayerHumanoidController : PlayerController
{
    private HumanoidMotor m_motor;
    private Animator m_animator;
    private bool m_wasGrounded = true;
    private bool m_wasUnderWater;

    private void Update()
    {
        if (m_motor == null)
        {
            m_motor = GetComponent<HumanoidMotor>();
            m_animator = GetComponent<Animator>();
        }

        m_motor.SetGravityEnabled(!IsSwimming);
        m_motor.OnUpdate();

        bool underWater = IsUnderWater;
        if (underWater != m_wasUnderWater)
        {
            m_wasUnderWater = underWater;
            BroadcastMessage(underWater ? "OnPlayerUnderwaterEnter" : "OnPlayerUnderwaterExit", SendMessageOptions.DontRequireReceiver);
        }

        bool canMove = IsControllable && !IsRiding;
        m_animator.SetFloat("MoveHorizontal", canMove ? InputManager.GetAxis("Horizontal") : 0f);
        m_animator.SetFloat("MoveVertical", canMove ? InputManager.GetAxis("Vertical") : 0f);
        if (canMove && InputManager.GetButtonDown("JumpDodgeKick") && m_motor.IsGrounded && !m_motor.IsJumping)
        {
            m_motor.Jump();
            m_animator.SetTrigger("Jump");
        }
    }

    private void OnAnimatorMove()
    {
        if (m_motor == null)
        {
            return;
        }

        m_motor.Move(ApplyRootMotion ? m_animator.deltaPosition : Vector3.zero);
        if (ApplyRootMotion)
        {
            m_motor.Rotate(m_animator.deltaRotation);
        }

        bool grounded = m_motor.IsGrounded;
        RaycastHit hit;
        if (grounded && !m_wasGrounded && Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out hit, 0.5f))
        {
            PushCharacterController platform = hit.collider.GetComponent<PushCharacterController>();
            if (platform != null)
            {
                platform.OnWasJumpedOn(m_motor.CharacterController);
            }
        }
        m_wasGrounded = grounded;
    }
}

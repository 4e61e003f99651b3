/*
 * Drives a CharacterController on land, adding gravity, a terminal-velocity cap and jumps to the
 * movement deltas passed to Move. OnUpdate advances the vertical velocity and Move reads it, so
 * calling OnUpdate before Move in a frame makes the latest velocity apply. While airborne and not
 * jumping, Move replays the last accepted delta, so horizontal motion carries on from takeoff.
 */
using System;
using UnityEngine;
using Beldavik.SceneManagement;

public class HorseLandMotor : MonoBehaviour, IHorseMotor
{
    [SerializeField]    CharacterController m_characterController;
    [SerializeField]    float m_jumpHeight;
    [SerializeField]    float m_gravity;
    [SerializeField]    float m_terminalVelocity;
    [SerializeField, Range(0.0f, 1.0f)]     float m_gravityWeight = 1.0f;

    Vector3 m_lastDeltaPosition;
    float m_verticalVelocity;

    bool m_isJumping;

    public bool IsJumping	{ get { return m_isJumping; } }
	public bool IsGrounded	{ get { return m_characterController.isGrounded;  } }

	public float GravityWeight { 
		get { return m_gravityWeight; }
		set { m_gravityWeight = value; }
	}
    
    private void Awake()
	{
        m_lastDeltaPosition = Vector3.zero;
		// A small negative value rather than zero keeps a steady downward push, so each Move
		// touches the ground and CharacterController.isGrounded stays true.
		m_verticalVelocity = -1.0f;
		m_isJumping = false;
    }

    void Start()
    {
        ForcedGroundingCheck();
    }

    public void ForcedGroundingCheck()
	{
        if(m_characterController != null)
        {
            // CharacterController only updates isGrounded during Move, so this one-frame downward
            // nudge gives IsGrounded a real value from the start.
            m_characterController.Move(-Vector3.up * TimeManager.deltaTime);
        }
	}

	public void OnEnter()
	{
        if (m_characterController != null)
        {
			m_characterController.enabled = true;
		}
	}

	public void OnExit()
	{
        if (m_characterController != null)
        {
			m_characterController.enabled = false;
		}
	}

	public void OnUpdate()
	{
		if (m_characterController == null)
			return;

		// Update vertical velocity.
		m_verticalVelocity -= m_gravity * TimeManager.deltaTime;
		// Caps fall speed: with gravity 20 and terminal velocity 30, the value stops at -30 after
		// 1.5 seconds of falling.
		if (m_verticalVelocity < -m_terminalVelocity)
			m_verticalVelocity = -m_terminalVelocity;

		if (IsGrounded)
			m_verticalVelocity = -1.0f;

		// The jump ends at its apex, once velocity is no longer positive. From then on Move stops
		// accepting new deltas until the controller is grounded.
		if (m_isJumping && m_verticalVelocity <= 0.0f)
			m_isJumping = false;
	}

    public void Move(Vector3 deltaPosition)
    {
        if (m_characterController == null)
            return;

        // In a fall, the new delta is ignored and the previous one is reused.
        if (IsGrounded || m_isJumping)
            m_lastDeltaPosition = deltaPosition;

        Vector3 movement = m_lastDeltaPosition;
		// GravityWeight blends the vertical part: 0 keeps the delta's own y and 1 uses only the
		// gravity step. With delta y 0.2, gravity step -0.1 and weight 0.5, the result is 0.05.
		movement.y = Mathf.Lerp(m_lastDeltaPosition.y, m_verticalVelocity * TimeManager.deltaTime, m_gravityWeight);

		// When grounded and not jumping, the move is pushed down by stepOffset or by the
		// horizontal distance, whichever is larger, so the controller follows slopes and steps
		// down. With stepOffset 0.3 and a horizontal move of 0.5, it drops 0.5.
		float stepOffsetHeight = Mathf.Max(m_characterController.stepOffset, new Vector3(movement.x, 0, movement.z).magnitude);
		if (IsGrounded && !m_isJumping && m_gravityWeight > 0.0f)
			movement -= stepOffsetHeight * Vector3.up;

        m_characterController.Move(movement);
    }

    public void MoveSimple(Vector3 deltaPosition)
	{
		if(m_characterController != null)
        {
            m_characterController.Move(deltaPosition);
        }
	}

    public void Rotate(Quaternion deltaRotation)
    {
        if (m_characterController != null)
		{
				m_characterController.transform.rotation *= deltaRotation;
		}
    }

    public void Jump()
    {
        if(m_characterController != null)
        {
            m_isJumping = true;
            m_verticalVelocity = GetJumpSpeed(m_jumpHeight);
        }
    }

    public void SetActive(bool active)
    {
        if(m_characterController != null)
        {
            m_characterController.enabled = active;
        }
    }

	private float GetJumpSpeed(float jumpHeight)
	{
		// This is v = sqrt(2gh): gravity 20 and height 1.6 give a launch speed of 8.
		return Mathf.Sqrt(2.0f * m_gravity * jumpHeight);
	}    
}

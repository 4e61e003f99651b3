/*
 * Drives a CharacterController by combining movement deltas passed in from outside with a
 * simulated vertical velocity. OnUpdate integrates gravity, clamps the velocity and ends jumps,
 * and Move then turns that velocity into vertical travel. The gravity weight blends between the
 * supplied vertical delta and the simulated one. OnUpdate, Move and Jump do nothing while the
 * controller is missing or disabled.
 */
using System;
using UnityEngine;

public class HumanoidMotor : MonoBehaviour
{
    [SerializeField]
    private float m_jumpHeight;
    [SerializeField]
    private float m_gravity;
    [SerializeField]
    private float m_terminalVelocity;

    private CharacterController m_characterController;
    private Vector3 m_lastDeltaPosition;
    /// <summary>
    /// This is negative while falling, and it is reset to -1 while grounded so the controller keeps
    /// pressing into the ground.
    /// </summary>
    private float m_verticalVelocity;
    private bool m_isJumping;
    private bool m_allowGravity;
    [SerializeField, Range(0f, 1f)]
    private float m_gravityWeight = 1f;

    public bool IsJumping
    {
        get { return m_isJumping; }
    }

    public bool IsGrounded
    {
        get
        {
            // With gravity switched off, the character counts as grounded regardless of the
            // controller.
            if (m_allowGravity == false)
            {
                return true;
            }

            return m_characterController != null ? m_characterController.isGrounded : true;
        }
    }

    public CharacterController CharacterController
    {
        get { return m_characterController; }
        set { m_characterController = value; }
    }

    public float GravityWeight
    {
        get { return m_gravityWeight; }
        set { m_gravityWeight = value; }
    }

    private void Awake()
    {
        m_lastDeltaPosition = Vector3.zero;
        m_verticalVelocity = -1f;
        m_isJumping = false;
        m_allowGravity = true;
    }

    private void Start()
    {
        if (m_characterController == null)
        {
            m_characterController = GetComponent <CharacterController>();
        }

        ForcedGroundingCheck();
    }

    public void ForcedGroundingCheck()
    {
        if (m_characterController != null && m_characterController.enabled == true)
        {
            // A small downward move lets the controller compute isGrounded before it is first
            // read.
            m_characterController.Move(-Vector3.up * TimeManager.deltaTime);
        }
    }

    public void OnUpdate()
    {
        if (m_characterController == null || m_characterController.enabled == false)
        {
            return;
        }

        m_verticalVelocity -= m_gravity * TimeManager.deltaTime;
        // The fall speed is capped at the terminal velocity: with terminal 50, the velocity never
        // drops below -50.
        if (m_verticalVelocity < -m_terminalVelocity)
        {
            m_verticalVelocity = -m_terminalVelocity;
        }

        if (IsGrounded == true)
        {
            m_verticalVelocity = -1f;
        }

        if (m_isJumping == true && m_verticalVelocity <= 0f)
        {
            // The jump state ends at the apex, once the velocity stops rising.
            m_isJumping = false;
        }
    }

    public void Move(Vector3 deltaPosition)
    {
        if (m_characterController == null || m_characterController.enabled == false)
        {
            return;
        }

        // With gravity disabled, the weight becomes 0, so Move uses the given delta unchanged.
        var weight = m_allowGravity ? m_gravityWeight : 0f;

        // Because && binds tighter than ||, the stored delta is refreshed only when grounded and
        // not jumping, or when the weight is 0. While airborne, the last grounded delta is reused,
        // which keeps horizontal momentum.
        if (IsGrounded == true && m_isJumping == false ||
            weight <= 0f)
        {
            m_lastDeltaPosition = deltaPosition;
        }

        var delta = m_lastDeltaPosition;
        // Weight 1 uses only the simulated fall: a velocity of -10 with a deltaTime of 0.02 gives
        // y = -0.2. Weight 0.5 averages that value with the supplied y.
        delta.y = Mathf.Lerp(m_lastDeltaPosition.y,
                             m_verticalVelocity * TimeManager.deltaTime,
                             weight);

        var flatLen = new Vector3(delta.x, 0, delta.z).magnitude;
        // The snap distance is the larger of stepOffset and the horizontal travel: a stepOffset of
        // 0.3 with 0.5 of flat travel gives 0.5.
        var maxSnapDist = Mathf.Max(m_characterController.stepOffset, flatLen);

        if (IsGrounded == true && m_isJumping == false &&
            weight > 0f)
        {
            // Pushing down by the snap distance keeps a grounded character attached when walking
            // down slopes or steps.
            delta -= maxSnapDist * Vector3.up;
        }

        m_characterController.Move(delta);
    }

    public void Rotate(Quaternion deltaRotation)
    {
        if (m_characterController != null && m_characterController.enabled == true)
        {
            m_characterController.transform.rotation *= deltaRotation;
        }
    }

    public void Jump()
    {
        if (m_characterController == null || m_characterController.enabled == false)
        {
            return;
        }

        m_isJumping = true;
        m_verticalVelocity = GetJumpSpeed(m_jumpHeight);
    }

    public void SetGravityEnabled(bool enabled)
    {
        m_allowGravity = enabled;
    }

    private float GetJumpSpeed(float jumpHeight)
    {
        // The speed is v = sqrt(2gh), which slows to zero exactly at the jump height: gravity 20
        // and height 2 give sqrt(80) ≈ 8.94.
        return Mathf.Sqrt(2f * m_gravity * jumpHeight);
    }
}

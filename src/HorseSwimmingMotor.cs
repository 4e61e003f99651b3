/*
 * Moves the horse in water. OnUpdate first resolves any push set by PushDown, letting buoyancy
 * slow and reverse it; otherwise it eases the root toward DesiredDepth at a capped speed. It then
 * refreshes IsGrounded with a short downward ray. All movement goes through MoveSimple, which
 * translates the transform directly when no-collision movement is on or the CharacterController is
 * disabled.
 */
using UnityEngine;

public class HorseSwimmingMotor : MonoBehaviour, IHorseMotor
{
    [SerializeField]    CharacterController m_characterController;
    [SerializeField]	LayerMask			m_groundMask;
    [SerializeField]	float				m_grounCheckOffset;
    [SerializeField]	float				m_pushForce;
    [SerializeField]	float				m_buoyancyForce;
    [SerializeField]	float				m_adjustmentForce;


    private float m_downwardVelocity;

    private bool m_allowDepthCorrection;


	public bool IsJumping { get { return false; } }
	public bool UseNoCollsionMovement { get; set; }
	public float DesiredDepth { get; set; }
    public Transform RootTransform { get { return m_characterController.transform; } }
    /// <summary>
    /// Only sinking counts against stability: any height above DesiredDepth, or within 0.05 below
    /// it, is stable.
    /// </summary>
    public bool IsStabilised { get { return RootTransform.position.y - DesiredDepth >= -0.05f; } }

	public bool IsGrounded { get; private set; }


    private void Start()
    {
        m_downwardVelocity = 0.0f;
        m_allowDepthCorrection = true;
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
        // This branch runs only while the velocity is negative, so a push takes effect only if
        // m_pushForce is negative. Buoyancy adds to it each tick until it reaches zero or above,
        // and then depth correction resumes.
        if (m_downwardVelocity < 0.0f)
        {
            m_downwardVelocity += m_buoyancyForce * TimeManager.deltaTime;
            float deltaPosition = m_downwardVelocity * TimeManager.deltaTime;
            Move(Vector3.up * deltaPosition);
        }
        else if(m_allowDepthCorrection)
        {
            float deltaPosition = m_adjustmentForce * TimeManager.deltaTime;
            // The step is capped at the remaining distance so the root settles on DesiredDepth
            // without overshooting. At speed 2 and 0.1 s the step is 0.2, but with 0.05 left it
            // moves 0.05, up or down by the sign.
            deltaPosition = Mathf.Min(deltaPosition, Mathf.Abs(DesiredDepth - RootTransform.position.y));
            deltaPosition *= Mathf.Sign(DesiredDepth - RootTransform.position.y);
            Move(Vector3.up * deltaPosition);
		}

		// The horse counts as grounded when a ground-mask collider lies within m_grounCheckOffset
		// below the root.
		IsGrounded = Physics.Raycast(RootTransform.position, Vector3.down, m_grounCheckOffset, m_groundMask, QueryTriggerInteraction.Ignore);
    }

    public void Move(Vector3 deltaPosition)
	{
		MoveSimple(deltaPosition);
	}

    public void MoveSimple(Vector3 deltaPosition)
    {
        if (m_characterController != null)
        {
			if(UseNoCollsionMovement)
			{
				m_characterController.transform.Translate(deltaPosition, Space.World);
			}
			else if(m_characterController.enabled)
			{
				m_characterController.Move(deltaPosition);
			}
			else
			{
				m_characterController.transform.Translate(deltaPosition, Space.World);
			}
        }
	}

    public void Rotate(Quaternion deltaRotation)
    {
        // Unlike MoveSimple, rotation is skipped entirely while the controller is disabled.
        if(m_characterController != null && m_characterController.enabled)
            RootTransform.rotation *= deltaRotation;
    }

    public void PushDown()
    {
        m_downwardVelocity = m_pushForce;
    }

    public void EnableDepthCorrection()
    {
        m_allowDepthCorrection = true;
    }

    public void DisableDepthCorrection()
    {
        m_allowDepthCorrection = false;
    }
}

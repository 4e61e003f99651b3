/*
 * Turns the camera into a free-flying view driven by the mouse and movement axes. Activate records
 * the position, takes control and the HUD away from the player, and disables SimpleRpgCamera.
 * Update applies input only while the camera is active, and Deactivate undoes what Activate did.
 * Repeated calls to either method do nothing, and both rely on Start having cached the
 * controllers.
 */
using TeamUtility.IO;
using UnityEngine;

public class FlyCamera : MonoBehaviour
{
    // Fields...
    [SerializeField]
    private float m_flySpeed;
    [SerializeField]
    private Vector2 m_lookSensitivity;
    [SerializeField]
    private Vector2 m_yLimits;

    private PlayerController m_playerController;
    private SimpleRpgCamera m_cameraController;
    private Vector3 m_startPosition;
    private float m_rotationY;
    private bool m_isActive;

    // Methods...
    // MonoBehaviour Methods...
    private void Start()
    {
        m_playerController = PlayerController.GetInstance();

        m_cameraController = GetComponent<SimpleRpgCamera>();

        m_startPosition = Vector3.zero;
        m_isActive = false;
    }

    private void Update()
    {
        if (m_isActive)
        {
            HandleMouseInput();
            HandleLocomotionInput();
        }
    }

    // Input Handler Methods...
    private void HandleMouseInput()
    {
        float mouseX = InputManager.GetAxis("Mouse X");
        float mouseY = InputManager.GetAxis("Mouse Y");

        float rotationX = transform.localEulerAngles.y + mouseX * m_lookSensitivity.x;
        m_rotationY += mouseY * m_lookSensitivity.y;
        // Pitch is kept only in m_rotationY and clamped to m_yLimits, then negated because a
        // positive X Euler angle tilts down. For example, with limits (-60, 60) and 55 plus 10 of
        // input, the value clamps to 60.
        m_rotationY = Mathf.Clamp(m_rotationY, m_yLimits.x, m_yLimits.y);

        transform.localEulerAngles = new Vector3(-m_rotationY, rotationX, 0f);
    }

    private void HandleLocomotionInput()
    {
        // The Vector3 converts to a Vector2, which drops z.
        Vector2 moveInput = new Vector3(InputManager.GetAxis("Horizontal"), InputManager.GetAxis("Vertical"));
        moveInput *= m_flySpeed * TimeManager.deltaTime;

        transform.position += transform.forward * moveInput.y + transform.right * moveInput.x;
    }

    // FlyCamera Methods...
    public void Activate()
    {
        if (!m_isActive)
        {
            m_startPosition = transform.position;
            m_isActive = true;

            m_playerController.SetControllable(false);
            m_playerController.SetHUDVisibility(false);
            m_cameraController.enabled = false;
        }
    }

    public void Deactivate()
    {
        if (m_isActive)
        {
            // Only the position is restored; the rotation stays where flying left it.
            transform.position = m_startPosition;
            m_isActive = false;

            m_playerController.SetControllable(true);
            m_playerController.SetHUDVisibility(true);
            m_cameraController.enabled = true;
        }
    }
}

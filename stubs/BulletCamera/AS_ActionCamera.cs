// Stand-in for the cinematic bullet-camera kit's action camera: a plain version with only the
// members the game's presets and projectile call, written from those callers. While an action runs,
// the camera keeps its offset from the object it follows, turns to the object (or point) it looks
// at, and time runs at the slow-motion scale; the action ends when its timers (in real seconds) run out.
using UnityEngine;

public class AS_ActionCamera : MonoBehaviour
{
    /// <summary>The presets a shot picks from.</summary>
    [SerializeField] private AS_ActionPreset[] m_actionPresets;

    private static AS_ActionCamera s_instance;

    private GameObject m_objectFollowing;
    private GameObject m_objectLookAt;
    private Vector3 m_offset;
    private Vector3 m_lookAtPosition;
    private float m_slowMotionTimeLeft;
    private float m_cameraActionTimeLeft;
    private float m_timeScaleBefore = 1f;
    private bool m_inAction;

    public static AS_ActionCamera GetInstance()
    {
        return s_instance;
    }

    /// <summary>True while an action runs: the camera moves only then.</summary>
    public bool InAction
    {
        get { return m_inAction; }
        set { m_inAction = value; }
    }

    /// <summary>Whether the camera moves with the object it follows.</summary>
    public bool Follow { get; set; }

    /// <summary>Set once the bullet has hit its target, until the next shot.</summary>
    public bool HitTarget { get; internal set; }

    /// <summary>The object the camera moves with, keeping its current offset; null leaves it in place.</summary>
    public GameObject ObjectFollowing
    {
        set
        {
            m_objectFollowing = value;
            if (value != null)
            {
                m_offset = transform.position - value.transform.position;
            }
        }
    }

    /// <summary>The object the camera turns to; null keeps it on the last point it looked at.</summary>
    public GameObject ObjectLookAt
    {
        set
        {
            m_objectLookAt = value;
            if (value != null)
            {
                m_lookAtPosition = value.transform.position;
            }
        }
    }

    private void Awake()
    {
        s_instance = this;
    }

    public AS_ActionPreset GetRandomActionPreset()
    {
        if (m_actionPresets == null || m_actionPresets.Length == 0)
        {
            return null;
        }
        return m_actionPresets[Random.Range(0, m_actionPresets.Length)];
    }

    /// <summary>Puts the camera at the point; while it follows an object, the offset to it is kept from there.</summary>
    public void SetPosition(Vector3 position)
    {
        transform.position = position;
        if (m_objectFollowing != null)
        {
            m_offset = position - m_objectFollowing.transform.position;
        }
    }

    public void SetLookAtPosition(Vector3 position)
    {
        m_lookAtPosition = position;
        transform.LookAt(position);
    }

    /// <summary>Runs time at the given scale for the given real seconds.</summary>
    public void StartSlowMotionAction(float timeScale, float duration)
    {
        BeginAction();
        Time.timeScale = timeScale;
        m_slowMotionTimeLeft = duration;
    }

    /// <summary>Keeps the camera in action for the given real seconds.</summary>
    public void StartCameraAction(float duration)
    {
        BeginAction();
        m_cameraActionTimeLeft = duration;
    }

    /// <summary>Ends the action now: time runs as before and the camera lets go of its objects.</summary>
    internal void StopAction()
    {
        if (m_slowMotionTimeLeft > 0f)
        {
            Time.timeScale = m_timeScaleBefore;
        }
        m_slowMotionTimeLeft = 0f;
        m_cameraActionTimeLeft = 0f;
        m_objectFollowing = null;
        m_objectLookAt = null;
        m_inAction = false;
    }

    private void BeginAction()
    {
        if (m_slowMotionTimeLeft <= 0f && m_cameraActionTimeLeft <= 0f)
        {
            m_timeScaleBefore = Time.timeScale;
        }
        m_inAction = true;
    }

    private void LateUpdate()
    {
        bool timed = m_slowMotionTimeLeft > 0f || m_cameraActionTimeLeft > 0f;
        if (m_slowMotionTimeLeft > 0f)
        {
            m_slowMotionTimeLeft -= Time.unscaledDeltaTime;
            if (m_slowMotionTimeLeft <= 0f)
            {
                Time.timeScale = m_timeScaleBefore;
            }
        }
        if (m_cameraActionTimeLeft > 0f)
        {
            m_cameraActionTimeLeft -= Time.unscaledDeltaTime;
        }
        if (timed && m_slowMotionTimeLeft <= 0f && m_cameraActionTimeLeft <= 0f)
        {
            StopAction();
        }
        if (!m_inAction)
        {
            return;
        }

        if (Follow && m_objectFollowing != null)
        {
            transform.position = m_objectFollowing.transform.position + m_offset;
        }
        if (m_objectLookAt != null)
        {
            m_lookAtPosition = m_objectLookAt.transform.position;
        }
        transform.LookAt(m_lookAtPosition);
    }
}

using UnityEngine;

/// <summary>
/// On a bow model: while the bow is drawn its string follows the drawing hand (the IK goal with
/// its offset); once released the string is back at rest.
/// </summary>
public class BowIK : MonoBehaviour
{
    [SerializeField]
    private Transform m_string;

    private Vector3 m_restPosition;
    private Transform m_goal;
    private Vector3 m_goalOffset;
    private bool m_isDrawn;

    private void Awake()
    {
        m_restPosition = m_string.localPosition;
    }

    /// <summary>
    /// The hand that draws the string; the string is held at the offset in the hand's space.
    /// </summary>
    public void SetIKGoal(Transform goal, Vector3 positionOffset, Quaternion rotationOffset)
    {
        m_goal = goal;
        m_goalOffset = positionOffset;
    }

    public void Draw()
    {
        m_isDrawn = true;
    }

    public void Release()
    {
        m_isDrawn = false;
        m_string.localPosition = m_restPosition;
    }

    private void LateUpdate()
    {
        if (m_isDrawn && m_goal != null)
        {
            m_string.position = m_goal.TransformPoint(m_goalOffset);
        }
    }
}

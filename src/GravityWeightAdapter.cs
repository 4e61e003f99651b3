/*
 * Each frame, copies the Animator's "GravityWeight" float parameter into the HumanoidMotor on the
 * same object, so animation can scale how strongly gravity applies.
 */
using UnityEngine;

public class GravityWeightAdapter : MonoBehaviour
{
    private Animator m_animator;
    private HumanoidMotor m_motor;

    private void Start()
    {
        m_animator = GetComponent<Animator>();
        m_motor = GetComponent<HumanoidMotor>();
    }

    private void Update()
    {
        if (m_motor != null)
        {
            // If the Animator is still missing, the lookup is retried every frame.
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }
            if (m_animator != null)
            {
                m_motor.GravityWeight = m_animator.GetFloat("GravityWeight");
            }
        }
    }
};

/*
 * Each frame, finds a child Animator if none is cached and turns off its root motion.
 */
using UnityEngine;

public class DisableRootMotionTest : MonoBehaviour
{
  private Animator m_animator;

  void Update()
  {
    if (m_animator == null)
    {
      m_animator = GetComponentInChildren<Animator>();
    }
    if (m_animator != null)
    {
      m_animator.applyRootMotion = false;
    }
  }
}

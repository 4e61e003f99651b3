/*
 * Sets the assigned RectTransform's anchored position to the configured value whenever SetPosition
 * is invoked.
 */
using UnityEngine;

public class UISetPositionAction : MonoBehaviour
{
   [SerializeField]
   private RectTransform m_transform;

   [SerializeField]
   private Vector2 m_position;

   public void SetPosition()
   {
      m_transform.anchoredPosition = m_position;
   }
}

/*
 * Turns pointer drags over its RectTransform into a scaled step that other code reads through
 * Delta. Pressing records a local start point, and each drag stores the offset from the previous
 * one. Lifting the pointer, or dragging outside the rect, zeroes the step.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beldavik.UI {
	public class CharacterPreviewTouchPad : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler {
		public enum AxisOption {
			Both,
			OnlyHorizontal,
			OnlyVertical
		}

		[SerializeField]
		private AxisOption m_axesToUse;
		[SerializeField]
		private Vector2 m_sensitivity = Vector2.one;
		private RectTransform m_transform;
		private Vector2 m_pointerPos;
		/// <summary>
		/// Holds only the latest drag step, not a running total, and keeps that value between drag
		/// events until it is reset.
		/// </summary>
		private Vector2 m_delta;

		public Vector2 Delta { get { return m_delta; } }
		private bool m_isPointerDown;

		void Start() {
			m_transform = GetComponent<RectTransform>();
			m_isPointerDown = false;
			m_delta.Set(0, 0);
			ResetAxisValues();
		}

		public void OnPointerDown(PointerEventData eventData) {
			m_isPointerDown = true;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(m_transform, eventData.position, eventData.pressEventCamera, out m_pointerPos);
		}

		public void OnDrag(PointerEventData eventData) {
			if (m_isPointerDown) {
				Vector2 prevPos = m_pointerPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(m_transform, eventData.position, eventData.pressEventCamera, out m_pointerPos);
				// Leaving the rect ends the gesture, and later drags are ignored even if the
				// pointer comes back, until a new pointer down.
				if (m_pointerPos.x >= m_transform.rect.x &&
					m_pointerPos.x <= m_transform.rect.xMax &&
					m_pointerPos.y >= m_transform.rect.y &&
					m_pointerPos.y <= m_transform.rect.yMax) {
					UpdateAxisValues(m_pointerPos - prevPos);
				}
				else {
					ResetAxisValues();
					m_isPointerDown = false;
				}
			}

		}

		public void OnPointerUp(PointerEventData eventData) {
			m_isPointerDown = false;
			ResetAxisValues();
		}

		/// <summary>
		/// With OnlyHorizontal the y part is never written and keeps the zero from the last reset;
		/// a step of (4,2) with sensitivity (0.5,1) gives (2,0).
		/// </summary>
		private void UpdateAxisValues(Vector2 delta) {
			if (m_axesToUse == AxisOption.Both || m_axesToUse == AxisOption.OnlyHorizontal) {
				m_delta.x = delta.x * m_sensitivity.x;
			}
			if (m_axesToUse == AxisOption.Both || m_axesToUse == AxisOption.OnlyVertical) {
				m_delta.y = delta.y * m_sensitivity.y;
			}
		}

		private void ResetAxisValues() {
			m_delta.Set(0, 0);
		}
	}
}

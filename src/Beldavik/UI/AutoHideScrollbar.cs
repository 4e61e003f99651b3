using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
	/// <summary>
	/// This component auto-hides the <see cref="UnityEngine.UI.Scrollbar"> on this GameObject when it is not needed.
	/// This is the case when the viewing area is larger than the dimensions of the scrolling area.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class AutoHideScrollbar : MonoBehaviour
	{
		[SerializeField]
		private bool m_horizontal;
		[SerializeField]
		private bool m_vertical;

		[SerializeField]
		private GameObject m_horizontalScrollbar;
		[SerializeField]
		private GameObject m_verticalScrollbar;

		[SerializeField]
		private QuestLogWindow m_questLogWindow;

		private ScrollRect m_scrollRect;

		private float m_lastHorizontalScrollbarSize;
		private float m_lastVerticalScrollbarSize;

		private void Awake()
		{
			m_scrollRect = GetComponent<ScrollRect>();

			m_lastHorizontalScrollbarSize = -1.0f;
			m_lastVerticalScrollbarSize = -1.0f;
		}

		public void Update()
		{
			// Hide horizontal scroll bar if it is larger than the viewable area
			if (m_horizontal && m_scrollRect.horizontalScrollbar != null && m_horizontalScrollbar != null)
			{
				// Visibility changes only when the size changes; -1 from Awake makes the first
				// frame always apply.
				if (!Mathf.Approximately(m_scrollRect.horizontalScrollbar.size, m_lastHorizontalScrollbarSize))
				{
					m_lastHorizontalScrollbarSize = m_scrollRect.horizontalScrollbar.size;
					
					// Size 1 or more means all content fits, so the scrollbar is hidden.
					if (m_lastHorizontalScrollbarSize >= 1.0f)
					{
						m_horizontalScrollbar.gameObject.SetActive(false);
					}
					else
					{
						m_horizontalScrollbar.gameObject.SetActive(true);
					}
				}
			}
			
			// Hide vertical scroll bar if it is larger than the viewable area
			if (m_vertical && m_scrollRect.verticalScrollbar != null && m_verticalScrollbar != null)
            {
				if (!Mathf.Approximately(m_scrollRect.verticalScrollbar.size, m_lastVerticalScrollbarSize))
				{
					m_lastVerticalScrollbarSize = m_scrollRect.verticalScrollbar.size;

					// Same rule as horizontal: a size of 1 or more means no vertical scrolling is
					// needed.
					if (m_lastVerticalScrollbarSize >= 1.0f)
					{
						m_verticalScrollbar.gameObject.SetActive(false);
					}
					else
					{
						m_verticalScrollbar.gameObject.SetActive(true);
					}
				}
			}
		}
	}
}

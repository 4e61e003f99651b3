using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
	/// <summary>
	/// Attach this behaviour to a GameObject containing the component
	/// <see cref="UnityEngine.UI.ScrollRect">  This controller supports
	/// incrementing/decrementing the scroll view's normalized vertical
	/// position.
	/// 
	/// To interact with the scroll view using the supplied scroll up/down
	/// functions, reference this script and call the necessary methods from
	/// a button's onClick event.
	/// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class IncrementScrollViewPosition : MonoBehaviour
    {
        private ScrollRect m_scrollView;

        private void Awake()
        {
            m_scrollView = GetComponent<ScrollRect>();
        }

        public void ScrollUp()
        {
            float position = m_scrollView.verticalNormalizedPosition;

            // Parses as (1/childCount)*4, so each step is 4/childCount; with 20 children that is
            // 0.2. A content with no children gives infinity, which clamps to the end.
            position = Mathf.Clamp01(position + (1.0f / m_scrollView.content.childCount * 4.0f));
            m_scrollView.verticalNormalizedPosition = position;
        }

        public void ScrollDown()
        {
            float position = m_scrollView.verticalNormalizedPosition;

            // The same step downward, clamped at 0 for the bottom.
            position = Mathf.Clamp01(position - (1.0f / m_scrollView.content.childCount * 4.0f));
            m_scrollView.verticalNormalizedPosition = position;
        }
    }
}

/*
 * Auto-scrolls credits text from a padded start to the bottom, then hands scrolling to the user.
 * Entering resets the text, padding and scroll position. OnUpdate advances the scroll until it
 * reaches the bottom, then shrinks the top padding and rebuilds the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Beldavik.UI {
    public class UICreditsMenu : MenuState {
        [SerializeField]
        [Header("Parameters")]
        private TextAsset m_creditsContent;
        [SerializeField]
        private Text m_creditsField;
        [SerializeField]
        private ScrollRect m_scrollView;
        [SerializeField]
        private VerticalLayoutGroup m_creditsLayout;
        [SerializeField]
        private ContentSizeFitter m_creditsFitter;
        [SerializeField]
        private float m_scrollSpeed;

        [SerializeField]
        [Header("Transitions")]
        private UnityEvent m_onGoBack;

        private bool m_isDoneScrolling;

        public void GoBack() {
            m_onGoBack.Invoke();
        }

        public override void OnEnter() {
            base.OnEnter();

            m_creditsField.text = m_creditsContent.text;
            // The large top padding places the text lower when the roll starts.
            m_creditsLayout.padding.top = 415;
            m_isDoneScrolling = false;

            m_scrollView.horizontal = false;
            m_scrollView.vertical = false;
            m_scrollView.verticalNormalizedPosition = 1.0f;
        }

        public override void OnUpdate() {
            if (!m_isDoneScrolling) {
                // Speed is in normalized units per second, so a full roll takes 1 / m_scrollSpeed
                // seconds whatever the text length; for example, 0.05 gives 20 seconds.
                m_scrollView.verticalNormalizedPosition -= m_scrollSpeed * TimeManager.unscaledDeltaTime;

                if (m_scrollView.verticalNormalizedPosition <= 0.0f) {
                    // Disabling the fitter around SetLayoutVertical and forcing a canvas update
                    // make the content size reflect the smaller padding before the position is
                    // pinned to the bottom.
                    m_creditsFitter.enabled = false;
                    m_creditsLayout.padding.top = 20;
                    m_creditsLayout.SetLayoutVertical();
                    m_creditsFitter.enabled = true;

                    Canvas.ForceUpdateCanvases();

                    m_isDoneScrolling = true;
                    m_scrollView.verticalNormalizedPosition = 0;
                    m_scrollView.vertical = true;
                }
            }
        }

        private void Reset() {
            ID = "UICreditsMenu";
        }

    }

}

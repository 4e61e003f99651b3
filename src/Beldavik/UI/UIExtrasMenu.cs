/*
 * Extras screen state whose three public methods each fire one inspector-assigned UnityEvent, for
 * feedback, credits or going back, so the screen changes themselves are configured in the scene
 * rather than here.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.UI
{
    public class UIExtrasMenu : MenuState
    {
        #region Public Methods
        public void ShowFeedbackScreen()                             { m_onShowFeedbackScreen.Invoke(); }
        public void ShowCreditsScreen()                              { m_onShowCreditsScreen.Invoke(); }
        public void GoBack()                                         { m_onGoBack.Invoke(); }
        #endregion

        #region Editor Methods
        /// <summary>
        /// Reset runs when the component is added or reset in the editor and gives the state its
        /// default ID.
        /// </summary>
        private void Reset()                                         { ID = "UIExtrasMenu"; }
        #endregion

        #region Inspector Methods
        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onShowFeedbackScreen  = new UnityEvent();
        [SerializeField] private UnityEvent m_onShowCreditsScreen   = new UnityEvent();
        [SerializeField] private UnityEvent m_onGoBack              = new UnityEvent();
        #endregion
    }
}

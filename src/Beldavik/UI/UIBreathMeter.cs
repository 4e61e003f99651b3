using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    /// <summary>
    /// Breath display driven from outside; it keeps no value of its own.
    /// </summary>
    public class UIBreathMeter : MonoBehaviour
    {
        [SerializeField]
        Image m_breathBar;

        /// <summary>
        /// Sets the value to display for the breath meter.
        /// </summary>
        /// <param name="fillAmount">The percentage to represent for the breath meter.</param>
        public void SetFillAmount(float fillAmount)
        {
            // Image fill is clamped by Unity to 0..1, so callers pass a fraction.
            m_breathBar.fillAmount = fillAmount;
        }

        /// <summary>
        /// Shows the breath meter.
        /// </summary>
        public void Show()
        {
            // Deactivating the whole object also hides any child elements.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides the breath meter.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

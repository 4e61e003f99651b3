using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    /// <summary>
    /// Shows a buff's sprite with a cooldown overlay that drains as the buff progresses.
    /// </summary>
    public class BuffIcon : MonoBehaviour
    {
        [SerializeField]
        Image m_icon;

        [SerializeField]
        Image m_cooldownLayer;

        Buff m_buff;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="buff">The buff to represent.</param>
        public void Initialize(Buff buff)
        {
            m_icon.overrideSprite = buff.Icon;
            // Set here too so a pooled icon never shows the previous buff's fill for one frame.
            m_cooldownLayer.fillAmount = 1f - buff.Progress;
            m_buff = buff;
        }

        /// <summary>
        /// Clears the instance in preparation for object pooling.
        /// </summary>
        public void Cleanup()
        {
            // With no buff, Update leaves the overlay untouched.
            m_buff = null;
        }

        void Update()
        {
            if (m_buff != null)
            {
                m_cooldownLayer.fillAmount = 1f - m_buff.Progress;
            }
        }
    }
}

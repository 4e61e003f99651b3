/*
 * Shows the player's progress through the current level as a filled Image, either jumping to each
 * new value or easing toward it. Start looks up the leveling character on the player object,
 * subscribes to experience changes and sets the initial fill. OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    [RequireComponent(typeof(Image))]
    public class XPBar : MonoBehaviour
    {
        [SerializeField]
        bool m_animate;

        [SerializeField]
        float m_animationSpeed = 1f; // percentage per second

        ILevelingCharacter m_character;
        Image m_image;
        float m_fillTarget;

        /// <summary>
        /// Unity callback when the script is first enabled in the first frame.
        /// </summary>
        void Start()
        {
            m_image = GetComponent<Image>();
            m_fillTarget = 0f;
            var player = PlayerController.GetGameObject();
            m_character = player.GetComponent<ILevelingCharacter>();

            m_character.XPChanged += HandleXPChanged;

            // The fill is progress within the current level. With previous-level 100, next-level
            // 300 and experience 150, it is 50 / 200 = 0.25.
            m_fillTarget = (float)(m_character.Experience - m_character.PreviousLevelExperience) /
                (m_character.NextLevelExperience - m_character.PreviousLevelExperience);
            m_image.fillAmount = m_fillTarget;

            // Without animation, Update is disabled and HandleXPChanged writes the fill directly.
            enabled = m_animate;
        }

        void Update()
        {
            if (!Mathf.Approximately(m_image.fillAmount, m_fillTarget))
            {
                m_image.fillAmount = Mathf.Lerp(
                    m_image.fillAmount, m_fillTarget, m_animationSpeed * TimeManager.deltaTime);
            }
        }

        /// <summary>
        /// Unity callback when the script is destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (m_character != null)
            {
                m_character.XPChanged -= HandleXPChanged;
            }
        }

        void HandleXPChanged(ILevelingCharacter character)
        {
            var newFillValue = (float)(character.Experience - character.PreviousLevelExperience) /
                (character.NextLevelExperience - character.PreviousLevelExperience);
            if (m_animate)
            {
                m_fillTarget = newFillValue;
                // A target below the current fill is treated as a level-up. The bar restarts from
                // empty and eases up to the new fraction instead of draining backward.
                if (m_fillTarget < m_image.fillAmount)
                {
                    // A level up return to zero
                    m_image.fillAmount = 0f;
                }
            }
            else
            {
                m_image.fillAmount = newFillValue;
            }
        }
    }
}

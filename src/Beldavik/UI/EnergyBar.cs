/*
 * Drives a filled Image from the energy ratio of the player's current class, either jumping to
 * each new value or easing toward it frame by frame. Start finds the class manager, subscribes to
 * the active class's energy changes and to class switches, and sets the first fill. The handlers
 * then write either the fill itself or the target that Update eases toward.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    [RequireComponent(typeof(Image))]
    public class EnergyBar : MonoBehaviour
    {
        [SerializeField]
        bool m_animate = false;

        [SerializeField]
        float m_animationSpeed = 1f; // percentage per second

        PlayerClassManager m_playerClassManager;
        Image m_image;
        PlayerClass m_lastPlayerClass;
        float m_fillTarget;

        /// <summary>
        /// Unity callback when the script is first enabled in the first frame.
        /// </summary>
        void Start()
        {
            var playerController = PlayerController.GetInstance();
            m_playerClassManager = playerController.GetComponent<PlayerClassManager>();

            m_image = GetComponent<Image>();
            m_fillTarget = 1f;

            m_lastPlayerClass = m_playerClassManager.CurrentClass;

            m_lastPlayerClass.EnergyChanged += HandleEnergyChanged;

            m_fillTarget = (float)m_lastPlayerClass.Energy / m_lastPlayerClass.Stats.MaxEnergy;
            m_image.fillAmount = m_fillTarget;
            m_playerClassManager.ClassChanged += HandlerPlayerClassChanged;

            // Update only runs while the component is enabled, so it switches itself off when not
            // animating. The event handlers still fire, because they are delegate subscriptions.
            enabled = m_animate;
        }

        void Update()
        {
            if (!Mathf.Approximately(m_image.fillAmount, m_fillTarget))
            {
                // Lerp with t = speed × frame time covers that fraction of the remaining gap each
                // frame, so the bar eases out. For example, fill 0.2, target 1, speed 1 and a 0.1
                // s frame give 0.28.
                m_image.fillAmount = Mathf.Lerp(
                    m_image.fillAmount, m_fillTarget, m_animationSpeed * TimeManager.deltaTime);
            }
        }

        /// <summary>
        /// Unity callback when the script is destroyed.
        /// </summary>
        void OnDestroy()
        {
            // These fields are still null if the object is destroyed before Start has run.
            if (m_lastPlayerClass != null)
            {
                m_lastPlayerClass.EnergyChanged -= HandleEnergyChanged;
            }
            if (m_playerClassManager != null)
            {
                m_playerClassManager.ClassChanged -= HandlerPlayerClassChanged;
            }
        }

        void HandlerPlayerClassChanged(PlayerClass playerClass)
        {
            // Detaching from the old class keeps its energy changes from moving the bar after the
            // switch. The new class's value is shown at once, without easing.
            m_lastPlayerClass.EnergyChanged -= HandleEnergyChanged;
            m_lastPlayerClass = playerClass;
            m_lastPlayerClass.EnergyChanged += HandleEnergyChanged;

            m_fillTarget = (float)playerClass.Energy / playerClass.Stats.MaxEnergy;
            m_image.fillAmount = m_fillTarget;
        }

        void HandleEnergyChanged(PlayerClass playerClass)
        {
            if (m_animate)
            {
                m_fillTarget = (float)playerClass.Energy / playerClass.Stats.MaxEnergy;
            }
            else
            {
                m_image.fillAmount = (float)playerClass.Energy / playerClass.Stats.MaxEnergy;
            }
        }
    }
}

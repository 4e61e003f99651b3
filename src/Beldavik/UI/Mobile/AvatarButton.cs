/*
 * Button that shows the player's current class icon and asks MobileInputAdapter to cycle the class
 * when pressed. Awake finds the PlayerClassManager on the player and subscribes to ClassChanged,
 * Start sets the first icon, and later class changes replace it through the handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI.Mobile
{
    public class AvatarButton : MonoBehaviour
    {
        [SerializeField]
        private Image m_icon;

        private PlayerClassManager m_classManager;

        /// <summary>
        /// Subscribing here, before Start reads CurrentClass, means no class change that follows
        /// goes unseen by the icon.
        /// </summary>
        private void Awake()
        {
            PlayerController player = PlayerController.GetInstance();
            m_classManager = player.GetComponent<PlayerClassManager>();
            m_classManager.ClassChanged += HandlePlayerClassChanged;
        }
        private void Start()
        {
            m_icon.overrideSprite = m_classManager.CurrentClass.Icon;
        }
        /// <summary>
        /// Unsubscribes only if Awake got as far as storing the class manager.
        /// </summary>
        private void OnDestroy()
        {
            if (m_classManager != null)
            {
                m_classManager.ClassChanged -= HandlePlayerClassChanged;
            }
        }

        private void HandlePlayerClassChanged(PlayerClass playerClass)
        {
            m_icon.overrideSprite = playerClass.Icon;
        }

        public void CyclePlayerClass()
        {
            MobileInputAdapter.CycleClass();
        }
    }
}

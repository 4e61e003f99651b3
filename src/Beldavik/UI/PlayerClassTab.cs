/*
 * Clickable tab tied to one PlayerClassType. Pressing it raises Clicked with the tab itself, but
 * only while it is interactable. An owner calls OnContentChanged with the current type, and the
 * tab shows its selected sprite only when that type matches its own. The Interactable flag also
 * tints the child Text between the enabled and disabled colors.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Beldavik.UI
{
    /// <summary>
    /// Tab that can be clicked on. Attached to a GameObject with
    /// <see cref="UnityEngine.UI.Image"> component.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class PlayerClassTab : MonoBehaviour, IPointerDownHandler
    {
        public event Action<PlayerClassTab> Clicked;

        [SerializeField]
        private Sprite m_normal;
        [SerializeField]
        private Sprite m_selected;
        [SerializeField]
        private PlayerClassType m_content;

        private Image m_image;
        private Text m_text;
        private bool m_interactable;
        [SerializeField]
		private Color m_enabledColor = Color.white;
		[SerializeField]
		private Color m_disabledColor = Color.white;
        

        public PlayerClassType Content
        {
            get { return m_content; }
        }

        public bool Interactable
        {
            get { return m_interactable; }
            set 
            { 
                m_interactable = value; 
				m_text.color = m_interactable ? m_enabledColor : m_disabledColor;
            }
        }

        private void Awake()
        {
            // The Interactable setter writes m_text, so m_text must be found here before
            // Interactable is set below; this needs a Text on this object or a child.
            m_text = GetComponentInChildren<Text>();
            m_image = GetComponent<Image>();
            // The tab starts with the selected look until the first OnContentChanged call.
            m_image.overrideSprite = m_selected;
            Interactable = true;
        }

        public void OnContentChanged(PlayerClassType content)
        {
            if (content == m_content)
            {
                m_image.overrideSprite = m_selected;
            }
            else
            {
                m_image.overrideSprite = m_normal;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_interactable)
            {
                if (Clicked != null)
                {
                    Clicked(this);
                }
            }
        }
    }
}

// Stand-in for the Unity engine: the UI components (UnityEngine.UI), written from the game's calls.
// Nothing is drawn and nothing is laid out: the widgets keep the values written to them, clamp them
// as the engine does, and raise their events when a value changes or when the host clicks them
// (Host.Click, Host.Type). A widget is usable while it is interactable and the canvas
// groups over it allow interaction. RectOffset, which the layout groups hold, is here too.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Graphics ------------------------------------------------------------------------------------

    /// <summary>A visible UI element; its object's transform is a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_color = Color.white;

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        Sprite m_sprite;
        Sprite m_overrideSprite;
        float m_fillAmount = 1f;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        /// <summary>The sprite shown instead of sprite while set; reads back the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get { return m_overrideSprite != null ? m_overrideSprite : m_sprite; }
            set { m_overrideSprite = value; }
        }

        /// <summary>The filled share, clamped to 0..1.</summary>
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : MaskableGraphic
    {
        string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    // Selectables ---------------------------------------------------------------------------------

    /// <summary>A widget the player can use while it is interactable and the canvas groups over it allow it.</summary>
    public class Selectable : UIBehaviour
    {
        bool m_interactable = true;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        /// <summary>Whether the player can use it now: interactable, and allowed by the canvas groups over it.</summary>
        internal bool IsInteractable()
        {
            return m_interactable && CanvasGroup.AllowInteraction(transform);
        }

        internal bool Usable { get { return isActiveAndEnabled && IsInteractable(); } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_onClick; } }

        /// <summary>A click raises onClick while the button is usable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            m_onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool m_isOn;
        ToggleEvent m_onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_onValueChanged; } }

        /// <summary>On or off; a change raises onValueChanged.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value) return;
                m_isOn = value;
                m_onValueChanged.Invoke(value);
            }
        }

        /// <summary>A click flips isOn while the toggle is usable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Usable) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_minValue;
        float m_maxValue = 1f;
        float m_value;
        SliderEvent m_onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_onValueChanged; } }

        public float minValue
        {
            get { return m_minValue; }
            set
            {
                if (m_minValue == value) return;
                m_minValue = value;
                Set(m_value);
            }
        }

        public float maxValue
        {
            get { return m_maxValue; }
            set
            {
                if (m_maxValue == value) return;
                m_maxValue = value;
                Set(m_value);
            }
        }

        /// <summary>The value, clamped to minValue..maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_value; }
            set { Set(value); }
        }

        /// <summary>The value as a share of the range, 0 at minValue and 1 at maxValue.</summary>
        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(m_minValue, m_maxValue)) return 0f;
                return Mathf.Clamp01((m_value - m_minValue) / (m_maxValue - m_minValue));
            }
            set { Set(m_minValue + (m_maxValue - m_minValue) * Mathf.Clamp01(value)); }
        }

        void Set(float input)
        {
            float v = input < m_minValue ? m_minValue : input > m_maxValue ? m_maxValue : input;
            if (m_value == v) return;
            m_value = v;
            m_onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        float m_size = 0.2f;

        /// <summary>The share of the content the handle stands for, 0..1.</summary>
        public float size
        {
            get { return m_size; }
            set { m_size = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string m_text = "";
        OnChangeEvent m_onValueChanged = new OnChangeEvent();
        SubmitEvent m_onEndEdit = new SubmitEvent();

        /// <summary>Raised with the new text whenever the text changes.</summary>
        public OnChangeEvent onValueChanged { get { return m_onValueChanged; } }

        /// <summary>Raised with the text when the player finishes editing.</summary>
        public SubmitEvent onEndEdit { get { return m_onEndEdit; } }

        /// <summary>The text; a change raises onValueChanged.</summary>
        public string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? "";
                if (m_text == v) return;
                m_text = v;
                m_onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        List<OptionData> m_options = new List<OptionData>();
        int m_value;
        DropdownEvent m_onValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_options; } }

        /// <summary>The index of the chosen option, clamped to the options (0 when there are none); a change raises onValueChanged.</summary>
        public int value
        {
            get { return m_value; }
            set
            {
                int v = Mathf.Clamp(value, 0, Mathf.Max(0, m_options.Count - 1));
                if (m_value == v) return;
                m_value = v;
                m_onValueChanged.Invoke(v);
            }
        }

        /// <summary>Removes every option; the choice goes back to the first, without an event.</summary>
        public void ClearOptions()
        {
            m_options.Clear();
            m_value = 0;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) m_options.Add(new OptionData(option));
        }
    }

    // Scroll view -----------------------------------------------------------------------------------

    /// <summary>A scroll view. It keeps its scroll positions as written; each frame (and on
    /// Canvas.ForceUpdateCanvases) it sizes its scrollbars to the share of the content that its own
    /// rectangle shows.</summary>
    public class ScrollRect : UIBehaviour
    {
        RectTransform m_content = null;
        bool m_horizontal = true;
        bool m_vertical = true;
        Scrollbar m_horizontalScrollbar = null;
        Scrollbar m_verticalScrollbar = null;
        float m_verticalNormalizedPosition = 1f;

        public RectTransform content { get { return m_content; } }

        public bool horizontal
        {
            get { return m_horizontal; }
            set { m_horizontal = value; }
        }

        public bool vertical
        {
            get { return m_vertical; }
            set { m_vertical = value; }
        }

        /// <summary>1 at the top of the content, 0 at the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get { return m_verticalNormalizedPosition; }
            set { m_verticalNormalizedPosition = value; }
        }

        public Scrollbar horizontalScrollbar { get { return m_horizontalScrollbar; } }
        public Scrollbar verticalScrollbar { get { return m_verticalScrollbar; } }

        void LateUpdate() { UpdateScrollbars(); }

        internal void UpdateScrollbars()
        {
            RectTransform view = transform as RectTransform;
            if (m_content == null || view == null) return;
            Rect shown = view.rect, whole = m_content.rect;
            if (m_horizontalScrollbar != null) m_horizontalScrollbar.size = Share(shown.width, whole.width);
            if (m_verticalScrollbar != null) m_verticalScrollbar.size = Share(shown.height, whole.height);
        }

        static float Share(float shown, float whole)
        {
            return whole <= 0f ? 1f : Mathf.Clamp01(shown / whole);
        }
    }

    // Layout ----------------------------------------------------------------------------------------

    /// <summary>Lays out its children; nothing is laid out here, the settings are kept.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        RectOffset m_padding = new RectOffset();

        public RectOffset padding { get { return m_padding; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>Lays the children out vertically now; nothing to do without drawing.</summary>
        public void SetLayoutVertical() { }
    }

    /// <summary>Sizes its object to its content; nothing is sized here.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
    }
}

namespace UnityEngine
{
    /// <summary>Offsets from the edges of a rectangle, as a layout group's padding.</summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_top;

        public int top
        {
            get { return m_top; }
            set { m_top = value; }
        }
    }
}

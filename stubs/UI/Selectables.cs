// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, Slider, InputField.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Image m_Image;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>The Image this control tints: the one set here, else the Image on its own GameObject.</summary>
        public Image image
        {
            get => m_Image != null ? m_Image : GetComponent<Image>();
            set => m_Image = value;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick ??= new ButtonClickedEvent();
            set => m_OnClick = value;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged ??= new ToggleEvent();
            set => m_OnValueChanged = value;
        }

        /// <summary>Setting a new value raises onValueChanged; setting the same value does nothing.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float current;
        [SerializeField] SliderEvent changed = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => changed ??= new SliderEvent();
            set => changed = value;
        }

        /// <summary>Kept in [0, 1], the range every slider in the game has; a change raises onValueChanged.</summary>
        public virtual float value
        {
            get => current;
            set
            {
                float before = current;
                SetValueWithoutNotify(value);
                if (current != before) onValueChanged.Invoke(current);
            }
        }

        public virtual void SetValueWithoutNotify(float input) => current = Mathf.Clamp01(input);
    }

    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        /// <summary>Never null: setting null stores an empty string.</summary>
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}

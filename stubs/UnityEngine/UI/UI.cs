// Stand-in for Unity's UnityEngine.UI components, with no drawing or layout: Graphic, Text, Image,
// Selectable, Button, Toggle, Slider, Dropdown, Shadow, Outline, GraphicRaycaster, plus TextAnchor and
// FontStyle. They keep their values; value changes and clicks raise their UnityEvents. The events and
// dropdown options belong to the component instance (a clone made by Instantiate starts with none).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}

namespace UnityEngine.UI
{
    /// <summary>Per-instance reference values, held outside the component's fields.</summary>
    internal static class InstanceData<TOwner, TValue> where TOwner : class where TValue : class, new()
    {
        private static readonly ConditionalWeakTable<TOwner, TValue> table = new ConditionalWeakTable<TOwner, TValue>();

        public static TValue Get(TOwner owner)
        {
            return table.GetValue(owner, _ => new TValue());
        }

        public static void Set(TOwner owner, TValue value)
        {
            table.AddOrUpdate(owner, value);
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public bool supportRichText { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Empty in this stub; Unity resizes the image's RectTransform to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize()
        {
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        /// <summary>Interactable unless switched off here or by a CanvasGroup above it.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            // Every CanvasGroup above counts here. Unity skips disabled groups and stops climbing
            // at a group with ignoreParentGroups set.
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick
        {
            get { return InstanceData<Button, ButtonClickedEvent>.Get(this); }
            set { InstanceData<Button, ButtonClickedEvent>.Set(this, value); }
        }

        /// <summary>A click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // The event data is ignored, so a click with any pointer button invokes onClick;
            // Unity's Button reacts only to the left button.
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn = true;

        public ToggleEvent onValueChanged
        {
            get { return InstanceData<Toggle, ToggleEvent>.Get(this); }
            set { InstanceData<Toggle, ToggleEvent>.Set(this, value); }
        }

        /// <summary>A change of the value invokes onValueChanged with the new value.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A click with any pointer button flips the value here, while Unity's Toggle reacts
            // only to the left button. No toggle group is consulted either.
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;

        public SliderEvent onValueChanged
        {
            get { return InstanceData<Slider, SliderEvent>.Get(this); }
            set { InstanceData<Slider, SliderEvent>.Set(this, value); }
        }

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }

        /// <summary>Clamped to [minValue, maxValue] (rounded with wholeNumbers); a change invokes onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        private void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private class OptionList
        {
            public List<OptionData> options = new List<OptionData>();
        }

        private int m_Value;

        public Text captionText { get; set; }

        public DropdownEvent onValueChanged
        {
            get { return InstanceData<Dropdown, DropdownEvent>.Get(this); }
            set { InstanceData<Dropdown, DropdownEvent>.Set(this, value); }
        }

        public List<OptionData> options
        {
            get { return InstanceData<Dropdown, OptionList>.Get(this).options; }
            set
            {
                InstanceData<Dropdown, OptionList>.Get(this).options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        /// <summary>Clamped to the option indexes; a change invokes onValueChanged and updates the caption.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (m_Value == v)
                {
                    return;
                }
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string text in options)
            {
                this.options.Add(new OptionData(text));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value < options.Count ? options[m_Value].text ?? string.Empty : string.Empty;
            }
        }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow
    {
    }

    /// <summary>Marks a canvas as clickable; the host finds the element under a click itself.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }
}

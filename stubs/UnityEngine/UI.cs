// Stand-in for the engine's UI module (UnityEngine.UI) with the plain state of each control:
// Graphic, Text, RawImage, Selectable, Button, Toggle, Slider, Dropdown, InputField and ScrollRect.
// Nothing is laid out or drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Canvas canvas { get { return GetComponentInParent<Canvas>(true); } }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// A null set here is kept as null, whereas Unity's Text stores an empty string instead.
        /// </summary>
        public virtual string text { get; set; } = string.Empty;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>
        /// Returns only the flag here; Unity's Selectable also gives false when a parent
        /// CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() { return interactable; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Flip();
        }

        private void Flip()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        private float _value;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp(wholeNumbers ? (float)System.Math.Round(value) : value, minValue, maxValue); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public int value
        {
            get { return _value; }
            set
            {
                // With no options this clamps to -1 and fires the event; Unity's Dropdown, while
                // playing, ignores the set when there are no options.
                int clamped = Mathf.Clamp(value, 0, options.Count - 1);
                if (_value == clamped) return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;

        /// <summary>
        /// Does nothing in this stub; Unity's ScrollRect stops the scroll's inertia by setting its
        /// velocity to zero.
        /// </summary>
        public void StopMovement() { }
    }
}

// Stand-in for Unity UI's interactive controls (UnityEngine.UI Selectable, Button, Toggle,
// ToggleGroup, Slider): they hold their values and fire their UnityEvents; a click is
// IPointerClickHandler.OnPointerClick (or onClick.Invoke()).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        bool interactableValue = true;
        public bool interactable { get => interactableValue; set => interactableValue = value; }
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!interactableValue) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        /// <summary>
        /// These handlers do nothing here; Unity's Selectable uses them to track hover, press and
        /// selection and to play its colour, sprite or animation transition.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is not read, so any mouse button clicks; Unity's Button only reacts to the
            // left one.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool isOnValue;
        ToggleGroup groupValue;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public bool isOn { get => isOnValue; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        public ToggleGroup group
        {
            get => groupValue;
            set { groupValue?.toggles.Remove(this); groupValue = value; if (value != null) { value.toggles.Add(this); if (isOnValue) value.NotifyToggleOn(this, true); } }
        }
        void Set(bool value, bool notify)
        {
            if (isOnValue == value) return;
            // The group's rule holds here even when the group or this toggle is inactive; Unity
            // applies it only while both are active and enabled.
            if (!value && groupValue != null && !groupValue.allowSwitchOff && groupValue.ActiveToggles().All(t => t == this)) return;
            isOnValue = value;
            if (value) groupValue?.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, any mouse button toggles; Unity's Toggle only reacts to the left
            // one.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void NotifyToggleOn(Toggle on, bool notify)
        {
            foreach (var t in toggles.ToList())
                if (t != on && t.isOn) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t != null && t.isOn).ToList();
        public bool AnyTogglesOn() => toggles.Any(t => t != null && t.isOn);
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            foreach (var t in toggles.ToList()) if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => minValueField; set { minValueField = value; Set(valueField, true); } }
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(valueField, true); } }
        public bool wholeNumbers { get => wholeNumbersField; set { wholeNumbersField = value; Set(valueField, true); } }
        public virtual float value { get => valueField; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValueField, maxValueField) ? 0 : Mathf.InverseLerp(minValueField, maxValueField, valueField);
            set => this.value = Mathf.Lerp(minValueField, maxValueField, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(minValueField, maxValueField), Math.Max(minValueField, maxValueField));
            if (wholeNumbersField) v = Mathf.Round(v);
            if (v == valueField) return;
            valueField = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }
}

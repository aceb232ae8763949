// Stand-in for TextMeshPro's controls (TMPro TMP_InputField, TMP_Dropdown): they hold their text,
// options and value and fire their UnityEvents; the input field shows its text on its text component.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        string textValue = "";
        int caret;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get => Math.Min(caret, textValue.Length); set => caret = Mathf.Clamp(value, 0, textValue.Length); }

        public string text { get => textValue; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
            if (value == textValue) return;
            textValue = value;
            if (textComponent != null)
                textComponent.text = contentType == ContentType.Password || inputType == InputType.Password ? new string('*', value.Length) : value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (notify) onValueChanged.Invoke(value);
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) { isFocused = true; caret = textValue.Length; EventSystem.current.SetSelectedGameObject(gameObject); }
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(textValue);
        }
        public override void Select() { base.Select(); ActivateInputField(); }
        /// <summary>
        /// Selecting by event only fires onSelect here. TMP's field also runs Selectable's
        /// selection handling and activates itself for editing.
        /// </summary>
        public override void OnSelect(BaseEventData eventData) => onSelect.Invoke(textValue);
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(textValue); }
        /// <summary>What the Enter key does in a single-line or multi-line-submit field.</summary>
        public void Submit()
        {
            onSubmit.Invoke(textValue);
            DeactivateInputField();
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }

        int valueField;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public int value { get => valueField; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Set(int input, bool notify)
        {
            int v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (v == valueField) return;
            valueField = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }
        public void ClearOptions() { options.Clear(); valueField = 0; RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { foreach (var s in list) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void RefreshShownValue()
        {
            var data = valueField < options.Count ? options[valueField] : null;
            if (captionText != null) captionText.text = data?.text ?? "";
            if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = data?.image != null; }
        }
    }
}

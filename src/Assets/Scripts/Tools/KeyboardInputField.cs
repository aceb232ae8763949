/*
 * Handles submit for a TMP_InputField on the same object when the field is set to MultiLineSubmit.
 * With a shift key held, it inserts a newline at the caret. Otherwise it fires onPressReturn and
 * clears the text 0.1 seconds later. In both cases focus goes back to the field so typing can
 * continue.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class KeyboardInputField : MonoBehaviour
{
    [SerializeField]
    private UnityEvent onPressReturn; 

    private TMP_InputField inputField; 

    protected void OnEnable()
    {
        inputField = GetComponent<TMP_InputField>();
        if(inputField.lineType == TMP_InputField.LineType.MultiLineSubmit)
        {
            // Removing the handler before adding it keeps repeated enables from registering
            // OnSubmit more than once.
            inputField.onSubmit.RemoveListener(OnSubmit);
            inputField.onSubmit.AddListener(OnSubmit);
        }
    }

    protected void Update()
    {
    }
    private void OnSubmit(String toSubmit)
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            inputField.text = inputField.text.Insert(inputField.caretPosition, "\n");
        }
        else
        {
            onPressReturn?.Invoke();
            // Clearing is deferred through LeanTween, so the submitted text stays in the field for
            // 0.1 seconds after onPressReturn has run.
            LeanTween.delayedCall(0.1f, () => 
            {
                inputField.text = "";
            });
        }
        inputField.Select();
        inputField.ActivateInputField();
    }
    private void OnPaste(string data)
    {
        inputField.text = inputField.text.Insert(inputField.caretPosition, data);
    }
}

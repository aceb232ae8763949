// Keyboard shortcuts: each frame, a pressed key runs the enabled KeyboardAction of highest priority registered for it
// (not while typing in an input field, unless that action ignores input fields).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class KeyboardMng : MonoBehaviour
{
    public static KeyboardMng Instance;

    private List<KeyboardAction> actions = new List<KeyboardAction>();

    public KeyboardMng()
    {
        Instance = this;
    }

    public void RegisterAction(KeyboardAction action)
    {
        if (!actions.Contains(action))
            actions.Add(action);
    }

    public void UnregisterAction(KeyboardAction action)
    {
        actions.Remove(action);
    }

    private void Update()
    {
        bool typing = EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null
            && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null
            && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>().isFocused;

        List<KeyCode> handled = new List<KeyCode>();
        List<KeyboardAction> sorted = new List<KeyboardAction>(actions);
        sorted.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        foreach (KeyboardAction action in sorted)
        {
            if (action == null || handled.Contains(action.Key) || !Input.GetKeyDown(action.Key))
                continue;
            if (typing && !action.IgnoreInputFields)
                continue;
            handled.Add(action.Key);
            action.Actions.Invoke();
        }
    }
}

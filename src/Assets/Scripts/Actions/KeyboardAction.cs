/*
 * Lets a key, a priority and a UnityEvent be set in the inspector, and keeps this component
 * registered with KeyboardMng.Instance only while it is enabled. The read-only properties expose
 * the serialized settings to that manager, which decides how priority and ignoreInputFields are
 * used.
 */
using UnityEngine;
using UnityEngine.Events;

public class KeyboardAction : MonoBehaviour
{
    #region Serialized Variables
    [SerializeField]
    private int priority;
    [SerializeField]
    private KeyCode key;
    [SerializeField]
    private UnityEvent actions;
    [SerializeField]
    private bool ignoreInputFields;
    #endregion
    #region Getters Setters
    public int Priority
    {
        get => priority;
    }
    public KeyCode Key
    {
        get => key;
    }
    public UnityEvent Actions
    {
        get => actions;
    }
    public bool IgnoreInputFields
    {
        get => ignoreInputFields;
    }
    #endregion
    #region Monobehavior Callbacks
    protected void OnEnable()
    {
        Register();
    }
    protected void OnDisable()
    {
        Unregister();
    }
    #endregion
    #region Register Helpers
    private void Register()
    {
        KeyboardMng.Instance.RegisterAction(this);
    }
    private void Unregister()
    {
        KeyboardMng.Instance.UnregisterAction(this);
    }
    #endregion
}

/*
 * Passes Unity's visibility callbacks for this object's renderer on to delegates. Other code adds
 * these delegates with SetCallbacks and removes them with RemoveCallbacks.
 */
using System;
using UnityEngine;

public class VisibilityChecker : MonoBehaviour
{
    #region Private variables
    Action onVisible;
    Action onInvisible;
    #endregion
    #region Getters Setters
    public Action OnVisible => onVisible;
    public Action OnInvisible => onInvisible;
    #endregion
    #region Monobehavior Functions
    private void OnBecameVisible()
    {
        onVisible?.Invoke();
    }
    private void OnBecameInvisible()
    {
        onInvisible?.Invoke();
    }
    #endregion
    #region Public Functions
    public void SetCallbacks(Action oV, Action oI)
    {
        // Delegates are combined with += rather than replaced, so several callers can stack and
        // adding the same delegate twice runs it twice. RemoveCallbacks must be given the same
        // delegate instances to remove them.
        this.onVisible += oV;
        this.onInvisible += oI;
    }
    public void RemoveCallbacks(Action visible, Action invisible)
    {
        this.onVisible -= visible;
        this.onInvisible -= invisible;
    }
    #endregion
}

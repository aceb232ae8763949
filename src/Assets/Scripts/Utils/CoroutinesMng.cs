// Singleton that runs the coroutines started through Coroutines; it lives across scene loads.
using UnityEngine;

public class CoroutinesMng : MonoBehaviour
{
    public static CoroutinesMng Instance;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Stops the coroutine if it is running and clears its variable.
    public void SecureStop(ref Coroutine c)
    {
        if (c != null)
        {
            StopCoroutine(c);
        }
        c = null;
    }
}

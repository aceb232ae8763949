/*
 * Singleton MonoBehaviour holding a serialized ChromeCustomTab reference and exposing OpenURL
 * through its static Instance.
 */
using OneDevApp.CustomTabPlugin;


using UnityEngine;

public class SecureWebMng : MonoBehaviour
{
    public static SecureWebMng Instance;

    [SerializeField] private ChromeCustomTab chromeCustomTab;

    public SecureWebMng()
    {
        Instance = this;
    }

    public void OpenURL(string url)
    {
    }
}

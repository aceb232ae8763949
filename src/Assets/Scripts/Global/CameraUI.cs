// Put on the camera that renders the UI canvases: CameraUI.Instance is that camera (screen points of UI elements).
using UnityEngine;

public class CameraUI : MonoBehaviour
{
    public static Camera Instance;

    private void Awake()
    {
        Instance = GetComponent<Camera>();
        if (Instance == null)
            Instance = gameObject.AddComponent<Camera>();
    }
}

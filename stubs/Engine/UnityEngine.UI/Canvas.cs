// Stand-in for Unity's UI-related core types (UnityEngine Canvas, CanvasGroup, RectTransformUtility)
// and the host's "screen": ScreenText.ActiveTexts() lists the texts shown in the scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas => GetComponentsInParent<Canvas>(true).LastOrDefault() ?? this;
        /// <summary>Layout is not computed by the stand-in: nothing to update.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>World point to screen pixels through the camera (a null camera: screen-space overlay, world = screen).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.UI
{
    /// <summary>For the host: the texts of the active text components under the scene roots, in hierarchy order.</summary>
    public static class ScreenText
    {
        public static List<string> ActiveTexts() =>
            Runtime.RootObjects().SelectMany(r => r.GetComponentsInChildren<Component>())
                .Select(c => c is TMPro.TMP_Text t && t.enabled ? t.text : c is Text x && x.enabled ? x.text : null)
                .Where(s => !string.IsNullOrEmpty(s)).ToList();
    }
}

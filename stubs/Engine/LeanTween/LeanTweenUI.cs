// Stand-in for LeanTween's UI tweens: alpha and color of the UI graphic (e.g. Image) on a RectTransform.
using UnityEngine;
using UnityEngine.UI;

public static partial class LeanTween
{
    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        var g = rectTransform.GetComponent<Graphic>();
        return Float(rectTransform.gameObject, time, () => g != null ? g.color.a : to, a => { if (g != null) { var c = g.color; c.a = a; g.color = c; } }, to);
    }

    public static LTDescr color(RectTransform rectTransform, Color to, float time)
    {
        var g = rectTransform.GetComponent<Graphic>();
        return Col(rectTransform.gameObject, time, () => g != null ? g.color : to, c => { if (g != null) g.color = c; }, to);
    }
}

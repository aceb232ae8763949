// Stand-in for DOTween's UI shortcut extension methods (DOFade on CanvasGroup and on UI graphics such as Image).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, duration, () => target.alpha, v => target.alpha = v, endValue);
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            ShortcutExtensions.Float(target, duration, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue);
    }
}

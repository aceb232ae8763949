// Stand-in for Unity UI's graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, Text): they hold
// colour, material, sprite and fill values; nothing is drawn. CrossFadeAlpha follows game time.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color colorValue = Color.white;
        Material materialValue;
        Action fade;
        public virtual Color color { get => colorValue; set => colorValue = value; }
        public virtual Material material { get => materialValue ?? defaultMaterial; set => materialValue = value; }
        public virtual Material materialForRendering => material;
        public virtual Material defaultMaterial => defaultGraphicMaterial ??= new Material((Shader)null) { name = "Default UI Material" };
        static Material defaultGraphicMaterial;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public virtual void SetAllDirty() { SetMaterialDirty(); SetVerticesDirty(); }
        /// <summary>
        /// Marks nothing for a canvas rebuild, unlike Unity.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }

        /// <summary>Moves the colour's alpha to alpha over duration seconds of game time.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (fade != null) Runtime.OnFrame -= fade;
            // ignoreTimeScale is never read, so the fade always follows Time.time, and it writes
            // color.a itself; Unity fades the CanvasRenderer's alpha, leaves color as it is, and
            // uses unscaled time when ignoreTimeScale is true.
            float from = color.a, start = Time.time;
            fade = () =>
            {
                if (this == null) { Runtime.OnFrame -= fade; return; }
                float t = duration <= 0 ? 1 : Mathf.Clamp01((Time.time - start) / duration);
                var c = color; c.a = from + (alpha - from) * t; color = c;
                if (t >= 1) { Runtime.OnFrame -= fade; fade = null; }
            };
            Runtime.OnFrame += fade;
            if (duration <= 0) fade();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }
        float fillAmountValue = 1f;
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overrideSpriteValue ?? sprite; set => overrideSpriteValue = value; }
        Sprite overrideSpriteValue;
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fillAmountValue; set => fillAmountValue = Mathf.Clamp01(value); }
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public bool preserveAspect { get; set; }
        public Texture mainTexture => overrideSprite?.texture;
        /// <summary>Sizes the RectTransform to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (overrideSprite != null && rectTransform != null) rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }
}

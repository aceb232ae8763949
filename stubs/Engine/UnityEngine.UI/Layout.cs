// Stand-in for Unity UI's ScrollRect and layout components (UnityEngine.UI ScrollRect, LayoutGroup,
// Horizontal/Vertical/GridLayoutGroup, LayoutElement, LayoutRebuilder). No layout is computed;
// the scroll position is held, moves the content within the viewport and fires onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, Runtime.IPlaceholderFill
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        // field names as Unity's (game code reaches them by reflection)
        RectTransform m_Content;
        RectTransform m_Viewport;
        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_ContentStartPosition;
        /// <summary>
        /// Stored and read back as set, starting at (0, 1); Unity's ScrollRect reads the normalized
        /// position from where the content currently sits in the viewport.
        /// </summary>
        Vector2 position = new Vector2(0, 1);
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Only stored: no inertia runs, whereas Unity's ScrollRect moves the content by its
        /// velocity each frame.
        /// </summary>
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public void StopMovement() => m_Velocity = Vector2.zero;

        public Vector2 normalizedPosition { get => position; set => SetPosition(value); }
        public float horizontalNormalizedPosition { get => position.x; set => SetPosition(new Vector2(value, position.y)); }
        public float verticalNormalizedPosition { get => position.y; set => SetPosition(new Vector2(position.x, value)); }

        void SetPosition(Vector2 p)
        {
            if (p == position) return;
            position = p;
            var view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content != null && view != null)
            {
                var hidden = m_Content.rect.size - view.rect.size;
                var a = m_Content.anchoredPosition;
                if (hidden.x > 0) a.x = -hidden.x * p.x;
                if (hidden.y > 0) a.y = hidden.y * (1 - p.y);
                m_Content.anchoredPosition = a;
            }
            onValueChanged.Invoke(p);
        }

        void Runtime.IPlaceholderFill.FillPlaceholders(GameObject owner)
        {
            if (m_Viewport == null) { var v = new GameObject("Viewport"); v.transform.SetParent(owner.transform, false); m_Viewport = (RectTransform)v.transform; }
            if (m_Content == null) { var c = new GameObject("Content"); c.transform.SetParent(m_Viewport, false); m_Content = (RectTransform)c.transform; }
        }
    }

    public class LayoutGroup : UIBehaviour { }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Layout is not computed by the stand-in: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        /// <summary>
        /// Also empty; Unity queues the rect for a layout rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

// Stand-in for Unity's UnityEngine.EventSystems: the UIBehaviour base, the EventSystem (current
// selection), the pointer event data and the handler interfaces that components implement.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentValue;
        /// <summary>The active event system; one is made (kept across scenes) when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                // Unlike here, Unity's EventSystem.current gives null when no event system is
                // enabled and never creates one.
                if (currentValue == null) currentValue = FindObjectOfType<EventSystem>();
                if (currentValue == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    currentValue = go.AddComponent<EventSystem>();
                }
                return currentValue;
            }
            set => currentValue = value;
        }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null) ExecuteEvents.Execute<IDeselectHandler>(old, new BaseEventData(this), (h, d) => h.OnDeselect(d));
            if (selected != null) ExecuteEvents.Execute<ISelectHandler>(selected, new BaseEventData(this), (h, d) => h.OnSelect(d));
        }
        void OnEnable() { if (currentValue == null) currentValue = this; }
        void OnDisable() { if (currentValue == this) currentValue = null; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem; }
        /// <summary>
        /// Holds the EventSystem itself; in Unity, currentInputModule is the BaseInputModule that
        /// sent the event.
        /// </summary>
        internal EventSystem currentInputModule;
        public bool used { get; private set; }
        public void Use() => used = true;
        public GameObject selectedObject { get => currentInputModule?.currentSelectedGameObject; set => currentInputModule?.SetSelectedGameObject(value); }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public int pointerId { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public bool dragging { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Sends an event to the handlers on a GameObject (what the input module does on a click).</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);
        public static bool Execute<T>(GameObject target, BaseEventData data, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
            foreach (var h in handlers) Runtime.Safe(() => functor(h, data));
            return handlers.Count > 0;
        }
    }
}

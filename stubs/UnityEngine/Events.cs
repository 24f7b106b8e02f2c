// Stand-in for UnityEngine.Events and UnityEngine.EventSystems: events, listeners, pointer and drag
// handlers, and the pointer input that the Player (or a test) sends. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates Unity's event and pointer-handler types, and adds static EventSystem.Click and
    /// Drag. These walk from a GameObject up through its parents to the first handler that is
    /// enabled or not a Behaviour, and call it directly. Drag also feeds Input and advances Engine
    /// frames between moves.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        /// <summary>Listeners set in the (unwritten) scene: none here.</summary>
        public int GetPersistentEventCount() { return 0; }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        /// <summary>
        /// Invoke calls only the listeners added in code. It works on a copy of the list, so a
        /// listener may add or remove others. Unity's UnityEvent also calls the persistent
        /// listeners set in the Inspector.
        /// </summary>
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 arg) { foreach (var c in calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public bool used { get; private set; }
        public void Use() { used = true; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public InputButton button;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public bool dragging;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class EventSystem : UIBehaviour
    {
        static T Handler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.GetComponents<T>())
                    if (!(c is Behaviour b) || b.isActiveAndEnabled) return c;
            return null;
        }

        static Vector2 ScreenPoint(GameObject go)
        {
            var p = go.transform.position;
            return new Vector2(p.x + Screen.width / 2f, p.y + Screen.height / 2f);
        }

        /// <summary>A click on go: down, up and click to the handlers (as a touch would send them).</summary>
        public static void Click(GameObject go)
        {
            var e = new PointerEventData { position = ScreenPoint(go), pressPosition = ScreenPoint(go), pointerPress = go };
            Handler<IPointerDownHandler>(go)?.OnPointerDown(e);
            Handler<IPointerUpHandler>(go)?.OnPointerUp(e);
            Handler<IPointerClickHandler>(go)?.OnPointerClick(e);
        }

        /// <summary>Drags from go by (dx, dy) over some frames: touches and mouse in Input, and the drag handlers.</summary>
        public static void Drag(GameObject go, Vector2 by, int frames = 6)
        {
            var start = ScreenPoint(go);
            var e = new PointerEventData { position = start, pressPosition = start, pointerDrag = go, dragging = true };
            Input.Feed(start, TouchPhase.Began);
            Handler<IPointerDownHandler>(go)?.OnPointerDown(e);
            Engine.Frame();
            Handler<IInitializePotentialDragHandler>(go)?.OnInitializePotentialDrag(e);
            Handler<IBeginDragHandler>(go)?.OnBeginDrag(e);
            for (int i = 1; i <= frames; i++)
            {
                var pos = start + by * (i / (float)frames);
                e.delta = pos - e.position;
                e.position = pos;
                Input.Feed(pos, TouchPhase.Moved);
                Handler<IDragHandler>(go)?.OnDrag(e);
                Engine.Frame();
            }
            e.dragging = false;
            Input.Feed(e.position, TouchPhase.Ended);
            Handler<IEndDragHandler>(go)?.OnEndDrag(e);
            Handler<IPointerUpHandler>(go)?.OnPointerUp(e);
            Engine.Frame();
        }
    }
}

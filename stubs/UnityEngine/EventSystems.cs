// Part of the stand-in for the Unity engine: UIBehaviour, EventSystem, pointer events and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the lifecycle messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        internal readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        /// <summary>The EventSystem's selected object (the last pressed Selectable).</summary>
        public GameObject selectedObject
        {
            get { return eventSystem is null ? null : eventSystem.selected; }
            set { if (!(eventSystem is null)) eventSystem.selected = value; }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        /// <summary>The object that took the press (its down handler, else its click handler).</summary>
        public GameObject pointerPress { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        internal GraphicRaycaster module;
        internal int depth;
        internal int sortingOrder;
    }

    public enum EventTriggerType
    {
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3
    }

    /// <summary>Calls its entries' callbacks for the pointer events it receives.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get { if (m_Delegates == null) m_Delegates = new List<Entry>(); return m_Delegates; }
            set { m_Delegates = value; }
        }

        internal void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
    }

    /// <summary>Sends the host's clicks to the UI: raycast, then down, up, click and exit, as a touch does.</summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentSystem;
        internal GameObject selected;

        public static EventSystem current
        {
            get { return currentSystem is null || currentSystem.destroyed ? null : currentSystem; }
            set { currentSystem = value; }
        }

        protected override void OnEnable() { currentSystem = this; }

        protected override void OnDisable()
        {
            if (ReferenceEquals(currentSystem, this)) currentSystem = null;
        }

        /// <summary>All raycasters' hits at the pointer, topmost first.</summary>
        internal static List<RaycastResult> RaycastAll(PointerEventData data)
        {
            List<RaycastResult> all = new List<RaycastResult>();
            foreach (GraphicRaycaster r in Object.FindObjectsOfType<GraphicRaycaster>())
                if (r.isActiveAndEnabled) r.Raycast(data, all);
            all.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
            return all;
        }

        /// <summary>A press and release at a screen point; returns the object hit (null when nothing was hit).</summary>
        internal static GameObject Click(Vector2 position)
        {
            EventSystem es = current;
            PointerEventData data = new PointerEventData(es) { position = position };
            List<RaycastResult> hits = RaycastAll(data);
            if (hits.Count == 0)
            {
                if (!(es is null)) es.selected = null;
                return null;
            }
            GameObject target = hits[0].gameObject;
            data.pointerCurrentRaycast = hits[0];
            if (!(es is null) && GetHandler<Selectable>(target) is null) es.selected = null;

            GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            if (pressed is null) pressed = GetHandler<IPointerClickHandler>(target);
            data.pointerPress = pressed;
            if (!(pressed is null))
            {
                Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                if (ReferenceEquals(pressed, GetHandler<IPointerClickHandler>(target)))
                    Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
            for (Transform t = target.transform; !(t is null); t = t.parent)
            {
                if (t.destroyed) break;
                foreach (Component c in t.gameObject.components.ToArray())
                    if (c is EventTrigger trigger && trigger.isActiveAndEnabled) trigger.Execute(EventTriggerType.PointerExit, data);
            }
            return target;
        }

        private static bool ShouldSend(Component c)
        {
            return !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled);
        }

        private static bool Execute<T>(GameObject go, Action<T> call) where T : class
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is T h) || !ShouldSend(c)) continue;
                any = true;
                try { call(h); }
                catch (Exception e) { Engine.LogException(e); }
            }
            return any;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; !(t is null); t = t.parent)
                if (Execute(t.gameObject, call)) return t.gameObject;
            return null;
        }

        private static GameObject GetHandler<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; !(t is null); t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (c is T && ShouldSend(c)) return t.gameObject;
            return null;
        }
    }
}

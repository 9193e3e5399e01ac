// Part of the stand-in for the Unity engine: GameObject and Component (hierarchy, components, activation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        /// <summary>False for prefab templates: they never join the scene's lifecycle.</summary>
        internal bool inScene;
        internal bool dontDestroyOnLoad;
        internal string tagName = "Untagged";
        internal int layer;

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            Transform tr = new Transform();
            tr.Attach(this);
            components.Add(tr);
            if (inScene)
            {
                Engine.Register(tr);
                Engine.AddRoot(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public string tag
        {
            get { return tagName; }
            set { tagName = value; }
        }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get { return inScene && !destroyed && ActiveChain; }
        }

        /// <summary>Active itself and all its parents (also for templates, which are never in the scene).</summary>
        internal bool ActiveChain
        {
            get
            {
                if (!activeSelfFlag) return false;
                Transform p = transform.parent;
                return p is null || p.gameObject.ActiveChain;
            }
        }

        public bool CompareTag(string tag) { return tagName == tag; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.ActiveInHierarchyChanged(this, now);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentQuiet(type);
            if (activeInHierarchy) Engine.AwakeAndEnable(c);
            return c;
        }

        /// <summary>Adds a component without lifecycle messages (templates, clones under construction).</summary>
        internal Component AddComponentQuiet(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWithRect();
                return transform;
            }
            if (NeedsRect(type) && !(transform is RectTransform)) transform.ReplaceWithRect();
            if (type == typeof(CanvasRenderer) && !(GetComponent<CanvasRenderer>() is null)) return GetComponent<CanvasRenderer>();
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (inScene) Engine.Register(c);
            c.OnAdded();
            return c;
        }

        /// <summary>Canvas and the UnityEngine.UI components (and their subclasses) live on a RectTransform.</summary>
        private static bool NeedsRect(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t == typeof(Canvas) || (t.Assembly == typeof(GameObject).Assembly && t.Namespace == "UnityEngine.UI")) return true;
            return false;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        internal static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.ActiveChain) return;
            foreach (Component c in t.gameObject.components)
                if (!c.destroyed && c is T x) list.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, list);
        }

        /// <summary>Finds an active object by name, or by path "A/B/C" (a leading '/' anchors at a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool anchored = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in Engine.Roots())
            {
                GameObject found = FindIn(root.transform, parts, anchored);
                if (!(found is null)) return found;
            }
            return null;
        }

        private static GameObject FindIn(Transform t, string[] parts, bool anchored)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            if (t.name == parts[parts.Length - 1] && PathMatches(t, parts, anchored)) return t.gameObject;
            foreach (Transform child in t.children.ToArray())
            {
                GameObject found = FindIn(child, parts, anchored);
                if (!(found is null)) return found;
            }
            return null;
        }

        private static bool PathMatches(Transform t, string[] parts, bool anchored)
        {
            Transform cur = t;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (cur is null || cur.name != parts[i]) return false;
                cur = cur.parent;
            }
            return !anchored || cur is null;
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner?.transform; } }

        internal void Attach(GameObject go) { owner = go; }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GameObject.Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        // Engine hooks of the built-in components (no user code runs here).
        internal virtual void OnAdded() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineTick(float deltaTime) { }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool enabledCalled;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) Engine.AwakeAndEnable(this);
                    else Engine.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; } }
    }
}

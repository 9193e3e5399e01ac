// Part of the stand-in for the Unity engine: the scene, the lifecycle messages and the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The live scene and the order in which Unity calls scripts.</summary>
    internal static class Engine
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        /// <summary>Every component of every scene object, in the order they were added.</summary>
        private static readonly List<Component> live = new List<Component>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frameCount;
        internal static bool inFrame;
        private static float fixedTime;
        private static int pendingScene = -1;
        private static bool quitPending;

        // ---- scene membership ----
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
        internal static bool IsRoot(GameObject go) { return roots.Contains(go); }
        internal static int RootIndex(GameObject go) { return roots.IndexOf(go); }
        internal static GameObject[] Roots() { return roots.ToArray(); }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!roots.Remove(go)) return;
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
        }

        internal static void Register(Component c) { live.Add(c); }

        internal static void Replace(Component old, Component now)
        {
            int i = live.IndexOf(old);
            if (i >= 0) live[i] = now;
        }

        internal static IEnumerable<T> FindLive<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
            {
                List<GameObject> gos = new List<GameObject>();
                foreach (GameObject r in roots) GameObject.Collect(r.transform, false, gos);
                foreach (GameObject g in gos)
                    if (g is T t) yield return t;
                if (typeof(T) == typeof(GameObject)) yield break;
            }
            foreach (Component c in live.ToArray())
                if (!c.destroyed && c is T t && c.gameObject.activeInHierarchy) yield return t;
        }

        // ---- messages ----
        /// <summary>The message method Unity would call: the most derived declaration, public or private.</summary>
        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            messages[(type, name)] = m;
            return m;
        }

        internal static void Send(Component c, string name)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = FindMessage(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        }

        /// <summary>Calls a named method with no or one argument (animation events, persistent UnityEvent calls).</summary>
        internal static void SendWithArgument(object target, string name, object arg)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length == 1) args = new[] { Convert(arg, ps[0].ParameterType) };
                    else continue;
                    try { m.Invoke(target, args); }
                    catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
                    return;
                }
            }
        }

        private static object Convert(object value, Type type)
        {
            if (value is null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.Parse(type, value.ToString());
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static void LogException(Exception e)
        {
            StandInHost.exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        // ---- activation ----
        /// <summary>Awake once, then OnEnable when enabled; for a component on an object active in the scene.</summary>
        internal static void AwakeAndEnable(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                b.EngineEnable();
                Send(b, "OnEnable");
            }
            else if (!(c is Behaviour) && !c.destroyed) c.EngineEnable();
        }

        internal static void Disable(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b.enabledCalled) return;
                b.enabledCalled = false;
                b.EngineDisable();
                Send(b, "OnDisable");
            }
            else c.EngineDisable();
        }

        /// <summary>The object (and those of its children that follow it) became active or inactive in the scene.</summary>
        internal static void ActiveInHierarchyChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (nowActive) AwakeAndEnable(c);
                else
                {
                    if (c is MonoBehaviour mb) Scheduler.StopAllOf(mb);
                    Disable(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && child.gameObject.activeInHierarchy == nowActive && !child.destroyed)
                    ActiveInHierarchyChanged(child.gameObject, nowActive);
        }

        // ---- destruction ----
        /// <summary>Destroy: takes effect at the end of the current (or, between frames, the next) frame.</summary>
        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go) DestroyTree(go, true);
            else if (obj is Transform t) DestroyTree(t.gameObject, true);
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        private static void DestroyTree(GameObject go, bool top)
        {
            if (go.destroyed) return;
            if (top && go.activeInHierarchy) ActiveInHierarchyChanged(go, false);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject, false);
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken && !c.destroyed) { c.awoken = false; Send(c, "OnDestroy"); }
            }
            if (top) go.transform.Detach();
            foreach (Component c in go.components)
            {
                live.RemoveAll(x => ReferenceEquals(x, c));
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.gameObject.activeInHierarchy)
            {
                if (c is MonoBehaviour mb) Scheduler.StopAllOf(mb);
                Disable(c);
            }
            if (c.awoken) Send(c, "OnDestroy");
            c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
            live.RemoveAll(x => ReferenceEquals(x, c));
            c.destroyed = true;
        }

        // ---- scenes and quitting ----
        internal static void RequestScene(int index)
        {
            pendingScene = index;
            if (!inFrame) LoadPendingScene();
        }

        private static void LoadPendingScene()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject r in roots.ToArray())
                if (!r.dontDestroyOnLoad) DestroyNow(r);
            StandInHost.SceneBuilder?.Invoke(index);
        }

        internal static void RequestQuit()
        {
            StandInHost.QuitRequested = true;
            quitPending = true;
            if (!inFrame) SendQuit();
        }

        private static void SendQuit()
        {
            quitPending = false;
            foreach (Component c in live.ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnApplicationQuit");
        }

        // ---- the frame ----
        private static Component[] Snapshot() { return live.ToArray(); }

        private static bool Runs(Component c) { return !c.destroyed && c is MonoBehaviour mb && mb.isActiveAndEnabled; }

        internal static void Step(float delta)
        {
            inFrame = true;
            frameCount++;
            Time.Advance(delta);
            Input.BeginFrame();

            foreach (Component c in Snapshot())
            {
                if (Runs(c) && !((MonoBehaviour)c).started)
                {
                    ((MonoBehaviour)c).started = true;
                    Send(c, "Start");
                }
            }

            while (fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (Component c in Snapshot())
                    if (Runs(c) && ((MonoBehaviour)c).started) Send(c, "FixedUpdate");
                Time.inFixedStep = false;
            }

            foreach (Component c in Snapshot())
                if (Runs(c) && ((MonoBehaviour)c).started) Send(c, "Update");

            Scheduler.ResumeAll();

            foreach (Component c in Snapshot())
            {
                if (c.destroyed || !c.gameObject.activeInHierarchy) continue;
                if (c is Behaviour b && !b.enabled) continue;
                try { c.EngineTick(delta); }
                catch (Exception e) { LogException(e); }
            }

            foreach (Component c in Snapshot())
                if (Runs(c) && ((MonoBehaviour)c).started) Send(c, "LateUpdate");

            UI.Layout.Run(roots.ToArray());

            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (pendingScene >= 0) LoadPendingScene();
            inFrame = false;
            if (quitPending) SendQuit();
            Input.EndFrame();
        }

        /// <summary>Forgets the whole scene and all engine state (the host's Reset).</summary>
        internal static void Clear()
        {
            // the player closing: OnApplicationQuit, then the scene is destroyed (OnDisable, OnDestroy)
            if (!StandInHost.QuitRequested) SendQuit();
            foreach (GameObject r in roots.ToArray()) DestroyNow(r);
            foreach (Component c in live) c.destroyed = true;
            foreach (GameObject r in roots)
            {
                List<GameObject> all = new List<GameObject>();
                GameObject.Collect(r.transform, true, all);
                foreach (GameObject g in all) g.destroyed = true;
            }
            roots.Clear();
            live.Clear();
            pendingDestroy.Clear();
            Scheduler.running.Clear();
            frameCount = 0;
            fixedTime = 0f;
            pendingScene = -1;
            quitPending = false;
            inFrame = false;
        }
    }
}

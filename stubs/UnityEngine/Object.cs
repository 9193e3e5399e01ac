// Part of the stand-in for the Unity engine: Object (null after Destroy), Instantiate, Find, Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public string name
        {
            get { return this is Component c && !(c.gameObject is null) ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c && !(c.gameObject is null)) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>Like Unity: a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed;
            bool yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        /// <summary>`if (obj)`: true for a live object.</summary>
        public static implicit operator bool(Object exists) { return !(exists == null); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Cloner.Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation));
        }

        /// <summary>Destroyed at the end of the current frame (now when no frame runs).</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        /// <summary>The first live object of type T on an active GameObject (or a live asset-free object of that type).</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T t in Engine.FindLive<T>()) return t;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(Engine.FindLive<T>()).ToArray();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}

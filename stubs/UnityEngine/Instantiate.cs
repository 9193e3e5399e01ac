// Part of the stand-in for the Unity engine: serialized fields and Instantiate's deep copy with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Which fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
    internal static class Serialization
    {
        private static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out List<FieldInfo> list)) return list;
                list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(CompilerGeneratedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                cache[type] = list;
                return list;
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsSerializable || typeof(Events.UnityEventBase).IsAssignableFrom(t);
        }
    }

    /// <summary>Instantiate: copies a GameObject tree, its components' serialized fields, and remaps inner references.</summary>
    internal static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, KeyValuePair<Vector3, Quaternion>? placement) where T : Object
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyAllFields(original, copy);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CopyTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component sc) CopyFields(sc, (Component)kv.Value, map);

            Transform ct = clone.transform;
            if (!(parent is null))
            {
                parent.AttachChildQuiet(ct);
                if (worldPositionStays) ct.position = source.transform.position;
            }
            else
            {
                Engine.AddRoot(clone);
                if (placement.HasValue)
                {
                    ct.localPosition = placement.Value.Key;
                    ct.localRotation = placement.Value.Value;
                }
                else if (!(source.transform.parent is null))
                {
                    ct.localPosition = source.transform.position;
                    ct.localRotation = source.transform.rotation;
                }
            }
            if (clone.activeInHierarchy) Engine.ActiveInHierarchyChanged(clone, true);
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, false);
            go.inScene = true;
            Engine.Register(go.transform);
            go.activeSelfFlag = src.activeSelfFlag;
            go.tagName = src.tagName;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                Component copy = go.AddComponentQuiet(c.GetType());
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                go.transform.AttachChildQuiet(CopyTree(child.gameObject, map).transform);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Serialization.SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), et, map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, et, map, depth + 1));
                return copy;
            }
            if (t.IsValueType && t.Namespace == "UnityEngine") return value;
            object result = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in Serialization.SerializedFields(t))
                f.SetValue(result, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
            return result;
        }

        private static void CopyAllFields(object src, object dst)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(dst, f.GetValue(src));
        }
    }
}

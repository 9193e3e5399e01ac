// Part of the stand-in for the Unity engine: Transform and RectTransform (hierarchy, positions, UI rects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        Self = 1
    }

    public class Transform : Component
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        internal Transform root { get { return parentTransform is null ? this : parentTransform.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        internal Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        /// <summary>The local placement used for world positions (a root canvas overrides it).</summary>
        internal virtual void GetLocal(out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            pos = m_LocalPosition;
            rot = m_LocalRotation;
            scale = m_LocalScale;
        }

        /// <summary>True for a root canvas: it sits on the screen whatever its parents are.</summary>
        internal virtual bool IsScreenRoot { get { return false; } }

        private Transform Up { get { return IsScreenRoot ? null : parentTransform; } }

        internal Vector3 TransformPoint(Vector3 local)
        {
            GetLocal(out Vector3 p, out Quaternion r, out Vector3 s);
            Vector3 v = p + Quaternion.Rotate(r, Vector3.Scale(s, local));
            return Up is null ? v : Up.TransformPoint(v);
        }

        internal Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 v = Up is null ? world : Up.InverseTransformPoint(world);
            GetLocal(out Vector3 p, out Quaternion r, out Vector3 s);
            return Vector3.Divide(Quaternion.Rotate(r.Inverse(), v - p), s);
        }

        internal Quaternion rotation
        {
            get
            {
                GetLocal(out Vector3 p, out Quaternion r, out Vector3 s);
                return Up is null ? r : Quaternion.Mul(Up.rotation, r);
            }
        }

        internal Vector3 lossyScale
        {
            get
            {
                GetLocal(out Vector3 p, out Quaternion r, out Vector3 s);
                return Up is null ? s : Vector3.Scale(Up.lossyScale, s);
            }
        }

        public Vector3 position
        {
            get { return TransformPoint(Vector3.zero); }
            set { m_LocalPosition = Up is null ? value : Up.InverseTransformPoint(value); }
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            m_LocalRotation = Quaternion.Mul(m_LocalRotation, Quaternion.Euler(eulers));
        }

        /// <summary>Moves along the object's own axes (Space.Self).</summary>
        public void Translate(Vector3 translation)
        {
            position = position + Quaternion.Rotate(rotation, translation);
        }

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in cur.children)
                    if (c.name == part) { next = c; break; }
                if (next is null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!(parent is null) && ReferenceEquals(parent, parentTransform)) return;
            if (parent is null && parentTransform is null && gameObject.inScene && Engine.IsRoot(gameObject)) return;
            for (Transform p = parent; !(p is null); p = p.parentTransform)
                if (ReferenceEquals(p, this)) { Debug.LogError("SetParent: a transform cannot become its own descendant"); return; }

            bool was = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            Detach();
            parentTransform = parent;
            if (parent is null)
            {
                if (gameObject.inScene) Engine.AddRoot(gameObject);
            }
            else
            {
                parent.children.Add(this);
            }

            if (worldPositionStays)
            {
                m_LocalPosition = parent is null ? worldPos : parent.InverseTransformPoint(worldPos);
                m_LocalRotation = parent is null ? worldRot : Quaternion.Mul(parent.rotation.Inverse(), worldRot);
                m_LocalScale = parent is null ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
            }

            bool now = gameObject.activeInHierarchy;
            if (was != now) Engine.ActiveInHierarchyChanged(gameObject, now);
        }

        /// <summary>Leaves the parent's child list (or the scene's root list).</summary>
        internal void Detach()
        {
            if (parentTransform is null) Engine.RemoveRoot(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = null;
        }

        internal void AttachChildQuiet(Transform child)
        {
            child.parentTransform = this;
            children.Add(child);
        }

        private List<Transform> Siblings()
        {
            return parentTransform is null ? null : parentTransform.children;
        }

        public int GetSiblingIndex()
        {
            List<Transform> s = Siblings();
            return s is null ? Engine.RootIndex(gameObject) : s.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings();
            if (s is null) { Engine.SetRootIndex(gameObject, index); return; }
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>Swaps this Transform for a RectTransform with the same placement (UI components need one).</summary>
        internal void ReplaceWithRect()
        {
            RectTransform rt = new RectTransform();
            rt.Attach(gameObject);
            rt.m_LocalPosition = m_LocalPosition;
            rt.m_LocalRotation = m_LocalRotation;
            rt.m_LocalScale = m_LocalScale;
            rt.parentTransform = parentTransform;
            if (!(parentTransform is null)) parentTransform.children[parentTransform.children.IndexOf(this)] = rt;
            foreach (Transform c in children) { c.parentTransform = rt; rt.children.Add(c); }
            children.Clear();
            gameObject.components[0] = rt;
            Engine.Replace(this, rt);
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        /// <summary>The size beyond the anchors' span (a root canvas drives it to the scaled screen).</summary>
        public Vector2 sizeDelta
        {
            get
            {
                if (IsRootCanvas(out float k)) return new Vector2(Screen.width / k, Screen.height / k);
                return m_SizeDelta;
            }
            set { m_SizeDelta = value; }
        }

        /// <summary>The rectangle in local space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize();
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - ps.x * (m_AnchorMax.x - m_AnchorMin.x);
            else m_SizeDelta.y = size - ps.y * (m_AnchorMax.y - m_AnchorMin.y);
        }

        private Vector2 seenSize;
        private bool seen;

        /// <summary>Whether the size differs from the one seen by the last layout pass (false the first time).</summary>
        internal bool SizeChanged()
        {
            Vector2 size = Size();
            bool changed = seen && !size.Equals(seenSize);
            seenSize = size;
            seen = true;
            return changed;
        }

        internal Vector2 Size()
        {
            if (IsRootCanvas(out float k)) return new Vector2(Screen.width / k, Screen.height / k);
            Vector2 ps = ParentSize();
            return new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                               ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        private Vector2 ParentSize()
        {
            return parent is RectTransform p ? p.Size() : new Vector2(0f, 0f);
        }

        /// <summary>A canvas with no canvas above it covers the screen, scaled by its CanvasScaler.</summary>
        internal bool IsRootCanvas(out float scale)
        {
            scale = 1f;
            Canvas c = gameObject?.GetComponent<Canvas>();
            if (c is null) return false;
            for (Transform p = parent; !(p is null); p = p.parent)
                if (!(p.gameObject.GetComponent<Canvas>() is null)) return false;
            scale = c.ScaleFactor();
            return true;
        }

        internal override bool IsScreenRoot { get { return IsRootCanvas(out float k); } }

        internal override void GetLocal(out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            if (IsRootCanvas(out float k))
            {
                pos = new Vector3(Screen.width * m_Pivot.x, Screen.height * m_Pivot.y, 0f);
                rot = Quaternion.identity;
                scale = new Vector3(k, k, k);
                return;
            }
            base.GetLocal(out pos, out rot, out scale);
        }

        /// <summary>Whether a screen point falls inside this rect.</summary>
        internal bool ContainsScreenPoint(Vector2 screen)
        {
            Vector3 local = InverseTransformPoint(new Vector3(screen.x, screen.y, 0f));
            return rect.Contains(new Vector2(local.x, local.y));
        }

        internal Vector2 ScreenCenter()
        {
            Rect r = rect;
            return TransformPoint(new Vector3(r.x + r.width / 2f, r.y + r.height / 2f, 0f));
        }
    }
}

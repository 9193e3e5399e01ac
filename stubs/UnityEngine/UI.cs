// Part of the stand-in for the Unity engine: Canvas and the UnityEngine.UI components (values, clicks, layout, scrolling).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }

    /// <summary>A canvas; one with no canvas above it covers the screen.</summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        internal float ScaleFactor()
        {
            UI.CanvasScaler scaler = GetComponent<UI.CanvasScaler>();
            return scaler is null || !scaler.enabled ? 1f : scaler.ScaleFactor();
        }

        /// <summary>The outermost canvas this one sits in (itself when it is a root).</summary>
        internal Canvas RootCanvas()
        {
            Canvas root = this;
            for (Transform p = transform.parent; !(p is null); p = p.parent)
            {
                Canvas c = p.gameObject.GetComponent<Canvas>();
                if (!(c is null)) root = c;
            }
            return root;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private bool m_BlocksRaycasts = true;

        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    /// <summary>Holds the alpha a Graphic is drawn with; CrossFadeAlpha moves it over frames.</summary>
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private float m_Alpha = 1f;
        private float fadeFrom, fadeTo, fadeDuration, fadeElapsed;
        private bool fading;

        public float GetAlpha() { return m_Alpha; }

        public void SetAlpha(float alpha) { m_Alpha = alpha; }

        internal void FadeTo(float alpha, float duration)
        {
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                fading = false;
                m_Alpha = alpha;
                return;
            }
            fadeFrom = m_Alpha;
            fadeTo = alpha;
            fadeDuration = duration;
            fadeElapsed = 0f;
            fading = true;
        }

        internal override void EngineTick(float deltaTime)
        {
            if (!fading) return;
            fadeElapsed += deltaTime;
            float t = Mathf.Clamp01(fadeElapsed / fadeDuration);
            m_Alpha = fadeFrom + (fadeTo - fadeFrom) * t;
            if (t >= 1f) fading = false;
        }

        internal override void EngineDisable() { if (fading) { fading = false; m_Alpha = fadeTo; } }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        internal CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        internal override void OnAdded()
        {
            if (gameObject.GetComponent<CanvasRenderer>() is null) gameObject.AddComponentQuiet(typeof(CanvasRenderer));
        }

        /// <summary>Fades the CanvasRenderer's alpha to <paramref name="alpha"/> over <paramref name="duration"/> seconds.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer cr = canvasRenderer;
            if (cr is null) return;
            cr.FadeTo(alpha, duration);
        }

        /// <summary>Sizes the rect to the picture's pixel size.</summary>
        public virtual void SetNativeSize() { }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

        /// <summary>The string's width on one line: fontSize per full-width character, half that per ASCII one.</summary>
        internal float PreferredWidth()
        {
            float width = 0f;
            foreach (char ch in m_Text) width += ch < 128 ? m_FontSize / 2f : m_FontSize;
            return width;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public override void SetNativeSize()
        {
            if (m_Sprite is null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = m_Sprite.textureRect.size;
        }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }

        public override void SetNativeSize()
        {
            if (m_Texture is null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }

        /// <summary>Pressing a Selectable selects it.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (isActiveAndEnabled && m_Interactable && !(eventData.eventSystem is null)) eventData.eventSystem.selected = gameObject;
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
        [SerializeField] private ToggleGroup m_Group;

        /// <summary>A toggle turned on turns the others of its group off first.</summary>
        public ToggleGroup group { get { return m_Group; } set { m_Group = value; } }

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>Setting a new value raises onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value || (!value && m_Group != null)) return;
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    foreach (Toggle other in m_Group.transform.GetComponentsInChildren<Toggle>(true))
                        if (other != this && other.m_Group == m_Group) other.SetOff();
                }
                m_OnValueChanged.Invoke(value);
            }
        }

        private void SetOff()
        {
            if (!m_IsOn) return;
            m_IsOn = false;
            m_OnValueChanged.Invoke(false);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    /// <summary>Keeps one toggle of its children on (switching off is not allowed).</summary>
    public class ToggleGroup : UIBehaviour
    {
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [System.Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>0..1; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

        private RectTransform View { get { return m_Viewport is null ? (RectTransform)transform : m_Viewport; } }

        /// <summary>1 shows the top of the content, 0 its bottom.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (m_Content is null) return 0f;
                ContentBounds(out float contentMin, out float contentSize);
                Rect view = View.rect;
                if (contentSize <= view.height) return view.y > contentMin ? 1f : 0f;
                return (view.y - contentMin) / (contentSize - view.height);
            }
            set
            {
                if (m_Content is null) return;
                ContentBounds(out float contentMin, out float contentSize);
                Rect view = View.rect;
                float newMin = view.y - value * (contentSize - view.height);
                Vector3 delta = View.TransformPoint(new Vector3(0f, newMin - contentMin, 0f)) - View.TransformPoint(Vector3.zero);
                m_Content.position = m_Content.position + delta;
            }
        }

        /// <summary>The content's bottom edge and height in the view's space.</summary>
        private void ContentBounds(out float min, out float size)
        {
            Rect r = m_Content.rect;
            float a = View.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.x, r.y, 0f))).y;
            float b = View.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.x, r.y + r.height, 0f))).y;
            min = Mathf.Min(a, b);
            size = Mathf.Abs(b - a);
        }
    }

    /// <summary>Places the active children in cells, left to right and top down (constraintCount columns, or as many as fit).</summary>
    public class GridLayoutGroup : UIBehaviour
    {
        [SerializeField] private int m_ConstraintCount = 2;
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing;

        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

        private List<RectTransform> Items()
        {
            List<RectTransform> items = new List<RectTransform>();
            foreach (Transform t in transform.children)
                if (t.gameObject.activeSelf && t is RectTransform rt) items.Add(rt);
            return items;
        }

        private int Columns(float width)
        {
            if (m_ConstraintCount > 0) return m_ConstraintCount;
            return Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x) / (m_CellSize.x + m_Spacing.x)));
        }

        internal float PreferredHeight()
        {
            RectTransform rt = (RectTransform)transform;
            int rows = Mathf.CeilToInt(Items().Count / (float)Columns(rt.rect.width));
            return rows == 0 ? 0f : rows * m_CellSize.y + (rows - 1) * m_Spacing.y;
        }

        internal void Arrange()
        {
            RectTransform rt = (RectTransform)transform;
            Rect r = rt.rect;
            int cols = Columns(r.width);
            List<RectTransform> items = Items();
            for (int i = 0; i < items.Count; i++)
            {
                RectTransform c = items[i];
                int row = i / cols, col = i % cols;
                c.anchorMin = new Vector2(0f, 1f);
                c.anchorMax = new Vector2(0f, 1f);
                c.sizeDelta = m_CellSize;
                float x = r.x + col * (m_CellSize.x + m_Spacing.x) + c.pivot.x * m_CellSize.x;
                float y = r.y + r.height - row * (m_CellSize.y + m_Spacing.y) - (1f - c.pivot.y) * m_CellSize.y;
                c.localPosition = new Vector3(x, y, c.localPosition.z);
            }
        }
    }

    /// <summary>Sizes its rect to the preferred height of the layout group on the same object, and with
    /// horizontalFit PreferredSize to the preferred width of the Text on it.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained = 0,
            PreferredSize = 2
        }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
    }

    /// <summary>Runs the layout pass after LateUpdate (and before the host raycasts); a rect whose size changed
    /// since the last pass gets OnRectTransformDimensionsChange.</summary>
    internal static class Layout
    {
        internal static void Run(IEnumerable<GameObject> roots)
        {
            foreach (GameObject r in roots) Visit(r.transform);
        }

        private static void Visit(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t is RectTransform rt)
            {
                bool changed = rt.SizeChanged();
                ContentSizeFitter fitter = t.gameObject.GetComponent<ContentSizeFitter>();
                Text text = t.gameObject.GetComponent<Text>();
                if (!(fitter is null) && fitter.enabled && fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize && !(text is null))
                {
                    // fitted before the pass ends, as Unity does before drawing: a change raises the message now
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, text.PreferredWidth());
                    changed |= rt.SizeChanged();
                }
                if (changed)
                    foreach (Component c in t.gameObject.components.ToArray()) Engine.Send(c, "OnRectTransformDimensionsChange");
            }
            GridLayoutGroup grid = t.gameObject.GetComponent<GridLayoutGroup>();
            if (!(grid is null) && grid.enabled)
            {
                ContentSizeFitter fitter = t.gameObject.GetComponent<ContentSizeFitter>();
                if (!(fitter is null) && fitter.enabled)
                    ((RectTransform)t).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, grid.PreferredHeight());
                grid.Arrange();
            }
            foreach (Transform c in t.children.ToArray()) Visit(c);
        }
    }

    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string text) { m_Text = text; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private float m_MatchWidthOrHeight;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

        /// <summary>Unity's formula: a log-space blend of the width and height ratios.</summary>
        internal float ScaleFactor()
        {
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize || m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f) return 1f;
            double logW = System.Math.Log(Screen.width / m_ReferenceResolution.x, 2);
            double logH = System.Math.Log(Screen.height / m_ReferenceResolution.y, 2);
            return (float)System.Math.Pow(2, logW + (logH - logW) * m_MatchWidthOrHeight);
        }
    }

    /// <summary>Finds the Graphics under a screen point on its canvas, topmost first.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
        internal Canvas canvas { get { return GetComponent<Canvas>(); } }

        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c is null || !c.isActiveAndEnabled || !isActiveAndEnabled) return;
            List<RaycastResult> hits = new List<RaycastResult>();
            int depth = 0;
            Collect(transform, eventData.position, c, hits, ref depth, true);
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            resultAppendList.AddRange(hits);
        }

        private void Collect(Transform t, Vector2 point, Canvas c, List<RaycastResult> hits, ref int depth, bool top)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            if (!top)
            {
                GraphicRaycaster nested = go.GetComponent<GraphicRaycaster>();
                if (!(nested is null) && nested.enabled && !(go.GetComponent<Canvas>() is null)) return;
            }
            Graphic g = go.GetComponent<Graphic>();
            if (!(g is null))
            {
                depth++;
                if (g.isActiveAndEnabled && g.raycastTarget && g.rectTransform.ContainsScreenPoint(point) && !Blocked(t))
                    hits.Add(new RaycastResult { gameObject = go, module = this, depth = depth, sortingOrder = c.RootCanvas().sortingOrder });
            }
            foreach (Transform child in t.children.ToArray()) Collect(child, point, c, hits, ref depth, false);
        }

        private static bool Blocked(Transform t)
        {
            for (Transform p = t; !(p is null); p = p.parent)
            {
                CanvasGroup g = p.gameObject.GetComponent<CanvasGroup>();
                if (!(g is null) && g.enabled && !g.blocksRaycasts) return true;
            }
            return false;
        }
    }
}

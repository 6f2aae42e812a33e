// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image, RawImage and GraphicRaycaster (screen-rectangle raycasts).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A drawable UI element: its color, material and whether it catches the pointer. Its screen
    /// rectangle is the RectTransform's position and size (see ScreenRect).
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        #region Fields
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        #endregion

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest Canvas above (or on) this element.</summary>
        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        /// <summary>Drawing order inside its canvas (later siblings are drawn on top).</summary>
        public int depth
        {
            get
            {
                Canvas c = canvas;
                return c == null ? -1 : GraphicRaycaster.DrawOrder(c.transform, transform);
            }
        }

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        /// <summary>
        /// Whether the point hits this graphic once inside its rectangle: yes unless an enclosing
        /// CanvasGroup does not block raycasts.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (group.enabled && group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The element's rectangle in screen pixels: centred on its position moved by the pivot, sized
        /// by sizeDelta (stretched anchors add the parent's size) times the scale.
        /// </summary>
        public static Rect ScreenRect(RectTransform rt)
        {
            Vector2 size = RectSize(rt);
            Vector3 scale = rt.lossyScale;
            float w = size.x * Mathf.Abs(scale.x);
            float h = size.y * Mathf.Abs(scale.y);
            Vector3 p = rt.position;
            return new Rect(p.x - rt.pivot.x * w, p.y - rt.pivot.y * h, w, h);
        }

        private static Vector2 RectSize(RectTransform rt)
        {
            RectTransform parent = rt.parent as RectTransform;
            if (parent == null || (rt.anchorMin == rt.anchorMax))
            {
                return rt.sizeDelta;
            }
            Vector2 parentSize = RectSize(parent);
            return new Vector2(parentSize.x * (rt.anchorMax.x - rt.anchorMin.x) + rt.sizeDelta.x,
                parentSize.y * (rt.anchorMax.y - rt.anchorMin.y) + rt.sizeDelta.y);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        #region Fields
        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private float m_AlphaHitTestMinimumThreshold;
        #endregion

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set { m_OverrideSprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public bool fillCenter
        {
            get { return m_FillCenter; }
            set { m_FillCenter = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set { m_FillClockwise = value; }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; }
        }

        public float alphaHitTestMinimumThreshold
        {
            get { return m_AlphaHitTestMinimumThreshold; }
            set { m_AlphaHitTestMinimumThreshold = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }

        public override Texture mainTexture
        {
            get { return m_Texture; }
        }
    }

    /// <summary>
    /// Raycasts the Graphics of its Canvas: those that are raycast targets, active and enabled, under
    /// an enabled Canvas, whose screen rectangle holds the pointer. A Graphic belongs to the nearest
    /// Canvas above it that has a GraphicRaycaster.
    /// </summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        public bool ignoreReversedGraphics
        {
            get { return m_IgnoreReversedGraphics; }
            set { m_IgnoreReversedGraphics = value; }
        }

        public BlockingObjects blockingObjects
        {
            get { return m_BlockingObjects; }
            set { m_BlockingObjects = value; }
        }

        private Canvas canvas
        {
            get { return GetComponent<Canvas>(); }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                return c == null ? null : c.worldCamera;
            }
        }

        /// <summary>An overlay canvas is sorted by its sortingOrder, above the other raycasters.</summary>
        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : int.MinValue;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled)
            {
                return;
            }
            List<Graphic> ordered = new List<Graphic>();
            Collect(transform, ordered);
            for (int i = 0; i < ordered.Count; i++)
            {
                Graphic g = ordered[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null)
                {
                    continue;
                }
                if (!Graphic.ScreenRect(g.rectTransform).Contains(eventData.position) || !g.Raycast(eventData.position, eventCamera))
                {
                    continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = c.sortingOrder,
                    screenPosition = eventData.position,
                    worldPosition = g.transform.position,
                });
            }
        }

        /// <summary>The active Graphics under t in drawing order, not going into a nested canvas that has its own raycaster.</summary>
        private void Collect(Transform t, List<Graphic> result)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            if (t != transform && t.GetComponent<Canvas>() != null && t.GetComponent<GraphicRaycaster>() != null)
            {
                return;
            }
            result.AddRange(t.GetComponents<Graphic>());
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), result);
            }
        }

        internal static int DrawOrder(Transform root, Transform target)
        {
            int index = 0;
            return Walk(root, target, ref index) ? index : -1;
        }

        private static bool Walk(Transform t, Transform target, ref int index)
        {
            if (t == target)
            {
                return true;
            }
            index++;
            for (int i = 0; i < t.childCount; i++)
            {
                if (Walk(t.GetChild(i), target, ref index))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

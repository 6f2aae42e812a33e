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

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>Whether the point hits this graphic once inside its rectangle: yes while active and enabled.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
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
    }

    public class Image : MaskableGraphic
    {
        #region Fields
        [SerializeField] private Sprite m_Sprite;
        #endregion

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    /// <summary>
    /// Raycasts the Graphics of its Canvas: those that are raycast targets, active and enabled, under
    /// an enabled Canvas, whose screen rectangle holds the pointer. A Graphic belongs to the nearest
    /// Canvas above it that has a GraphicRaycaster.
    /// </summary>
    public class GraphicRaycaster : BaseRaycaster
    {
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
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = c.sortingOrder,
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
    }
}

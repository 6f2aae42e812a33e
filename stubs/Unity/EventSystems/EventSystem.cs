// Stand-in for UnityEngine.EventSystems.EventSystem: selection, UI raycasts, and the pointer/keyboard simulation the start uses.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected object and raycasts the UI. Unity's input module turns mouse and keyboard
    /// into events; here the start calls the simulation methods instead (Click, PointerEnter,
    /// PointerExit, Deselect, Type, Pick), which send the same events in the
    /// same order as the StandaloneInputModule would.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        #region Fields
        private static readonly List<EventSystem> sEventSystems = new List<EventSystem>();

        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private bool m_SelectionGuard;
        [System.NonSerialized] private BaseEventData m_DummyData;
        [System.NonSerialized] private PointerEventData m_PointerData;
        #endregion

        public static EventSystem current
        {
            get { return sEventSystems.Count > 0 ? sEventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        /// <summary>The mouse pointer's event data, kept between simulated actions (hover state).</summary>
        public PointerEventData pointerData
        {
            get
            {
                if (m_PointerData == null)
                {
                    m_PointerData = new PointerEventData(this);
                }
                return m_PointerData;
            }
        }

        #region Lifecycle
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!sEventSystems.Contains(this))
            {
                sEventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            sEventSystems.Remove(this);
            base.OnDisable();
        }
        #endregion

        #region Selection
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }
        #endregion

        #region Raycasts
        /// <summary>
        /// The UI elements under the pointer's position, topmost first: each enabled raycaster (a
        /// GraphicRaycaster on an enabled Canvas) reports its raycast-target Graphics whose screen
        /// rectangle holds the point.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.sRaycasters.ToList())
            {
                if (raycaster == null || !raycaster.IsActive())
                {
                    continue;
                }
                raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module)
                {
                    int byOrder = b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    if (byOrder != 0)
                    {
                        return byOrder;
                    }
                }
                if (a.sortingOrder != b.sortingOrder)
                {
                    return b.sortingOrder.CompareTo(a.sortingOrder);
                }
                if (a.depth != b.depth)
                {
                    return b.depth.CompareTo(a.depth);
                }
                return a.index.CompareTo(b.index);
            });
        }
        #endregion

        #region Simulation (what the input module does for a user's action)
        private static Vector2 ScreenCenter(GameObject go)
        {
            RectTransform rt = go.transform as RectTransform;
            if (rt == null)
            {
                return go.transform.position;
            }
            Vector3 scale = rt.lossyScale;
            Vector3 p = rt.position;
            return new Vector2(p.x + (0.5f - rt.pivot.x) * rt.sizeDelta.x * scale.x, p.y + (0.5f - rt.pivot.y) * rt.sizeDelta.y * scale.y);
        }

        private static GameObject FindCommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }
            for (Transform t1 = a.transform; t1 != null; t1 = t1.parent)
            {
                for (Transform t2 = b.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                    {
                        return t1.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the hover to newEnterTarget: pointer-exit to the objects left, pointer-enter to the
        /// objects entered (the target and its parents up to the common root), as Unity's
        /// BaseInputModule.HandlePointerExitAndEnter.
        /// </summary>
        private void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject hovered in data.hovered.ToList())
                {
                    ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerExitHandler);
                }
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == newEnterTarget && newEnterTarget != null)
            {
                return;
            }
            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null)
            {
                for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                    {
                        break;
                    }
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }

        /// <summary>
        /// Whether the pointer can reach the object: it is active; if it is in a UI, every Canvas above
        /// it is enabled and the nearest one with a GraphicRaycaster has it enabled. An object outside
        /// any Canvas (a world object) is reachable when active. why says what stops it.
        /// </summary>
        public static bool IsReachable(GameObject go, out string why)
        {
            why = null;
            if (go == null)
            {
                why = "no object";
                return false;
            }
            if (!go.activeInHierarchy)
            {
                why = "'" + go.name + "' is not active";
                return false;
            }
            bool inCanvas = false;
            GraphicRaycaster raycaster = null;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null)
                {
                    inCanvas = true;
                    if (!canvas.enabled)
                    {
                        why = "its canvas '" + t.name + "' is disabled";
                        return false;
                    }
                    if (raycaster == null)
                    {
                        raycaster = t.GetComponent<GraphicRaycaster>();
                    }
                }
            }
            if (inCanvas && raycaster == null)
            {
                why = "no GraphicRaycaster on its canvas";
                return false;
            }
            if (raycaster != null && !raycaster.isActiveAndEnabled)
            {
                why = "the GraphicRaycaster of its canvas '" + raycaster.name + "' is disabled";
                return false;
            }
            return true;
        }

        private bool CheckTarget(GameObject go, string action)
        {
            string why;
            if (!IsReachable(go, out why))
            {
                Debug.LogWarning("EventSystem." + action + ": the user cannot reach it: " + why);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The mouse moves onto the object: pointer-enter on it and its parents (pointer-exit on what
        /// the pointer leaves).
        /// </summary>
        public void PointerEnter(GameObject go)
        {
            if (!CheckTarget(go, "PointerEnter"))
            {
                return;
            }
            PointerEventData data = pointerData;
            data.position = ScreenCenter(go);
            HandlePointerExitAndEnter(data, go);
        }

        /// <summary>
        /// The mouse leaves the object (onto its parent): pointer-exit on it and on what it holds
        /// that was hovered. When the object the pointer was on has been destroyed (a list rebuilt
        /// under it), the pointer is on go, as Unity's input module enters it on the next frame.
        /// </summary>
        public void PointerExit(GameObject go)
        {
            PointerEventData data = pointerData;
            if (go != null && !ReferenceEquals(data.pointerEnter, null) && data.pointerEnter == null)
            {
                PointerEnter(go);
            }
            if (go == null || data.pointerEnter == null || !data.pointerEnter.transform.IsChildOf(go.transform))
            {
                return;
            }
            Transform parent = go.transform.parent;
            HandlePointerExitAndEnter(data, parent == null ? null : parent.gameObject);
        }

        /// <summary>
        /// A left click on the object: hover, pointer-down (which moves the selection as Unity does:
        /// the previous selection is deselected, a Selectable selects itself), pointer-up, then
        /// pointer-click on the handler found from the object up through its parents. A Button
        /// ignores it unless active, enabled and interactable. Returns whether a click handler got it.
        /// </summary>
        public bool Click(GameObject go)
        {
            if (!CheckTarget(go, "Click"))
            {
                return false;
            }
            PointerEnter(go);
            PointerEventData data = pointerData;
            data.button = PointerEventData.InputButton.Left;
            data.position = ScreenCenter(go);
            data.eligibleForClick = true;

            // Pointer down.
            GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
            if (selectHandler != m_CurrentSelected)
            {
                SetSelectedGameObject(null, data);
            }
            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            if (newPressed == null)
            {
                newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            }
            data.pointerPress = newPressed;

            // Pointer up and click.
            bool clicked = false;
            if (go.activeInHierarchy || data.pointerPress != null)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = go.activeInHierarchy ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) : null;
                if (data.pointerPress == clickHandler && data.eligibleForClick && clickHandler != null)
                {
                    clicked = ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
                }
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            return clicked;
        }

        /// <summary>Clears the selection (a click on empty space): a focused input field ends its edit.</summary>
        public void Deselect()
        {
            SetSelectedGameObject(null, pointerData);
        }

        /// <summary>
        /// Types into an input field (TMP_InputField on the object) as a user: a click
        /// focuses it (selecting its text), then each character replaces the selection or is appended,
        /// with the field's validation and character limit; an empty string erases the text. The
        /// field stays focused: end with Deselect(). False if the field cannot be
        /// typed into (inactive or not interactable).
        /// </summary>
        public bool Type(GameObject go, string text)
        {
            if (!CheckTarget(go, "Type"))
            {
                return false;
            }
            TMP_InputField tmp = go.GetComponent<TMP_InputField>();
            if (tmp == null)
            {
                Debug.LogWarning("EventSystem.Type: '" + go.name + "' has no input field");
                return false;
            }
            if (!tmp.IsActive() || !tmp.IsInteractable())
            {
                return false;
            }
            Click(go);
            if (!tmp.isFocused)
            {
                return false;
            }
            tmp.SimulateTyping(text ?? "");
            return true;
        }

        /// <summary>
        /// Opens a dropdown (TMP_Dropdown on the object) with a click and picks the option
        /// at index, as a user clicking the item of the list. False if it does not open (inactive or
        /// not interactable) or the index is out of range.
        /// </summary>
        public bool Pick(GameObject go, int index)
        {
            if (!CheckTarget(go, "Pick"))
            {
                return false;
            }
            TMP_Dropdown tmp = go.GetComponent<TMP_Dropdown>();
            if (tmp == null)
            {
                Debug.LogWarning("EventSystem.Pick: '" + go.name + "' has no dropdown");
                return false;
            }
            int count = tmp.options.Count;
            Click(go);
            if (!tmp.IsExpanded)
            {
                return false;
            }
            if (index < 0 || index >= count)
            {
                Debug.LogWarning("EventSystem.Pick: '" + go.name + "' has no option " + index);
                tmp.Hide();
                return false;
            }
            tmp.OnSelectItem(index);
            return true;
        }

        /// <summary>Picks the first option whose text is optionText (see Pick(GameObject, int)).</summary>
        public bool Pick(GameObject go, string optionText)
        {
            if (!CheckTarget(go, "Pick"))
            {
                return false;
            }
            TMP_Dropdown tmp = go.GetComponent<TMP_Dropdown>();
            int index = -1;
            if (tmp != null)
            {
                index = tmp.options.FindIndex(o => o.text == optionText);
            }
            if (index < 0)
            {
                Debug.LogWarning("EventSystem.Pick: '" + go.name + "' has no option '" + optionText + "'");
                return false;
            }
            return Pick(go, index);
        }
        #endregion
    }
}

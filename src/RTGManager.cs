/*
 * Lets the user click a UISpaceSlot_Sphere in the scene and edit it with one of three RTG gizmos
 * (move, rotate, scale), chosen with three UI buttons. On a left click, LateUpdate raycasts and
 * passes the hit to OnTargetObjectChanged, which binds the gizmos to the new target, toggles
 * LookAtTarget components and shows the current tool's gizmo. All three gizmos share the same drag
 * handlers, which push results to SpacePanel; for move handles they orbit the target around the
 * camera using mouse deltas. Gizmos are created in Start, so OnEnable skips its reset until Start
 * has run.
 */
using RTG;
using UnityEngine;
using UnityEngine.UI;

public class RTGManager : MonoBehaviour
{
    public Button MoveToolBtn;
    public Button RotateToolBtn;
    public Button ScaleToolBtn;

    /// <summary>
    /// Receives hotspot, rotation and scale updates after each drag step and drag end, and
    /// highlights the picked hotspot in its list.
    /// </summary>
    public UISpacePanel SpacePanel;

    /// <summary>
    /// Move starts at 1, so the default value 0 of mWorkGizmoId matches no tool: the first
    /// SetWorkGizmoId(Move) is not skipped, and SetEnabled(true) makes no button non-interactable.
    /// </summary>
    enum GizmoId
    {
        Move = 1,
        Rotate,
        Scale
    }

    ObjectTransformGizmo mObjectMoveGizmo;
    ObjectTransformGizmo mObjectRotationGizmo;
    ObjectTransformGizmo mObjectScaleGizmo;

    GizmoId mWorkGizmoId;
    ObjectTransformGizmo mWorkGizmo;

    /// <summary>
    /// Current selection; while null, LateUpdate hides every gizmo each frame.
    /// </summary>
    UISpaceSlot_Sphere mTargetObject;
    /// <summary>
    /// False until SetEnabled(true); while false, picking an object only highlights its hotspot and
    /// binds no gizmo.
    /// </summary>
    bool mIsEnabled = false;

    public float Velocity
    {
        get
        {
            // Aspect ratio times Speed, e.g. 1920x1080 with Speed 1 gives about 1.78, used as
            // degrees per unit of mouse axis when orbiting.
            return ((float)Screen.width / (float)Screen.height) * Speed;
        }
    }
    public float Speed = 1;

    void Start()
    {
        //Create the gizmos:
        mObjectMoveGizmo = RTGizmosEngine.Get.CreateObjectMoveGizmo();
        mObjectRotationGizmo = RTGizmosEngine.Get.CreateObjectRotationGizmo();
        mObjectScaleGizmo = RTGizmosEngine.Get.CreateObjectScaleGizmo();

        //Initially disable all gizmos:
        mObjectMoveGizmo.Gizmo.SetEnabled(false);
        mObjectRotationGizmo.Gizmo.SetEnabled(false);
        mObjectScaleGizmo.Gizmo.SetEnabled(false);

        mObjectMoveGizmo.Gizmo.PostDragUpdate += OnGizmoPostDragUpdate;
        mObjectMoveGizmo.Gizmo.PostDragEnd += OnGizmoPostDragEnd;

        mObjectRotationGizmo.Gizmo.PostDragUpdate += OnGizmoPostDragUpdate;
        mObjectRotationGizmo.Gizmo.PostDragEnd += OnGizmoPostDragEnd;

        mObjectScaleGizmo.Gizmo.PostDragUpdate += OnGizmoPostDragUpdate;
        mObjectScaleGizmo.Gizmo.PostDragEnd += OnGizmoPostDragEnd;

        MoveToolBtn.onClick.AddListener(SetMoveTool);
        RotateToolBtn.onClick.AddListener(SetRotateTool);
        ScaleToolBtn.onClick.AddListener(SetScaleTool);

        //Choose initial gizmo settings:
        if (mIsEnabled)
        {
            // Presetting the id to Move makes SetWorkGizmoId return early inside SetMoveTool, so
            // that call only sets the button states.
            mWorkGizmo = mObjectMoveGizmo;
            mWorkGizmoId = GizmoId.Move;
            mTargetObject = null;
            SetMoveTool();
        }
        else
        {
            // Editing is off unless SetEnabled(true) ran before Start, so the tool buttons start
            // unclickable.
            MoveToolBtn.interactable = false;
            RotateToolBtn.interactable = false;
            ScaleToolBtn.interactable = false;
        }
    }

    private void OnEnable()
    {
        // On first activation Unity calls OnEnable before Start, when the gizmos do not exist yet.
        if (null == mObjectMoveGizmo) return;

        //Initially disable all gizmos:
        mObjectMoveGizmo.Gizmo.SetEnabled(false);
        mObjectRotationGizmo.Gizmo.SetEnabled(false);
        mObjectScaleGizmo.Gizmo.SetEnabled(false);

        //Choose initial gizmo settings:
        if (mIsEnabled)
        {
            mWorkGizmo = mObjectMoveGizmo;
            mWorkGizmoId = GizmoId.Move;
            // Clears the selection on re-enable, switching LookAtTarget off on the previous target
            // first.
            if (null != mTargetObject) this.EnableFeature(mTargetObject.transform, false);
            mTargetObject = null;
            SetMoveTool();
        }
        else
        {
            MoveToolBtn.interactable = false;
            RotateToolBtn.interactable = false;
            ScaleToolBtn.interactable = false;
        }
    }

    void LateUpdate()
    {
        // Unity's == also treats a destroyed target as null, so its gizmos disappear too.
        if (mTargetObject == null)
        {
            DisableGizmos();
        }

        //Cast a ray and pick an object if none of the gizmos are being hovered:
        if (Input.GetMouseButtonDown(0) && null == RTGizmosEngine.Get.HoveredGizmo && !Utils.IsPointerOverUIElement())
        {
            UISpaceSlot_Sphere pickedGameObject = this.PickGameObject();
            // Clicking empty space or an object without the component keeps the current selection.
            if (null == pickedGameObject) return;

            if (pickedGameObject != mTargetObject)
            {
                this.OnTargetObjectChanged(pickedGameObject);
            }
        }
    }

    UISpaceSlot_Sphere PickGameObject()
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;

        if (Physics.Raycast(mouseRay, out hit, float.MaxValue))
        {
            // Looks only on the hit collider's own GameObject, not its parents; returns null if
            // the component is absent.
            return hit.collider.gameObject.GetComponent<UISpaceSlot_Sphere>();
        }

        return null;
    }

    void OnGizmoPostDragUpdate(Gizmo gizmo, int handleId)
    {
        GizmoDragChannel dragChannel = gizmo.ActiveDragChannel;

        if (GizmoDragChannel.Position == dragChannel)
        {
            Vector3 totalPositionOffset = gizmo.RelativeDragOffset;

            if (handleId == GizmoHandleId.PYCap || handleId == GizmoHandleId.PYSlider)
            {
                // Instead of translating, the target orbits the camera position, so its distance
                // to the camera stays fixed: Mouse Y 0.5 at Velocity 1.78 rotates it by about
                // -0.89 degrees about its own right axis.
                mTargetObject.transform.RotateAround(Camera.main.transform.position, mTargetObject.transform.right, -Input.GetAxis("Mouse Y") * this.Velocity);
            }
            else if (handleId == GizmoHandleId.PXCap || handleId == GizmoHandleId.PXSlider)
            {
                mTargetObject.transform.RotateAround(Camera.main.transform.position, mTargetObject.transform.up, Input.GetAxis("Mouse X") * this.Velocity);
            }
            else if (handleId == GizmoHandleId.XYDblSlider)
            {
                // Dragging the XY slider applies both orbits; the second uses the up axis after
                // the first rotation has been applied.
                mTargetObject.transform.RotateAround(Camera.main.transform.position, mTargetObject.transform.right, -Input.GetAxis("Mouse Y") * this.Velocity);
                mTargetObject.transform.RotateAround(Camera.main.transform.position, mTargetObject.transform.up, Input.GetAxis("Mouse X") * this.Velocity);
            }

            SpacePanel.UpdateHotspot(mTargetObject);
        }
        else if (GizmoDragChannel.Rotation == dragChannel)
        {
            Quaternion totalRotationOffset = gizmo.RelativeDragRotation;
            SpacePanel.UpdateRotation(mTargetObject);
        }
        else if (GizmoDragChannel.Scale == dragChannel)
        {
            Vector3 totalScaleOffset = gizmo.RelativeDragScale;
            SpacePanel.UpdateScale(mTargetObject);
        }
    }

    void OnGizmoPostDragEnd(Gizmo gizmo, int handleId)
    {
        GizmoDragChannel dragChannel = gizmo.ActiveDragChannel;

        if (GizmoDragChannel.Position == dragChannel)
        {
            // Sends the final state once more when the drag ends.
            SpacePanel.UpdateHotspot(mTargetObject);
        }
        else if (GizmoDragChannel.Rotation == dragChannel)
        {
            Quaternion totalRotationOffset = gizmo.RelativeDragRotation;
            SpacePanel.UpdateRotation(mTargetObject);
        }
        else if (GizmoDragChannel.Scale == dragChannel)
        {
            Vector3 totalScaleOffset = gizmo.RelativeDragScale;
            SpacePanel.UpdateScale(mTargetObject);
        }
    }

    void SetWorkGizmoId(GizmoId gizmoId)
    {
        // Repeated clicks on the active tool do nothing, which also keeps the shown gizmo as it
        // is.
        if (gizmoId == mWorkGizmoId) return;

        //Disable the previous gizmo:
        this.DisableGizmos();

        // Every gizmo was just hidden, so only the newly chosen one is shown below, and only if a
        // target exists.
        mWorkGizmoId = gizmoId;

        if (GizmoId.Move == gizmoId)
        {
            mWorkGizmo = mObjectMoveGizmo;

            if (null != mTargetObject)
            {
                //Selected a different gizmo and an object is currently selected so assign the object to the
                //new gizmo:
                mObjectMoveGizmo.SetTargetObject(mTargetObject.gameObject);
                mObjectMoveGizmo.SetTransformSpace(GizmoSpace.World);
                // Move gizmo works in world space with the camera as pivot, matching the setup in
                // OnTargetObjectChanged.
                mObjectMoveGizmo.SetTargetPivotObject(Camera.main.gameObject);
            }
        }
        else if (GizmoId.Rotate == gizmoId)
        {
            mWorkGizmo = mObjectRotationGizmo;

            if (null != mTargetObject)
            {
                // Rotation acts on the target's Child, not on the sphere itself, so the sphere's
                // own transform is not rotated.
                mObjectRotationGizmo.SetTargetObject(mTargetObject.Child.gameObject);
            }
        }
        else if (GizmoId.Scale == gizmoId)
        {
            mWorkGizmo = mObjectScaleGizmo;

            if (null != mTargetObject)
            {
                mObjectScaleGizmo.SetTargetObject(mTargetObject.gameObject);
            }
        }

        if (null != mTargetObject)
        {
            mWorkGizmo.Gizmo.SetEnabled(true);
        }
    }

    public void SetEnabled(bool value)
    {
        MoveToolBtn.interactable = value;
        RotateToolBtn.interactable = value;
        ScaleToolBtn.interactable = value;
        mIsEnabled = value;

        if (value == true)
            switch (mWorkGizmoId)
            {
                // Leaves the active tool's button non-interactable, as SetMoveTool, SetRotateTool
                // and SetScaleTool do.
                case GizmoId.Move: this.MoveToolBtn.interactable = false; break;
                case GizmoId.Rotate: this.RotateToolBtn.interactable = false; break;
                case GizmoId.Scale: this.ScaleToolBtn.interactable = false; break;
            }
    }

    public void DisableGizmos()
    {
        mObjectMoveGizmo.Gizmo.SetEnabled(false);
        mObjectRotationGizmo.Gizmo.SetEnabled(false);
        mObjectScaleGizmo.Gizmo.SetEnabled(false);
    }

    //Note: Call this manually if you modify a target object's transform outside it's associated RTG object transform gizmo
    //or if you modify a target object's transform completely through script at runtime and need the gizmo's position
    //and rotation to refresh.
    //Note: Refreshing position/rotation while dragging should be done in the "PreDragUpdate" event of the relevant gizmo.
    public void Refresh()
    {
        // Refreshes only when both the transform gizmo and its underlying gizmo are enabled;
        // otherwise it does nothing.
        if (null != mWorkGizmo && mWorkGizmo.IsEnabled && mWorkGizmo.Gizmo.IsEnabled)
        {
            mWorkGizmo.RefreshPositionAndRotation();
        }
    }

    public void OnTargetObjectChanged(UISpaceSlot_Sphere newTargetObject)
    {
        if (mTargetObject == newTargetObject) return;

        //Deselect the previous target object:
        if (null != mTargetObject)
        {
            // The deselected object's LookAtTarget is switched off before the reference is
            // replaced.
            this.EnableFeature(mTargetObject.transform, false);
        }

        mTargetObject = newTargetObject;

        if (null != mTargetObject)
        {
            // With editing off, the gizmos are neither rebound nor shown here, and the new
            // target's LookAtTarget is left unchanged.
            if (!mIsEnabled)
            {
                SpacePanel.ListHotspot.HighlightHotspot(newTargetObject.Hotspot);
                return;
            }

            // All three gizmos are bound at once, in the same way SetWorkGizmoId binds them, so a
            // later tool switch only has to show another gizmo.
            mObjectMoveGizmo.SetTargetObject(mTargetObject.gameObject);
            mObjectMoveGizmo.SetTransformSpace(GizmoSpace.World);
            mObjectMoveGizmo.SetTargetPivotObject(Camera.main.gameObject);
            mObjectRotationGizmo.SetTargetObject(mTargetObject.Child.gameObject);

            mObjectScaleGizmo.SetTargetObject(mTargetObject.gameObject);

            SpacePanel.ListHotspot.HighlightHotspot(newTargetObject.Hotspot);
            // Turns LookAtTarget on for the selected object; it is turned off again when the
            // object is deselected or on re-enable.
            this.EnableFeature(newTargetObject.transform, true);

            // First selection with no tool chosen yet defaults to Move and updates the buttons.
            if (null == mWorkGizmo)
            {
                mWorkGizmo = mObjectMoveGizmo;
                mWorkGizmoId = GizmoId.Move;
                SetMoveTool();
            }

            mWorkGizmo.Gizmo.SetEnabled(true);
        }
        else
        {
            // A null target hides all three gizmos.
            mObjectMoveGizmo.Gizmo.SetEnabled(false);
            mObjectRotationGizmo.Gizmo.SetEnabled(false);
            mObjectScaleGizmo.Gizmo.SetEnabled(false);
        }
    }

    /// <summary>
    /// SetWorkGizmoId runs before the button states are set, and the chosen tool's button becomes
    /// non-interactable.
    /// </summary>
    void SetMoveTool()
    {
        SetWorkGizmoId(GizmoId.Move);

        this.MoveToolBtn.interactable = false;
        this.RotateToolBtn.interactable = true;
        this.ScaleToolBtn.interactable = true;
    }
    void SetRotateTool()
    {
        SetWorkGizmoId(GizmoId.Rotate);

        this.MoveToolBtn.interactable = true;
        this.RotateToolBtn.interactable = false;
        this.ScaleToolBtn.interactable = true;
    }
    void SetScaleTool()
    {
        SetWorkGizmoId(GizmoId.Scale);

        this.MoveToolBtn.interactable = true;
        this.RotateToolBtn.interactable = true;
        this.ScaleToolBtn.interactable = false;
    }

    void EnableFeature(Transform obj, bool value)
    {
        // Does nothing for a null transform or one without a LookAtTarget component.
        if (null == obj) return;

        var look = obj.GetComponent<LookAtTarget>();
        if (null != look)
        {
            look.enabled = value;
        }
    }
}

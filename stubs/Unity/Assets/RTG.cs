// Stand-in for the Runtime Transform Gizmos asset (namespace RTG): the gizmos RTGManager creates, their drag events and a simulated drag.
using System.Collections.Generic;
using UnityEngine;

namespace RTG
{
    public enum GizmoSpace { World }

    /// <summary>What a drag acts on (Position, Rotation, Scale) and the input that drives it (Mouse, Vr), as the code names them.</summary>
    public enum GizmoDragChannel { None, Position, Rotation, Scale, Mouse, Vr }

    /// <summary>Ids of the gizmo handles the code tests.</summary>
    public static class GizmoHandleId
    {
        public static int PXSlider { get { return 1; } }
        public static int PYSlider { get { return 3; } }
        public static int PXCap { get { return 7; } }
        public static int PYCap { get { return 9; } }
        public static int XYDblSlider { get { return 13; } }
        public static int XRotationSlider { get { return 16; } }
        public static int MidScaleCap { get { return 21; } }
    }

    public delegate void GizmoPreDragBeginHandler(Gizmo gizmo, int handleId);
    public delegate void GizmoPostDragBeginHandler(Gizmo gizmo, int handleId);
    public delegate void GizmoPostDragUpdateHandler(Gizmo gizmo, int handleId);
    public delegate void GizmoPostDragEndHandler(Gizmo gizmo, int handleId);

    /// <summary>
    /// A component on the target object that RTG asks before transforming it: the gizmo moves the
    /// object only when every listener allows it.
    /// </summary>
    public interface IRTTransformGizmoListener
    {
        bool OnCanBeTransformed(Gizmo transformGizmo);
        void OnTransformed(Gizmo transformGizmo);
    }

    /// <summary>A gizmo: enabled state, the drag in progress (channel and offsets) and its drag events.</summary>
    public class Gizmo
    {
        #region Fields
        private bool mIsEnabled = true;
        #endregion

        public event GizmoPreDragBeginHandler PreDragBegin;
        public event GizmoPostDragBeginHandler PostDragBegin;
        public event GizmoPostDragUpdateHandler PostDragUpdate;
        public event GizmoPostDragEndHandler PostDragEnd;

        public bool IsEnabled { get { return mIsEnabled; } }
        public bool IsDragged { get; private set; }
        public int DragHandleId { get; private set; }
        public GizmoDragChannel ActiveDragChannel { get; private set; }

        /// <summary>Offset, rotation and scale of the current drag step.</summary>
        public Vector3 RelativeDragOffset { get; private set; }
        public Quaternion RelativeDragRotation { get; private set; } = Quaternion.identity;
        public Vector3 RelativeDragScale { get; private set; } = Vector3.one;

        public void SetEnabled(bool isEnabled)
        {
            if (!isEnabled && IsDragged)
            {
                EndDrag();
            }
            mIsEnabled = isEnabled;
        }

        internal void BeginDrag(GizmoDragChannel channel, int handleId)
        {
            IsDragged = true;
            DragHandleId = handleId;
            ActiveDragChannel = channel;
            PreDragBegin?.Invoke(this, handleId);
            PostDragBegin?.Invoke(this, handleId);
        }

        internal void UpdateDrag(Vector3 offset, Quaternion rotation, Vector3 scale)
        {
            RelativeDragOffset = offset;
            RelativeDragRotation = rotation;
            RelativeDragScale = scale;
            PostDragUpdate?.Invoke(this, DragHandleId);
        }

        internal void EndDrag()
        {
            PostDragEnd?.Invoke(this, DragHandleId);
            IsDragged = false;
            ActiveDragChannel = GizmoDragChannel.None;
            RelativeDragOffset = Vector3.zero;
            RelativeDragRotation = Quaternion.identity;
            RelativeDragScale = Vector3.one;
        }
    }

    /// <summary>
    /// A move, rotation or scale gizmo bound to a target object. The start drags it with
    /// SimulateMove/SimulateRotate/SimulateScale.
    /// </summary>
    public class ObjectTransformGizmo
    {
        public enum Kind { Move, Rotation, Scale }

        #region Fields
        private readonly Gizmo mGizmo;
        private readonly Kind mKind;
        private bool mIsEnabled = true;
        #endregion

        internal ObjectTransformGizmo(Kind kind)
        {
            mKind = kind;
            mGizmo = new Gizmo();
        }

        public Gizmo Gizmo { get { return mGizmo; } }
        public Kind GizmoKind { get { return mKind; } }
        public GameObject TargetObject { get; private set; }

        public bool IsEnabled { get { return mIsEnabled; } }

        public void SetTargetObject(GameObject targetObject)
        {
            TargetObject = targetObject;
        }

        /// <summary>The pivot only changes where the gizmo is drawn; nothing is drawn here.</summary>
        public void SetTargetPivotObject(GameObject pivotObject)
        {
        }

        /// <summary>Transforms act in world space (the only space the code sets).</summary>
        public void SetTransformSpace(GizmoSpace transformSpace)
        {
        }

        /// <summary>Moves the drawn gizmo onto its target; nothing is drawn here.</summary>
        public void RefreshPositionAndRotation()
        {
        }

        #region Simulated drags
        private bool CanDrag()
        {
            return mIsEnabled && mGizmo.IsEnabled && TargetObject != null && TargetObject.activeInHierarchy;
        }

        private bool TargetAllows()
        {
            foreach (IRTTransformGizmoListener listener in TargetObject.GetComponents<IRTTransformGizmoListener>())
            {
                if (!listener.OnCanBeTransformed(mGizmo))
                {
                    return false;
                }
            }
            return true;
        }

        private void NotifyTransformed()
        {
            foreach (IRTTransformGizmoListener listener in TargetObject.GetComponents<IRTTransformGizmoListener>())
            {
                listener.OnTransformed(mGizmo);
            }
        }

        /// <summary>
        /// The user drags the move gizmo's handle by offset (world units) in one step: the target
        /// moves unless a listener on it refuses, then PostDragUpdate and PostDragEnd are raised.
        /// False when the gizmo is not a move gizmo, is disabled or has no active target.
        /// </summary>
        public bool SimulateMove(Vector3 offset, int handleId)
        {
            if (mKind != Kind.Move || !CanDrag())
            {
                return false;
            }
            mGizmo.BeginDrag(GizmoDragChannel.Position, handleId);
            if (TargetAllows())
            {
                Transform t = TargetObject.transform;
                t.position = t.position + offset;
                NotifyTransformed();
            }
            mGizmo.UpdateDrag(offset, Quaternion.identity, Vector3.one);
            mGizmo.EndDrag();
            return true;
        }

        /// <summary>The user turns the rotation gizmo by rotation in one step (see SimulateMove).</summary>
        public bool SimulateRotate(Quaternion rotation, int handleId)
        {
            if (mKind != Kind.Rotation || !CanDrag())
            {
                return false;
            }
            mGizmo.BeginDrag(GizmoDragChannel.Rotation, handleId);
            if (TargetAllows())
            {
                Transform t = TargetObject.transform;
                t.rotation = rotation * t.rotation;
                NotifyTransformed();
            }
            mGizmo.UpdateDrag(Vector3.zero, rotation, Vector3.one);
            mGizmo.EndDrag();
            return true;
        }

        /// <summary>The user scales with the scale gizmo by factors scale in one step (see SimulateMove).</summary>
        public bool SimulateScale(Vector3 scale, int handleId)
        {
            if (mKind != Kind.Scale || !CanDrag())
            {
                return false;
            }
            mGizmo.BeginDrag(GizmoDragChannel.Scale, handleId);
            if (TargetAllows())
            {
                Transform t = TargetObject.transform;
                t.localScale = Vector3.Scale(t.localScale, scale);
                NotifyTransformed();
            }
            mGizmo.UpdateDrag(Vector3.zero, Quaternion.identity, scale);
            mGizmo.EndDrag();
            return true;
        }
        #endregion
    }

    /// <summary>The gizmo engine: creates the gizmos and knows which one the pointer hovers.</summary>
    public class RTGizmosEngine
    {
        private static RTGizmosEngine sInstance;
        private readonly List<ObjectTransformGizmo> mGizmos = new List<ObjectTransformGizmo>();

        public static RTGizmosEngine Get
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new RTGizmosEngine();
                }
                return sInstance;
            }
        }

        /// <summary>The gizmo under the pointer, or null; the start sets it to simulate hovering a gizmo.</summary>
        public Gizmo HoveredGizmo { get; set; }

        public IReadOnlyList<ObjectTransformGizmo> ObjectTransformGizmos { get { return mGizmos; } }

        private ObjectTransformGizmo Create(ObjectTransformGizmo.Kind kind)
        {
            ObjectTransformGizmo gizmo = new ObjectTransformGizmo(kind);
            mGizmos.Add(gizmo);
            return gizmo;
        }

        public ObjectTransformGizmo CreateObjectMoveGizmo()
        {
            return Create(ObjectTransformGizmo.Kind.Move);
        }

        public ObjectTransformGizmo CreateObjectRotationGizmo()
        {
            return Create(ObjectTransformGizmo.Kind.Rotation);
        }

        public ObjectTransformGizmo CreateObjectScaleGizmo()
        {
            return Create(ObjectTransformGizmo.Kind.Scale);
        }

        /// <summary>Forgets every gizmo (for a new scene).</summary>
        public static void Reset()
        {
            sInstance = null;
        }
    }
}

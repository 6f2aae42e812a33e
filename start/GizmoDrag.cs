using System.Linq;
using RTG;
using UnityEngine;

/// <summary>
/// A person's drag of the gizmo on the selected hotspot: `move` drags the move gizmo's centre by
/// the mouse (x and y in mouse-axis units), `rotate` turns by Euler angles, `scale` multiplies.
/// </summary>
public static class GizmoDrag
{
    public static string Drag(RTGManager rtg, string verb, Vector3 v)
    {
        ObjectTransformGizmo.Kind kind = verb == "move" ? ObjectTransformGizmo.Kind.Move : verb == "rotate" ? ObjectTransformGizmo.Kind.Rotation : ObjectTransformGizmo.Kind.Scale;
        ObjectTransformGizmo gizmo = RTGizmosEngine.Get.ObjectTransformGizmos.FirstOrDefault(g => g.GizmoKind == kind && g.IsEnabled && g.Gizmo.IsEnabled);
        if (gizmo == null)
        {
            return "no " + verb + " gizmo is shown (select a hotspot and its tool first)";
        }
        bool done;
        switch (kind)
        {
            case ObjectTransformGizmo.Kind.Move:
                InputFeed.SetAxis("Mouse X", v.x);
                InputFeed.SetAxis("Mouse Y", v.y);
                done = gizmo.SimulateMove(Vector3.zero, GizmoHandleId.XYDblSlider);
                break;
            case ObjectTransformGizmo.Kind.Rotation:
                done = gizmo.SimulateRotate(Quaternion.Euler(v), GizmoHandleId.XRotationSlider);
                break;
            default:
                done = gizmo.SimulateScale(v, GizmoHandleId.MidScaleCap);
                break;
        }
        return done ? "" : "the gizmo did not move";
    }
}

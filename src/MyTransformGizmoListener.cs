/*
 * Lets a transform gizmo move the object only while the drag comes from the mouse or VR channel,
 * and ignores transform notifications.
 */
using UnityEngine;

using RTG;

public class MyTransformGizmoListener : MonoBehaviour, IRTTransformGizmoListener
{
    public bool OnCanBeTransformed(Gizmo transformGizmo)
    {
        return transformGizmo.ActiveDragChannel == GizmoDragChannel.Mouse ||
            transformGizmo.ActiveDragChannel == GizmoDragChannel.Vr;
    }

    public void OnTransformed(Gizmo transformGizmo)
    {
    }
}

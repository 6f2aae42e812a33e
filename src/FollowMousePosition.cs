/*
 * Moves this object to the mouse cursor each frame. It maps the screen point into the canvas
 * rectangle and then back into world space.
 */
using UnityEngine;
using UnityEngine.UI;

public class FollowMousePosition : MonoBehaviour
{
    public Canvas parentCanvas;
    void LateUpdate()
    {
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, Input.mousePosition, parentCanvas.worldCamera, out pos);
        transform.position = parentCanvas.transform.TransformPoint(pos);
    }
}

/*
 * Raises an Inspector-configurable event as soon as the pointer goes down on this object, rather
 * than on release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PressHandler_Click : MonoBehaviour, IPointerDownHandler
{
    [System.Serializable]
    public class ButtonPressEvent : UnityEvent { }
    public ButtonPressEvent OnPressEvent = new ButtonPressEvent();

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPressEvent.Invoke();
    }
}

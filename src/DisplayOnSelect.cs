/*
 * Shows a companion object while this UI element is selected and its add button is interactable.
 * On deselect the object is hidden unless the pointer is still over the element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DisplayOnSelect : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject Obj;
    public Button AddBtn;

    /// <summary>
    /// Set while the pointer is over the element, so a deselect in that state leaves the object
    /// visible.
    /// </summary>
    private bool mMouseIsOver;

    private void Start()
    {
        Obj.SetActive(false);
    }

    /// <summary>
    /// Hides the object whenever this element is disabled, so it does not stay visible on its own.
    /// </summary>
    private void OnDisable()
    {
        Obj.SetActive(false);
    }

    private void Update()
    {
        
    }

    public void OnDeselect(BaseEventData eventData)
    {

        if (!mMouseIsOver)
        {
            Obj.SetActive(false);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
       if (AddBtn.interactable)
        {
            Obj.SetActive(true);
        }
    }

    public void Close() {
        mMouseIsOver = false;
        Obj.SetActive(false);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
    
        if (!AddBtn.interactable)
        {
            return;
        }

        mMouseIsOver = true;
        // Selecting this object on hover raises OnSelect, so hovering also shows the object.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mMouseIsOver = false;
    }
}

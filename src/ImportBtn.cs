/*
 * Wraps a Button so callers can attach click handlers. If no Button was assigned, it looks for one
 * on the same game object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class ImportBtn : MonoBehaviour
{
    public Button Btn;

    private UnityAction mAction;

    public void Awake()
    {
        if (Btn == null)
        {
            Btn = GetComponent<Button>();
        }
    }

    /// <summary>
    /// Adds rather than replaces, so calling this twice runs both actions on each click; nothing is
    /// added if no Button is found.
    /// </summary>
    public void OnClick(UnityAction action)
    {
        if (Btn == null)
        {
            Btn = GetComponent<Button>();
        }

        if (Btn != null)
        {
            Btn.onClick.AddListener(action);
        }
    }
}

/*
 * Hosts every popup in the scene and keeps one PopupSpe visible at a time, showing the overlay and
 * the canvas whenever a popup opens. Each Show method passes a localization key and format
 * arguments to ShowPopup, which hides the previous popup before it shows the new one. HidePopup
 * deactivates the canvas and hides the current popup. It then runs ActionWhenClose once and clears
 * it, so the callback does not carry over to the next popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PopupCanvas : MonoBehaviour
{
    static PopupCanvas mInstance;

    public UnityAction ActionWhenClose { get; set; }
    public bool IsOpen { get; set; }

    public static PopupCanvas Get
    {
        get
        {
            return mInstance;
        }
    }

    public PopupWaiting Waiting;
    public PopupYesNo YesNo;
    public PopupYesNo Save;
    public PopupSpe Info;
    public PopupUploadFile UploadFile;

    public GameObject Overlay;

    PopupSpe mCurrentPopup;

    /// <summary>
    /// A second instance destroys itself, and the instance that stays starts hidden.
    /// </summary>
    void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        else if (mInstance == null)
            mInstance = this;

        HidePopup();
    }

    public void HidePopup()
    {
        IsOpen = false;
        gameObject.SetActive(false);
        if (mCurrentPopup)
        {
            mCurrentPopup.Hide();
            mCurrentPopup = null;
            // ActionWhenClose runs only when a popup was actually showing, so hiding an empty
            // canvas keeps the callback for later.
            if (ActionWhenClose != null)
            {
                ActionWhenClose();
                ActionWhenClose = null;
            }
        }
    }

    public void ShowWaiting(string keyMsg, params object[] args)
    {
        ShowPopup(Waiting, keyMsg, args);
    }

    public void ShowInfo(string keyMsg, params object[] args)
    {
        ShowPopup(Info, keyMsg, args);
    }

    public void ShowYesNo(string keyMsg, params object[] args)
    {
        ShowPopup(YesNo, keyMsg, args);
    }
    public void ShowSave(string keyMsg, params object[] args)
    {
        ShowPopup(Save, keyMsg, args);
    }

    public void ShowUploadFile(string keyMsg, params object[] args)
    {
        ShowPopup(UploadFile, keyMsg, args);
    }

    void ShowPopup(PopupSpe popup, string keyMsg, params object[] args)
    {
        gameObject.SetActive(true);
        if (!Overlay.activeSelf)
            Overlay.SetActive(true);
        // Showing the current popup again only refreshes its text and leaves IsOpen and the stored
        // popup as they are.
        if (popup == mCurrentPopup)
        {
            popup.Show(keyMsg, args);
            return;
        }
        if (mCurrentPopup)
            mCurrentPopup.Hide();
        popup.Show(keyMsg, args);
        mCurrentPopup = popup;
        IsOpen = true;
    }
}

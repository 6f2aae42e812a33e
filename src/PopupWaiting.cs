/*
 * Waiting popup that shows a spinner while its button is hidden and follows loading status. When
 * the work is done it closes itself through PopupCanvas and then runs a stored end action.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;
using UnityEngine.Events;
using static DataManager;

public class PopupWaiting : PopupSpe
{
    public Button CloseBtn;
    public GameObject WaitingSprite;

    /// <summary>
    /// Opens in the waiting state, with the button hidden and the spinner shown.
    /// </summary>
    public override void Show(string keyMsg = null, params object[] args)
    {
        base.Show(keyMsg, args);
        ShowBtn(false);
    }

    public override void Hide()
    {
        // Base Hide only clears Btn, so CloseBtn listeners are removed here.
        base.Hide();
        CloseBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// closePopup is added to both buttons and interruptAction only to CloseBtn, so pressing
    /// CloseBtn runs both.
    /// </summary>
    public void SetInterruptAction(UnityAction closePopup, UnityAction interruptAction)
    {
        if (closePopup != null)
            Btn.onClick.AddListener(closePopup);
        if(closePopup != null)
            CloseBtn.onClick.AddListener(closePopup);
        if(interruptAction != null)
            CloseBtn.onClick.AddListener(interruptAction);
    }

    public void SetEndAction(UnityAction endAction)
    {
        mEndAction = endAction;
    }

    /// <summary>
    /// The spinner is always the opposite of the button, so an error replaces the spinner with the
    /// button.
    /// </summary>
    protected override void ShowBtn(bool value)
    {
        base.ShowBtn(value);
        WaitingSprite.SetActive(!value);
    }

    protected override void OnChange(eStatusData status, string msg)
    {
        switch (status)
        {
            case eStatusData.ERROR:
                UpdateText(msg);
                ShowBtn(true);
                break;

            case eStatusData.IS_DONE:
                // HidePopup runs this popup's Hide and the canvas close callback before the end
                // action runs.
                PopupCanvas.Get.HidePopup();
                if (mEndAction != null)
                    mEndAction();
                break;

            // These statuses leave the text and the buttons as they are.
            case eStatusData.NOT_START:
            case eStatusData.NEXT_STEP:
                break;

            default:
                UpdateText("[" + status.ToString() + "]");
                ShowBtn(false);
                break;
        }
    }

    public void ShowErrorPopup(string msg)
    {
        UpdateText(msg);
        ShowBtn(true);
    }
}

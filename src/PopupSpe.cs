/*
 * Base popup that shows a localized message, formatted with string.Format, and can follow a
 * loading-status event to update that text and its button. Show activates the popup and resolves
 * either the given key or a default key taken from Msg's text at Awake. Hide deactivates the
 * popup, strips every Btn click listener and unsubscribes from the status event, so any button
 * actions must be added again each time the popup opens.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;
using UnityEngine.Events;
using static DataManager;
using TMPro;

public class PopupSpe : MonoBehaviour
{
    public TMP_Text Msg;
    public Button Btn;

    protected string mDefaultKey;
    protected UnityAction mEndAction;
    protected Event_OnChangeStatusLoadingData mCurrentListening;

    protected virtual void Awake()
    {
        if (Msg)
            mDefaultKey = Msg.text;
    }

    public virtual void Show(string keyMsg = null, params object[] args)
    {
        gameObject.SetActive(true);
        if (Msg == null)
            return;
        // An empty or null key falls back to the key captured in Awake, formatted with the same
        // arguments.
        if (string.IsNullOrEmpty(keyMsg))
            Msg.text = string.Format(LocalizationManager.Get.GetValue(mDefaultKey), args);
        else
            UpdateText(keyMsg, args);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
        if (Btn)
            Btn.onClick.RemoveAllListeners();
        if (mCurrentListening != null)
        {
            mCurrentListening.RemoveListener(OnChange);
            mCurrentListening = null;
        }
    }

    /// <summary>
    /// Only one status event is followed at a time, so any earlier subscription is dropped before
    /// the new one is added.
    /// </summary>
    public void SetEvent(Event_OnChangeStatusLoadingData listeningEvent)
    {
        if (mCurrentListening != null)
            mCurrentListening.RemoveListener(OnChange);

        mCurrentListening = listeningEvent;
        listeningEvent.AddListener(OnChange);
    }

    protected virtual void ShowBtn(bool value)
    {
        if (Btn == null)
            return;
        Btn.gameObject.SetActive(value);
    }

    /// <summary>
    /// On ERROR, msg itself is looked up as a key and the button is shown. IS_DONE uses
    /// "[ACTION_IS_DONE]". Any other status becomes a bracketed key, so NOT_START looks up
    /// "[NOT_START]", and hides the button.
    /// </summary>
    protected virtual void OnChange(eStatusData status, string msg)
    {
        switch (status)
        {
            case eStatusData.ERROR:
                UpdateText(msg);
                ShowBtn(true);
                break;

            case eStatusData.IS_DONE:
                UpdateText("[ACTION_IS_DONE]");
                ShowBtn(true);
                break;

            default:
                UpdateText("[" + status.ToString() + "]");
                ShowBtn(false);
                break;
        }
    }

    protected void UpdateText(string keyMsg, params object[] args)
    {
        Msg.text = string.Format(LocalizationManager.Get.GetValue(keyMsg), args);
    }
}

/*
 * Yes/no popup whose two buttons get localized captions and actions that last for one opening.
 * Hide clears both buttons' listeners so that actions from an earlier question never fire again.
 */
using UnityEngine;
using UnityEngine.UI;
using Localization;
using UnityEngine.Events;
using static DataManager;

public class PopupYesNo : PopupSpe
{
    public Button YesBtn;
    public Text YesTxt;
    public Button NoBtn;
    public Text NoTxt;

    protected void OnEnable()
    {
    }

    public void SetTextButton(string yesKey, string noKey)
    {
        YesTxt.text = LocalizationManager.Get.GetValue(yesKey);
        NoTxt.text = LocalizationManager.Get.GetValue(noKey);
    }

    /// <summary>
    /// A null action leaves that button without a listener.
    /// </summary>
    public void SetYesNoAction(UnityAction yesAction, UnityAction noAction = null)
    {
        if (yesAction != null)
            YesBtn.onClick.AddListener(yesAction);
        if (noAction != null)
            NoBtn.onClick.AddListener(noAction);
    }

    public override void Hide()
    {
        base.Hide();
        YesBtn.onClick.RemoveAllListeners();
        NoBtn.onClick.RemoveAllListeners();
    }
}

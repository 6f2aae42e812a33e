/*
 * Options panel that shows the version text and lets the player switch between French and English.
 * Choosing a language disables that language's button and re-enables the previous one. It then
 * writes the language code to both MainManager and LocalizationManager. Show reads the current
 * language and replays the matching switch, so the buttons reflect the active language each time
 * the panel opens.
 */
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System;

public class UIOptionPanel : MonoBehaviour
{
    public Button FrenchBtn;
    public Button EnglishBtn;
    public TMP_Text VersionTxt;

    private Button mCurrentLanguageBtn;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Show()
    {
        gameObject.SetActive(true);
        SetVersion();

        // Forgetting the tracked button here means the replayed switch below does not re-enable
        // it; an unrecognised language code leaves both buttons untouched.
        mCurrentLanguageBtn = null;

        var current = LocalizationManager.Get.CurrentLanguage;
        if (current == "fr")
            SwitchToFrench(FrenchBtn);
        else if (current == "eng")
            SwitchToEnglish(EnglishBtn);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SwitchToFrench(Button btn)
    {
        SwitchStateLanguageBtn(btn);

        MainManager.Get.Localization = "fr";
        LocalizationManager.Get.SwitchLocalization("fr");
    }

    public void SwitchToEnglish(Button btn)
    {
        SwitchStateLanguageBtn(btn);

        MainManager.Get.Localization = "eng";
        LocalizationManager.Get.SwitchLocalization("eng");
    }

    public void ClearLocalFiles()
    {

    }

    private void SetVersion()
    {
        VersionTxt.text = MainManager.Get.Version;
    }

    private void SwitchStateLanguageBtn(Button btn)
    {
        // Unity's object check treats both null and destroyed buttons as false.
        if (mCurrentLanguageBtn)
            mCurrentLanguageBtn.interactable = true;

        mCurrentLanguageBtn = btn;

        mCurrentLanguageBtn.interactable = false;
    }
}

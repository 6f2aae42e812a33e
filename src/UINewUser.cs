/*
 * New-user form: Show empties the inputs and activates it, and every frame Update enables Validate
 * only when login and both password fields are filled and the passwords match. Save sets the main
 * URL, then opens a waiting popup tied to the data manager's loading status. When the popup ends,
 * CloseWithRefresh hides the form and refreshes the user panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UINewUser : MonoBehaviour
{

    public UIUserPanel UserPanel;

    public TMP_InputField Login;

    public TMP_InputField Pwd;

    public TMP_InputField Pwd2;

    public TMP_InputField DisplayName;

    public TMP_InputField Mail;

    public Button Validate;


    void Update()
    {
        SetStateBtn();
    }

    public void Show()
    {
        Clear();

        gameObject.SetActive(true);
    }

    public void Save()
    {
        MainManager.Get.SetMainUrl();

        PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
        PopupCanvas.Get.Waiting.SetEndAction(CloseWithRefresh);
        PopupCanvas.Get.ShowWaiting("[SAVE_USER]");
    }


    public void Clear()
    {
        Login.text = "";
        Pwd.text = "";
        Pwd2.text = "";
        DisplayName.text = "";
        Mail.text = "";
    }


    public void Close()
    {
        gameObject.SetActive(false);
    }
    
    private void CloseWithRefresh()
    {
        Close();

        // This test skips the refresh when no panel is assigned, and also when the panel has been
        // destroyed.
        if (UserPanel)
        {
            UserPanel.Refresh();
        }
    }

    private void SetStateBtn()
    {
        // DisplayName and Mail are not checked, so they may stay empty.
        if(string.IsNullOrEmpty(Login.text) || string.IsNullOrEmpty(Pwd.text) || string.IsNullOrEmpty(Pwd2.text))
        {
            Validate.interactable = false;
        }
        else
        {
            // This comparison is exact and case-sensitive, so "abc" and "ABC" keep the button
            // disabled.
            if(Pwd.text == Pwd2.text)
            {
                Validate.interactable = true;
            }
            else
            {
                Validate.interactable = false;
            }
        }
    }
}

/*
 * Modal dialog for one project's settings, with General and AR tabs. Show loads the project from
 * DataManager into the controls, builds the AR media dropdown and opens the dialog on the General
 * tab. Every frame, Update enables the validate buttons only when a name is given and, for a
 * published project protected by password, a password too. The toggle handlers keep the publish,
 * public, private and password controls consistent with each other. Save writes the controls back
 * to the project and queues the update; its end callback hides the dialog and refreshes
 * ListProject, so ListProject must be set first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UIProjectSetting : MonoBehaviour
{
    public GameObject Overlay;
    public Button GeneralBtn;
    public Button ArBtn;

    [Header("General")]
    public GameObject GeneralPanel;
    public TMP_InputField  Name;
    public Toggle IsPublish;
    public Toggle IsPublic;
    public Toggle IsPrivate;
    public Toggle ProtectWithPwd;
    public TMP_InputField  Password;

    [Header("AR")]
    public GameObject ArPanel;
    public Toggle IsRa;
    public TMP_Dropdown RaDropdown;
    public UIPreviewMedia PreviewRa;

    public List<Button> ValidateBtn;

    /// <summary>
    /// Must be assigned before Save completes, since Update_Callback refreshes it.
    /// </summary>
    public UIListProject ListProject { get; set; }
    private DataSql.Project mProject = null;
    /// <summary>
    /// Ids parallel to RaDropdown's options, rebuilt by LoadRaImage during Show, so Save depends on
    /// Show having run.
    /// </summary>
    private List<int> mListIdMediaRa = null;

    private void Start()
    {
        // Attached once for the dialog's lifetime; LoadRaImage rebuilds only the options, not this
        // listener.
        RaDropdown.onValueChanged.AddListener(ListImageRa_Listener);
    }

    private void Update()
    {
        if(string.IsNullOrEmpty(Name.text))
        {
            foreach (var btn in ValidateBtn)
                btn.interactable = false;
            return;
        }
        // A missing password blocks validation only when the project is published and protection
        // is on.
        if(ProtectWithPwd.isOn && string.IsNullOrEmpty(Password.text) && IsPublish.isOn)
        {
            foreach (var btn in ValidateBtn)
                btn.interactable = false;
            return;
        }
        foreach (var btn in ValidateBtn)
            btn.interactable = true;
    }

    public void ShowGeneralPanel()
    {
        GeneralBtn.interactable = false;
        ArBtn.interactable = true;
        GeneralPanel.SetActive(true);
        ArPanel.SetActive(false);
    }

    public void ShowArPanel()
    {
        GeneralBtn.interactable = true;
        ArBtn.interactable = false;
        GeneralPanel.SetActive(false);
        ArPanel.SetActive(true);
    }

    public void Show(int idProject)
    {
        mProject = DataManager.Get.GetProject(idProject);

        // GENERAL
        Name.text = mProject.Name;
        IsPublish.isOn = mProject.IsPublish;
        SetPublishBtn();
        if (IsPublish.isOn)
        {
            IsPublic.isOn = !mProject.Private;
            IsPrivate.isOn = mProject.Private;
            // The stored key is shown only for a private project that has a non-empty key.
            if(!string.IsNullOrEmpty(mProject.KeyAccess) && mProject.Private)
            {
                ProtectWithPwd.isOn = true;
                Password.text = mProject.KeyAccess;
            }
            else
            {
                ProtectWithPwd.isOn = false;
                Password.text = "";
            }
        }
        else
        {
            // An unpublished project is forced to public with no password, and all privacy
            // controls are disabled.
            Password.text = "";
            IsPublic.isOn = true;
            IsPrivate.isOn = false;
            ProtectWithPwd.isOn = false;
            IsPublic.interactable = false;
            IsPrivate.interactable = false;
            ProtectWithPwd.interactable = false;
            Password.interactable = false;
        }

        // AR
        IsRa.isOn = mProject.IsAr;
        LoadRaImage(mProject.IdMediaAr);

        gameObject.SetActive(true);
        Overlay.SetActive(true);
        ShowGeneralPanel();
    }  

    public void Hide()
    {
        gameObject.SetActive(false);
        Overlay.SetActive(false);
    }

    public void Save()
    {
        mProject.Name = Name.text;
        mProject.IsPublish = IsPublish.isOn;

        mProject.Private = IsPrivate.isOn;
        // The key is kept only for a private, protected project; any other combination stores an
        // empty key.
        if (mProject.Private && ProtectWithPwd.isOn)
        {
            mProject.KeyAccess = Password.text;
        }
        else
        {
            mProject.KeyAccess = "";
        }

        mProject.IsAr = IsRa.isOn;
        // With no AR media in the list there is no marker to keep, as when AR is off.
        if(!mProject.IsAr || mListIdMediaRa.Count == 0)
        {
            mProject.IdMediaAr = 0;
        }
        else
        {
            // Relies on mListIdMediaRa matching the dropdown options.
            mProject.IdMediaAr = mListIdMediaRa[RaDropdown.value];
        }

        PopupCanvas.Get.ShowWaiting("[UPDATE_PROJECT]");
        // The end action is set inside the queued action before UpdateProject runs, so its
        // completion reaches Update_Callback.
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(Update_Callback);
            DataManager.Get.UpdateProject(mProject);
        });
    }   

    public void IsPublish_OnValueChanged(bool value)
    {
        IsPublic.interactable = value;
        SetPrivateProjectBtn();
        if (value)
        {
            Password.interactable = IsPrivate.isOn;
            ProtectWithPwd.interactable = IsPrivate.isOn;
        }
        else
        {
            IsPublic.isOn = true;
            IsPrivate.isOn = false;
            Password.text = "";
            Password.interactable = false;
            ProtectWithPwd.interactable = false;
           
        }
        
    }

    public void IsPublic_OnValueChanged(bool value)
    {
        // Switching public off while the private toggle is locked reverts to public, so the
        // project cannot end up neither public nor private.
        if (!value && !IsPrivate.interactable)
        {
            IsPublic.isOn = true;
            return;
        }
        IsPrivate.isOn = !value;
        if(value)
        {
            ProtectWithPwd.isOn = false;
            ProtectWithPwd.interactable = false;
            Password.interactable = false;
        }
    }

    public void IsPrivate_OnValueChanged(bool value)
    {
        IsPublic.isOn = !value;
        if (value)
        {
            ProtectWithPwd.interactable = true;
        }
    }

    public void ProtectWithPwd_OnValueChanged(bool value)
    {
        Password.interactable = value;
        if(!value)
        {
            Password.text = "";
        }
    }

    public void IsRa_OnValueChanged(bool value)
    {
        RaDropdown.interactable = value;
        if(!value)
        {
            PreviewRa.Clear();
        }
        else
        {
            // Turning AR on shows the preview for whatever option is already selected.
            ListImageRa_Listener(RaDropdown.value);
        }
    }

    private void LoadRaImage(int idMediaRa)
    {
        RaDropdown.ClearOptions();
        mListIdMediaRa = new List<int>();

        var medias = DataManager.Get.GetMedias(DataSql.eMediaType.AR);
        List<string> listOption = new List<string>();
        // Stays 0 when idMediaRa is 0 or not found, which selects the first option. For example,
        // ids [4, 7, 9] with idMediaRa 7 give index 1.
        int index = 0;
        for (int i = 0; i < medias.Count; ++i)
        {
            if (idMediaRa != 0 && medias[i].Id == idMediaRa)
                index = i;

            listOption.Add(medias[i].Name);
            mListIdMediaRa.Add(medias[i].Id);
        }
        RaDropdown.AddOptions(listOption);

        // With no AR media stored the preview is cleared, though the dropdown still shows its
        // first option.
        if (idMediaRa == 0)
            PreviewRa.Clear();
        else
            ListImageRa_Listener(index);
        RaDropdown.value = index;
    }

    private void ListImageRa_Listener(int value)
    {
        if (!IsRa.isOn)
            return;
        // Guards an index past the options, such as index 0 when no AR media exist.
        if (RaDropdown.options.Count <= value)
            return;

        var media = DataManager.Get.GetMedia(mListIdMediaRa[value]);
        PreviewRa.LoadMedia(media);
    }

    private void Update_Callback()
    {
        Hide();
        ListProject.Refresh();
    }

    private void SetPublishBtn()
    {
        // A project that is already published can always be unpublished.
        if (IsPublish.isOn)
        {
            IsPublish.interactable = true;
            return;
        }

        // -1 means the role has no publishing limit.
        if(RolesManager.Get.MaxPublishProject() == -1)
        {
            IsPublish.interactable = true;
            return;
        }

        // For example, with a limit of 3 and 3 projects already published, an unpublished project
        // cannot be published.
        if(DataManager.Get.GetPublishProject() >= RolesManager.Get.MaxPublishProject())
        {
            IsPublish.interactable = false;
            return;
        }
        IsPublish.interactable = true;
    }

    private void SetPrivateProjectBtn()
    {
        // Private is selectable only when the role allows it and the project is published.
        if (RolesManager.Get.CanSetPrivateProject() && IsPublish.isOn)
        {
            IsPrivate.interactable = true;
            return;
        }

        IsPrivate.interactable = false;
    }
}

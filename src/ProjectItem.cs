/*
 * A list entry for one project. Setup fills in the title, thumbnail, publish state and user count,
 * and can disable the delete and setting buttons. Delete and duplicate first ask through the
 * shared yes/no popup, then show a waiting popup and call DataManager. The DataManager callback
 * either refreshes the owning panel or opens the duplicated project. Setup must run before any
 * click handler, since those handlers use Panel and IdProject.
 */
using DataSql;
using Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProjectItem : MonoBehaviour
{
    public RawImage Img;
    public GameObject Loading;
    public GameObject IconAr;
    public TMPro.TMP_Text Title;
    public GameObject StateGroup;
    public GameObject PrivateIcon;
    public TMPro.TMP_Text Publish;
    public Button DupplicateBtn;
    public Button SettingBtn;
    public Button DeleteBtn;
    public GameObject NbUser;
    public TMPro.TMP_Text NbUserTxt;

    public int IdProject { get; set; }

    public UIListProject Panel { get; set; }

    /// <summary>
    /// Loading stays visible and Img stays hidden until SpriteReady runs. If idMedia is 0 or no
    /// media is found, they stay that way. Templates lose delete and settings, and SetNbUser can
    /// disable the same buttons when users are present. Nothing in this class sets them back to
    /// interactable.
    /// </summary>
    public void Setup(UIListProject panel, string name, int id, int idMedia, bool isAr, bool isTemplate, bool isPrivate, bool isPublish)
    {
        Panel = panel;
        Title.text = name;
        IdProject = id;
        Loading.SetActive(true);
        Img.enabled = false;
        SetupImage(idMedia);
        if (isTemplate)
        {
            DeleteBtn.interactable = false;
            SettingBtn.interactable = false;
        }
        IconAr.SetActive(isAr);
        SetupIconPublish(isTemplate, isPrivate, isPublish);
        SetNbUser(isTemplate);
    }

    public void SelectProject()
    {
        Panel.ShowProject(IdProject);
    }

    public void DeleteProject()
    {
        // The Yes action is registered before the popup is shown, so confirming runs
        // DeleteProject_Callback.
        PopupCanvas.Get.YesNo.SetYesNoAction(DeleteProject_Callback);
        PopupCanvas.Get.ShowYesNo("[DELETE_PROJECT_?]", Title.text);
    }

    public void DupplicateProject()
    {
        PopupCanvas.Get.YesNo.SetYesNoAction(DupplicateProject_Callback);
        PopupCanvas.Get.ShowYesNo("[DUPPLICATE_PROJECT_?]", Title.text);
    }

    public void ShowSetting()
    {
        Panel.ShowSetting(IdProject);
    }

    private void DeleteProject_Callback()
    {
        PopupCanvas.Get.ShowWaiting("[DELETE_PROJECT]");
        // The waiting popup is shown first, then the deletion is queued through AddAction. Its
        // callback hides that popup again.
        DataManager.Get.AddAction(() =>
        {
            DataManager.Get.DeleteProject(IdProject, ProjectDeleted_Callback);
        });
    }

    private void ProjectDeleted_Callback()
    {
        Panel.Refresh();
        PopupCanvas.Get.HidePopup();
    }

    private void DupplicateProject_Callback()
    {
        PopupCanvas.Get.ShowWaiting("[DUPPLICATE_PROJECT]");
        DataManager.Get.DupplicateProject(IdProject, ProjectDupplicated_Callback);
    }

    private void ProjectDupplicated_Callback(int errorCode, string msg)
    {
        // errorCode doubles as the new project id when it is not negative. For example, 42 opens
        // project 42, while -1 replaces the waiting popup with an error info and logs msg.
        if (errorCode < 0)
        {
            PopupCanvas.Get.ShowInfo("[ERROR_DUPPLICATE_PROJECT]");
            Debug.LogError(msg);
            return;
        }
        PopupCanvas.Get.HidePopup();
        Panel.ShowProject(errorCode);
    }

    private void SetupImage(int idMedia)
    {
        Media media = null;
        // An id of 0 means the project has no thumbnail, so no download is started.
        if (idMedia != 0)
        {
            media = DataManager.Get.GetMedia(idMedia);
            if (media != null)
            {
                DownloadManager.Get.GetSprite(media, media.Url, Img, SpriteReady);
            }
        }
    }

    private void SpriteReady()
    {
        // The download callback can arrive after this item has been destroyed by a list refresh,
        // so it returns before touching any component.
        if (Utils.IsNullOrDestroyed(this)) return;
        if (this == null && this.gameObject == null) return;
        Loading.SetActive(false);
        Img.enabled = true;
    }

    private void SetupIconPublish(bool isTemplate, bool isPrivate, bool isPublish)
    {
        // Templates hide the whole state group. The private icon is only shown for published
        // projects.
        StateGroup.SetActive(!isTemplate);
        if (isTemplate)
            return;
        if (isPublish)
        {
            PrivateIcon.SetActive(isPrivate);
            Publish.text = LocalizationManager.Get.GetValue("[PROJECT_PUBLISH]");
            Publish.color = new Color(0.007291245f,0.3490566f,0f,1f);
        }
        else
        {
            PrivateIcon.SetActive(false);
            Publish.text = LocalizationManager.Get.GetValue("[PROJECT_DRAFT]");
            Publish.color = Color.red;
        }
    }

    private void SetNbUser(bool isTemplate)
    {
        if (isTemplate)
        {
            NbUser.SetActive(false);
            return;
        }
        // Any user currently in the project locks delete and settings. For example, a count of 2
        // shows "2" and disables both buttons.
        int countUser = DataManager.Get.GetNbUserInProject(IdProject);
        NbUser.SetActive(true);
        NbUserTxt.text = countUser.ToString();
        if (countUser > 0)
        {
            DeleteBtn.interactable = false;
            SettingBtn.interactable = false;
        }
    }
}

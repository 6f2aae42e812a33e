using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DataSql;
using Space = DataSql.Space;

/// <summary>
/// Form that creates a project: a name and a 360 image, which is both the project's picture and
/// the background of its first space. The default background is proposed; another 360 image can be
/// picked in the media picker. Once saved, the new project opens on its space list.
/// </summary>
public class UINewProject : UIPanel
{
    [SerializeField] public TMP_InputField Name;
    [SerializeField] public Button SaveBtn;
    [SerializeField] public Button ImageBtn;
    [SerializeField] public Button DefaultImageBtn;
    [SerializeField] public TMP_Text NameMedia;
    [SerializeField] public UIPreviewMedia Preview;
    [SerializeField] public UIMediaDetail MediaPanel;

    /// <summary>
    /// Name of the project's first space, as the folder sync names its scenes.
    /// </summary>
    private const string FIRST_SPACE_NAME = "Scene 1";

    private Media mMediaSelected;
    private Project mNewProject;

    #region Unity

    private void Update()
    {
        // Saving requires a name and a background.
        if (string.IsNullOrEmpty(Name.text) || mMediaSelected == null) SaveBtn.interactable = false;
        else SaveBtn.interactable = true;
    }

    #endregion

    #region Public

    public override void Show()
    {
        base.Show();
        Clear();
    }

    /// <summary>
    /// The project is not published; DataManager.SaveNewProject gives the project and the space
    /// the media, saves the project, then the space, then the project's start space, and makes the
    /// project current before calling back.
    /// </summary>
    public void Save_Click()
    {
        mNewProject = new Project();
        mNewProject.Name = Name.text;
        mNewProject.IdUser = DataManager.Get.CurrentUser.Data.Id;
        mNewProject.IsPublish = false;
        mNewProject.Private = false;
        mNewProject.KeyAccess = "";
        mNewProject.Version = MainManager.Get.Version;

        Space space = new Space();
        space.Name = FIRST_SPACE_NAME;
        space.Options = "radius='10'";
        space.Duration = 0;

        // The end action is cleared so that an earlier one does not run; the popup is closed by
        // the callback.
        PopupCanvas.Get.Waiting.SetEndAction(null);
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT]");
        DataManager.Get.SaveNewProject(mNewProject, space, mMediaSelected, Save_Callback);
    }

    /// <summary>
    /// Back to the project list without saving.
    /// </summary>
    public void Cancel_Click()
    {
        UIManager.ShowListProject();
    }

    public void SelectImage()
    {
        MediaPanel.Click_event = SetMediaSelected;
        MediaPanel.ShowImage360();
    }

    public void SelectDefaultImage()
    {
        MediaPanel.Close();
        SetMedia(DataManager.Get.GetMedia(DataManager.Get.GetIdBgByDefault()));
    }

    #endregion

    #region Private

    private void Clear()
    {
        Name.text = "";
        SelectDefaultImage();
    }

    /// <summary>
    /// Called by the media picker with the media's title and id.
    /// </summary>
    private void SetMediaSelected(string title, int idMedia)
    {
        SetMedia(DataManager.Get.GetMedia(idMedia));
    }

    /// <summary>
    /// A null media (no default background in the library) leaves Save disabled until an image is
    /// picked.
    /// </summary>
    private void SetMedia(Media media)
    {
        mMediaSelected = media;
        if (media == null)
        {
            NameMedia.text = "";
            Preview.Clear();
            return;
        }

        NameMedia.text = System.IO.Path.GetFileNameWithoutExtension(media.Name);
        Preview.LoadMedia(media);
    }

    /// <summary>
    /// On success the project is current: it is opened as the project list opens one, which shows
    /// its space list and closes the popup.
    /// </summary>
    private void Save_Callback(int errorCode, string msg)
    {
        if (errorCode != 0)
        {
            Debug.LogError(msg);
            PopupCanvas.Get.Waiting.ShowErrorPopup("[SAVE_PROJECT_ERROR]");
            return;
        }

        UIManager.ListProject.ShowProject(mNewProject.Id);
    }

    #endregion
}

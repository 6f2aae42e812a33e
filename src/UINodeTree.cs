/*
 * Drives one entry in the spaces list: it shows a space's name, thumbnail and user count, and
 * handles the delete, set-default, edit and preview buttons. Delete and set-default confirm
 * through the shared popup, then queue work on DataManager with a waiting popup tied to its
 * loading-status event. Setting the default space runs as a chain: update the chosen space, then
 * the project, then the previous default space, then reorder the list so this node is first with
 * the default skin. When the project's IdUser is 0 and a user with a nonzero id is logged in,
 * delete and set-default are disabled and the user count is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Runtime.InteropServices;

public class UINodeTree : MonoBehaviour
{
    [SerializeField] public Text Label;
    [SerializeField] public TMP_Text LabelTMP;
    [SerializeField] public Button DefaultSpaceBtn;
    [SerializeField] public Button DeleteBtn;
    [SerializeField] public Image NodeSpriteBg;
    [SerializeField] public GameObject Loading;
    [SerializeField] public RawImage Img;
    [SerializeField] public GameObject IconAr;
    [SerializeField] public GameObject NbUser;
    [SerializeField] public TMP_Text NbUserTxt;

    [DllImport("__Internal")]
    private static extern void openWindow(string url);
    public int IdSpace { get; set; }

    /// <summary>
    /// Id of the project's default space before SetDefaultSpace changed it, read back by
    /// ResetDefaultSpace.
    /// </summary>
    private int mOldDefaultSpace;
    private PopupCanvas mPopup;
    private DataSql.Space newDefaultSpace;

    public RectTransform Rect { get { return GetComponent<RectTransform>(); } }
    public UIManager UIManager { get; set; }
    /// <summary>
    /// Fetched from PopupCanvas.Get on first use and cached afterwards.
    /// </summary>
    public PopupCanvas Popup { get { if (mPopup == null) { mPopup = PopupCanvas.Get; } return mPopup; } }


    public void Init(DataSql.Space space)
    {
        // The loading indicator stays visible and the image stays disabled until SpriteReady runs.
        Loading.SetActive(true);
        Img.enabled = false;

        // Uses the legacy Text label if assigned, otherwise the TMP label.
        if (Label)
        {
            Label.text = Utils.RemoveDiacritics(space.Name);
        }
        else
        {
            LabelTMP.text = Utils.RemoveDiacritics(space.Name);
        }
        IdSpace = space.Id;

        if (DataManager.Get.CurrentUser.CurrentProject.IdUser == 0 && DataManager.Get.CurrentUser.Data.Id != 0)
        {
            DeleteBtn.interactable = false;
            DefaultSpaceBtn.interactable = false;
        }

        IconAr.SetActive(false);
        SetupImage(space.IdMedia);
        SetNbUser(DataManager.Get.CurrentUser.CurrentProject.IdUser == 0 && DataManager.Get.CurrentUser.Data.Id != 0);
    }
    public void DeleteBtn_Click()
    {

        // The project's current default space cannot be deleted; an info popup is shown instead.
        if (DataManager.Get.CurrentUser.CurrentProject.IdSpace == IdSpace)
        {
            Popup.ShowInfo("[CANT_DELETE_DEFAULT_SPACE]");
            return;
        }

        Popup.YesNo.SetYesNoAction(DeleteSpace);
        Popup.ShowYesNo("[CONFIRM_DELETE_SPACE]");

    }

    public void DefaultSpaceBtn_Click()
    {

        Popup.YesNo.SetYesNoAction(SetDefaultSpace);
        Popup.ShowYesNo("[CONFIRM_SET_DEFAULT_SPACE]");
    }

    public void UpdateBtn_Click()
    {
        ShowSpace();
    }

    public void DisplayPreviewBtn_Click()
    {

        PreviewVR.Get.DisplayVRMode(IdSpace, true);
    }

    public void DisplayPreviewWebVrBtn_Click()
    {
        DataManager.UserData user = DataManager.Get.CurrentUser;
        int userId = user.Data.Id;
        // A project with IdUser 0 is opened with userId 0 in the player URL.
        if (user.CurrentProject.IdUser == 0)
        {
            userId = 0;
        }

        // Published projects send plain query parameters with only the space name escaped. Drafts
        // Base64-encode the whole parameter string and pass it, escaped, as a single draft value.
        if (user.CurrentProject.IsPublish)
        {
            string path = $"{MainManager.SERVER_ADDR}" + "Player/index.php?projectId=" + user.CurrentProject.Id + "&userId=" + userId + "&spaceName=" + System.Uri.EscapeDataString(LabelTMP.text);
            Application.OpenURL(new System.Uri(path).AbsoluteUri);
            return;
        }

        string url = "projectId=" + user.CurrentProject.Id + "&userId=" + userId + "&spaceName=" + LabelTMP.text;
        url = Utils.Base64Encode(url);

        string webVrPath = $"{MainManager.SERVER_ADDR}" + "Player/index.php?draft=" + System.Uri.EscapeDataString(url);
        Application.OpenURL(new System.Uri(webVrPath).AbsoluteUri);


    }

    /// <summary>
    /// The default node gets a blue background and a disabled set-default button; any other node
    /// gets white and an enabled button.
    /// </summary>
    public void SetDefaultSpaceSkin(bool IsDefault = true)
    {

        if (IsDefault)
        {
            DefaultSpaceBtn.interactable = false;
            NodeSpriteBg.color = new Color(0.2074137f, 0.2990505f, 0.7452830f);
        }

        else
        {
            DefaultSpaceBtn.interactable = true;
            NodeSpriteBg.color = Color.white;
        }
    }

    private void ShowSpace()
    {
        this.UIManager.ShowSpace(IdSpace);
    }

    private void DeleteSpace()
    {
        
        Popup.ShowWaiting("[WAITING]");

        // The listener is added after the delete is started. RefreshAfterDelete removes itself on
        // its first call, so the list is regenerated once.
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(null);
            DataManager.Get.DeleteSpace(IdSpace);
            DataManager.Get.OnChangeSpacesDictionary.AddListener(RefreshAfterDelete);
        });

    }

    private void RefreshAfterDelete()
    {
        this.UIManager.ListSpacesPanel.GeneratePanel();
        DataManager.Get.OnChangeSpacesDictionary.RemoveListener(RefreshAfterDelete);
    }

    private void SetDefaultSpace()
    {
        // The dictionary indexer throws if IdSpace is absent. The project's default space and
        // media are changed locally before any server update runs.
        newDefaultSpace = DataManager.Get.Spaces[IdSpace];
        mOldDefaultSpace = DataManager.Get.CurrentUser.CurrentProject.IdSpace;
        DataManager.Get.CurrentUser.CurrentProject.IdSpace = newDefaultSpace.Id;
        DataManager.Get.CurrentUser.CurrentProject.IdMedia = newDefaultSpace.IdMedia;
        Popup.ShowWaiting("[WAITING]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            // When the space update finishes, UpdateProjet saves the project, and its end action
            // then calls ResetDefaultSpace.
            Popup.Waiting.SetEndAction(UpdateProjet);
            DataManager.Get.UpdateSpace(newDefaultSpace);
        });
    }

    private void UpdateProjet()
    {
        Popup.ShowWaiting("[WAITING]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(ResetDefaultSpace);
            DataManager.Get.UpdateProject(DataManager.Get.CurrentUser.CurrentProject);
        });
    }

    /// <summary>
    /// If the previous default space no longer exists, only the list is reordered.
    /// </summary>
    private void ResetDefaultSpace()
    {
        DataSql.Space oldDefaultSpace = DataManager.Get.GetSpace(mOldDefaultSpace);

        if (oldDefaultSpace == null)
        {
            RefreshNodeDefaultSpace();
            return;
        }

        Popup.ShowWaiting("[WAITING]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(RefreshNodeDefaultSpace);
            DataManager.Get.UpdateSpace(oldDefaultSpace);
        });
    }

    /// <summary>
    /// Swaps this node with the node at index 0 in ListNodes and gives each the matching skin. For
    /// example, with this node at index 3, the old first node moves to index 3 in the list. In the
    /// hierarchy only this node is moved to sibling 0, so the old first node shifts to second.
    /// </summary>
    private void RefreshNodeDefaultSpace()
    {
        if (this.UIManager.ListSpacesPanel.ListNodes.Count > 0)
        {   
            this.UIManager.ListSpacesPanel.ListNodes[0].DefaultSpaceBtn.interactable = true;
        }

        UINodeTree oldDefault = this.UIManager.ListSpacesPanel.ListNodes[0];
        int indexOfNode = this.UIManager.ListSpacesPanel.ListNodes.IndexOf(this);
        this.UIManager.ListSpacesPanel.ListNodes[indexOfNode] = oldDefault;
        this.UIManager.ListSpacesPanel.ListNodes[0] = this;
        this.UIManager.ListSpacesPanel.ListNodes[0].transform.SetSiblingIndex(0);
        this.UIManager.ListSpacesPanel.ListNodes[0].SetDefaultSpaceSkin(true);
        this.UIManager.ListSpacesPanel.ListNodes[indexOfNode].SetDefaultSpaceSkin(false);
    }
    
    /// <summary>
    /// With idMedia 0 or unknown media, no download starts, and the loading indicator and disabled
    /// image stay as Init set them.
    /// </summary>
    private void SetupImage(int idMedia)
    {
        DataSql.Media media = null;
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
        // The download callback can arrive after this node has been destroyed; in that case
        // nothing is touched.
        if (Utils.IsNullOrDestroyed(this))
        {

            return;
        }

        if (this == null && gameObject == null)
        {

            return;
        }

        Loading.SetActive(false);
        Img.enabled = true;
        
    }

    /// <summary>
    /// Delete and set-default are disabled when any user is in the space. The count is hidden when
    /// isTemplate is true.
    /// </summary>
    private void SetNbUser(bool isTemplate)
    {
        if (isTemplate)
        {
            NbUser.SetActive(false);
            return;
        }

        int nbUser = DataManager.Get.GetNbUserInSpace(IdSpace);
        NbUser.SetActive(true);
        NbUserTxt.text = nbUser.ToString();
        if (nbUser > 0)
        {
            DeleteBtn.interactable = false;
            DefaultSpaceBtn.interactable = false;
        }

    }

}

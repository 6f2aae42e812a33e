/*
 * Lists the current project's spaces as instantiated node prefabs, puts the project's default
 * space first, and manages the new-space button and space counter. OnEnable fetches DataManager,
 * rebuilds the list or clears it depending on IsInit, and reports the user as being in the
 * project. GeneratePanel and AddSpace create nodes with the same steps, and both finish by
 * updating the new-space button and closing DisplayBtn. The panel can also open a VR preview or a
 * web player link for the current project.
 */
using DataSql;
using UnityEngine;
using UnityEngine.UI;

public class UIListSpacePanel : UIPanel
{
    public UINodeTree PrefabSpace;
    public GameObject Content;

    public System.Collections.Generic.List<UINodeTree> ListNodes { get; set; }

    public UINewSpace NewSpacePanel;
    public UINewMultipleSpace MultipleSpacePanel;

    public Button NewSpaceBtn;
    public DisplayOnSelect DisplayBtn;

    public TMPro.TMP_Text NbSpace;

    private DataManager mData;

    [System.Runtime.InteropServices.DllImport("__Internal", EntryPoint = "openWindow")]
    private static extern void openWindow(string url);

    /// <summary>
    /// Awake runs before OnEnable, so both sub-panels are wired and hidden before the list is first
    /// built.
    /// </summary>
    private void Awake()
    {
        NewSpacePanel.UIManager = UIManager;
        NewSpacePanel.Hide();

        MultipleSpacePanel.SpacePanel = this;
        MultipleSpacePanel.Hide();
    }

    private void Start()
    {
        if (mData == null)
        {
            mData = DataManager.Get;
        }
    }

    /// <summary>
    /// In Unity, OnEnable runs before Start on first activation, so mData has to be fetched here as
    /// well as in Start.
    /// </summary>
    private void OnEnable()
    {
        if (mData == null)
        {
            mData = DataManager.Get;
        }

        if (mData.IsInit)
        {
            GeneratePanel();
        }
        else
        {
            ClearPanel();
        }

        NewSpacePanel.Hide();

        mData.UpdateUserState(DataSql.eUserEventAction.IN_PROJECT, mData.CurrentUser.CurrentProject.Id, -1);
    }

    public void ShowTemplateMultipleSpace()
    {
        MultipleSpacePanel.Show();
    }

    public void GeneratePanel()
    {
        ClearPanel();

        if (ListNodes == null)
        {
            ListNodes = new System.Collections.Generic.List<UINodeTree>();
        }

        UINodeTree node = null;

        foreach (var item in mData.Spaces)
        {
            node = Instantiate(PrefabSpace, Content.transform);
            node.UIManager = UIManager;

            // The default space is moved to sibling index 0 and list index 0, so the on-screen
            // order matches ListNodes.
            if (item.Value.Id == mData.CurrentUser.CurrentProject.IdSpace)
            {
                node.transform.SetSiblingIndex(0);
                ListNodes.Insert(0, node);
                node.SetDefaultSpaceSkin(true);
            }
            else
            {
                ListNodes.Add(node);
                node.SetDefaultSpaceSkin(false);
            }
            // After the skin, which frees the default button: Init locks it again for templates
            // and for spaces in use.
            node.Init(item.Value);
        }

        SetNewSpaceBtn();

        DisplayBtn.Close();
    }

    /// <summary>
    /// Adds a single node without rebuilding the list. An unknown id changes nothing. It relies on
    /// ListNodes having been created by an earlier GeneratePanel call.
    /// </summary>
    public void AddSpace(int idSpace)
    {
        DataSql.Space space = mData.GetSpace(idSpace);

        if (space == null)
        {
            return;
        }

        UINodeTree node = null;

        node = Instantiate(PrefabSpace, Content.transform);
        node.UIManager = UIManager;

        if (space.Id == mData.CurrentUser.CurrentProject.IdSpace)
        {
            node.transform.SetSiblingIndex(0);
            ListNodes.Insert(0, node);
            node.SetDefaultSpaceSkin(true);
        }
        else
        {
            ListNodes.Add(node);
            node.SetDefaultSpaceSkin(false);
        }
        node.Init(space);

        SetNewSpaceBtn();

        DisplayBtn.Close();
    }

    public void ShowNewSpace()
    {
        NewSpacePanel.Show();
    }

    public void OpenLinkJSPlugin()
    {
    }

    public void DisplayPreviewBtn_Click()
    {
        PreviewVR.Get.DisplayVRMode(DataManager.Get.GetIdDefaultSpace(), true);
    }

    /// <summary>
    /// userId is the account id, or 0 when the project's IdUser is 0. A published project opens
    /// with plain query parameters. A draft opens with the same query base64-encoded into one draft
    /// parameter; for example, project 12 and user 7 encode "projectId=12&amp;userId=7".
    /// </summary>
    public void LaunchWebVr()
    {
        DataManager.UserData account = DataManager.Get.CurrentUser;
        int userId = account.Data.Id;

        if (account.CurrentProject.IdUser == 0)
        {
            userId = 0;
        }
        if (account.CurrentProject.IsPublish)
            Application.OpenURL(new System.Uri(MainManager.SERVER_ADDR + "Player/index.php?projectId=" + account.CurrentProject.Id + "&userId=" + userId).AbsoluteUri);
        else
        {
            string link = "projectId=" + account.CurrentProject.Id + "&userId=" + userId;
            link = Utils.Base64Encode(link);

            Application.OpenURL(new System.Uri(MainManager.SERVER_ADDR + "Player/index.php?draft=" + link).AbsoluteUri);
        }
    }

    public override void RefreshPanel()
    {
        base.RefreshPanel();
        GeneratePanel();
    }

    private void ClearPanel()
    {
        // Destroy takes effect at the end of the frame, so nodes created later in the same frame
        // sit next to the old children until then.
        foreach (Transform item in Content.transform)
        {
            Destroy(item.gameObject);
        }

        if (ListNodes != null)
        {
            ListNodes.Clear();
        }
    }

    /// <summary>
    /// If the project's IdUser is 0 and the user id is nonzero, the button is disabled and no count
    /// is shown. If the user id is 0, the button is enabled with no count. A MaxSpace of -1 means
    /// unlimited. Otherwise the text shows count and max, and the button is disabled once the count
    /// reaches the max: 3 spaces with max 3 disables it, 2 with max 3 enables it.
    /// </summary>
    private void SetNewSpaceBtn()
    {
        NbSpace.text = "";

        if (mData.CurrentUser.CurrentProject.IdUser == 0 && mData.CurrentUser.Data.Id != 0)
        {
            NewSpaceBtn.interactable = false;
        }
        else
        {
            if (mData.CurrentUser.Data.Id == 0)
            {
                NewSpaceBtn.interactable = true;
                return;
            }

            var tmpMax = RolesManager.Get.MaxSpace();

            if (tmpMax == -1)
            {
                NbSpace.text = Localization.LocalizationManager.Get.GetValue("[UNLIMITED_SPACES]");
                NewSpaceBtn.interactable = true;
                return;
            }

            NbSpace.text = string.Format(Localization.LocalizationManager.Get.GetValue("[NUMBER_SPACES]"), mData.Spaces.Count, tmpMax);

            if (mData.Spaces != null && mData.Spaces.Count >= tmpMax)
            {
                NewSpaceBtn.interactable = false;
            }
            else
            {
                NewSpaceBtn.interactable = true;
            }
        }
    }
}

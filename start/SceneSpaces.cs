using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The spaces part of the scene: the space list of the open project (UIListSpacePanel) with its
/// row prefab (UINodeTree), its new-space form (UINewSpace) and several-spaces form
/// (UINewMultipleSpace); and the folder-sync panel (VraySync: UIPanel + Archi.UploadAppli).
/// </summary>
public static class SceneSpaces
{
    /// <summary>
    /// Builds both panels under scene.Canvas (the row prefab under scene.Prefabs); sets
    /// scene.ListSpacesPanel, scene.VraySync and scene.UploadAppli. Needs scene.MediaPicker
    /// (SceneMedia, built before) and moves scene.QuizzPanel into the space list.
    ///
    /// What SceneManagers.Link must set, once the UIManager exists:
    /// - UIManager.ListSpacesPanel = scene.ListSpacesPanel; UIManager.VraySync = scene.VraySync
    ///   (UIManager.SetupLink then gives both their UIManager; UIListSpacePanel.Awake passes it on
    ///   to its NewSpace form, GeneratePanel to each row).
    /// - scene.UploadAppli.Manager = scene.UIManager: scene.UploadAppli is the VraySync panel's
    ///   Archi.UploadAppli, whose "show project" button (FinishBtn) calls Manager.ShowListSpace().
    /// - Nothing else: UINewSpace.MediaPanel = scene.MediaPicker is set here; the
    ///   several-spaces form gets its SpacePanel from UIListSpacePanel.Awake.
    /// - The scene needs an EventSystem: NewSpaceBtn's menu (DisplayOnSelect) opens on select/hover.
    /// </summary>
    public static void Build(Scene scene)
    {
        scene.ListSpacesPanel = BuildListSpaces(scene);
        scene.VraySync = BuildVraySync(scene);
        scene.UploadAppli = scene.VraySync.GetComponent<Archi.UploadAppli>();
    }

    #region Space list (UIListSpacePanel)
    private static UIListSpacePanel BuildListSpaces(Scene scene)
    {
        UIListSpacePanel panel = Ui.Panel<UIListSpacePanel>(scene.Canvas, "ListSpacesPanel");
        Transform root = panel.transform;
        Ui.Label(root, "Title", "[PROJECT_SPACES]");
        panel.NbSpace = Ui.Label(root, "NbSpace");

        // The add menu: DisplayOnSelect sits on a group holding the add button and its menu; the
        // pointer entering the group selects it and opens the menu (when NewSpaceBtn is on), and
        // it stays open while the pointer is over the group, so a menu entry can be clicked. The
        // add button's own click also opens the menu (GameObject.SetActive(true)), so a click
        // without hovering works too.
        Image group = Ui.Image(root, "NewSpaceGroup");
        panel.NewSpaceBtn = Ui.Button(group.transform, "NewSpaceBtn", "[ADD]");
        GameObject menu = Ui.Node(group.transform, "NewSpaceMenu", false);
        Ui.Button(menu.transform, "OneSpaceBtn", "[NEW_SPACE]", panel.ShowNewSpace);
        Ui.Button(menu.transform, "MultipleSpaceBtn", "[SEVERAL_SPACES]", panel.ShowTemplateMultipleSpace);
        Ui.Wire<bool>(panel.NewSpaceBtn, menu.SetActive, true);
        panel.DisplayBtn = group.gameObject.AddComponent<DisplayOnSelect>();
        panel.DisplayBtn.Obj = menu;
        panel.DisplayBtn.AddBtn = panel.NewSpaceBtn;

        Ui.Button(root, "DisplayPreviewBtn", "[PREVIEW_PROJECT]", panel.DisplayPreviewBtn_Click);
        Ui.Button(root, "LaunchWebVrBtn", "[VIEW_PROJECT_IN_BROWSER]", panel.LaunchWebVr);

        panel.Content = Ui.Node(root, "Content");
        panel.PrefabSpace = BuildNodeTree(scene);

        panel.NewSpacePanel = BuildNewSpace(scene, root, "NewSpace", "[NEW_SPACE]");
        Ui.Wire(panel.NewSpacePanel.SaveBtn, panel.NewSpacePanel.Save_Click);
        panel.MultipleSpacePanel = BuildNewMultipleSpace(root);

        // The quizzes listed are the open project's, so their panel hangs in the project's view,
        // opened by a button and closed by its own CloseBtn.
        if (scene.QuizzPanel != null)
        {
            Ui.Button(root, "QuizzBtn", "[QUIZ]", scene.QuizzPanel.Show);
            scene.QuizzPanel.transform.SetParent(root, false);
        }
        return panel;
    }

    /// <summary>
    /// A space row. Only LabelTMP is set: UINodeTree.Init writes the legacy Label when there is
    /// one and LabelTMP otherwise, and the web preview reads LabelTMP, so Label stays empty.
    /// NodeSpriteBg is the row's background (blue for the default space).
    /// </summary>
    private static UINodeTree BuildNodeTree(Scene scene)
    {
        GameObject go = Ui.Node(scene.Prefabs, "UINodeTree");
        UINodeTree node = go.AddComponent<UINodeTree>();
        Transform row = go.transform;
        node.NodeSpriteBg = go.AddComponent<Image>();
        node.NodeSpriteBg.sprite = Ui.BlankSprite("NodeSpriteBg");
        node.Img = Ui.RawImage(row, "Img");
        node.Loading = Ui.Node(row, "Loading", false);
        node.LabelTMP = Ui.Label(row, "LabelTMP");
        node.IconAr = Ui.Node(row, "IconAr", false);
        Ui.Image(node.IconAr.transform, "Icon").sprite = Ui.BlankSprite("IconAr");
        node.NbUser = Ui.Node(row, "NbUser", false);
        Ui.Image(node.NbUser.transform, "Icon").sprite = Ui.BlankSprite("NbUser");
        node.NbUserTxt = Ui.Label(node.NbUser.transform, "NbUserTxt");
        Ui.Button(row, "UpdateBtn", "[EDIT]", node.UpdateBtn_Click);
        Ui.Button(row, "PreviewBtn", "[PREVIEW]", node.DisplayPreviewBtn_Click);
        Ui.Button(row, "WebVrBtn", "[VIEW_IN_BROWSER]", node.DisplayPreviewWebVrBtn_Click);
        node.DefaultSpaceBtn = Ui.Button(row, "DefaultSpaceBtn", "[START_SPACE]", node.DefaultSpaceBtn_Click);
        node.DeleteBtn = Ui.Button(row, "DeleteBtn", "[DELETE]", node.DeleteBtn_Click);
        return node;
    }

    /// <summary>
    /// A new-space form with its overlay; the caller wires SaveBtn (Save_Click, or Update_Click
    /// for the editor's space settings). The Spaces dropdown (space to open when the video ends)
    /// is kept only for a video, so it sits in VideoPanel.
    /// </summary>
    public static UINewSpace BuildNewSpace(Scene scene, Transform parent, string name, string title)
    {
        GameObject overlay = Ui.Node(parent, "Overlay", false);
        UINewSpace form = Ui.Panel<UINewSpace>(parent, name);
        Transform root = form.transform;
        form.Overlay = overlay;
        Ui.Label(root, "Title", title);
        form.Name = Ui.Input(root, "Name", "[SPACE_NAME]");

        form.ImageBtn = Ui.Button(root, "ImageBtn", "[IMAGE_360]", form.SelectImage);
        form.VideoBtn = Ui.Button(root, "VideoBtn", "[VIDEO_360]", form.SelectVideo);

        form.ImagePanel = Ui.Node(root, "ImagePanel", false);
        form.NameMediaImage = Ui.Label(form.ImagePanel.transform, "NameMediaImage");

        form.VideoPanel = Ui.Node(root, "VideoPanel", false);
        form.NameMediaVideo = Ui.Label(form.VideoPanel.transform, "NameMediaVideo");
        Ui.Label(form.VideoPanel.transform, "SpacesLabel", "[AT_VIDEO_END]");
        form.Spaces = Ui.Dropdown(form.VideoPanel.transform, "Spaces");

        Ui.Label(root, "ListAudioNameLabel", "[AMBIENT_SOUND]");
        form.ListAudioName = Ui.Dropdown(root, "ListAudioName");

        form.Preview = SceneProjects.Preview(root);
        form.MediaPanel = scene.MediaPicker;

        form.SaveBtn = Ui.Button(root, "SaveBtn", "[SAVE]");
        Ui.Button(root, "CancelBtn", "[CANCEL]", form.Hide);
        return form;
    }

    /// <summary>
    /// Several spaces from one 360 image. ListImageName's listener is added by its Start.
    /// </summary>
    private static UINewMultipleSpace BuildNewMultipleSpace(Transform parent)
    {
        GameObject overlay = Ui.Node(parent, "Overlay", false);
        UINewMultipleSpace form = Ui.Panel<UINewMultipleSpace>(parent, "NewMultipleSpace");
        Transform root = form.transform;
        form.Overlay = overlay;
        Ui.Label(root, "Title", "[SEVERAL_SPACES]");
        form.Name = Ui.Input(root, "Name", "[SPACES_NAME]");
        form.Number = Ui.Input(root, "Number", "[NUMBER]");
        form.Number.contentType = TMP_InputField.ContentType.IntegerNumber;
        form.ListImageName = Ui.Dropdown(root, "ListImageName");
        form.Preview = SceneProjects.Preview(root);
        form.WithHotspot = Ui.Toggle(root, "WithHotspot", "[LINK_SPACES_WITH_HOTSPOTS]");
        form.SaveBtn = Ui.Button(root, "SaveBtn", "[SAVE]", form.Save_Click);
        Ui.Button(root, "CancelBtn", "[CANCEL]", form.Hide);
        return form;
    }

    #endregion

    #region Folder sync (VraySync)
    /// <summary>
    /// UIManager.VraySync: a UIPanel with Archi.UploadAppli. The editor's user is already signed
    /// in, so the sync's own login step is left out: LoadingPanel stays null (UploadAppli checks it
    /// and then starts on FirstPanel), and with it the fields only that step uses (Login, Pwd,
    /// LoginBtn, LoadingPanelText; the last is null-checked too). Manager is set by
    /// SceneManagers.Link.
    /// </summary>
    private static UIPanel BuildVraySync(Scene scene)
    {
        UIPanel panel = Ui.Panel<UIPanel>(scene.Canvas, "VraySync");
        Archi.UploadAppli sync = panel.gameObject.AddComponent<Archi.UploadAppli>();
        Transform root = panel.transform;
        sync.TimerRefresh = 60;
        Ui.Label(root, "Title", "[FOLDER_SYNC_TITLE]");

        // Step 1: the folder and the project's name.
        sync.FirstPanel = Ui.Node(root, "FirstPanel", false);
        Transform first = sync.FirstPanel.transform;
        sync.FolderBtn = Ui.Button(first, "FolderBtn", "[CHOOSE_FOLDER]", sync.GetFolderBtn);
        sync.FolderName = Ui.Label(first, "FolderName");
        sync.ProjectNameInput = Ui.Input(first, "ProjectNameInput", "[PROJECT_NAME]");
        sync.StartBtn = Ui.Button(first, "StartBtn", "[START]", sync.StartSynchroBtn);

        // Step 2: the sync running, refreshed every TimerRefresh seconds.
        sync.SecondPanel = Ui.Node(root, "SecondPanel", false);
        Transform second = sync.SecondPanel.transform;
        sync.Text = Ui.Label(second, "Text");
        sync.TimerText = Ui.Label(second, "TimerText");
        sync.RefreshBtn = Ui.Button(second, "RefreshBtn", "[REFRESH]", sync.RefreshBtnAction);
        sync.PreviewBtn = Ui.Button(second, "PreviewBtn", "[PREVIEW]", sync.PreviewWebVR);
        sync.FinishBtn = Ui.Button(second, "FinishBtn", "[VIEW_PROJECT]", sync.ShowProject);
        sync.BackBtn = Ui.Button(second, "BackBtn", "[BACK]", sync.BackBtnAction);
        return panel;
    }
    #endregion
}

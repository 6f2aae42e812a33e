using System.Collections.Generic;
using DataSql;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The media part of the scene: the media picker (UIMediaDetail), the media library
/// (UIMediaPanel) and the quiz list (UIQuizzPanel), with their prefabs.
/// </summary>
public static class SceneMedia
{
    /// <summary>
    /// Builds the three panels under scene.Canvas and their prefabs under scene.Prefabs; sets
    /// scene.MediaPicker, scene.MediaPanel and scene.QuizzPanel.
    ///
    /// What SceneManagers.Link must do with them:
    /// - UIManager.MediasPanel = scene.MediaPanel (UIManager.SetupLink then sets its UIManager).
    /// - The picker is shared: UISpacePanel.HotspotDetail, UIGeneralProperties.MediaPanel and
    ///   UINewProject.MediaPanel = scene.MediaPicker (UINewSpace.MediaPanel is set by
    ///   SceneSpaces). It is an overlay: it should be the last child of the canvas, so Link may call
    ///   scene.MediaPicker.transform.SetAsLastSibling() once every panel is built.
    /// - scene.QuizzPanel is made here under the canvas; SceneSpaces moves it into the space list
    ///   (the project's view), with the button that opens it.
    /// - The scene needs an EventSystem (DisplayOnSelect, hover) and the singletons the panels call:
    ///   DataManager, DownloadManager, UploadManager, ResizeMedia, FileBrowserManager,
    ///   PopupCanvas, LocalizationManager.
    /// </summary>
    public static void Build(Scene scene)
    {
        scene.MediaPicker = BuildPicker(scene);
        scene.MediaPanel = BuildLibrary(scene);
        scene.QuizzPanel = BuildQuizz(scene);
    }

    #region Media picker (UIMediaDetail)
    /// <summary>
    /// One panel per media kind, each with its list and Validate button; the image, video and audio
    /// panels have an import button (UIMediaDetail.Start wires them to UploadMedia). The category
    /// column holds "all files", "no category" and one CategoryItem per category.
    /// </summary>
    private static UIMediaDetail BuildPicker(Scene scene)
    {
        UIMediaDetail picker = Ui.Panel<UIMediaDetail>(scene.Canvas, "MediaPicker");
        Transform root = picker.transform;
        Ui.Label(root, "Title", "[MEDIA_LIBRARY]");

        // Categories
        Transform categories = Ui.Node(root, "Categories").transform;
        picker.AllFilesBtn = Ui.Button(categories, "AllFilesBtn", "[ALL_FILES]");
        Ui.Wire<Button>(picker.AllFilesBtn, picker.DisplayAllFiles, picker.AllFilesBtn);
        Button noCategory = Ui.Button(categories, "NoCategoryBtn", "[NO_CATEGORY]");
        Ui.Wire<Button>(noCategory, picker.DisplayDefaultFile, noCategory);
        picker.CategoryContent = Ui.Node(categories, "CategoryContent").transform;
        picker.PrefabCategory = BuildCategoryItem(scene, false);

        // One panel per kind
        picker.ImportFile = new List<ImportBtn>();

        picker.ImagePanel = Ui.Node(root, "ImagePanel", false);
        picker.ContentImage = Ui.Node(picker.ImagePanel.transform, "ContentImage");
        picker.ImportFile.Add(ImportButton(picker.ImagePanel.transform));
        picker.ValidateImageBtn = Ui.Button(picker.ImagePanel.transform, "ValidateImageBtn", "[VALIDATE]", picker.Validate);

        // AR has no upload (UIMediaDetail.UploadMedia), so no import button.
        picker.ArImagePanel = Ui.Node(root, "ArImagePanel", false);
        picker.ContentArImage = Ui.Node(picker.ArImagePanel.transform, "ContentArImage");
        picker.ValidateArBtn = Ui.Button(picker.ArImagePanel.transform, "ValidateArBtn", "[VALIDATE]", picker.Validate);

        picker.VideoPanel = Ui.Node(root, "VideoPanel", false);
        picker.ContentVideo = Ui.Node(picker.VideoPanel.transform, "ContentVideo");
        picker.ImportFile.Add(ImportButton(picker.VideoPanel.transform));
        picker.ValidateVideoBtn = Ui.Button(picker.VideoPanel.transform, "ValidateVideoBtn", "[VALIDATE]", picker.Validate);

        picker.AudioPanel = Ui.Node(root, "AudioPanel", false);
        picker.ContentAudio = Ui.Node(picker.AudioPanel.transform, "ContentAudio");
        picker.ImportFile.Add(ImportButton(picker.AudioPanel.transform));
        picker.ValidateAudioBtn = Ui.Button(picker.AudioPanel.transform, "ValidateAudioBtn", "[VALIDATE]", picker.Validate);

        Ui.Button(root, "CancelBtn", "[CANCEL]", picker.Cancel);

        picker.PrefabMedia = BuildMediaItemHotspot(scene);
        return picker;
    }

    /// <summary>
    /// An import button: its click is added by UIMediaDetail.Start through ImportBtn.OnClick.
    /// </summary>
    private static ImportBtn ImportButton(Transform parent)
    {
        Button button = Ui.Button(parent, "ImportBtn", "[IMPORT_FILE]");
        ImportBtn import = button.gameObject.AddComponent<ImportBtn>();
        import.Btn = button;
        return import;
    }

    /// <summary>
    /// A picker row: the row itself is the button (→ OnSelected_Click), so `show` prints it with
    /// its title.
    /// </summary>
    private static MediaItemHotspot BuildMediaItemHotspot(Scene scene)
    {
        GameObject go = Ui.Node(scene.Prefabs, "MediaItemHotspot");
        go.AddComponent<Image>();
        Button row = go.AddComponent<Button>();
        MediaItemHotspot item = go.AddComponent<MediaItemHotspot>();
        item.Img = Ui.RawImage(go.transform, "Img");
        item.Loading = Ui.Node(go.transform, "Loading", false);
        item.Title = Ui.Label(go.transform, "Title");
        item.Selected = Ui.Image(go.transform, "Selected");
        item.Selected.enabled = false;
        item.AudioIcon = Ui.BlankSprite("AudioIcon");
        Ui.Wire(row, item.OnSelected_Click);
        return item;
    }

    /// <summary>
    /// A category row. The title sits in ShowBtn, so `show` prints the button with the category's
    /// name. In the picker only ShowBtn works (CategoryItem's other buttons reach a UIMediaPanel),
    /// so there the other three exist but stay hidden.
    /// </summary>
    private static CategoryItem BuildCategoryItem(Scene scene, bool editable)
    {
        CategoryItem item = Ui.Add<CategoryItem>(scene.Prefabs, "CategoryItem");
        Transform row = item.transform;
        item.ShowBtn = Ui.Button(row, "ShowBtn", null, item.DisplayCategory);
        item.Title = Ui.Label(item.ShowBtn.transform, "Title");
        item.UpdateBtn = Ui.Button(row, "UpdateBtn", "[RENAME]", item.Modify);
        item.DeleteBtn = Ui.Button(row, "DeleteBtn", "[DELETE]", item.Delete);
        item.AddBtn = Ui.Button(row, "AddBtn", "[ADD_SELECTION]", item.AddCategoryBtn);
        if (!editable)
        {
            item.UpdateBtn.gameObject.SetActive(false);
            item.DeleteBtn.gameObject.SetActive(false);
            item.AddBtn.gameObject.SetActive(false);
        }
        return item;
    }
    #endregion

    #region Media library (UIMediaPanel)
    /// <summary>
    /// UIManager.MediasPanel. Its Awake adds the clicks of the tab buttons, AllCategoryBtn,
    /// AddCategoryBtn, MediaSaveBtn and MediaCancelBtn, so those are not wired here.
    /// </summary>
    private static UIMediaPanel BuildLibrary(Scene scene)
    {
        UIMediaPanel panel = Ui.Panel<UIMediaPanel>(scene.Canvas, "MediasPanel");
        Transform root = panel.transform;
        Ui.Label(root, "Title", "[MEDIAS]");

        // Tabs: one per group of media types; a tab's panel is shown by PanelMedia.Display.
        Transform tabs = Ui.Node(root, "Tabs").transform;
        panel.Tabs = new List<PanelMedia>
        {
            Tab(root, tabs, "Images", "[IMAGES]", eMediaType.IMAGE, eMediaType.IMAGE360),
            Tab(root, tabs, "Videos", "[VIDEOS]", eMediaType.VIDEO, eMediaType.VIDEO360),
            Tab(root, tabs, "Audios", "[SOUNDS]", eMediaType.AUDIO),
            Tab(root, tabs, "Ar", "[AR_IMAGES]", eMediaType.AR),
        };
        panel.PrefabMedia = BuildMediaItem(scene);

        // Categories
        Transform categories = Ui.Node(root, "Categories").transform;
        panel.AllCategoryBtn = Ui.Button(categories, "AllCategoryBtn", "[ALL_CATEGORIES]");
        panel.AddCategoryBtn = Ui.Button(categories, "AddCategoryBtn", "[NEW_CATEGORY]");
        panel.CategoryContent = Ui.Node(categories, "CategoryContent").transform;
        panel.PrefabCategory = BuildCategoryItem(scene, true);
        panel.CategoryPanel = BuildCategoryPanel(root);

        // Hover preview
        panel.Preview = Ui.Panel<MediaPreview>(root, "Preview");
        panel.Preview.Loading = Ui.Node(panel.Preview.transform, "Loading", false);
        panel.Preview.Preview = Ui.RawImage(panel.Preview.transform, "Preview");

        // Rename form
        panel.MediaForm = Ui.Node(root, "MediaForm", false);
        Ui.Label(panel.MediaForm.transform, "Title", "[RENAME_MEDIA]");
        panel.MediaName = Ui.Input(panel.MediaForm.transform, "MediaName", "[MEDIA_NAME]");
        panel.MediaSaveBtn = Ui.Button(panel.MediaForm.transform, "MediaSaveBtn", "[SAVE]");
        panel.MediaCancelBtn = Ui.Button(panel.MediaForm.transform, "MediaCancelBtn", "[CANCEL]");
        return panel;
    }

    private static PanelMedia Tab(Transform root, Transform tabs, string name, string label, params eMediaType[] types)
    {
        PanelMedia tab = new PanelMedia();
        tab.Types = new List<eMediaType>(types);
        tab.Btn = Ui.Button(tabs, name + "Btn", label);
        tab.Panel = Ui.Node(root, name + "Panel", false);
        tab.Content = Ui.Node(tab.Panel.transform, "Content").transform;
        tab.Medias = new List<MediaItem>();
        return tab;
    }

    /// <summary>
    /// A library row: MediaItem on the row takes the hover (preview); the checkbox ticks it for
    /// "add to category".
    /// </summary>
    private static MediaItem BuildMediaItem(Scene scene)
    {
        GameObject go = Ui.Node(scene.Prefabs, "MediaItem");
        go.AddComponent<Image>();
        MediaItem item = go.AddComponent<MediaItem>();
        Transform row = go.transform;
        item.MediaIcone = Ui.Image(row, "MediaIcone");
        item.Name = Ui.Label(row, "Name");
        item.FileName = Ui.Label(row, "FileName");
        item.CheckBox = Ui.Toggle(row, "CheckBox");
        item.UpdateBtn = Ui.Button(row, "UpdateBtn", "[EDIT]", item.UpdateMedia);
        item.DeleteBtn = Ui.Button(row, "DeleteBtn", "[DELETE]", item.DeleteMedia);
        item.IconMedias = new List<IconMedia>();
        foreach (eMediaType type in new[] { eMediaType.IMAGE, eMediaType.IMAGE360, eMediaType.VIDEO, eMediaType.VIDEO360, eMediaType.AUDIO, eMediaType.AR })
        {
            item.IconMedias.Add(new IconMedia { Type = type, Icon = Ui.BlankSprite("Icon" + type) });
        }
        return item;
    }

    /// <summary>
    /// The add/rename dialog; UIMediaPanel hides it once saved. Its close button is the
    /// Inspector's GameObject.SetActive(false).
    /// </summary>
    private static CategoryPanel BuildCategoryPanel(Transform parent)
    {
        CategoryPanel dialog = Ui.Panel<CategoryPanel>(parent, "CategoryPanel");
        Transform root = dialog.transform;
        dialog.Title = Ui.Label(root, "Title");
        dialog.Name = Ui.Input(root, "Name", "[CATEGORY_NAME]");
        dialog.SaveBtn = Ui.Button(root, "SaveBtn", "[SAVE]", dialog.Save);
        Button close = Ui.Button(root, "CloseBtn", "[CANCEL]");
        Ui.Wire<bool>(close, dialog.gameObject.SetActive, false);
        return dialog;
    }
    #endregion

    #region Quiz list (UIQuizzPanel)
    /// <summary>
    /// The quizzes of the open project: it belongs to the project's view (the space list), where
    /// SceneSpaces moves it. Made here under the canvas, inactive.
    /// </summary>
    private static UIQuizzPanel BuildQuizz(Scene scene)
    {
        UIQuizzPanel panel = Ui.Panel<UIQuizzPanel>(scene.Canvas, "QuizzPanel");
        Transform root = panel.transform;
        Ui.Label(root, "Title", "[PROJECT_QUIZZES]");
        panel.Content = Ui.Node(root, "Content").transform;
        panel.PrefabQuizz = BuildQuizzItem(scene);
        Ui.Button(root, "CloseBtn", "[CLOSE]", panel.Hide);
        return panel;
    }

    /// <summary>
    /// A quiz row with four response slots: each slot is a "Response" object holding the Correct
    /// marker (QuizzItem hides the marker's parent for unused slots) and the text.
    /// </summary>
    private static QuizzItem BuildQuizzItem(Scene scene)
    {
        QuizzItem item = Ui.Add<QuizzItem>(scene.Prefabs, "QuizzItem");
        Transform row = item.transform;
        item.Title = Ui.Label(row, "Title");
        item.UIQuestion = Ui.Label(row, "UIQuestion");
        item.Information = Ui.Label(row, "Information");
        item.UIResponses = new List<UIQuizzResponse>();
        for (int i = 0; i < 4; i++)
        {
            Transform slot = Ui.Node(row, "Response").transform;
            UIQuizzResponse response = new UIQuizzResponse();
            response.Correct = Ui.Image(slot, "Correct");
            response.Correct.sprite = Ui.BlankSprite("Correct");
            response.Text = Ui.Label(slot, "Text");
            item.UIResponses.Add(response);
        }
        Ui.Button(row, "UpdateBtn", "[EDIT]", item.UpdateQuizz);
        Ui.Button(row, "DeleteBtn", "[DELETE]", item.DeleteQuizz);
        return item;
    }
    #endregion
}

/*
 * Sets up the data folder, the manager objects and both canvases, then links the panels together
 * once every other scene part has been built. Build creates the managers under a "Managers" root
 * and fills their fields from scene.Settings. It then makes the main canvas and the popup canvas,
 * and stores the main manager, data manager, canvas and popups on the scene. Link runs after the
 * panel builders: it adds the UIManager to the main canvas and copies every panel reference from
 * the scene into it. It then hands the UIManager to MainManager and to the optional upload object,
 * and finally wires the top bar.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Localization;
using MySql;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The managers the scene holds, the two canvases' roots and the popups; then the links between the
/// panels that the Inspector makes once every part exists.
/// </summary>
public static class SceneManagers
{
    public static void Build(Scene scene)
    {
        Settings settings = scene.Settings;
        // The data folder is set and created before any manager is added; CreateDirectory does
        // nothing when the folder already exists.
        Application.persistentDataPath = settings.DataFolder;
        Directory.CreateDirectory(settings.DataFolder);

        GameObject managers = scene.Root("Managers");
        MySqlData sqlData = ScriptableObject.CreateInstance<MySqlData>();
        // One MySqlData instance is shared, and both the handler and MainManager receive it.
        sqlData.PhpServer = "Php/";

        MySqlHandler handler = MySqlHandler.Get;
        if (handler == null)
        {
            // The handler outlives a scene, as DbManager keeps the first one it sees.
            handler = Ui.Add<MySqlHandler>(null, "MySqlHandler");
        }
        // Set on every build, so a handler kept from an earlier scene is pointed at this scene's
        // data.
        handler.Data = sqlData;
        handler.UsePHPInternalConnectionInfo = true;

        MainManager main = Ui.Add<MainManager>(managers.transform, "MainManager");
        main.server_addr = settings.Server;
        main.ftp_server_addr = settings.FtpServer;
        main.SQLData = sqlData;
        // Each font is an empty TMP_FontAsset that carries only its name.
        main.FontList = new List<TMP_FontAsset> { Font("LiberationSans SDF"), Font("Roboto"), Font("Montserrat") };
        scene.MainManager = main;

        DataManager data = Ui.Add<DataManager>(managers.transform, "DataManager");
        data.DebugTimer = 0.05f;
        data.RolesServer = settings.LicenceServer;
        scene.DataManager = data;

        UploadManager upload = Ui.Add<UploadManager>(managers.transform, "UploadManager");
        upload.FTPUserName = settings.FtpUser;
        upload.FTPPassword = settings.FtpPassword;

        DownloadManager download = Ui.Add<DownloadManager>(managers.transform, "DownloadManager");
        // A missing default library folder yields an empty library rather than an error.
        download.DefaultLibrary = DefaultLibrary(settings.DefaultLibraryFolder);

        Ui.Add<RolesManager>(managers.transform, "RolesManager");
        ResizeMedia resize = Ui.Add<ResizeMedia>(managers.transform, "ResizeMedia");
        resize.VideoSizeMax = 60;
        resize.ImageResolutionMax = new Vector2Int(4096, 2048);
        resize.VideoResolutionMax = new Vector2Int(3840, 2160);
        Ui.Add<FileBrowserManager>(managers.transform, "FileBrowserManager");
        Ui.Add<LocalizationManager>(managers.transform, "LocalizationManager");
        Ui.Add<EventSystem>(managers.transform, "EventSystem");

        GameObject canvas = scene.Root("MainCanvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        scene.Canvas = canvas.transform;

        // The synchro panel lives on the main canvas but is held by MainManager.
        main.SynchroPanel = Ui.Node(canvas.transform, "SynchroPanel");
        Ui.Label(main.SynchroPanel.transform, "Text", "[SYNCHRO]");

        BuildPopups(scene);
    }

    private static TMP_FontAsset Font(string name)
    {
        TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        font.name = name;
        return font;
    }

    /// <summary>
    /// The default library as the editor tool would list it into the scene: every image of the
    /// folder, named after its file, public, with its texture asset (flat and sky).
    /// </summary>
    private static DownloadManager.LibraryFile DefaultLibrary(string folder)
    {
        DownloadManager.LibraryFile library = new DownloadManager.LibraryFile();
        library.LocalFiles = new List<DownloadManager.File>();
        // Only files directly in the folder are listed, sorted by path so the order does not
        // depend on the file system; for "sky.jpg", Name is "sky" and Url is "sky.jpg".
        if (Directory.Exists(folder))
        {
            foreach (string path in Directory.GetFiles(folder).OrderBy(p => p))
            {
                DownloadManager.File file = new DownloadManager.File();
                file.Name = Path.GetFileNameWithoutExtension(path);
                file.Url = Path.GetFileName(path);
                file.IsDefaultLibrary = true;
                file.IsPrivate = false;
                // The 2x2 size is only a starting point, because LoadImage replaces it with the
                // image's own size; the same texture object then serves as both the flat and the
                // sky texture.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(path));
                texture.name = file.Name;
                file.Texture = texture;
                file.SkyTexture = texture;
                library.LocalFiles.Add(file);
            }
        }
        return library;
    }

    #region Popups
    private static void BuildPopups(Scene scene)
    {
        // Popups get their own canvas, separate from MainCanvas, with one shared Overlay image.
        GameObject root = scene.Root("PopupCanvas");
        root.AddComponent<Canvas>();
        root.AddComponent<GraphicRaycaster>();
        PopupCanvas popups = root.AddComponent<PopupCanvas>();
        scene.Popups = popups;
        popups.Overlay = Ui.Image(root.transform, "Overlay").gameObject;

        // Only Waiting gets the extra close button and spinner image; Info uses the base PopupSpe
        // type.
        popups.Waiting = Popup<PopupWaiting>(root.transform, "Waiting", "[WAITING]", popups);
        popups.Waiting.CloseBtn = Ui.Button(popups.Waiting.transform, "CloseBtn", "X");
        popups.Waiting.WaitingSprite = Ui.Image(popups.Waiting.transform, "WaitingSprite").gameObject;

        popups.YesNo = YesNo(root.transform, "YesNo", "[CONFIRM]", popups);
        // Save is a second yes/no popup that differs from YesNo only by its default message key.
        popups.Save = YesNo(root.transform, "Save", "[CONFIRM_SAVE_BEFORE_QUIT_SPACE]", popups);
        popups.Info = Popup<PopupSpe>(root.transform, "Info", "[INFO]", popups);
        popups.UploadFile = Popup<PopupUploadFile>(root.transform, "UploadFile", "[SAVE_MEDIA]", popups);
    }

    /// <summary>
    /// A popup's OK button closes the popup canvas; the popup's own listeners come after.
    /// </summary>
    private static T Popup<T>(Transform parent, string name, string defaultKey, PopupCanvas popups) where T : PopupSpe
    {
        T popup = Ui.Panel<T>(parent, name);
        popup.Msg = Ui.Label(popup.transform, "Msg", defaultKey);
        popup.Btn = Ui.Button(popup.transform, "Btn", "[OK]", popups.HidePopup);
        return popup;
    }

    private static PopupYesNo YesNo(Transform parent, string name, string defaultKey, PopupCanvas popups)
    {
        PopupYesNo popup = Ui.Panel<PopupYesNo>(parent, name);
        popup.Msg = Ui.Label(popup.transform, "Msg", defaultKey);
        // Both answers hide the popup canvas. The buttons take no label; a legacy Text child
        // carries [YES] or [NO] instead and is stored as YesTxt and NoTxt.
        popup.YesBtn = Ui.Button(popup.transform, "YesBtn", null, popups.HidePopup);
        popup.YesTxt = Ui.LegacyLabel(popup.YesBtn.transform, "Text", "[YES]");
        popup.NoBtn = Ui.Button(popup.transform, "NoBtn", null, popups.HidePopup);
        popup.NoTxt = Ui.LegacyLabel(popup.NoBtn.transform, "Text", "[NO]");
        return popup;
    }
    #endregion

    #region Links
    /// <summary>
    /// What the Inspector links across the parts, once all of them exist.
    /// </summary>
    public static void Link(Scene scene)
    {
        // UIManager is added here, not in Build, because it copies panel references that exist
        // only after every panel builder has run; scene.MediaPanel goes into the field named
        // MediasPanel.
        UIManager manager = scene.Canvas.gameObject.AddComponent<UIManager>();
        manager.ListProject = scene.ListProject;
        manager.NewProject = scene.NewProject;
        manager.VraySync = scene.VraySync;
        manager.ListSpacesPanel = scene.ListSpacesPanel;
        manager.LoginPanel = scene.LoginPanel;
        manager.MediasPanel = scene.MediaPanel;
        manager.TopPanel = scene.TopPanel;
        manager.SpacePanel = scene.SpacePanel;
        scene.UIManager = manager;
        scene.MainManager.UIManager = manager;
        // UploadAppli may be absent from the scene, so it is linked only when set.
        if (scene.UploadAppli != null)
        {
            scene.UploadAppli.Manager = manager;
        }
        // Must stay last, because LinkTopBar reads scene.UIManager, which is assigned above.
        SceneLogin.LinkTopBar(scene);
    }
    #endregion
}

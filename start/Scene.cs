using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The settings that point the editor at this machine.
/// </summary>
public class Settings
{
    // The same variables as stubs/server/services.sh.
    private static readonly string HTTP_PORT = System.Environment.GetEnvironmentVariable("VR_HTTP_PORT") ?? "8089";
    private static readonly string FTP_PORT = System.Environment.GetEnvironmentVariable("VR_FTP_PORT") ?? "2121";
    public static readonly string State = System.Environment.GetEnvironmentVariable("VR_STATE") ?? "/tmp/vr-editor";

    public string Server = "http://127.0.0.1:" + HTTP_PORT + "/";
    public string FtpServer = "ftp://127.0.0.1:" + FTP_PORT + "/";
    public string FtpUser = "vrftp";
    public string FtpPassword = "vrftp-pass";
    public string LicenceServer = "http://127.0.0.1:" + HTTP_PORT + "/user_list_role/";
    public string DataFolder = System.IO.Path.Combine(State, "data");
    public string DefaultLibraryFolder = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Default");
}

/// <summary>
/// The editor's scene, built in code as Unity would load it from the scene file: every root is made
/// inactive, filled and wired, then all are activated in order, so that each Awake sees its
/// Inspector fields set. The parts are built in the Scene*.cs files.
/// </summary>
public class Scene
{
    #region Built objects
    public Settings Settings;
    public List<GameObject> Roots = new List<GameObject>();
    public Transform Prefabs;

    // Managers (SceneManagers.cs)
    public MainManager MainManager;
    public DataManager DataManager;

    // The editor canvas and its parts
    public Transform Canvas;
    public Transform CanvasVR;
    public PopupCanvas Popups;
    public UIManager UIManager;

    // Media (SceneMedia.cs)
    public UIMediaDetail MediaPicker;
    public UIMediaPanel MediaPanel;
    public UIQuizzPanel QuizzPanel;

    // Sphere and VR preview (SceneSphere.cs)
    public SpaceSphere Sphere;
    public Camera SphereCamera;
    public PreviewVR PreviewVR;

    // Spaces (SceneSpaces.cs)
    public UIListSpacePanel ListSpacesPanel;
    public UIPanel VraySync;
    public Archi.UploadAppli UploadAppli;

    // Space editor (SceneSpaceEditor.cs)
    public UISpacePanel SpacePanel;

    // Projects, login, top bar (SceneProjects.cs, SceneLogin.cs)
    public UIListProject ListProject;
    public UINewProject NewProject;
    public UIPanel LoginPanel;
    public UITopPanel TopPanel;
    #endregion

    /// <summary>
    /// Makes a root object, inactive until the whole scene is built.
    /// </summary>
    public GameObject Root(string name)
    {
        GameObject go = Ui.Node(null, name, false);
        Roots.Add(go);
        return go;
    }

    public static Scene Build(Settings settings)
    {
        Scene scene = new Scene();
        scene.Settings = settings;
        scene.Prefabs = Ui.PrefabRoot();

        SceneManagers.Build(scene);
        SceneMedia.Build(scene);
        SceneSphere.Build(scene);
        SceneSpaces.Build(scene);
        SceneSpaceEditor.Build(scene);
        SceneProjects.Build(scene);
        SceneLogin.Build(scene);
        SceneManagers.Link(scene);

        foreach (GameObject root in scene.Roots)
        {
            root.SetActive(true);
        }
        return scene;
    }
}

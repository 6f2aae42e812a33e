using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// J15–J18, the space editor and its hotspots: from the start's scene, signed in as the admin, by
/// typed actions; what was saved is read back through the server.
/// </summary>
[Collection("Engine")]
public class SpaceEditorJobsTests
{
    public static readonly string Data = Path.Combine(EditorHarness.Repo, "tests", "Data");

    #region Steps
    /// <summary>
    /// Typed actions, each followed by the editor running until its data calls have answered, as the start
    /// lets it run after each line.
    /// </summary>
    public static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            EditorHarness.Do(line);
            UserActions.Wait(0.2f);
            UserActions.Until(() => DataManager.Get.IsStepCompleted(), 10f);
        }
    }

    /// <summary>
    /// Waits for the text, then lets the editor run as a person takes to read it.
    /// </summary>
    public static void WaitFor(string text)
    {
        EditorHarness.WaitFor(text);
        UserActions.Wait(0.2f);
    }

    /// <summary>
    /// A fresh start, signed in as the admin, a new project made and its first space opened.
    /// </summary>
    public static void OpenSpace()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        WaitFor("[NewProject]");
        Do("type Name Visite",
            "click SaveBtn");
        WaitFor("UpdateBtn");
        Do("click UpdateBtn");
        WaitFor("[SpacePanel]");
    }

    /// <summary>
    /// Waits for the waiting popup to close, as a person does before the next click.
    /// </summary>
    public static void Idle()
    {
        UserActions.Wait(0.1f);
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("[Waiting]")), EditorHarness.Show());
    }

    /// <summary>
    /// Clicks the picker's row of that media, then Validate.
    /// </summary>
    public static void Pick(string media, string validate)
    {
        MediaItemHotspot item = UnityEngine.Object.FindObjectsOfType<MediaItemHotspot>().First(m => m.Title.text == media);
        Do("click " + Widgets.Address(item.gameObject));
        Do("click " + validate);
    }

    /// <summary>
    /// Imports a file of tests/Data through the open picker panel's import button.
    /// </summary>
    public static void Import(string panel, string file)
    {
        Do("click " + panel + "/ImportBtn");
        // The periodic refresh's end closes the save's waiting popup early: the file is chosen
        // when none runs, and the open popup keeps the next one from starting.
        Assert.True(UserActions.Until(() => DataManager.Get.IsRefreshCompleted()));
        Do("files " + Path.Combine(Data, file));
        WaitFor("button \"" + Path.GetFileNameWithoutExtension(file) + "\"");
    }

    /// <summary>
    /// Adds a hotspot from the add menu: kind is its button (TextBtn, ImageBtn...), then the media
    /// picked, if any.
    /// </summary>
    public static void AddHotspot(string kind, string media = null, string validate = "ValidateImageBtn")
    {
        Do("click AddAssetBtn");
        Do("click " + kind);
        if (media != null)
        {
            Pick(media, validate);
        }
        Idle();
    }

    /// <summary>
    /// The rows of a table as the server's gateway answers a select, columns joined by '|'.
    /// </summary>
    public static List<string> Rows(string table, string columns)
    {
        List<string> rows = null;
        MySql.MySqlHandler.Get.GetData(columns.Split(',').Select(c => table + "." + c).ToList(), new List<string> { table }, (r, e) => rows = r ?? new List<string>());
        Assert.True(UserActions.Until(() => rows != null));
        return rows;
    }

    public static List<string> Markers(string screen)
    {
        return screen.Split('\n').Where(l => l.Contains(" marker ")).Select(l => l.Trim()).ToList();
    }
    #endregion

    [Fact]
    public void J15_OpenSetTheStartViewSaveAndLeave()
    {
        OpenSpace();
        EditorHarness.WaitFor("Sphere: image BGBlack");
        Do("click SettingBtn",
            "type NewSpaceSettings/Name Entrée du hall",
            "click NewSpaceSettings/ImageBtn");
        Pick("BGWhite", "ValidateImageBtn");
        Do("click NewSpaceSettings/SaveBtn");
        Idle();
        AddHotspot("TextBtn");
        string screen = EditorHarness.WaitFor("Sphere: image BGWhite");
        Assert.Contains("SpaceName: \"Entree du hall\"", screen);
        Assert.Single(Markers(screen));

        Do("type StartView/RotX 10",
            "type StartView/RotY 90",
            "type StartView/Fov 30");
        EditorHarness.WaitFor("Fov: field \"50\"");
        Do("click SaveBtn");
        Idle();
        Assert.Equal(new[] { "Entrée du hall|10|90|50" }, Rows("space", "name,rotX,rotY,fov"));

        // Opened again, the camera looks along the start view: "Set current view" copies it back.
        Do("click ListSpaceBtn",
            "click UpdateBtn",
            "type StartView/RotY 0",
            "click SetCurrentViewBtn");
        EditorHarness.WaitFor("RotY: field \"90\"");

        Do("type StartView/RotX 20",
            "click ListSpaceBtn");
        EditorHarness.WaitFor("Msg: \"Voulez-vous enregistrer les modifications avant de quitter l'espace ?\"");
        Do("click NoBtn");
        WaitFor("[ListSpacesPanel]");
        Assert.Equal(new[] { "10" }, Rows("space", "rotX"));

        Do("click UpdateBtn");
        EditorHarness.WaitFor("RotX: field \"10\"");
        Do("type StartView/RotX 20",
            "click ListSpaceBtn",
            "click YesBtn");
        Idle();
        EditorHarness.WaitFor("[ListSpacesPanel]");
        Assert.Equal(new[] { "20" }, Rows("space", "rotX"));
    }

    [Fact]
    public void J15_AHotspotAddedAfterAStartViewEditSavesTheEditToo()
    {
        OpenSpace();
        Do("type StartView/RotX 15");
        AddHotspot("TextBtn");
        Assert.Equal(new[] { "15" }, Rows("space", "rotX"));
    }

    [Fact]
    public void J16_HotspotsOfEachKindAreAddedWhereTheCameraLooksAndSavedAtOnce()
    {
        OpenSpace();
        Do("type StartView/RotY 90",
            "click SaveBtn");
        Idle();
        Do("click ListSpaceBtn",
            "click UpdateBtn");

        AddHotspot("TextBtn");
        AddHotspot("ImageBtn", "Spot");
        Do("click AddAssetBtn",
            "click VideoBtn");
        Import("VideoPanel", "clip.mp4");
        Pick("clip", "ValidateVideoBtn");
        Idle();
        Do("click AddAssetBtn",
            "click AudioBtn");
        Import("AudioPanel", "beep.wav");
        Pick("beep", "ValidateAudioBtn");
        Idle();

        // A transition: its image, then a new space made from the target list, which it selects.
        AddHotspot("TransitionBtn", "Next");
        Do("click SpaceGoTo/NewSpaceBtn",
            "type NewSpacePanel/Name Salon",
            "click NewSpacePanel/ImageBtn");
        Pick("BGWhite", "ValidateImageBtn");
        Do("click NewSpacePanel/SaveBtn");
        WaitFor("Spaces: dropdown [Aucun | >Salon]");
        Do("click SpaceGoTo/ValidateBtn");
        Idle();

        string screen = EditorHarness.Show();
        List<string> markers = Markers(screen);
        Assert.Equal(5, markers.Count);
        Assert.All(markers, m => Assert.Contains(" at (5, 0, 0) ", m));
        foreach (string name in new[] { "Texte", "Spot", "clip", "beep", "Next" })
        {
            Assert.Contains("SelectBtn", screen.Split('\n').First(l => l.Contains("button \"" + name + "\"")));
        }
        int salon = DataManager.Get.Spaces.Values.First(s => s.Name == "Salon").Id;
        List<string> saved = Rows("hotspot", "name,actions");
        Assert.Equal(new[] { "Texte", "Spot", "clip", "beep", "Next" }, saved.Select(r => r.Split('|')[0]));
        Assert.Equal("Next|{'List':[{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':1,'Id':'" + salon + "'}]}", saved[4]);
    }

    [Fact]
    public void J17_PropertiesChangeTheMarkerAndSaveKeepsThem()
    {
        OpenSpace();
        AddHotspot("TextBtn");
        Do("click SelectBtn",
            "type GeneralPanel/Name Titre",
            "type GeneralPanel/PosX 1.5",
            "type GeneralPanel/PosY -2",
            "type GeneralPanel/PosY 2",
            "type GeneralPanel/RotY 270",
            "type GeneralPanel/Width 300",
            "type GeneralPanel/ScaleX 2",
            "type TextRow/Text Bonjour",
            "type FontRow/FontSize 40",
            "pick FontListDropdown Roboto",
            "click ColorFont",
            "type Hex FF0000",
            "click ColorPicker/CloseBtn",
            "click AlignLeft");
        EditorHarness.WaitFor("marker Titre: \"Titre\" text \"Bonjour\" (40px #FF0000 MiddleLeft) at (1.5, 2, 5) rot (0, -90, 0) size 300x50 scale (2, 1, 1)");

        AddHotspot("ImageBtn", "Spot");
        Do("click SelectBtn#2",
            "click MediaBtn");
        Pick("Info", "ValidateImageBtn");
        Do("click AddAssetBtn",
            "click VideoBtn");
        Import("VideoPanel", "clip.mp4");
        Pick("clip", "ValidateVideoBtn");
        Idle();
        Do("click SelectBtn#3");
        EditorHarness.WaitFor("media clip loop at");
        Do("tick Autoplay off",
            "tick Loop off");
        // Each change sets the marker up again: its overlay shows the video again, not the thumbnail.
        UIMediaVideo video = UnityEngine.Object.FindObjectOfType<UIMediaVideo>();
        Assert.True(UserActions.Until(() => video.Image.texture != null && video.Image.texture == video.Player.targetTexture, 10f));
        string screen = EditorHarness.Show();
        Assert.Contains("marker Spot: \"Spot\" media Info at", screen);
        Assert.Contains("marker clip: \"clip\" media clip at", screen);

        Do("click SaveBtn");
        Idle();
        Assert.Equal(new[] { "Titre|1.5|-90|300|2|Bonjour|40|FF0000|Roboto|LEFT|1|1", "Spot|0|0|64|1||30|000000|default|CENTER|1|1", "clip|0|0|64|1||30|000000|default|CENTER|0|0" },
            Rows("hotspot", "name,posX,rotY,width,scaleX,text,fontSize,fontColor,fontName,fontAlignement,videoAutoplay,videoLoop"));
        Assert.Equal("Info", DataManager.Get.GetMedia(int.Parse(Rows("hotspot", "name,id_Media")[1].Split('|')[1])).Name);
    }

    [Fact]
    public void J18_ListSelectsShowsHidesOrdersDeletesAndTheGizmoWritesBack()
    {
        OpenSpace();
        AddHotspot("TextBtn");
        AddHotspot("ImageBtn", "Spot");
        Do("click SelectBtn#1",
            "type GeneralPanel/PosX 3");
        EditorHarness.WaitFor("marker Texte: \"Texte\" text \"Nouveau texte\" (30px #000000 MiddleCenter) at (3, 0, 5) rot (0, 0, 0) size 200x50 scale (1, 1, 1) highlighted gizmo Move");

        // A click on the other marker selects its row.
        Do("click Spot");
        string screen = EditorHarness.Show();
        Assert.Contains("Name: field \"Spot\"", screen);
        Assert.Contains("marker Spot: \"Spot\" media Spot at (0, 0, 5) rot (0, 0, 0) size 64x64 scale (1, 1, 1) highlighted gizmo Move", screen);

        Do("click ScaleToolBtn",
            "scale 2 2 1",
            "click RotateToolBtn",
            "rotate 0 0 30",
            "click MoveToolBtn",
            "move 10 0 0");
        screen = EditorHarness.Show();
        Assert.Contains("ScaleX: field \"2\"", screen);
        Assert.Contains("RotZ#2: field \"30\"", screen);
        Assert.Matches("PosX: field \"1\\.5\\d*\"", screen);
        Assert.Contains("marker Spot: \"Spot\" media Spot at (1.53, 0, 4.76) rot (0, 0, 30) size 64x64 scale (2, 2, 1) highlighted gizmo Move", screen);

        Do("click VisibleBtn#1",
            "click DownLayer#1");
        screen = EditorHarness.Show();
        Assert.Contains("SelectBtn#1: button \"Spot\"", screen);
        Assert.Contains("VisibleBtn#2: button \"Caché\"", screen);
        Assert.Matches("marker Texte: .* hidden", screen);
        Do("click SaveBtn");
        Idle();
        Assert.Equal(new[] { "Texte|1|0|1", "Spot|0|1|2" }, Rows("hotspot", "name,layer,visible,scaleX"));

        Do("click DeleteBtn#1");
        EditorHarness.WaitFor("Msg: \"Voulez-vous vraiment supprimer ce hotspot ?\"");
        Do("click NoBtn");
        Assert.Equal(2, Markers(EditorHarness.Show()).Count);
        Do("click DeleteBtn#1",
            "click YesBtn");
        Idle();
        Assert.Single(Markers(EditorHarness.Show()));
        Assert.Equal(new[] { "Texte" }, Rows("hotspot", "name"));
    }

    [Fact]
    public void J17_ArMarkerOnlyInAnArProjectAndUntickingItDropsTheMarker()
    {
        OpenSpace();
        AddHotspot("ImageBtn", "Spot");
        Do("click SelectBtn");
        Assert.DoesNotContain("IsRa", EditorHarness.Show());

        // An AR marker media, saved as the media picker saves one; then the project made AR in its settings.
        SpaceJobsTests.SeedMedia("Marker", "Spot.png", DataSql.eMediaType.AR);
        Do("click ListProjectBtn", "click SettingBtn", "click ArBtn", "tick IsRa on", "pick RaDropdown Marker", "click ValidateArBtn");
        Idle();
        Do("click OpenBtn");
        WaitFor("UpdateBtn");
        Do("click UpdateBtn");
        WaitFor("SelectBtn");
        Do("click SelectBtn", "tick GeneralPanel/IsRa on");
        EditorHarness.WaitFor("RaName: \"Veuillez sélectionner un marqueur\"");
        Do("click MediaRaBtn");
        EditorHarness.WaitFor("ValidateArBtn: button (off)");
        Pick("Marker", "ValidateArBtn");
        EditorHarness.WaitFor("RaName: \"Marker\"");
        Do("click SaveBtn");
        Idle();
        int marker = DataManager.Get.Medias.Values.First(m => m.Name == "Marker").Id;
        Assert.Equal(new[] { "Spot|" + marker }, Rows("hotspot", "name,id_Media_Ar"));

        // The marker deleted from the library: the hotspot still opens, its marker reads "Error".
        Do("click MediasBtn", "click ArBtn", "click MediaItem(Clone)/DeleteBtn", "click YesBtn");
        Idle();
        Do("click ListProjectBtn", "click OpenBtn", "click UpdateBtn", "click SelectBtn");
        EditorHarness.WaitFor("RaName: \"Error\"");

        Do("click SelectBtn", "tick GeneralPanel/IsRa off", "click SaveBtn");
        Idle();
        Assert.Equal(new[] { "Spot|" }, Rows("hotspot", "name,id_Media_Ar"));
    }

    [Fact]
    public void OnlyAnotherSessionInTheSpaceLocksTheEditor()
    {
        OpenSpace();
        DataSql.UserState mine = DataManager.Get.CurrentUser.UserState;
        DataSql.UserAction inSpace = new DataSql.UserAction(DataSql.eUserEventAction.IN_SPACE, mine.CurrentAction.IdProject, mine.CurrentAction.IdSpace);

        // A second record of this session, as two state updates sent before the first answer leave.
        SeedUserState(new DataSql.UserState(mine.Guid, 0, inSpace, System.DateTime.Now));
        EditorHarness.WaitFor("SaveBtn: button \"Enregistrer\"");

        SeedUserState(new DataSql.UserState(System.Guid.NewGuid().ToString(), 0, inSpace, System.DateTime.Now));
        string screen = EditorHarness.WaitFor("SaveBtn: button (off) \"Enregistrer\"");
        Assert.Contains("RotX: field \"0\" (locked)", screen);
    }

    /// <summary>
    /// Records the state as DataManager does, then leaves the space and opens it again once a
    /// refresh has read the states.
    /// </summary>
    private static void SeedUserState(DataSql.UserState state)
    {
        bool saved = false;
        DataSql.DbManager.NewUserState(state, (id, error) => saved = true);
        Assert.True(UserActions.Until(() => saved));
        Do("click ListSpaceBtn");
        UserActions.Wait(DataManager.Get.TimeToRefresh + 1f);
        Assert.True(UserActions.Until(() => DataManager.Get.IsRefreshCompleted()));
        Do("click UpdateBtn");
    }
}

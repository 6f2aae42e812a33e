/*
 * Drives the editor by typed actions to check hotspot actions and the preview that runs them. Each
 * test starts from OpenSpace's fresh, signed-in space. Steps come from SpaceEditorJobsTests
 * through the static import, so each bare Do line waits for the data calls it starts. The
 * EditorHarness and UserActions calls used in the preview tests send a line without that wait.
 * Results are read from the screen text that Show or WaitFor return, from UILineAction rows found
 * in the scene, and from the hotspot table read back through the server after Save.
 */
using System.Linq;
using Xunit;
using static SpaceEditorJobsTests;

/// <summary>
/// J19, the actions of a hotspot, and J13, the in-app VR preview that runs them: from the start's
/// scene, signed in as the admin, by typed actions.
/// </summary>
[Collection("Engine")]
public class ActionJobsTests
{
    #region Steps
    /// <summary>
    /// Adds an action to the selected hotspot: its type toggle, the target step (a pick or a
    /// typed URL), the event toggle, then the optional delay step, and Validate.
    /// </summary>
    public static void AddAction(string type, string target, string when, string delay = null)
    {
        // The target step is a whole typed line, such as "pick Hotspots Info" or "type UrlText
        // example.org", so the caller chooses between picking and typing.
        Do("click AddActionBtn", "tick " + type + " on", target, "tick " + when + " on");
        // A null delay skips the step. The delay is typed into the timer field of the chosen kind:
        // HotspotTimerInput for Hide, AudioTimerInput for PlaySound.
        if (delay != null)
        {
            Do(delay);
        }
        // Validate is clicked last, once type, target and event are set. Rows show in the order of
        // these calls, as J19's list check expects.
        Do("click ActionPanel/ValidateBtn");
    }

    /// <summary>
    /// A transition hotspot (image Next) to a new space Salon (BGWhite), made from the target list.
    /// </summary>
    public static void AddTransitionToANewSpace()
    {
        // The transition's image is Next, so in the preview the marker to click is named Next.
        AddHotspot("TransitionBtn", "Next");
        Do("click SpaceGoTo/NewSpaceBtn", "type NewSpacePanel/Name Salon", "click NewSpacePanel/ImageBtn");
        Pick("BGWhite", "ValidateImageBtn");
        Do("click NewSpacePanel/SaveBtn");
        // Waits out the waiting popup of the new space's save before the target is validated.
        Idle();
        Do("click SpaceGoTo/ValidateBtn");
        Idle();
    }

    /// <summary>
    /// Adds a media hotspot from a file of tests/Data. kind opens the picker, and the file is
    /// imported through panel. Its row is then picked by the file name without extension (beep.wav
    /// gives beep) and validated with the given button.
    /// </summary>
    public static void AddImported(string kind, string panel, string file, string validate)
    {
        Do("click AddAssetBtn", "click " + kind);
        Import(panel, file);
        Pick(System.IO.Path.GetFileNameWithoutExtension(file), validate);
        Idle();
    }

    /// <summary>
    /// The address of a button in the action row with that label.
    /// </summary>
    private static string RowButton(string label, string button)
    {
        // First throws when no row has that label, which fails the test.
        UILineAction line = UnityEngine.Object.FindObjectsOfType<UILineAction>().First(l => l.Label.text == label);
        // Any button name other than UpdateBtn gives the delete button.
        return Widgets.Address((button == "UpdateBtn" ? line.UpdateBtn : line.DeleteBtn).gameObject);
    }
    #endregion

    [Fact]
    public void J19_ActionsAreAddedLabelledEditedDeletedAndSavedWithTheSpace()
    {
        OpenSpace();
        AddHotspot("ImageBtn", "Spot");
        AddHotspot("ImageBtn", "Info");
        AddImported("AudioBtn", "AudioPanel", "beep.wav", "ValidateAudioBtn");
        // SelectBtn#1 selects Spot, the first hotspot, whose saved row is checked at the end. The
        // new space is made from the action panel's own space list.
        Do("click SelectBtn#1", "click AddActionBtn", "tick GoToSpaceToggle on", "click ActionPanel/ListSpace/NewSpaceBtn",
            "type NewSpacePanel/Name Salon", "click NewSpacePanel/ImageBtn");
        Pick("BGWhite", "ValidateImageBtn");
        Do("click NewSpacePanel/SaveBtn");
        Idle();
        // The new space comes back selected in the dropdown, after the empty choice and the
        // project's first space.
        string screen = EditorHarness.WaitFor("Spaces: dropdown [Aucun | Scene 1 | >Salon]");
        // For a go-to-space action the panel shows click and timer events but no on-start toggle,
        // and Validate is off while no event is ticked.
        Assert.Contains("OnClickToggle: toggle off", screen);
        Assert.DoesNotContain("OnStartToggle", screen);
        Assert.Contains("ValidateBtn: button (off) \"Valider\"", screen);
        // This 3 s delay is what the final check reads as TimerAfer 3.
        Do("tick TimerToggle on", "type SpaceTimerInput 3", "click ActionPanel/ValidateBtn");

        AddAction("ShowHideToggle", "pick Hotspots Info", "OnClickToggle");
        AddAction("ShowToggle", "pick Hotspots Info", "OnStartToggle");
        AddAction("HideToggle", "pick Hotspots Info", "TimerToggle", "type HotspotTimerInput 2");
        AddAction("PlaySoundToggle", "pick Audios beep", "OnStartToggle");
        AddAction("OpenUrlToggle", "type UrlText example.org", "OnClickToggle");
        screen = EditorHarness.Show();
        // Each entry is the icon sprite, then the label. The icon follows the event (click, start
        // or timer), and the URL row's label names no target.
        string[] rows = { "IconTimer|Transition : Salon", "IconOnClick|Afficher/Cacher : Info", "IconOnStart|Afficher : Info",
            "IconTimer|Cacher : Info", "IconOnStart|Jouer : beep", "IconOnClick|Ouvrir url" };
        Assert.Equal(rows, UnityEngine.Object.FindObjectsOfType<UILineAction>().Select(l => l.Icon.sprite.name + "|" + l.Label.text));

        // Edited in place: the panel opens filled in, and the row keeps its place.
        Do("click " + RowButton("Transition : Salon", "UpdateBtn"));
        // The edit panel comes back filled with the action's kind and its 3 s timer.
        screen = EditorHarness.Show();
        Assert.Contains("GoToSpaceToggle: toggle on", screen);
        Assert.Contains("SpaceTimerInput: field \"3\"", screen);
        // The row deleted here is Hide after 2 s.
        Do("tick OnClickToggle on", "click ActionPanel/ValidateBtn", "click " + RowButton("Cacher : Info", "DeleteBtn"));
        // The edited row keeps first place with the click icon, and the other rows keep their
        // order without the deleted one.
        rows[0] = "IconOnClick|Transition : Salon";
        Assert.Equal(rows.Where(r => r != "IconTimer|Cacher : Info"), UnityEngine.Object.FindObjectsOfType<UILineAction>().Select(l => l.Icon.sprite.name + "|" + l.Label.text));

        Do("click SaveBtn");
        Idle();
        // Ids come from the data manager's caches, since the saved JSON holds them as quoted
        // strings.
        int salon = DataManager.Get.Spaces.Values.First(s => s.Name == "Salon").Id;
        int info = DataManager.Get.Hotspots.Values.First(h => h.Name == "Info").Id;
        int beep = DataManager.Get.Medias.Values.First(m => m.Name == "beep").Id;
        Assert.Equal("Spot|{'List':[{'Event':0,'TimerBegin':0,'TimerAfer':3,'Type':1,'Id':'" + salon + "'},\n"
            + "{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':0,'Id':'" + info + "'},\n"
            + "{'Event':1,'TimerBegin':0,'TimerAfer':0,'Type':2,'Id':'" + info + "'},\n"
            + "{'Event':1,'TimerBegin':0,'TimerAfer':0,'Type':4,'Id':'" + beep + "'},\n"
            + "{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':5,'Id':'http://example.org'}]}", Rows("hotspot", "name,actions")[0]);
    }

    [Fact]
    public void J13_PreviewShowsTheSpaceRunsItsActionsAndEscapeReturns()
    {
        OpenSpace();
        // The five hotspots are Texte, clip, beep, Next and Spot, so SelectBtn#5 is Spot.
        AddHotspot("TextBtn");
        AddImported("VideoBtn", "VideoPanel", "clip.mp4", "ValidateVideoBtn");
        AddImported("AudioBtn", "AudioPanel", "beep.wav", "ValidateAudioBtn");
        AddTransitionToANewSpace();
        AddHotspot("ImageBtn", "Spot");
        Do("click SelectBtn#5");
        // Texte starts hidden in the preview, and a click on Spot toggles it back and opens the
        // URL.
        AddAction("HideToggle", "pick Hotspots Texte", "OnStartToggle");
        AddAction("ShowHideToggle", "pick Hotspots Texte", "OnClickToggle");
        AddAction("OpenUrlToggle", "type UrlText example.org", "OnClickToggle");
        AddAction("PlaySoundToggle", "pick Audios beep", "TimerToggle", "type AudioTimerInput 2");
        Do("click SaveBtn");
        Idle();

        // From the editor: the space as edited, its actions running. The timed sound (2 s, then
        // 3 s long) is read while it plays, so from the preview on no step waits on the server.
        Do("click SelectBtn#5", "type StartView/RotY 45");
        // RotY 45 is left unsaved, to check that it survives the preview.
        EditorHarness.Do("click PreviewBtn");
        // The video marker shown playing means the preview is built and the clip autoplays.
        string screen = EditorHarness.WaitFor("marker clip: \"clip\" media clip loop playing at");
        Assert.StartsWith("SpaceName: \"Scene 1\"\nQuitBtn: button \"Quitter l'aperçu\"\nSphere: image BGBlack", screen.Replace("\r", ""));
        Assert.Contains("marker Texte: \"Texte\" text \"Nouveau texte\" (30px #000000 MiddleCenter) at (0, 0, 5) rot (0, 0, 0) size 200x50 scale (1, 1, 1) hidden", screen);
        Assert.Contains("marker beep: \"beep\" media beep at", screen);
        Assert.Contains("marker Spot: \"Spot\" media Spot at", screen);
        // No sound plays yet, as the sound action waits on its 2 s timer. No marker is highlighted
        // in the preview.
        Assert.DoesNotContain("Sounds playing", screen);
        Assert.DoesNotContain("highlighted", screen);

        // The sound plays from Spot's own AudioSource.
        EditorHarness.Do("click Spot");
        screen = EditorHarness.WaitFor("Sounds playing: (Spot (AudioSource), ");
        Assert.DoesNotMatch("marker Texte: .* hidden", screen);
        Assert.Contains("URLs opened: http://example.org", screen);
        // Next, the transition's marker, leads to Salon with its white background.
        Do("click Next");
        Assert.StartsWith("SpaceName: \"Salon\"\nQuitBtn: button \"Quitter l'aperçu\"\nSphere: image BGWhite", EditorHarness.WaitFor("Sphere: image BGWhite").Replace("\r", ""));

        // Escape returns to the editor with the unsaved RotY 45 still in its field and Spot still
        // selected.
        Do("key Escape");
        screen = EditorHarness.Show();
        Assert.Contains("RotY#1: field \"45\"", screen);
        Assert.Contains("Name: field \"Spot\"", screen);
        Assert.Contains("marker Spot: \"Spot\" media Spot at (0, 0, 5) rot (0, 0, 0) size 64x64 scale (1, 1, 1) highlighted gizmo Move", screen);
        // All five markers are back with none hidden or playing, so the preview's hide and video
        // state don't carry over.
        Assert.Equal(5, Markers(screen).Count(m => !m.Contains("hidden") && !m.Contains("playing")));

        // From the space list (the project's default space) and from a space row.
        Do("click ListSpaceBtn", "click NoBtn", "click DisplayPreviewBtn");
        Assert.StartsWith("SpaceName: \"Scene 1\"", EditorHarness.WaitFor("SpaceName: \"Scene 1\""));
        // PreviewBtn#2 is Salon's row in the space list.
        Do("key Escape", "click PreviewBtn#2");
        Assert.StartsWith("SpaceName: \"Salon\"", EditorHarness.WaitFor("SpaceName: \"Salon\""));
        Do("key Escape");
        // Escape from a preview opened in the list comes back to the list.
        EditorHarness.WaitFor("[ListSpacesPanel]");
    }

    /// <summary>
    /// An audio hotspot clicked twice before its sound came plays it once; a sound missing on the
    /// server is fetched again on the next click, once it is there.
    /// </summary>
    [Fact]
    public void J13_AnAudioHotspotPlaysOnceAndAMissingSoundIsFetchedAgain()
    {
        OpenSpace();
        AddImported("AudioBtn", "AudioPanel", "beep.wav", "ValidateAudioBtn");
        // vent is recorded as a media whose file is not yet in the files root.
        SpaceJobsTests.SeedMedia("vent", "vent.wav", DataSql.eMediaType.AUDIO);
        AddHotspot("AudioBtn", "vent", "ValidateAudioBtn");
        Do("click SaveBtn");
        Idle();
        EditorHarness.Do("click PreviewBtn");
        EditorHarness.WaitFor("marker vent: ");

        // UserActions.Do sends both clicks without waiting, so the second lands before the sound
        // has loaded.
        UserActions.Do("click beep");
        UserActions.Do("click beep");
        WaitFor("Sounds playing: (beep (AudioSource), ");
        // The sound's file name appears once on screen, so it plays once.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(EditorHarness.Show(), "beep.wav"));

        EditorHarness.Do("click vent");
        // The first click on vent finds no file. The test waits until Engine.Runs reports no
        // AudioManager running, so that fetch is over.
        Assert.True(UserActions.Until(() => UnityEngine.Object.FindObjectsOfType<AudioManager>().All(a => !UnityEngine.Engine.Runs(a))));
        // The file is then put where the library's files are served, under the name the media
        // records.
        System.IO.File.Copy(System.IO.Path.Combine(Data, "beep.wav"), System.IO.Path.Combine(EditorHarness.FilesRoot, DataManager.Get.CurrentUser.Library.Path, "vent.wav"));
        EditorHarness.Do("click vent");
        EditorHarness.WaitFor("Sounds playing: (vent (AudioSource), vent.wav)");
    }

    [Fact]
    public void J13_ASpaceWithADurationOrAnEndedVideoGoesOnToItsSpace()
    {
        OpenSpace();
        AddTransitionToANewSpace();
        // Salon's cached record is passed to a new Space, changed there and then sent as an
        // update.
        DataSql.Space salon = new DataSql.Space(DataManager.Get.Spaces.Values.First(s => s.Name == "Salon"));
        salon.Duration = 2;
        // Salon's ending space is the project's default space, Scene 1.
        salon.IdSpaceOnEnded = DataManager.Get.CurrentUser.CurrentProject.IdSpace;
        // No form sets a duration: the space is updated as the editor's forms update one.
        DataManager.Get.AddAction(() => DataManager.Get.UpdateSpace(salon));
        // Waits until the manager's record shows the new duration before going on.
        Assert.True(UserActions.Until(() => DataManager.Get.GetSpace(salon.Id).Duration == 2));
        // Film is a video space whose ending space is Salon.
        Do("click ListSpaceBtn", "click NewSpaceBtn", "click OneSpaceBtn", "type NewSpace/Name Film", "click NewSpace/VideoBtn");
        Import("VideoPanel", "clip.mp4");
        Pick("clip", "ValidateVideoBtn");
        Do("pick NewSpace/Spaces Salon", "click NewSpace/SaveBtn");
        Idle();

        // PreviewBtn#3 is Film's row. The preview then goes from Film to Salon once the video
        // ends, and to Scene 1 after Salon's 2 s.
        Do("click PreviewBtn#3");
        Assert.StartsWith("SpaceName: \"Film\"\nQuitBtn: button \"Quitter l'aperçu\"\nSphere: video ", EditorHarness.WaitFor("Sphere: video ").Replace("\r", ""));
        WaitFor("SpaceName: \"Salon\"");
        WaitFor("SpaceName: \"Scene 1\"");
    }

    [Fact]
    public void ActionRowsShowAMissingTargetAndEditsAreDroppedWhenLeavingWithoutSaving()
    {
        OpenSpace();
        AddHotspot("ImageBtn", "Spot");
        AddHotspot("ImageBtn", "Info");
        Do("click SelectBtn#1");
        AddAction("ShowHideToggle", "pick Hotspots Info", "OnClickToggle");
        Do("click SaveBtn");
        Idle();
        // DeleteBtn#2 deletes Info, the target of Spot's action.
        Do("click DeleteBtn#2", "click YesBtn");
        Idle();
        Do("click SelectBtn");
        // The action row stays, its label telling that the target element is missing.
        Assert.Equal("L'élément cible introuvable", UnityEngine.Object.FindObjectOfType<UILineAction>().Label.text);

        // Text hotspots have no actions.
        AddHotspot("TextBtn");
        // The text hotspot is second in the list, after Spot.
        Do("click SelectBtn#2");
        EditorHarness.WaitFor("Pas d'action pour ce hotspot");

        // A rename and a new action, after an add saved the list, are dropped by "No".
        Do("click SelectBtn#1", "type GeneralPanel/Name Renomme");
        AddAction("OpenUrlToggle", "type UrlText example.org", "OnClickToggle");
        // NoBtn leaves without saving, and reopening the space reads it again.
        Do("click ListSpaceBtn", "click NoBtn");
        WaitFor("UpdateBtn");
        Do("click UpdateBtn");
        WaitFor("SelectBtn");
        Do("click SelectBtn#1");
        string screen = EditorHarness.Show();
        // After reopening, Spot keeps its old name and a single action row.
        Assert.Contains("Name: field \"Spot\"", screen);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UILineAction>());
    }
}

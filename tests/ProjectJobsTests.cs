/*
 * Drives the editor's project jobs end to end. Each test starts the editor through EditorHarness,
 * types actions and waits for text on the rendered screen, then checks the database directly
 * through the mysql client in Sql. The helpers chain in a fixed order: SignIn waits for the
 * new-project form, SignInWithProject fills and saves it to reach the space list, ToList returns
 * to the project list, and AddLinkedSpaces adds spaces from the space list. Pause lets the editor
 * run after a step so server replies land before the next action. Some tests change server state
 * mid-run, through SQL inserts, a trigger or a directly set role, and check how the screen reacts.
 */
using System.Diagnostics;
using UnityEngine;
using Xunit;

/// <summary>
/// J4 project list, J5 new project, J6 open, J7 delete, J8 duplicate, J9 settings: from the start's
/// scene, by typed actions, signed in as the admin; then the role, user-count and error rules they
/// rest on.
/// </summary>
[Collection("Engine")]
public class ProjectJobsTests
{
    /// <summary>
    /// The database name comes from the VR_DB environment variable, falling back to vr_editor when
    /// it is unset.
    /// </summary>
    private static readonly string Db = System.Environment.GetEnvironmentVariable("VR_DB") ?? "vr_editor";

    /// <summary>
    /// Runs SQL on the editor's database as the server's user; returns the rows, tab-separated.
    /// </summary>
    public static string Sql(string query)
    {
        ProcessStartInfo info = new ProcessStartInfo("mysql") { RedirectStandardOutput = true };
        // Each argument is added separately through ArgumentList, so the query reaches mysql as
        // one argument with no shell quoting. -N drops the header row and -B gives tab-separated
        // rows, which is why callers compare against strings like "Jardin\t4\t1\t0".
        foreach (string arg in new[] { "-h", "127.0.0.1", "-u", "vr", "-pvr-pass", "-N", "-B", Db, "-e", query })
        {
            info.ArgumentList.Add(arg);
        }
        Process process = Process.Start(info);
        // Output is read to the end before WaitForExit, so the child cannot block on a full pipe.
        // Trim drops the trailing newline, leaving rows joined by newlines; J8 still strips \r.
        string output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        // A non-zero exit fails the test here, so callers that ignore the returned rows still
        // assert that their statement succeeded.
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>
    /// A person's pause: the editor runs for a moment of real time, so what it sent to the server
    /// comes back before the next action.
    /// </summary>
    private static void Pause()
    {
        // The condition never holds, so the call is used only for the 0.3 seconds it lets the
        // editor run.
        UserActions.Until(() => false, 0.3f);
    }

    private static void SignIn()
    {
        EditorHarness.SignIn();
        // After sign-in the editor shows the new-project form, so waiting for [NewProject] marks
        // sign-in as finished.
        EditorHarness.WaitFor("[NewProject]");
        Pause();
    }

    /// <summary>
    /// Signs in and saves a project with the default background from the form the first sign-in shows.
    /// </summary>
    private static void SignInWithProject(string name)
    {
        EditorHarness.Start();
        SignIn();
        EditorHarness.Do("type Name " + name);
        // SaveBtn only reads "Créer" once a name is typed (J5 sees it as (off) before), so this
        // wait keeps the click off a disabled button.
        EditorHarness.WaitFor("SaveBtn: button \"Créer\"");
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
        Pause();
    }

    /// <summary>
    /// Starts from the project list rather than from sign-in: hovering AddBtn reveals
    /// NewProjectBtn, then the same form is filled and saved, ending on the new project's space
    /// list.
    /// </summary>
    private static void NewProjectFromList(string name)
    {
        EditorHarness.Do("hover AddBtn");
        EditorHarness.Do("click NewProjectBtn");
        EditorHarness.Do("type Name " + name);
        EditorHarness.WaitFor("SaveBtn: button \"Créer\"");
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
        Pause();
    }

    private static string ToList()
    {
        EditorHarness.Do("click ListProjectBtn");
        // Waits for a project row clone rather than the panel, so the returned screen text already
        // holds the rows that callers assert on.
        EditorHarness.WaitFor("[ProjectItem(Clone)");
        Pause();
        return EditorHarness.Show();
    }

    /// <summary>
    /// From the space list: two more spaces, linked by go-to hotspots.
    /// </summary>
    private static void AddLinkedSpaces()
    {
        // Uses the multiple-space form. Ticking WithHotspot links the two new spaces, and "Scene2"
        // on LabelTMP#3 means the list holds the first space plus both new ones.
        EditorHarness.Do("click NewSpaceBtn");
        EditorHarness.Do("click MultipleSpaceBtn");
        EditorHarness.Do("type Number 2");
        EditorHarness.Do("tick WithHotspot on");
        EditorHarness.Do("click NewMultipleSpace/SaveBtn");
        EditorHarness.WaitFor("LabelTMP#3: \"Scene2\"");
        Pause();
    }

    [Fact]
    public void J4_ListShowsRowsTabsQuotaAndTopBar()
    {
        SignInWithProject("Visite");
        string screen = ToList();
        Assert.Contains("OpenBtn: button \"Visite\"", screen);
        Assert.Contains("Img: image BGBlack", screen);
        Assert.Contains("Publish: \"Brouillon\"", screen);
        Assert.Contains("NbUserTxt: \"0\"", screen);
        Assert.Contains("NbPublishProject: \"Projets publiés : illimité\"", screen);
        Assert.Contains("MyProjectBtn: button (off)", screen);
        Assert.Contains("ListProjectBtn: button (off)", screen);

        EditorHarness.Do("hover AddBtn");
        EditorHarness.WaitFor("VraySyncBtn: button \"Synchronisation de dossier\"");

        EditorHarness.Do("click TemplateBtn");
        screen = EditorHarness.Show();
        Assert.Contains("TemplateBtn: button (off)", screen);
        // The Template tab lists no project rows, so no OpenBtn appears there.
        Assert.DoesNotContain("OpenBtn", screen);

        EditorHarness.Do("click MediasBtn");
        screen = EditorHarness.WaitFor("[MediasPanel]");
        Assert.Contains("MediasBtn: button (off)", screen);
        Assert.Contains("ListProjectBtn: button \"Projets\"", screen);
        // A button rendered (off) is not clickable: UserActions.Do returns the refusal text
        // instead of acting.
        Assert.Equal("'MediasBtn' cannot be clicked", UserActions.Do("click MediasBtn"));
    }

    [Fact]
    public void J5_NewProjectSavesItsFirstSpaceWithThePickedBackgroundAndOpens()
    {
        EditorHarness.Start();
        SignIn();
        // Before a name is typed, SaveBtn is disabled and the form's preset background is BGBlack.
        Assert.Contains("NameMedia: \"BGBlack\"", EditorHarness.WaitFor("SaveBtn: button (off)"));

        EditorHarness.Do("type Name Jardin");
        EditorHarness.Do("click ImageBtn");
        // Picks the second media row; after validation the form names BGWhite.
        EditorHarness.Do("click MediaItemHotspot(Clone)#2");
        EditorHarness.Do("click ValidateImageBtn");
        EditorHarness.WaitFor("NameMedia: \"BGWhite\"");
        EditorHarness.WaitFor("SaveBtn: button \"Créer\"");
        EditorHarness.Do("click SaveBtn");

        Assert.Contains("LabelTMP: \"Scene 1\"", EditorHarness.WaitFor("[ListSpacesPanel]"));
        // Rows come back tab-separated in select order. The project points at space 1, the space
        // points back at project 1, both hold the same id_Media, and isPublish is 0.
        Assert.Equal("Jardin\t4\t1\t0", Sql("select name, id_Media, id_Space, isPublish from project"));
        Assert.Equal("1\tScene 1\t4\t1", Sql("select id, name, id_Media, id_Project from space"));
    }

    [Fact]
    public void J6_ARowOpensItsProjectsSpacesDefaultFirst()
    {
        SignInWithProject("Visite");
        AddLinkedSpaces();
        // Makes the third row, one of the added spaces, the default. After the confirmation it
        // moves to the top, as the LabelTMP#1 wait shows.
        EditorHarness.Do("click DefaultSpaceBtn#3");
        EditorHarness.Do("click YesBtn");
        EditorHarness.WaitFor("LabelTMP#1: \"Scene2\"");

        ToList();
        // A second project gives the list two rows, so OpenBtn#1 and OpenBtn#2 can each be checked
        // to open only their own spaces.
        NewProjectFromList("Jardin");

        ToList();
        EditorHarness.Do("click OpenBtn#1");
        string screen = EditorHarness.WaitFor("LabelTMP#3");
        Assert.Contains("LabelTMP#1: \"Scene2\"", screen);
        // The default space is listed first, and its DefaultSpaceBtn is disabled.
        Assert.Contains("DefaultSpaceBtn#1: button (off)", screen);

        ToList();
        EditorHarness.Do("click OpenBtn#2");
        screen = EditorHarness.WaitFor("LabelTMP: \"Scene 1\"");
        Assert.DoesNotContain("Scene2", screen);
    }

    [Fact]
    public void J7_DeleteAsksThenRemovesTheRowAndTheDatabaseRow()
    {
        SignInWithProject("Visite");
        ToList();
        EditorHarness.Do("click DeleteBtn");
        EditorHarness.WaitFor("Voulez-vous vraiment supprimer le projet « Visite » ?");
        EditorHarness.Do("click NoBtn");
        // After declining, the one-second wait gives any delete time to reach the server before
        // the project count is read.
        UserActions.Wait(1f);
        EditorHarness.WaitFor("OpenBtn: button \"Visite\"");
        Assert.Equal("1", Sql("select count(*) from project"));

        EditorHarness.Do("click DeleteBtn");
        EditorHarness.Do("click YesBtn");
        EditorHarness.WaitFor("Aucun projet");
        // One query counts projects and spaces together; both at 0 shows that deleting the project
        // also removed its space.
        Assert.Equal("0\t0", Sql("select count(*), (select count(*) from space) from project"));
    }

    [Fact]
    public void J8_DuplicateOpensACopyWhoseActionsPointAtItsOwnSpacesAndHotspots()
    {
        SignInWithProject("Visite");
        AddLinkedSpaces();
        // Hotspot 1 (space 2, going to space 3) also shows hotspot 2 (space 3, going to space 2).
        Sql("update hotspot set actions = replace(actions, ']', \",{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':2,'Id':'2'}]\") where id = 1");
        ToList();
        EditorHarness.Do("click DupplicateBtn");
        EditorHarness.Do("click YesBtn");

        // The loading popup stays up until the copy's space list shows.
        bool popupUp = true;
        // Polls until the copy's space list appears. popupUp is ANDed with the popup state on
        // every earlier poll, so a single poll without the popup makes it false for good.
        Assert.True(UserActions.Until(() =>
        {
            if (Widgets.Find("ListSpacesPanel") != null)
            {
                return true;
            }
            popupUp &= PopupCanvas.Get.IsOpen;
            return false;
        }));
        Assert.True(popupUp);
        EditorHarness.WaitFor("LabelTMP#3");
        // The copy gets project id 2 and becomes the current project.
        Assert.Equal(2, DataManager.Get.CurrentUser.CurrentProject.Id);

        // The copy keeps its name, and its start space is 4, the first of copied spaces 4 to 6,
        // all in project 2. Removing \r keeps the newline comparison independent of line endings.
        Assert.Equal("Visite\t4", Sql("select name, id_Space from project where id = 2"));
        Assert.Equal("4 2\n5 2\n6 2", Sql("select concat(id, ' ', id_Project) from space where id > 3").Replace("\r", ""));
        string copied = Sql("select concat(id_Space, actions) from hotspot where id > 2 order by id");
        // In the copied hotspots, the one in space 5 goes to space 6 and its extra Type 2 action
        // now names hotspot 4 instead of 2. The one in space 6 goes back to space 5, so every
        // reference is remapped to the copy's ids.
        Assert.Contains("5{'List':[{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':1,'Id':'6'},", copied);
        Assert.Contains("'Type':2,'Id':'4'}]}", copied);
        Assert.Contains("6{'List':[{'Event':0,'TimerBegin':0,'TimerAfer':0,'Type':1,'Id':'5'}]}", copied);
    }

    [Fact]
    public void J9_SettingsRenamePublishPrivateAndArAreSavedAndListed()
    {
        EditorHarness.Start();
        // Seeds a media named Marker before sign-in so it is loaded with the rest; the AR form
        // previews it by that name below.
        Sql("insert into media (name, description, URL, URLThumb, options, id_TypeMedia, id_Library) values ('Marker', '', 'Info.png', '', '', 6, 1)");
        SignIn();
        EditorHarness.Do("type Name Visite");
        EditorHarness.WaitFor("SaveBtn: button \"Créer\"");
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
        ToList();

        EditorHarness.Do("click SettingBtn");
        // IsPrivate starts unticked and unavailable; it is ticked here only after IsPublish.
        EditorHarness.WaitFor("IsPrivate: toggle off (off)");
        EditorHarness.Do("type ProjectSetting/Name Musee");
        EditorHarness.Do("tick IsPublish on");
        EditorHarness.Do("tick IsPrivate on");
        EditorHarness.Do("tick ProtectWithPwd on");
        // Turning on password protection disables ValidateBtn until a password is typed.
        EditorHarness.WaitFor("ValidateBtn: button (off)");
        EditorHarness.Do("type Password secret");
        EditorHarness.WaitFor("ValidateBtn: button \"Valider\"");
        EditorHarness.Do("click ArBtn");
        EditorHarness.Do("tick IsRa on");
        EditorHarness.WaitFor("PreviewName: \"Marker\"");
        EditorHarness.Do("click ValidateArBtn");

        string screen = EditorHarness.WaitFor("OpenBtn: button \"Musee\"");
        Assert.Contains("Publish: \"Publié\"", screen);
        Assert.Contains("PrivateIcon: \"Privé\"", screen);
        Assert.Contains("IconAr: \"AR\"", screen);
        Assert.True(UserActions.Until(() => !PopupCanvas.Get.IsOpen));
        // Waits for the popup to close so the save has finished before the row is read. The name,
        // both flags, the password and isAr typed above all land in the project row.
        Assert.Equal("Musee\t1\t1\tsecret\t1\t322", Sql("select name, isPublish, private, key_access, isAr, id_Media_Ar from project"));

        EditorHarness.Do("click SettingBtn");
        EditorHarness.Do("type ProjectSetting/Name");
        // Typing with no text empties the name, and an empty name disables ValidateBtn.
        EditorHarness.WaitFor("ValidateBtn: button (off)");
    }

    [Fact]
    public void J9_ArTurnedOnWithNoArMediaIsSaved()
    {
        SignInWithProject("Visite");
        ToList();
        EditorHarness.Do("click SettingBtn");
        EditorHarness.Do("click ArBtn");
        EditorHarness.Do("tick IsRa on");
        EditorHarness.Do("click ValidateArBtn");
        // The settings panel leaving the screen marks the AR save as done.
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("[ProjectSetting]")));
        // isAr is saved even with no marker chosen, leaving id_Media_Ar at 0.
        Assert.Equal("1\t0", Sql("select isAr, id_Media_Ar from project"));
    }

    [Fact]
    public void RoleLimitsPublishingPrivacyAndTheSyncButton()
    {
        SignInWithProject("Visite");
        ToList();
        EditorHarness.Do("click SettingBtn");
        // The first project is published under the starting role, before the role is changed
        // below.
        EditorHarness.Do("tick IsPublish on");
        EditorHarness.Do("click ValidateBtn");
        EditorHarness.WaitFor("Publish: \"Publié\"");
        NewProjectFromList("Jardin");

        // A role as the role service gives it: one published project, no private ones, no sync.
        RolesManager.Get.SetRole("{\"Name\":\"Basic\",\"PublishProject\":1,\"PrivateProject\":false,\"SpacePerProject\":-1,\"AccessEditor\":true,\"Video360\":true,\"Video\":true,\"VraySync\":false,\"AutoResize\":true}");
        // With one published project against a limit of 1, the counter reads "1 / 1". With
        // VraySync false, the sync entry is gone from the add menu.
        string screen = ToList();
        Assert.Contains("NbPublishProject: \"1 / 1 projets publiés\"", screen);
        EditorHarness.Do("hover AddBtn");
        Assert.DoesNotContain("VraySyncBtn", EditorHarness.Show());

        // The second row, Jardin, which is unpublished, cannot be published once the quota is
        // full.
        EditorHarness.Do("click SettingBtn#2");
        Assert.Equal("'IsPublish' cannot be ticked", UserActions.Do("tick IsPublish on"));
        EditorHarness.Do("click ProjectSetting/CloseBtn");

        // The already published project can still be unpublished, while IsPrivate stays disabled
        // because the role allows no private projects. Unticking IsPublish shows IsPublic ticked
        // and disabled.
        EditorHarness.Do("click SettingBtn#1");
        screen = EditorHarness.Show();
        Assert.Contains("IsPublish: toggle on \"Publié\"", screen);
        Assert.Contains("IsPrivate: toggle off (off)", screen);
        EditorHarness.Do("tick IsPublish off");
        EditorHarness.WaitFor("IsPublic: toggle on (off)");
    }

    [Fact]
    public void AnotherSessionInAProjectCountsAndLocksItsDeleteAndSettings()
    {
        SignInWithProject("Visite");
        ToList();
        // A userState row with another guid whose action names project 1 makes the list count one
        // user there. It disables Settings and Delete, while Duplicate stays enabled.
        Sql("insert into userState (guid, id_User, currentAction, lastUpdated) values ('other', 0, \"{'Event':1,'IdProject':1,'IdSpace':-1}\", now())");
        string screen = EditorHarness.WaitFor("NbUserTxt: \"1\"");
        Assert.Contains("SettingBtn: button (off)", screen);
        Assert.Contains("DeleteBtn: button (off)", screen);
        Assert.Contains("DupplicateBtn: button \"Dupliquer\"", screen);
    }

    [Fact]
    public void DuplicateStopsAtAFailedHotspotUpdateAndSaysSo()
    {
        SignInWithProject("Visite");
        AddLinkedSpaces();
        ToList();
        // The trigger refuses every update on hotspot with SQLSTATE 45000, so any duplicate step
        // that updates hotspot rows fails.
        Sql("create trigger refuse_update before update on hotspot for each row signal sqlstate '45000' set message_text = 'refused'");
        EditorHarness.Do("click DupplicateBtn");
        EditorHarness.Do("click YesBtn");

        // The failure shows as this message instead of opening the copy.
        EditorHarness.WaitFor("Msg: \"Le projet n'a pas pu être dupliqué\"");
        // The steps after the failed one are not sent: the copy keeps the start space it was saved with.
        Assert.Equal("1", Sql("select id_Space from project where id = 2"));
    }
}

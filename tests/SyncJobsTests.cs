/*
 * Drives the editor through typed harness actions and checks what results in DataManager's loaded
 * data, on the screen and in the uploaded-files folder. Changes from another client go straight
 * through DbManager: OtherClient blocks until the server's callback runs, and WaitForRefresh then
 * waits for a whole background refresh to start and end, so the editor has read those changes.
 * Folder builds a fresh directory of test files, and StartSync feeds it to the folder sync and
 * waits for its end message. Each test starts the engine and signs in before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DataSql;
using UnityEngine;
using Xunit;
using Space = DataSql.Space;

/// <summary>
/// J22 folder sync, J23 background refresh, J24 a project's quizzes: from the start's scene, by
/// typed actions. What another client changes goes through the gateway (DbManager), as it would.
/// </summary>
[Collection("Engine")]
public class SyncJobsTests
{
    /// <summary>
    /// Uploaded files for the signed-in admin are looked for here; tests count its files to check
    /// uploads and removals.
    /// </summary>
    private static readonly string UserFolder = Path.Combine(EditorHarness.FilesRoot, "0_admin");

    /// <summary>
    /// A fresh folder of renders: .png files are 2:1 images written by the engine, other files
    /// hold a few bytes.
    /// </summary>
    private static string Folder(params string[] names)
    {
        // Deleting the folder first keeps files left by an earlier test out of this sync.
        string folder = Path.Combine(Settings.State, "sync-test");
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        Directory.CreateDirectory(folder);
        foreach (string name in names)
        {
            // Every file starts 200 wide, so each .png is 200×100.
            Write(folder, name, 200);
        }
        return folder;
    }

    private static void Write(string folder, string name, int width)
    {
        // The height is half the width, so width 200 gives 200×100 and 400 gives 400×200. A
        // different width changes the file's size, which the refresh test relies on. Other files
        // get three bytes.
        byte[] data = name.EndsWith(".png") ? new Texture2D(width, width / 2).EncodeToPNG() : new byte[] { 1, 2, 3 };
        File.WriteAllBytes(Path.Combine(folder, name), data);
    }

    /// <summary>
    /// Sends a change as another client would, and waits for the server's answer.
    /// </summary>
    private static void OtherClient(Func<System.Action, bool> send)
    {
        bool done = false;
        // send returns whether the request went out, and that must be true. The flag is set only
        // by the server's callback, which is awaited for up to 10 seconds.
        Assert.True(send(() => done = true));
        Assert.True(UserActions.Until(() => done, 10f));
    }

    private static void StartSync(string folder)
    {
        // Cancelling the new-project popup frees the screen. Hovering AddBtn shows the sync entry.
        // The files command hands the folder to the picker, and the sync may take up to 60 seconds
        // to end.
        EditorHarness.Do("click CancelBtn");
        EditorHarness.Do("hover AddBtn");
        EditorHarness.Do("click VraySyncBtn");
        EditorHarness.Do("wait 0.1");
        EditorHarness.Do("click FolderBtn");
        EditorHarness.Do("files " + folder);
        EditorHarness.Do("type ProjectNameInput Galerie");
        EditorHarness.Do("wait 0.1");
        EditorHarness.Do("click StartBtn");
        EditorHarness.WaitFor("Synchronisation terminée", 60f);
    }

    private static Media LibraryMedia(string name)
    {
        // Null when no media of that name is in the current user's library. SingleOrDefault throws
        // if two match, so a duplicate upload also fails the test.
        return DataManager.Get.Medias.Values.SingleOrDefault(m => m.Name == name && m.IdLibrary == DataManager.Get.CurrentUser.Library.Id);
    }

    private static void SignInToNewProject(string name)
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        EditorHarness.Do("type Name " + name);
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
    }

    /// <summary>
    /// Lets the running refresh end, then waits for the next one, which starts within
    /// TimeToRefresh and so reads what was changed before.
    /// </summary>
    public static void WaitForRefresh()
    {
        // First lets any refresh under way finish, so the start awaited next belongs to a new
        // cycle.
        Assert.True(UserActions.Until(() => DataManager.Get.IsRefreshCompleted(), 10f));
        float since = Time.time;
        Assert.True(UserActions.Until(() => !DataManager.Get.IsRefreshCompleted(), 10f));
        // The new cycle must start within TimeToRefresh plus 0.1 s of the previous one ending.
        Assert.True(Time.time - since <= DataManager.Get.TimeToRefresh + 0.1f);
        Assert.True(UserActions.Until(() => DataManager.Get.IsRefreshCompleted(), 10f));
    }

    #region J22 folder sync
    [Fact]
    public void FolderSyncUploadsTheFilesBuildsTheDraftAndFollowsTheFolder()
    {
        // notes.txt is expected to be skipped, which leaves four media, four uploaded files and
        // four spaces.
        string folder = Folder("a.png", "b.png", "c.wav", "d.mp4", "notes.txt");
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        StartSync(folder);

        Assert.All(new[] { "a", "b", "c", "d" }, name => Assert.NotNull(LibraryMedia(name)));
        // The .mp4 is typed as a 360 video.
        Assert.Equal(DataSql.eMediaType.VIDEO360, DataManager.Get.GetMediaType(LibraryMedia("d").IdMediaType).Name);
        Assert.Equal(4, Directory.GetFiles(UserFolder).Length);
        Project project = DataManager.Get.CurrentUser.CurrentProject;
        Assert.Equal("Galerie", project.Name);
        // A synced project is left unpublished, as a draft.
        Assert.False(project.IsPublish);
        Assert.Equal(4, DataManager.Get.Spaces.Count);

        // The timer refreshes: b is gone from the folder, e is new.
        string bFile = Path.Combine(UserFolder, LibraryMedia("b").Url);
        // Removes b and adds e. Waiting 61 seconds lets the sync's own timer run again without a
        // click.
        File.Delete(Path.Combine(folder, "b.png"));
        Write(folder, "e.png", 200);
        EditorHarness.Do("wait 61");
        EditorHarness.WaitFor("Synchronisation terminée", 60f);
        // Both the uploaded file and the media of the removed b are gone.
        Assert.False(File.Exists(bFile));
        Assert.Null(LibraryMedia("b"));
        Assert.NotNull(LibraryMedia("e"));
        Assert.Equal(new[] { "a", "c", "d", "e" }, DataManager.Get.Spaces.Values.OrderBy(s => s.Name).Select(s => DataManager.Get.GetMedia(s.IdMedia).Name));
        // The project's start space is the one with the lowest id.
        Assert.Equal(DataManager.Get.Spaces.Keys.Min(), project.IdSpace);

        EditorHarness.Do("click PreviewBtn");
        // The preview opens the draft player URL, whose query is the Base64 of the project id and
        // user 0.
        Assert.Contains(MainManager.SERVER_ADDR + "Player/index.php?draft=" + Utils.Base64Encode("projectId=" + project.Id + "&userId=0"), Application.OpenedUrls);
        EditorHarness.Do("click FinishBtn");
        string screen = EditorHarness.WaitFor("[ListSpacesPanel]");
        Assert.Contains("\"Scene 4\"", screen);

        // The project's view reads the arrows back: each space leads to the next and the previous.
        WaitForRefresh();
        // Four spaces in id order with six hotspots: three pointing to the next space and three to
        // the previous one.
        List<int> spaces = DataManager.Get.Spaces.Keys.OrderBy(id => id).ToList();
        Assert.Equal(6, DataManager.Get.Hotspots.Count);
        for (int i = 0; i < spaces.Count; i++)
        {
            // Hotspots to the next space use media 321, and only the first three spaces have one.
            // Math.Min keeps the index in range for the last space, where the expected value is
            // false.
            Assert.Equal(i < 3, DataManager.Get.Hotspots.Values.Any(h => h.IdSpace == spaces[i] && h.IdMedia == 321 && h.ListActions.List[0].Id == spaces[Math.Min(i + 1, 3)].ToString()));
            // Hotspots to the previous space use media 319, and every space but the first has one.
            Assert.Equal(i > 0, DataManager.Get.Hotspots.Values.Any(h => h.IdSpace == spaces[i] && h.IdMedia == 319 && h.ListActions.List[0].Id == spaces[Math.Max(i - 1, 0)].ToString()));
        }
    }

    [Fact]
    public void RefreshButtonReplacesAFileWhoseSizeChangedAndOneFileGetsNoArrows()
    {
        string folder = Folder("a.png");
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        StartSync(folder);
        Media first = LibraryMedia("a");
        // A single file makes one space, and with no neighbour it gets no hotspots.
        Assert.Single(DataManager.Get.Spaces);
        Assert.Empty(DataManager.Get.Hotspots);

        // Rewriting at 400 wide changes the file's size. The refresh must then replace the media
        // with a new id and keep only the new file in the folder.
        Write(folder, "a.png", 400);
        EditorHarness.Do("click RefreshBtn");
        EditorHarness.WaitFor("Synchronisation terminée", 60f);
        Media second = LibraryMedia("a");
        Assert.NotEqual(first.Id, second.Id);
        Assert.Equal(new[] { second.Url }, Directory.GetFiles(UserFolder).Select(Path.GetFileName));
        Assert.Equal(second.Id, DataManager.Get.Spaces.Values.Single().IdMedia);

        // With every file gone there is nothing to build: the sync ends with its popup closed.
        File.Delete(Path.Combine(folder, "a.png"));
        // With the folder empty, the sync must still end, and the returned screen must show no
        // progress text.
        EditorHarness.Do("click RefreshBtn");
        Assert.DoesNotContain("Synchronisation en cours", EditorHarness.WaitFor("Synchronisation terminée", 60f));
        EditorHarness.Do("click BackBtn");
        EditorHarness.WaitFor("StartBtn");
    }
    #endregion

    #region J23 background refresh
    [Fact]
    public void ChangesFromAnotherClientShowAfterTheRefreshTime()
    {
        SignInToNewProject("Projet A");
        Project a = DataManager.Get.CurrentUser.CurrentProject;
        // A new space added elsewhere must appear as the list's second row once a refresh has run.
        OtherClient(done => DbManager.NewSpace(new Space { Name = "Ajout", IdProject = a.Id, IdMedia = a.IdMedia }, (id, e) => done()));
        WaitForRefresh();
        EditorHarness.WaitFor("LabelTMP#2: \"Ajout\"");

        EditorHarness.Do("click ListProjectBtn");
        EditorHarness.Do("hover AddBtn");
        EditorHarness.Do("click NewProjectBtn");
        EditorHarness.Do("type Name Projet B");
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
        EditorHarness.Do("click ListProjectBtn");
        // With project B open, A is renamed elsewhere. The copy constructor keeps A's other
        // fields.
        OtherClient(done => DbManager.UpdateProject(new Project(a) { Name = "Projet A2" }, e => done()));
        WaitForRefresh();
        EditorHarness.WaitFor("OpenBtn#1: button \"Projet A2\"");
    }

    [Fact]
    public void TheOpenProjectKeepsItsOwnDataAndDeletedProjectsLeaveTheList()
    {
        SignInToNewProject("Projet A");
        Project a = DataManager.Get.CurrentUser.CurrentProject;
        EditorHarness.Do("click ListProjectBtn");
        string idC = null;
        OtherClient(done => DbManager.UpdateProject(new Project(a) { Name = "Projet A2" }, e => done()));
        OtherClient(done => DbManager.NewProject(new Project { Name = "Projet C", IdUser = 0 }, (id, e) => { idC = id; done(); }));
        WaitForRefresh();
        string screen = EditorHarness.Show();
        // A is the open project, so its list entry keeps its own name despite the rename, while
        // the new project C does appear.
        Assert.Contains("OpenBtn#1: button \"Projet A\"", screen);
        Assert.Contains("OpenBtn#2: button \"Projet C\"", screen);

        // The id comes back from the callback as a string, so it is trimmed before parsing.
        OtherClient(done => DbManager.DeleteProject(int.Parse(idC.Trim()), e => done()));
        WaitForRefresh();
        Assert.DoesNotContain("Projet C", EditorHarness.Show());
    }

    /// <summary>
    /// The answer of a step that takes longer than the refresh time is read under its own status:
    /// no refresh starts while it is awaited.
    /// </summary>
    [Fact]
    public void ARefreshWaitsForTheAnswerOfAStepUnderWay()
    {
        SignInToNewProject("Projet A");
        // The trigger makes every category insert sleep 2 seconds, longer than the awaited refresh
        // gap.
        ProjectJobsTests.Sql("create trigger slow_category before insert on category for each row set @wait = sleep(2)");
        Category slow = new Category("Lente", 0);
        // WhenIdle runs the save when the editor is idle.
        EditorHarness.WhenIdle(() => DataManager.Get.SaveNewCategory(slow));
        float since = Time.time;
        Assert.True(UserActions.Until(() => DataManager.Get.CurrentUser.Categories.Contains(slow)));
        // The category arrives only after more than TimeToRefresh, which means the step's answer
        // was awaited and not lost to a refresh.
        Assert.True(Time.time - since > DataManager.Get.TimeToRefresh);
    }
    #endregion

    #region J24 a project's quizzes
    private static int NewQuizz(string title, int idProject, params (string text, bool correct)[] responses)
    {
        string id = null;
        OtherClient(done => DbManager.NewQuizz(new Quizz(title, "Question " + title, "Info " + title, -1, idProject), (r, e) => { id = r; done(); }));
        // The server returns the new quiz id as text.
        int idQuizz = int.Parse(id.Trim());
        // Answers are sent only when given, so a quiz can be made with none.
        if (responses.Length > 0)
        {
            OtherClient(done => DbManager.NewQuizzResponses(responses.Select(r => new QuizzResponse(idQuizz, r.text, r.correct, idProject)).ToList(), (r, e) => done()));
        }
        return idQuizz;
    }

    [Fact]
    public void TheProjectsQuizzesAreListedWithTheirCorrectAnswersAndDeleted()
    {
        SignInToNewProject("Projet A");
        int idProject = DataManager.Get.CurrentUser.CurrentProject.Id;
        // The panel is open before the quizzes come in: it fills with the next refresh.
        EditorHarness.Do("click QuizzBtn");
        int couleurs = NewQuizz("Couleurs", idProject, ("Rouge", true), ("Vert", false), ("Bleu", true));
        NewQuizz("Autre", idProject, ("Oui", true));
        WaitForRefresh();

        // Without the widgets' #n, a row reads: title, question, information, then each answer
        // with its mark when it is a correct one.
        string screen = Regex.Replace(EditorHarness.Show(), "#[0-9]+", "");
        // Rouge and Bleu are each preceded by a Correct mark, and Vert has none.
        Assert.Contains("[QuizzItem(Clone)]\n        Title: \"Couleurs\"\n        UIQuestion: \"Question Couleurs\"\n        Information: \"Info Couleurs\"\n" +
            "        Correct: image Correct\n        Text: \"Rouge\"\n        Text: \"Vert\"\n        Correct: image Correct\n        Text: \"Bleu\"\n", screen);
        Assert.Contains("Title: \"Autre\"\n        UIQuestion: \"Question Autre\"\n        Information: \"Info Autre\"\n        Correct: image Correct\n        Text: \"Oui\"\n        UpdateBtn", screen);

        EditorHarness.Do("click QuizzItem(Clone)#1/DeleteBtn");
        EditorHarness.WaitFor("Msg: \"Voulez-vous vraiment supprimer le quiz « Couleurs » ?\"");
        EditorHarness.Do("click YesBtn");
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("Couleurs")));
        EditorHarness.WaitFor("\"Autre\"");
        WaitForRefresh();
        // After the refresh, only Autre remains and no answer of the deleted quiz is loaded.
        Assert.Equal(new[] { "Autre" }, DataManager.Get.GetQuizzs().Select(q => q.Title));
        Assert.DoesNotContain(DataManager.Get.QuizzResponses.Values, r => r.IdQuizz == couleurs);
    }

    [Fact]
    public void AQuizWithoutAnswersIsDeletedAloneAndOtherProjectsQuizzesAreNotListed()
    {
        SignInToNewProject("Projet A");
        int idProject = DataManager.Get.CurrentUser.CurrentProject.Id;
        NewQuizz("Vide", idProject);
        // The quiz is created in another project id, so it must not be listed.
        NewQuizz("Ailleurs", idProject + 1, ("Non", true));
        WaitForRefresh();

        EditorHarness.Do("click QuizzBtn");
        string screen = EditorHarness.Show();
        Assert.Contains("\"Vide\"", screen);
        Assert.DoesNotContain("Ailleurs", screen);
        // Vide has no answers and Ailleurs is hidden, so no Correct mark shows.
        Assert.DoesNotContain("Correct", screen);

        // The selector has no #1 because the panel holds only one quiz row.
        EditorHarness.Do("click QuizzItem(Clone)/DeleteBtn");
        EditorHarness.Do("click YesBtn");
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("Vide")));
        WaitForRefresh();
        // Quizzs ends empty, so the other project's quiz is not loaded either.
        Assert.Empty(DataManager.Get.Quizzs);
    }
    #endregion
}

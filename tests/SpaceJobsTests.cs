using System;
using System.Collections.Generic;
using System.Linq;
using Space = DataSql.Space;
using DataSql;
using MySql;
using UnityEngine;
using Xunit;

/// <summary>
/// J10 new space, J11 several spaces, J12 space rows, J14 web player links: from the start's
/// scene, by typed actions, signed in as the admin with a project open.
/// </summary>
[Collection("Engine")]
public class SpaceJobsTests
{
    /// <summary>
    /// Does the actions one by one, letting the editor run after each as the start does.
    /// </summary>
    private static void Act(params string[] lines)
    {
        foreach (string line in lines)
        {
            EditorHarness.Do(line);
            UserActions.Wait(0.2f);
        }
    }

    /// <summary>
    /// Signs in on fresh data and makes the project P1, which opens on its space list.
    /// </summary>
    private static void OpenNewProject()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Act("type Name P1", "click SaveBtn");
        EditorHarness.WaitFor("LabelTMP: \"Scene 1\"");
        Assert.True(UserActions.Until(() => !PopupCanvas.Get.IsOpen));
    }

    /// <summary>
    /// Records a media of the admin's library, as the media picker's import does behind its popup
    /// (which holds the background refresh off). The data manager's requests share one status, and
    /// two state updates can be in flight while it reads done, so this starts once none has run
    /// for half a second.
    /// </summary>
    public static int SeedMedia(string name, string url, eMediaType type)
    {
        DataManager data = DataManager.Get;
        Media media = new Media { Name = name, Url = url, UrlThumb = "", Description = "", Options = "" };
        media.IdMediaType = data.GetIdMediaType(type);
        media.IdLibrary = data.CurrentUser.Library.Id;
        System.Diagnostics.Stopwatch calm = System.Diagnostics.Stopwatch.StartNew();
        Assert.True(UserActions.Until(() =>
        {
            if (!data.IsRefreshCompleted() || !(data.IsStepCompleted() || data.CurrentStatus == DataManager.eStatusData.REFRESH_IS_DONE))
            {
                calm.Restart();
            }
            return calm.Elapsed.TotalSeconds > 0.5;
        }));
        PopupCanvas.Get.ShowWaiting("[SAVE_MEDIA]");
        data.SaveNewMedia(media);
        Assert.True(UserActions.Until(() => media.Id > 0));
        PopupCanvas.Get.HidePopup();
        return media.Id;
    }

    private static T Stored<T>(Func<Action<T, DbManager.ErrorDB>, bool> select) where T : class
    {
        T rows = null;
        select((r, e) => rows = r);
        Assert.True(UserActions.Until(() => rows != null));
        return rows;
    }

    private static List<Space> StoredSpaces()
    {
        return Stored<List<Space>>(cb => DbManager.GetSpaces(DataManager.Get.CurrentUser.CurrentProject.Id, cb));
    }

    /// <summary>
    /// Opens the add menu and picks its entry at once: a background refresh rebuilds the list and
    /// closes the menu.
    /// </summary>
    private static void AddMenu(string entry)
    {
        EditorHarness.Do("click NewSpaceBtn");
        Act("click " + entry);
    }

    private static void AddSpaces(string name, int number, bool linked)
    {
        AddMenu("MultipleSpaceBtn");
        Act("type Name#1 " + name, "type Number " + number, "tick WithHotspot " + (linked ? "on" : "off"), "click SaveBtn");
        EditorHarness.WaitFor("\"" + name + (number > 1 ? number.ToString() : "") + "\"");
        Assert.True(UserActions.Until(() => !PopupCanvas.Get.IsOpen));
    }

    [Fact]
    public void NewVideoSpaceNeedsNameAndMediaThenIsListedAndStored()
    {
        OpenNewProject();
        int sound = SeedMedia("ambiance", "ambiance.mp3", eMediaType.AUDIO);
        int video = SeedMedia("tour", "tour.mp4", eMediaType.VIDEO360);

        AddMenu("OneSpaceBtn");
        Act("type Name Tour");
        EditorHarness.WaitFor("SaveBtn: button (off) \"Enregistrer\"");
        Act("click VideoBtn", "click MediaItemHotspot(Clone)", "click ValidateVideoBtn", "pick Spaces Scene 1", "pick ListAudioName ambiance");
        EditorHarness.WaitFor("NameMediaVideo: \"tour\"");
        Act("type Name  ");
        EditorHarness.WaitFor("SaveBtn: button (off) \"Enregistrer\"");
        Act("type Name Tour", "click SaveBtn");
        EditorHarness.WaitFor("LabelTMP#2: \"Tour\"");

        Space stored = StoredSpaces().Single(s => s.Name == "Tour");
        Assert.Equal((video, sound, DataManager.Get.CurrentUser.CurrentProject.IdSpace), (stored.IdMedia, stored.IdSound, stored.IdSpaceOnEnded));
    }

    /// <summary>
    /// The space to go to at the end is kept for a video only: chosen for a video, then the
    /// media changed to an image, it is stored as none.
    /// </summary>
    [Fact]
    public void AnImageSpaceDropsTheEndSpaceChosenForAVideo()
    {
        OpenNewProject();
        SeedMedia("tour", "tour.mp4", eMediaType.VIDEO360);
        AddMenu("OneSpaceBtn");
        Act("type Name Hall", "click VideoBtn", "click MediaItemHotspot(Clone)", "click ValidateVideoBtn", "pick Spaces Scene 1");
        Act("click ImageBtn", "click MediaItemHotspot(Clone)#2", "click ValidateImageBtn", "click SaveBtn");
        EditorHarness.WaitFor("LabelTMP#2: \"Hall\"");

        Space stored = StoredSpaces().Single(s => s.Name == "Hall");
        Assert.Equal((DataManager.Get.GetIdMedia("BGWhite", "BGWhite.png"), 0), (stored.IdMedia, stored.IdSpaceOnEnded));
    }

    [Fact]
    public void SeveralSpacesAreNamedInTurnAndLinkedToTheirNeighbours()
    {
        OpenNewProject();
        AddMenu("MultipleSpaceBtn");
        Act("type Number  ");
        EditorHarness.WaitFor("SaveBtn: button (off) \"Enregistrer\"");
        AddSpaces("Salle", 3, true);
        string screen = EditorHarness.Show();
        Assert.Contains(": \"Salle\"", screen);
        Assert.Contains(": \"Salle2\"", screen);
        Assert.Contains(": \"Salle3\"", screen);

        // The inserts may be answered out of order (DataManager's steps share one status), so the
        // links are read in id order.
        List<Space> spaces = StoredSpaces().Where(s => s.Name.StartsWith("Salle")).OrderBy(s => s.Id).ToList();
        Assert.Equal(new[] { "Salle", "Salle2", "Salle3" }, spaces.Select(s => s.Name).OrderBy(n => n));
        List<Hotspot> spots = Stored<List<Hotspot>>(DbManager.GetHotspots);
        Assert.All(spots, h => Assert.Equal(DataManager.Get.GetDefaultHotspot(), h.IdMedia));
        string links = string.Join(" ", spots.OrderBy(h => h.IdSpace).ThenBy(h => h.PosZ).Select(h => h.IdSpace + ">" + h.ListActions.List.Single().Id));
        int a = spaces[0].Id, b = spaces[1].Id, c = spaces[2].Id;
        Assert.Equal($"{a}>{b} {b}>{a} {b}>{c} {c}>{b}", links);

        // One space with hotspots ticked has no neighbour to link: its popup closes all the same.
        AddSpaces("Hall", 1, true);
        Assert.Equal(spots.Count, Stored<List<Hotspot>>(DbManager.GetHotspots).Count);
    }

    [Fact]
    public void SpaceRowsRefuseDeletingTheDefaultAndConfirmDeleteAndSetDefault()
    {
        OpenNewProject();
        AddSpaces("Salle", 1, false);
        Act("click DeleteBtn#1");
        EditorHarness.WaitFor("Msg: \"Impossible de supprimer l'espace de départ du projet\"");
        Act("click Btn", "click DefaultSpaceBtn#2");
        EditorHarness.WaitFor("Msg: \"Voulez-vous faire de cet espace l'espace de départ du projet ?\"");
        Act("click YesBtn");
        EditorHarness.WaitFor("LabelTMP#1: \"Salle\"");
        Assert.True(UserActions.Until(() => !PopupCanvas.Get.IsOpen));
        int salle = StoredSpaces().Single(s => s.Name == "Salle").Id;
        List<Response> projects = Stored<List<Response>>(cb => DbManager.ExecMultiRequest(new List<Request> { Project.GetDefaultSelectRequest() }, cb));
        Assert.Equal(salle, new Project(DbManager.SplitString(projects[0].GetListResult()[0])).IdSpace);

        Act("click DeleteBtn#2");
        EditorHarness.WaitFor("Msg: \"Voulez-vous vraiment supprimer cet espace ?\"");
        Act("click YesBtn");
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("Scene 1")));
        Assert.Equal(new[] { "Salle" }, StoredSpaces().Select(s => s.Name));
    }

    [Fact]
    public void WebPlayerLinksAreOpenedForADraftAndForAPublishedProject()
    {
        OpenNewProject();
        string player = MainManager.SERVER_ADDR + "Player/index.php?";
        Act("click LaunchWebVrBtn", "click WebVrBtn", "click UpdateBtn");
        EditorHarness.WaitFor("WebPreviewBtn");
        Act("click WebPreviewBtn");
        string draft = player + "draft=" + Utils.Base64Encode("projectId=1&userId=0");
        string spaceDraft = player + "draft=" + System.Uri.EscapeDataString(Utils.Base64Encode("projectId=1&userId=0&spaceName=Scene 1"));
        EditorHarness.WaitFor("URLs opened: " + draft + " " + spaceDraft + " " + spaceDraft);

        Application.OpenedUrls.Clear();
        Act("click ListProjectBtn", "click SettingBtn", "tick IsPublish on", "click ValidateBtn");
        Assert.True(UserActions.Until(() => !PopupCanvas.Get.IsOpen && EditorHarness.Show().Contains("Publish: \"Publié\"")));
        Act("click OpenBtn");
        EditorHarness.WaitFor("WebVrBtn");
        Act("click LaunchWebVrBtn", "click WebVrBtn");
        Assert.Equal(new[] { player + "projectId=1&userId=0", player + "projectId=1&userId=0&spaceName=Scene%201" }, Application.OpenedUrls);
    }

    /// <summary>
    /// The neighbours are the spaces just made, even when a removed space left a free slot in the
    /// editor's space dictionary.
    /// </summary>
    [Fact]
    public void LinkedSpacesMadeAfterADeleteLinkEachOther()
    {
        OpenNewProject();
        AddSpaces("Salle", 2, false);
        Act("click DeleteBtn#2", "click YesBtn");
        Assert.True(UserActions.Until(() => !EditorHarness.Show().Contains("\"Salle\"")));
        AddSpaces("Hall", 2, true);

        List<Space> halls = StoredSpaces().Where(s => s.Name.StartsWith("Hall")).ToList();
        List<Hotspot> spots = Stored<List<Hotspot>>(DbManager.GetHotspots);
        Assert.Equal(halls.Select(s => s.Id).OrderBy(i => i), spots.Select(h => h.IdSpace).OrderBy(i => i));
    }

    /// <summary>
    /// Another session of the account in a space: after the refresh its row counts one user and
    /// can be neither deleted nor made the default.
    /// </summary>
    [Fact]
    public void ASpaceInUseElsewhereCannotBeDeletedNorMadeDefault()
    {
        OpenNewProject();
        AddSpaces("Salle", 1, false);
        int salle = DataManager.Get.GetIdSpace("Salle");
        UserAction inSpace = new UserAction(eUserEventAction.IN_SPACE, DataManager.Get.CurrentUser.CurrentProject.Id, salle);
        Stored<string>(cb => DbManager.NewUserState(new UserState(Guid.NewGuid().ToString(), 0, inSpace, DateTime.Now), cb));

        string screen = EditorHarness.WaitFor("NbUserTxt#2: \"1\"");
        Assert.Contains("DefaultSpaceBtn#2: button (off)", screen);
        Assert.Contains("DeleteBtn#2: button (off)", screen);
        Assert.Contains("DeleteBtn#1: button \"Supprimer\"", screen);
    }
}

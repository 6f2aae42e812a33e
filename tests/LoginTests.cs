/*
 * Starts the editor on fresh data for each test and drives the sign-in panel by typed actions.
 * Tests check what the screen shows, what lands in the database and files root, and what is
 * written to Config.json. Several restart on the same data to check that remembered credentials,
 * the server address and the language survive a new start.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// J1 sign in, J2 server address, J3 language: from the start's scene, by typed actions.
/// </summary>
[Collection("Engine")]
public class LoginTests
{
    /// <summary>
    /// Config.json under the persistent data folder holds the remembered login, password, server
    /// address and language.
    /// </summary>
    private static string ConfigFile()
    {
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "Config", "Config.json"));
    }

    [Fact]
    public void AdminSignInCreatesTheLibraryThenShowsTheNewProjectForm()
    {
        EditorHarness.Start();
        // With both fields empty, the sign-in button starts turned off.
        Assert.Contains("Btn: button (off)", EditorHarness.Show());

        EditorHarness.SignIn();
        EditorHarness.WaitFor("[Waiting]");

        string screen = EditorHarness.WaitFor("[NewProject]");
        Assert.Contains("Email: \"admin@example.test\"", screen);
        // Sign-in makes a new library row for the admin, with an id above 1 and the path 0_admin.
        Assert.Equal("0_admin", DataManager.Get.CurrentUser.Library.Path);
        Assert.True(DataManager.Get.CurrentUser.Library.Id > 1);
        Assert.True(Directory.Exists(Path.Combine(EditorHarness.FilesRoot, "0_admin")));
        Assert.Contains(DataManager.Get.Medias.Values, m => m.Url == "Spot.png");
    }

    [Fact]
    public void SignInKeepsHereTheMediaNotYetOnThisMachine()
    {
        EditorHarness.Start();
        // A media row is put straight into library 1 with a file this machine has not fetched;
        // sign-in must download it to the local folder.
        ProjectJobsTests.Sql("insert into media (name, description, URL, URLThumb, options, id_TypeMedia, id_Library) values ('Marker', '', 'Info.png', '', '', 1, 1)");
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Assert.True(File.Exists(DownloadManager.Get.GetLocalUrlFiles("Info.png")));
    }

    [Fact]
    public void WrongPasswordAndRefusedLicenceShowTheirMessagesAndFreeTheButton()
    {
        EditorHarness.Start();
        EditorHarness.SignIn("admin", "wrong");
        string screen = EditorHarness.WaitFor("Error: \"Identifiant ou mot de passe incorrect\"");
        // After a failed attempt the button is usable again and shows its label.
        Assert.Contains("Btn: button \"Connexion\"", screen);
        Assert.Equal(Color.red, Widgets.Find<TMPro.TMP_Text>("Error").color);

        EditorHarness.SignIn("user", "user-pass");
        EditorHarness.WaitFor("Error: \"Aucune licence n'est associée à ce compte\"");
        // The account without a licence stays on the login screen, so no top panel is built.
        Assert.Null(Widgets.Find("TopPanel"));
    }

    [Fact]
    public void ReturnKeySignsInAndRememberedCredentialsComeBack()
    {
        EditorHarness.Start();
        EditorHarness.Do("type Login admin");
        EditorHarness.Do("type Pwd admin-pass");
        EditorHarness.Do("tick Remenber on");
        // The Return key signs in as the button would.
        EditorHarness.Do("key Return");
        EditorHarness.WaitFor("[NewProject]");
        Assert.Contains("\"LastLogin\":\"admin\"", ConfigFile());
        // The password is kept in Config.json in encoded form, not as typed.
        Assert.Contains("\"LastPwd\":\"YWRtaW4tcGFzcw==\"", ConfigFile());

        EditorHarness.Restart();
        string screen = EditorHarness.Show();
        Assert.Contains("Login: field \"admin\"", screen);
        // Ten asterisks, one for each character of admin-pass.
        Assert.Contains("Pwd: field \"**********\"", screen);
        Assert.Contains("Remenber: toggle on", screen);
    }

    [Fact]
    public void SignUpLinkOpensItsPage()
    {
        EditorHarness.Start();
        EditorHarness.Do("click NewAccountBtn");
        Assert.Contains("https://signup.example/", Application.OpenedUrls);
    }

    [Fact]
    public void ServerAddressIsShownSavedAndUsedAtTheNextSignIn()
    {
        EditorHarness.Start();
        EditorHarness.Do("click OptionsBtn");
        EditorHarness.Do("click ServerBtn");
        // Before any change, the field shows the default address from Settings.
        Assert.Contains("Server: field \"" + new Settings().Server + "\"", EditorHarness.Show());

        // The test expects no server at this address, so the next sign-in fails with the
        // connection error, which proves the saved address is used.
        EditorHarness.Do("type Server http://127.0.0.1:9/");
        EditorHarness.Do("click SaveServerBtn");
        Assert.Contains("\"URLMainServer\":\"http://127.0.0.1:9/\"", ConfigFile());

        EditorHarness.SignIn();
        EditorHarness.WaitFor("Error: \"Erreur de connexion au serveur\"");

        EditorHarness.Restart();
        EditorHarness.Do("click OptionsBtn");
        EditorHarness.Do("click ServerBtn");
        Assert.Contains("Server: field \"http://127.0.0.1:9/\"", EditorHarness.Show());
    }

    /// <summary>
    /// The labels follow the switch, a project named like a label ("Fermer", "Close" in English)
    /// keeps its name.
    /// </summary>
    [Fact]
    public void LanguageSwitchesTheLabelsNotTheNamesAndIsKeptForTheNextStart()
    {
        EditorHarness.Start();
        EditorHarness.Do("click OptionsBtn");
        // The version is shown on the options panel before any sign-in.
        Assert.Contains("VersionTxt: \"0.1\"", EditorHarness.Show());
        EditorHarness.SignIn("admin", "wrong");
        EditorHarness.WaitFor("Identifiant ou mot de passe incorrect");

        // Switching language also rewrites the error already on screen.
        EditorHarness.Do("click EnglishBtn");
        string screen = EditorHarness.Show();
        Assert.Contains("Error: \"Wrong login or password\"", screen);
        Assert.Contains("EnglishBtn: button (off)", screen);
        Assert.Contains("\"Localization\":\"eng\"", ConfigFile());

        EditorHarness.Restart();
        EditorHarness.SignIn("admin", "wrong");
        EditorHarness.WaitFor("Error: \"Wrong login or password\"");

        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        EditorHarness.Do("type Name Fermer");
        EditorHarness.WaitFor("SaveBtn: button \"Create\"");
        EditorHarness.Do("click SaveBtn");
        EditorHarness.WaitFor("[ListSpacesPanel]");
        EditorHarness.Do("click ListProjectBtn");
        EditorHarness.WaitFor("OpenBtn: button \"Fermer\"");
        EditorHarness.Do("click TopOptionsBtn");
        // Switches to French and then back to English, each time checking that two labels follow
        // while the project button keeps the name Fermer.
        foreach (string[] texts in new[] { new[] { "FrenchBtn", "Mes projets", "Dupliquer" }, new[] { "EnglishBtn", "My projects", "Duplicate" } })
        {
            EditorHarness.Do("click " + texts[0]);
            screen = EditorHarness.Show();
            Assert.Contains("MyProjectBtn: button (off) \"" + texts[1] + "\"", screen);
            Assert.Contains("DupplicateBtn: button \"" + texts[2] + "\"", screen);
            Assert.Contains("OpenBtn: button \"Fermer\"", screen);
        }
    }
}

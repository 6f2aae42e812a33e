using System;
using System.Diagnostics;
using System.IO;
using MySql;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the editor as the start program does, on fresh data (database, files, settings folder),
/// and acts on it through the same typed actions a person uses.
/// </summary>
public static class EditorHarness
{
    public static readonly string Repo = FindRepo();

    /// <summary>
    /// The folder that the FTP server writes and the server stand-in serves.
    /// </summary>
    public static readonly string FilesRoot = Path.Combine(global::Settings.State, "files");

    private static string FindRepo()
    {
        string dir = AppContext.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "server", "services.sh")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return dir;
    }

    /// <summary>
    /// Reloads the database and the files root, then builds the scene on an empty data folder.
    /// </summary>
    public static Scene Start()
    {
        return Build(true);
    }

    /// <summary>
    /// Quits and starts the editor again on the same data, as a person would.
    /// </summary>
    public static Scene Restart()
    {
        UnityEngine.Engine.Quit();
        return Build(false);
    }

    private static Scene Build(bool freshData)
    {
        if (freshData)
        {
            // The handler outlives the scene: the requests the last test sent end before its data
            // is reset and its scene is gone, so none of them reaches the next test.
            if (MySqlHandler.Get != null)
            {
                Assert.True(UserActions.Until(() => !Engine.Runs(MySqlHandler.Get)));
            }
            Services("reset");
        }
        Engine.Reset(MySqlHandler.Get != null ? MySqlHandler.Get.gameObject : null);
        Ui.Forget();
        SFB.StandaloneFileBrowser.Reset();
        RTG.RTGizmosEngine.Reset();
        Application.OpenedUrls.Clear();
        Settings settings = new Settings();
        if (freshData && Directory.Exists(settings.DataFolder))
        {
            Directory.Delete(settings.DataFolder, true);
        }
        Scene scene = Scene.Build(settings);
        Assert.True(UserActions.Until(() => Widgets.Find("LoginPanel") != null));
        UserActions.Wait(0.1f);
        return scene;
    }

    public static void Services(string command)
    {
        Process process = Process.Start(new ProcessStartInfo("bash", Path.Combine(Repo, "stubs", "server", "services.sh") + " " + command)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    /// <summary>
    /// Does the typed action and fails the test when the editor refuses it. A widget not on screen
    /// or not usable yet (a row built after a request, a button turned on after it) is waited for,
    /// as a person waits to see it before acting.
    /// </summary>
    public static void Do(string line)
    {
        string answer = UserActions.Do(line);
        UserActions.Until(() => !NotYet(answer) || (answer = UserActions.Do(line)) == "", 20f);
        Assert.True(answer == "", line + ": " + answer);
    }

    private static bool NotYet(string answer)
    {
        return answer.StartsWith("no visible widget") || answer.StartsWith("cannot pick") || answer == "no file dialog is open"
            || answer.EndsWith("cannot be clicked") || answer.EndsWith("cannot be typed into") || answer.EndsWith("cannot be ticked");
    }

    /// <summary>
    /// Hands the action to the data manager once no refresh runs and no step waits for its answer,
    /// as the panels do behind their waiting popup: the action then runs at once, and its answer
    /// is read under its own status.
    /// </summary>
    public static void WhenIdle(UnityEngine.Events.UnityAction action)
    {
        Assert.True(UserActions.Until(() => DataManager.Get.IsIdle()));
        DataManager.Get.AddAction(action);
    }

    public static string Show()
    {
        return UserActions.Do("show");
    }

    /// <summary>
    /// Runs the editor until the screen shows the text.
    /// </summary>
    public static string WaitFor(string text, float seconds = 20f)
    {
        UserActions.Until(() => Show().Contains(text), seconds);
        string screen = Show();
        Assert.True(screen.Contains(text), "waited for \"" + text + "\", the screen shows:\n" + screen);
        return screen;
    }

    public static string SignIn(string login = "admin", string password = "admin-pass")
    {
        Do("type Login " + login);
        Do("type Pwd " + password);
        Do("click Btn");
        return Show();
    }
}

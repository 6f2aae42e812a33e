/*
 * Builds the sign-in screen's panels under scene.Canvas and stores the login and top panels on the
 * scene for SceneManagers.Link. The options and server panels are made first because the login
 * panel's and top bar's buttons take their Show and Hide methods. The server panel can be reached
 * from both the options panel and the login panel. The top bar's three navigation buttons get no
 * handler here; LinkTopBar wires them once scene.UIManager exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The login panel, the top bar, the options panel (language, version) and the server panel.
/// </summary>
public static class SceneLogin
{
    public static void Build(Scene scene)
    {
        Transform canvas = scene.Canvas;

        UIOptionPanel options = Ui.Panel<UIOptionPanel>(canvas, "OptionPanel");
        options.VersionTxt = Ui.Label(options.transform, "VersionTxt");
        options.FrenchBtn = Ui.Button(options.transform, "FrenchBtn", "Français");
        // Each language button is given to Ui.Wire twice: once as the button to wire and once as
        // the argument for its switch method.
        Ui.Wire(options.FrenchBtn, options.SwitchToFrench, options.FrenchBtn);
        options.EnglishBtn = Ui.Button(options.transform, "EnglishBtn", "English");
        Ui.Wire(options.EnglishBtn, options.SwitchToEnglish, options.EnglishBtn);

        ServerInfo server = Ui.Panel<ServerInfo>(canvas, "ServerPanel");
        server.Server = Ui.Input(server.transform, "Server", "http://...");
        server.FtpServer = Ui.Input(server.transform, "FtpServer", "ftp://...");
        server.FtpUser = Ui.Input(server.transform, "FtpUser");
        server.FtpPwd = Ui.Input(server.transform, "FtpPwd");
        // The FTP password here and the login password below are both masked by setting the TMP
        // input's content type.
        server.FtpPwd.contentType = TMP_InputField.ContentType.Password;
        Ui.Button(server.transform, "SaveServerBtn", "[SAVE]", server.SaveInfo);
        Ui.Button(server.transform, "CloseServerBtn", "[CLOSE]", server.Show);
        Ui.Button(options.transform, "ServerBtn", "[SERVER]", server.Show);
        Ui.Button(options.transform, "CloseOptionsBtn", "[CLOSE]", options.Hide);

        UILoginPanel login = Ui.Panel<UILoginPanel>(canvas, "LoginPanel");
        login.Login = Ui.Input(login.transform, "Login", "[LOGIN]");
        login.Pwd = Ui.Input(login.transform, "Pwd", "[PASSWORD]");
        login.Pwd.contentType = TMP_InputField.ContentType.Password;
        login.Remenber = Ui.Toggle(login.transform, "Remenber", "[REMEMBER_ME]");
        login.Btn = Ui.Button(login.transform, "Btn", "[SIGN_IN]", login.Connection);
        login.Error = Ui.Label(login.transform, "Error");
        // SetupServer is kept as a field on the login panel; NewAccountBtn and OptionsBtn below
        // are given their handlers but not stored.
        login.SetupServer = Ui.Button(login.transform, "SetupServer", "[SERVER]", server.Show);
        Ui.Button(login.transform, "NewAccountBtn", "[CREATE_ACCOUNT]", login.NewAccountClick);
        Ui.Button(login.transform, "OptionsBtn", "[OPTIONS]", options.Show);
        scene.LoginPanel = login;

        UITopPanel top = Ui.Panel<UITopPanel>(canvas, "TopPanel");
        // These three buttons are stored without a handler, and LinkTopBar supplies one later.
        top.ListProjectBtn = Ui.Button(top.transform, "ListProjectBtn", "[PROJECTS]");
        top.ListSpaceBtn = Ui.Button(top.transform, "ListSpaceBtn", "[SPACES]");
        top.MediasBtn = Ui.Button(top.transform, "MediasBtn", "[MEDIAS]");
        top.Email = Ui.Label(top.transform, "Email");
        top.Project = Ui.Node(top.transform, "Project");
        Ui.Button(top.transform, "TopOptionsBtn", "[OPTIONS]", options.Show);
        scene.TopPanel = top;
    }

    /// <summary>
    /// The top bar's buttons call the UIManager, which exists once every panel is made.
    /// </summary>
    public static void LinkTopBar(Scene scene)
    {
        UITopPanel top = scene.TopPanel;
        // Needs scene.TopPanel from Build and scene.UIManager from SceneManagers.Link, so it must
        // run after both; Link calls it as its last step.
        Ui.Wire(top.ListProjectBtn, scene.UIManager.ShowListProject);
        Ui.Wire(top.ListSpaceBtn, scene.UIManager.ShowListSpace);
        Ui.Wire(top.MediasBtn, scene.UIManager.ShowMedias);
    }
}

/*
 * Runs the login screen as a chain of asynchronous callbacks. Connection sends the credentials to
 * MainManager, and Connection_callback reads the result code. On success, LoadData runs, then
 * library creation if needed, then media loading, then project loading, each started from the
 * previous step's callback. A failure at any step shows a localized error, re-enables the button
 * and hides the waiting popup. The button is clickable only when both fields are filled, and
 * remembered credentials live on MainManager, where ResetValue reads them whenever the panel is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UILoginPanel : UIPanel
{
    public string LoginDebug = "demo_user";
    public bool DebugLoginEnabled;
    public Button Btn;
    public TMP_InputField Login;
    public TMP_InputField Pwd;
    public Toggle Remenber;
    public TMP_Text Error;
    public Button SetupServer;

    private PopupCanvas mPopup;
    /// <summary>
    /// Caches PopupCanvas.Get on first access.
    /// </summary>
    public PopupCanvas Popup { get { if (mPopup == null) { mPopup = PopupCanvas.Get; } return mPopup; } }

    private void Start()
    {
        // Both fields share IsEmpty; the text argument is ignored and both fields are read
        // directly.
        Login.onValueChanged.AddListener(IsEmpty);
        Pwd.onValueChanged.AddListener(IsEmpty);

        Error.gameObject.SetActive(false);
        SetupServer.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Return acts only while Btn is interactable, and Connection disables it, so a request in
        // flight cannot be sent again from the keyboard.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (Btn.interactable)
            {
                Btn.onClick.Invoke();
            }
        }
    }

    public override void Show()
    {
        base.Show();
        ResetValue();
    }

    public void DebugConnection(string login, string pwd)
    {
        Login.text = login;
        Pwd.text = pwd;

        Connection();
    }

    private void AdminConnection()
    {
        Login.text = "admin";
        Pwd.text = "<ADMIN_PASSWORD>";

        Connection();
    }

    public void DebugConnection(string value)
    {
        Login.text = value;
        Pwd.text = value;

        Connection();
    }

    public void NewAccountClick()
    {
        Application.OpenURL("https://signup.example/");
    }

    public void Connection()
    {
        // The button stays disabled until the callback decides; the success path keeps it disabled
        // through the whole loading chain.
        Btn.interactable = false;
        Error.gameObject.SetActive(false);

        MainManager.Get.Connection(Login.text, Pwd.text, Connection_callback);
    }

    /// <summary>
    /// Any non-negative code means success. The codes are -1 wrong password, -2 waiting (grey text,
    /// button kept disabled), -3 server error, -4 no licence and -5 wrong licence. Any other
    /// negative code shows nothing and leaves the button disabled.
    /// </summary>
    public void Connection_callback(int errorId)
    {
        if (errorId >= 0)
        {
            Btn.interactable = false;

            // The end action is cleared before the waiting popup is shown, so an action left from
            // an earlier use does not run.
            Popup.Waiting.SetEndAction(null);
            Popup.ShowWaiting("[LOADING_PROJECTS]");

            MainManager.Get.LoadData(LoadedData_callback);
        }
        else if (errorId == -1)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[WRONG_PWD]");
            Btn.interactable = true;
        }
        else if (errorId == -2)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.grey;
            Error.text = Localization.LocalizationManager.Get.GetValue("[WAITING]");
            Btn.interactable = false;
        }
        else if (errorId == -3)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER]");
            Btn.interactable = true;
        }
        else if (errorId == -4)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[NO_LICENCE]");
            Btn.interactable = true;
        }
        else if (errorId == -5)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[WRONG_LICENCE]");
            Btn.interactable = true;
        }
    }

    public void LoadedData_callback(bool error, string msg)
    {
        if (error)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = string.Format(Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER_WITH_ERROR]"), msg);
            Btn.interactable = true;
            Popup.HidePopup();
        }
        else
        {
            InitializeUser();
        }
    }

    public void ResetValue()
    {
        if (string.IsNullOrEmpty(MainManager.Get.LastLogin))
        {
            Login.text = "";
            Pwd.text = "";
            Remenber.isOn = false;
        }
        else
        {
            Login.text = MainManager.Get.LastLogin;
            Pwd.text = MainManager.Get.LastPwd;
            Remenber.isOn = true;
        }

        // Called directly so the button state matches the restored fields and any old error is
        // hidden.
        IsEmpty("");
    }

    private void InitializeUser()
    {
        // Credentials are stored or cleared only after LoadData succeeds, so a failed login never
        // changes the remembered values.
        if (Remenber.isOn)
        {
            MainManager.Get.LastLogin = Login.text;
            MainManager.Get.LastPwd = Pwd.text;
        }
        else
        {
            MainManager.Get.LastLogin = "";
            MainManager.Get.LastPwd = "";
        }

        DataManager.UserData user = DataManager.Get.CurrentUser;

        // A missing library, or one with Id -1, must be created before medias can be loaded; both
        // branches end in LoadLibrary.
        if ((user.Library == null || user.Library.Id == -1))
        {
            MainManager.Get.NewLibrary(CreateLibrary_callback);
        }
        else
        {
            LoadLibrary();
        }
    }

    private void LoadProjects()
    {
        DataManager.UserData user = DataManager.Get.CurrentUser;

        // User state and loading completion are set before the popup hides. A user with no
        // projects goes to the new-project screen, otherwise to the project list.
        DataManager.Get.InitUserState();
        DataManager.Get.LoadingCompleted();

        Popup.HidePopup();

        if (user.Projects == null || user.Projects.Count == 0)
        {
            UIManager.ShowNewProject();
        }
        else
        {
            UIManager.ShowListProject();
        }
    }

    private void CreateLibrary_callback(bool error)
    {
        if (error)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER]");
            Btn.interactable = true;
            Popup.HidePopup();
        }
        else
        {
            LoadLibrary();
        }
    }

    private void LoadLibrary()
    {
        Popup.Waiting.Show("[LOADING_LIBRARY]");
        MainManager.Get.LoadMedias(LoadMedias_callback);
    }

    private void LoadMedias_callback(bool error)
    {
        if (error)
        {
            Error.gameObject.SetActive(true);
            Error.color = Color.red;
            Error.text = Localization.LocalizationManager.Get.GetValue("[ERROR_LOADING_MEDIA]");
            Btn.interactable = true;
            Popup.HidePopup();
        }
        else
        {
            LoadProjects();
        }
    }

    private void IsEmpty(string value)
    {
        if (string.IsNullOrEmpty(Login.text) || string.IsNullOrEmpty(Pwd.text))
        {
            Btn.interactable = false;
        }
        else
        {
            Btn.interactable = true;
        }

        Error.gameObject.SetActive(false);
    }
}

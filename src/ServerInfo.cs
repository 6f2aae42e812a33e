/*
 * Panel for the main server address. Each time it is enabled it shows MainManager's current URL;
 * Show toggles it, and SaveInfo hides it and then passes the entered text to
 * MainManager.SetupConfig.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerInfo : MonoBehaviour
{
    #region VARIABLES
    public TMP_InputField Server;
    public TMP_InputField FtpServer;
    public TMP_InputField FtpUser;
    public TMP_InputField FtpPwd;
    #endregion
    #region MONOBEHAVIOUR METHODS
    private void OnEnable()
    {
        Server.text = MainManager.Get.URLMainServer;
    }
    #endregion

    #region PUBLIC METHODS
    public void Show()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public void SaveInfo()
    {
        gameObject.SetActive(false);
        MainManager.Get.SetupConfig(Server.text);
    }
    #endregion
}

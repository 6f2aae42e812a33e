/*
 * Central application controller. It loads and saves the persisted configuration (server URL, last
 * login, stored password, language), points the SQL layer at the configured server, and drives the
 * login and data-loading steps of DataManager. Each load method subscribes a private handler to
 * DataManager.OnChangeStatusLoadingData, starts the work and stores the caller's callback. The
 * handler unsubscribes itself on IS_DONE or ERROR and reports back; for the bool callbacks, true
 * means an error. Loading medias continues into a coroutine that downloads each media through
 * DownloadManager one at a time before the final callback.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Localization;
using DataSql;
using System;
using System.Collections;
using System.Collections.Generic;
using MySql;
using TMPro;
using UnityEngine.Networking;

public class MainManager : MonoBehaviour
{
    public string Version = "0.1";
    /// <summary>
    /// Static copy read by the ConfigData defaults and by URLMainServer when no configuration is
    /// loaded. Awake overwrites it with the inspector field server_addr.
    /// </summary>
    public static string SERVER_ADDR = "http://vr-portal.example/app-dev/";
    public string server_addr = "http://vr-portal.example/app-dev/";
    public static string FTP_SERVER_ADDR = "ftp://vr-portal.example/app-dev/";
    public string ftp_server_addr = "ftp://vr-portal.example/app-dev/";
    public static string JITSI_URL = "https://meet.jit.si/";

    public MySqlData SQLData;
    /// <summary>
    /// Needs mData and a logged-in user with a library, because the user's library path is appended
    /// to the main server URL.
    /// </summary>
    public string URLUserServer { get { return URLMainServer + mData.CurrentUser.Library.Path; } }
    public string URLDefaultUserServer { get { return URLMainServer + "Default"; } }
    /// <summary>
    /// Falls back to the static SERVER_ADDR until a configuration has been loaded.
    /// </summary>
    public string URLMainServer { get { if (mConfig != null) return mConfig.URLMainServer; return SERVER_ADDR; } }
    /// <summary>
    /// Writing saves the configuration file immediately. Without a configuration, a written value
    /// is dropped and reading returns an empty string.
    /// </summary>
    public string LastLogin { get { if (mConfig != null) return mConfig.LastLogin; return ""; } set { if (mConfig != null) { mConfig.LastLogin = value; SaveCurrentSetting(); } } }
    /// <summary>
    /// The value passes through Utils.Base64Encode before it is stored and through
    /// Utils.Base64Decode when it is read. An empty value is kept as an empty string instead of
    /// being encoded, and each write saves the file.
    /// </summary>
    public string LastPwd
    {
        get
        {
            if (mConfig != null)
            {
                string value = "";
                if (!string.IsNullOrEmpty(mConfig.LastPwd))

                    value = Utils.Base64Decode(mConfig.LastPwd);
                return value;
            }
            return "";
        }

        set
        {
            if (mConfig != null)
            {
                string val = "";
                if (!string.IsNullOrEmpty(value))
                    val = Utils.Base64Encode(value);
                mConfig.LastPwd = val;
                SaveCurrentSetting();
            }
        }
    }
    /// <summary>
    /// Language code handed to LocalizationManager. As with LastLogin, writing saves the file at
    /// once.
    /// </summary>
    public string Localization { get { if (mConfig != null) return mConfig.Localization; return ""; } set { if (mConfig != null) { mConfig.Localization = value; SaveCurrentSetting(); } } }
    public List<TMP_FontAsset> FontList;
    public GameObject SynchroPanel;
    public UIManager UIManager;

    //----------------
    [Serializable]
    class ConfigData
    {
        /// <summary>
        /// This initializer reads SERVER_ADDR when an instance is constructed, so it picks up the
        /// value that Awake copied from the inspector.
        /// </summary>
        public string URLMainServer = SERVER_ADDR;
        public string URLUserServer;
        public string LastLogin;
        public string LastPwd;
        public string Localization = "fr";

    }
    /// <summary>
    /// Relative to Application.persistentDataPath; SaveCurrentSetting and LoadConfigData join the
    /// two with Path.Combine.
    /// </summary>
    const string CONFIG_FILE = "Config/Config.json";
    ConfigData mConfig;
    DataManager mData;
    /// <summary>
    /// True while a configuration download started by FromJsonFile is pending. During that time
    /// LoadConfigData skips its defaults and language switch, and CallbackDownloadJsonFile performs
    /// them instead.
    /// </summary>
    bool mCoroutineLaunch;
    /// <summary>
    /// The status handlers below read these stored callbacks. Each is a single slot, so starting a
    /// second operation of the same kind before the first reports replaces the earlier callback.
    /// </summary>
    UnityAction<int> mCallbackLogin;
    UnityAction<bool, string> mCallbackData;
    /// <summary>
    /// Shared by NewLibrary, LoadMedias and the cache coroutines.
    /// </summary>
    UnityAction<bool> mCallback;

    #region static
    private static MainManager mInstance;
    public static MainManager Get
    {
        get
        {
            if (mInstance == null)
                Debug.LogError("MainManager not initializated");
            return mInstance;
        }
    }
    /// <summary>
    /// The static addresses are overwritten in Awake, so the later Start already sees the inspector
    /// values.
    /// </summary>
    private void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            if (mInstance == null)
                mInstance = this;
        }

        if (this.transform.parent == null)
        {
            DontDestroyOnLoad(this.gameObject);
        }

        mCoroutineLaunch = false;
        SERVER_ADDR = server_addr;
        FTP_SERVER_ADDR = ftp_server_addr;
    }
    #endregion

    /// <summary>
    /// The configuration is loaded before mData is fetched, and the synchro panel starts hidden.
    /// </summary>
    private void Start()
    {
        LoadConfigData();
        mData = DataManager.Get;
        if (SynchroPanel)
            SynchroPanel.SetActive(false);
    }

    private void OnApplicationQuit()
    {
        SaveCurrentSetting();
    }

    #region Public

    /// <summary>
    /// Must run before any request that relies on SQLData.DefaultPhpServer; LoadUserData calls it
    /// before logging in.
    /// </summary>
    public void SetMainUrl()
    {
        SQLData.DefaultPhpServer = URLMainServer;
    }

    /// <summary>
    /// Completion arrives through DataLoaded_callback. It calls back with (false, empty) on success
    /// or with (true, message) on error.
    /// </summary>
    public void LoadData(UnityAction<bool, string> callback)
    {
        mData.OnChangeStatusLoadingData.AddListener(DataLoaded_callback);
        mData.LoadData();
        mCallbackData = callback;
    }

    public void LoadUserData(string login, string pwd)
    {
        this.SetMainUrl();
        mData.LoadUser(login, pwd);
    }

    /// <summary>
    /// CheckConnection subscribes UserDataLoaded_callback and starts loading. A negative return is
    /// passed to the callback at once. The loader's own result, either the user Id or a parsed
    /// error code, arrives later through the stored mCallbackLogin.
    /// </summary>
    public void Connection(string login, string pwd, UnityAction<int> callback)
    {
        mCallbackLogin = callback;
        int r = CheckConnection(login, pwd);
        if (r < 0)
        {
            callback.Invoke(r);
        }
    }

    /// <summary>
    /// The save is queued with mData.AddAction rather than run directly. LibraryCreated_callback
    /// then also creates the library folder through UploadManager.
    /// </summary>
    public void NewLibrary(UnityAction<bool> callback)
    {
        mData.OnChangeStatusLoadingData.AddListener(LibraryCreated_callback);
        mData.AddAction(() => { mData.SaveNewLibrary(); });
        mCallback = callback;
    }

    /// <summary>
    /// On success with a non-empty media list, the callback waits until LoadProjectMediaInCache has
    /// downloaded everything; an empty list reports success at once.
    /// </summary>
    public void LoadMedias(UnityAction<bool> callback)
    {
        mData.OnChangeStatusLoadingData.AddListener(LoadMedias_callback);
        mData.LoadMedias();
        mCallback = callback;
    }

    /// <summary>
    /// A null, empty, "default" or unknown name gives FontList[0], so the list must hold at least
    /// one font. Names are compared exactly with the asset name.
    /// </summary>
    public TMPro.TMP_FontAsset GetFont(string name)
    {
        if (string.IsNullOrEmpty(name) || name == "default")
            return FontList[0];

        for (int i = 0; i < FontList.Count; i++)
        {
            if (FontList[i].name == name)
                return FontList[i];
        }
        return FontList[0];
    }

    public void DisplaySynchro()
    {
        if (SynchroPanel)
            SynchroPanel.SetActive(true);
    }

    /// <summary>
    /// The closing coroutine runs on this component, so it stops if this GameObject is deactivated.
    /// </summary>
    public void DisplaySynchroCompleted(int timer)
    {
        if (SynchroPanel == null)
            return;

        SynchroPanel.SetActive(true);
        this.StartCoroutine(Utils.WaitAndClose(SynchroPanel, timer));
    }

    #endregion

    #region Private

    /// <summary>
    /// Returns -2 after starting the load; the real outcome comes later through
    /// UserDataLoaded_callback.
    /// </summary>
    private int CheckConnection(string login, string pwd)
    {
        mData.OnChangeStatusLoadingData.AddListener(UserDataLoaded_callback);
        LoadUserData(login, pwd);
        return -2;
    }

    #region Callback
    /// <summary>
    /// Other statuses are ignored, so the handler stays subscribed. On ERROR, the message text is
    /// parsed as an integer code for the login callback.
    /// </summary>
    void UserDataLoaded_callback(DataManager.eStatusData statut, string msg)
    {
        if (statut == DataManager.eStatusData.IS_DONE)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(UserDataLoaded_callback);
            mCallbackLogin.Invoke(mData.CurrentUser.Data.Id);
        }
        else if (statut == DataManager.eStatusData.ERROR)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(UserDataLoaded_callback);
            DataSql.Convert.StringToInt(msg, out int value);
            mCallbackLogin.Invoke(value);
        }
    }

    void DataLoaded_callback(DataManager.eStatusData statut, string msg)
    {
        if (statut == DataManager.eStatusData.IS_DONE)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(DataLoaded_callback);
            mCallbackData.Invoke(false, "");
        }
        else if (statut == DataManager.eStatusData.ERROR)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(DataLoaded_callback);
            mCallbackData.Invoke(true, msg);
        }
    }

    /// <summary>
    /// A MakeLibraryDir result of 257 reports success (false). Any other result, or a loading
    /// error, reports true.
    /// </summary>
    void LibraryCreated_callback(DataManager.eStatusData statut, string msg)
    {
        if (statut == DataManager.eStatusData.IS_DONE)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(LibraryCreated_callback);
            if (UploadManager.Get.MakeLibraryDir() == 257)
                mCallback.Invoke(false);
            else
                mCallback.Invoke(true);
        }
        else if (statut == DataManager.eStatusData.ERROR)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(LibraryCreated_callback);
            mCallback.Invoke(true);
        }

    }

    /// <summary>
    /// Media downloads start only when DataManager holds medias; in that case the coroutine makes
    /// the final callback.
    /// </summary>
    void LoadMedias_callback(DataManager.eStatusData statut, string msg)
    {

        if (statut == DataManager.eStatusData.IS_DONE)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(LoadMedias_callback);
            if (mData.Medias != null && mData.Medias.Count > 0)
                StartCoroutine(LoadProjectMediaInCache());
            else
                mCallback.Invoke(false);
        }
        else if (statut == DataManager.eStatusData.ERROR)
        {
            mData.OnChangeStatusLoadingData.RemoveListener(LoadMedias_callback);
            mCallback.Invoke(true);
        }
    }
    #endregion

    /// <summary>
    /// Replaces the main server URL and saves at once; mConfig must already exist.
    /// </summary>
    public void SetupConfig(string url)
    {
        mConfig.URLMainServer = url;
        SaveCurrentSetting();
    }

    /// <summary>
    /// Set by IsDone_callback and polled by LoadMediaInCache. All downloads share this one flag,
    /// which works because they run one after another.
    /// </summary>
    bool mIsDone = false;
    void IsDone_callback(DownloadManager.File file)
    {
        mIsDone = true;
    }

    /// <summary>
    /// Resets the download cache when it belongs to another user. It then queues every media except
    /// those in library Id 1 that DownloadManager.DefaultLibrary already contains (Contains does
    /// not give -1). For example, with three medias, one in library 2 and two in library 1 of which
    /// one is already contained, two are queued.
    /// </summary>
    IEnumerator LoadProjectMediaInCache()
    {
        DownloadManager downloadManager = DownloadManager.Get;
        if (downloadManager.Library.UserId != mData.CurrentUser.Data.Id)
            downloadManager.ClearData();

        List<DataSql.Media> mediaToDownload = new List<DataSql.Media>();

        //Fetch projects media from current user
        List<DataSql.Media> projectsMedia = new List<DataSql.Media>();
        foreach (var item in mData.CurrentUser.Projects)
        {
            projectsMedia.Add(mData.GetMedia(item.IdMedia));
        }

        //Fetch all media without those already in default library
        foreach (var media in mData.Medias)
        {
            if (media.Value.IdLibrary != 1 || (media.Value.IdLibrary == 1 && downloadManager.DefaultLibrary.Contains(media.Value.Name, media.Value.Url)== -1))
                mediaToDownload.Add(media.Value);

        }

        downloadManager.ClearLocalFiles(mediaToDownload);

        if (mediaToDownload.Count == 0)
        {
            // Nothing to download still calls back with false, so the caller is not left waiting.
            mCallback.Invoke(false);
            yield break;
        }

        yield return LoadMediaInCache(mediaToDownload);
    }

    /// <summary>
    /// Same selection as LoadProjectMediaInCache, but over a given dictionary, and the empty check
    /// comes before ClearLocalFiles.
    /// </summary>
    IEnumerator LoadAllMediaInCache(Dictionary<int, DataSql.Media> medias)
    {
        DownloadManager downloadManager = DownloadManager.Get;
        if (downloadManager.Library.UserId != mData.CurrentUser.Data.Id)
            downloadManager.ClearData();

        List<DataSql.Media> mediaToDownload = new List<DataSql.Media>();

        //Fetch all media without those already in default library
        foreach (var media in medias)
        {
            if (media.Value.IdLibrary != 1 || (media.Value.IdLibrary == 1 && downloadManager.DefaultLibrary.Contains(media.Value.Name, media.Value.Url) == -1))
                mediaToDownload.Add(media.Value);

        }

        //download each media if it's not cached
        if (mediaToDownload.Count == 0)
        {
            mCallback.Invoke(false);
            yield break;
        }

        downloadManager.ClearLocalFiles(mediaToDownload);
        yield return LoadMediaInCache(mediaToDownload);
    }

    /// <summary>
    /// Downloads strictly one at a time. Each step resets mIsDone, updates the waiting popup (for
    /// example 2 of 5, from i + 1 and Count), runs the loader for the media type and waits for
    /// IsDone_callback. Unknown types are marked done at once so the loop does not stall.
    /// Afterwards the library is saved under the current user's Id and the callback gets false.
    /// </summary>
    IEnumerator LoadMediaInCache(List<DataSql.Media> mediaToDownload)
    {
        if (mediaToDownload.Count == 0)
        {
            mCallback.Invoke(false);
            yield break;
        }

        DownloadManager downloadManager = DownloadManager.Get;

        downloadManager.ClearLocalFiles(mediaToDownload);

        for (int i = 0; i < mediaToDownload.Count; i++)
        {
            mIsDone = false;
            PopupCanvas.Get.Waiting.Show("[LOADING_MEDIAS]", i + 1, mediaToDownload.Count);
            DataSql.Media media = mediaToDownload[i];
            DataSql.MediaType mediaType = mData.GetMediaType(media.IdMediaType);
            DownloadManager.File file = new DownloadManager.File(media.Name, media.Url);
            // Library Id 1 marks the default library, as in the selection in
            // LoadProjectMediaInCache.
            file.IsDefaultLibrary = media.IdLibrary == 1;
            if (mediaType.Name == DataSql.eMediaType.IMAGE || mediaType.Name == DataSql.eMediaType.IMAGE360)
            {
                yield return StartCoroutine(downloadManager.LoadAsset_Coroutine(file, IsDone_callback));
            }
            else if (mediaType.Name == DataSql.eMediaType.VIDEO || mediaType.Name == DataSql.eMediaType.VIDEO360)
            {
                yield return StartCoroutine(downloadManager.LoadAssetVideo_Coroutine(file, IsDone_callback));
            }
            else if (mediaType.Name == DataSql.eMediaType.AUDIO)
            {
                yield return StartCoroutine(downloadManager.LoadAssetAudio_Coroutine(file, IsDone_callback));
            }
            else
                mIsDone = true;
            yield return new WaitWhile(() => { return !mIsDone; });
        }
        downloadManager.SaveLibrary(mData.CurrentUser.Data.Id);
        mCallback.Invoke(false);
        yield return null;
    }

    #region Callback_ConfigData

    /// <summary>
    /// Writes mConfig as JSON to the persistent data folder. It is called after every setting
    /// change and on quit.
    /// </summary>
    void SaveCurrentSetting()
    {
        Utils.ToJsonFile(mConfig, Path.Combine(Application.persistentDataPath, CONFIG_FILE));
    }

    /// <summary>
    /// The language defaults to "fr" and the server to the current SERVER_ADDR; the new settings
    /// are written to disk immediately.
    /// </summary>
    void CreateDefaultSetting()
    {
        Debug.Log("new default setting");
        mConfig = new ConfigData
        {
            URLMainServer = SERVER_ADDR,
            URLUserServer = "",
            LastLogin = "",
            LastPwd = "",
            Localization = "fr"
        };
        SaveCurrentSetting();
    }

    /// <summary>
    /// A local file that is missing or unreadable yields null, and default settings are then
    /// created. A path containing "://" is fetched instead, and the method returns early so
    /// CallbackDownloadJsonFile can finish the same steps.
    /// </summary>
    void LoadConfigData()
    {
        string absolutePath = Path.Combine(Application.persistentDataPath, CONFIG_FILE);
        mConfig = FromJsonFile<ConfigData>(absolutePath);
        if (mCoroutineLaunch)
            return;

        if (mConfig == null || string.IsNullOrEmpty(mConfig.URLMainServer))
        {
            CreateDefaultSetting();
        }

        if (LocalizationManager.Get)
        {
            LocalizationManager.Get.SwitchLocalization(mConfig.Localization);
        }
    }


    /// <summary>
    /// Any exception is logged and turned into default(T), so for a class type the caller only sees
    /// null.
    /// </summary>
    T FromJsonFile<T>(string path)
    {
        try
        {
            if (path.Contains("://"))
            {
                //download
                StartCoroutine(FromFileWithUrl(path, CallbackDownloadJsonFile));
                mCoroutineLaunch = true;
                return default(T);
            }
            else
            {
                if (!File.Exists(path))
                {
                    Debug.LogError("Not found the file in persistant folder");
                    return default(T);
                }
                return JsonUtility.FromJson<T>(File.ReadAllText(path, System.Text.Encoding.UTF8));
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Serialization.FromjsonFile - exception " + e);
            return default(T);
        }
    }

    /// <summary>
    /// Passes the response text even on failure, with true as the error flag when the request
    /// failed at network or HTTP level.
    /// </summary>
    IEnumerator FromFileWithUrl(string path, Action<string, bool> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get(path);
        yield return www.SendWebRequest();
        string verificationText = www.downloadHandler.text;

        if (www.isHttpError || www.isNetworkError)
        {
            callback.Invoke(verificationText, true);
        }
        else callback.Invoke(verificationText, false);
    }

    /// <summary>
    /// On success it repeats the checks and language switch of LoadConfigData, then clears
    /// mCoroutineLaunch. On an error or empty text it only logs.
    /// </summary>
    void CallbackDownloadJsonFile(string data, bool error)
    {
        if (error)
        {
            Debug.LogError("Download json file failed: " + data);
            return;
        }

        if (string.IsNullOrEmpty(data))
        {
            Debug.LogError("Not found the file or is empty");
            return;
        }

        mConfig = Utils.FromJsonString<ConfigData>(data);

        if (mConfig == null || string.IsNullOrEmpty(mConfig.URLMainServer))
        {
            CreateDefaultSetting();
        }

        if (LocalizationManager.Get)
        {
            LocalizationManager.Get.SwitchLocalization(mConfig.Localization);
        }
        mCoroutineLaunch = false;
    }
    #endregion

    #endregion
}

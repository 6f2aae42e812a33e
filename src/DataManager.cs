/*
 * Keeps the client-side copy of a user's projects, library, spaces, medias, media types, hotspots,
 * quizzes, categories and session states, and reads and writes them through DbManager. Every
 * database step follows one pattern: set CurrentStatus to the step, send the request with a
 * callback, and let the callback set NEXT_STEP, IS_DONE or ERROR. Step sequences are coroutines
 * that wait on IsStepCompleted and then read mError. The status, the error flag and the m...Tmp
 * fields are shared, so only one step may be in flight at a time: a callback uses mCurrentStatus
 * to choose which collection to update and the Tmp field to know what was sent. Update starts
 * RefreshData on a timer once loading is over, and IsIdle with the mRefreshCompleted lock keeps
 * refreshes and step sequences from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Networking;
using DataSql;
using Space = DataSql.Space;
using MySql;
using UnityEngine.Events;

/// <summary>
/// Works as a scene-wide single instance reached through Get. A second instance destroys its own
/// GameObject in Awake before creating any events.
/// </summary>
public class DataManager : MonoBehaviour
{
    //-------------------- Manager -------------------------

    public bool DebugLog = false;
    /// <summary>
    /// ClearData replaces this with an empty UserData. It holds the logged-in user's row, library,
    /// projects, categories, open project and session state. Getters such as GetPublishProject and
    /// GetNbUserInSpace read its members without null checks.
    /// </summary>
    public UserData CurrentUser;    
    /// <summary>
    /// Seconds between the end of the last load or refresh and the start of the next automatic
    /// refresh, measured in Update against mLastRefreshTimer.
    /// </summary>
    public float TimeToRefresh = 10f;    
    /// <summary>
    /// When false, Update does not start RefreshData. LoadProject and the save and delete methods
    /// are not affected.
    /// </summary>
    public bool AutoRefresh = true;

    /// <summary>
    /// Delay in seconds that each step sequence waits after sending a request, before it polls
    /// IsStepCompleted. Start sets it to 0, so the inspector value only applies before Start runs.
    /// </summary>
    public float DebugTimer = 1f;
    /// <summary>
    /// Endpoint of the second post in Authentification, which sends the user id and reads back a
    /// role name as plain text.
    /// </summary>
    public string RolesServer = "https://roles.example/user_list_role/";

    //-------------------- Events --------------------------

    public Event_OnChangeStatusLoadingData OnChangeStatusLoadingData { get; private set; }

    /// <summary>
    /// Backing field of CurrentStatus. Callbacks and UpdateDictionary read it directly, so a step's
    /// status must stay unchanged until that step's callback has run.
    /// </summary>
    private eStatusData mCurrentStatus = eStatusData.NOT_START;

    /// <summary>
    /// Spaces of the open project, keyed by id. LoadProject and SynchroSpaceData replace the
    /// contents wholesale, and UpdateSpaceDictionary edits single entries.
    /// </summary>
    public Dictionary<int, Space> Spaces { get; set; }
    public UnityEvent OnChangeSpacesDictionary { get; private set; }

    /// <summary>
    /// Keyed by media id. It is filled by LoadMedias and edited by the callbacks of the media save,
    /// update and delete methods.
    /// </summary>
    public Dictionary<int, Media> Medias { get; set; }
    public UnityEvent OnChangeMediasDictionary { get; private set; }

    /// <summary>
    /// Filled at load time by SplitResponse or SplitResponseDataUploadManager. GetIdMediaType scans
    /// it to turn an eMediaType into a row id.
    /// </summary>
    public Dictionary<int, MediaType> MediaTypes { get; set; }
    public UnityEvent OnChangeMediaTypesDictionary { get; private set; }

    /// <summary>
    /// Hotspots of the open project's spaces. Several loaders merge into it without clearing it, so
    /// callers clear it first when they need a fresh set.
    /// </summary>
    public Dictionary<int, Hotspot> Hotspots { get; set; }
    public UnityEvent OnChangeHotspotsDictionary { get; private set; }

    public UnityEvent OnChangeUsers { get; private set; }

    /// <summary>
    /// Replaced from refresh responses, but only while a project is open; UpdateQuizzsDictionary
    /// keeps it in step with quiz saves and deletes.
    /// </summary>
    public Dictionary<int, Quizz> Quizzs { get; set; }
    public UnityEvent OnChangeQuizzsDictionary { get; private set; }

    /// <summary>
    /// Replaced by refreshes while a project is open, and edited by UpdateQuizzResponsesDictionary
    /// for single or batched responses.
    /// </summary>
    public Dictionary<int, QuizzResponse> QuizzResponses { get; set; }
    public UnityEvent OnChangeQuizzResponsesDictionary { get; private set; }

    /// <summary>
    /// Raised by SaveListProjects when a non-empty list is stored. Project saves, updates and
    /// refresh merges do not raise it.
    /// </summary>
    public UnityEvent OnChangeProjects { get; private set; }

    /// <summary>
    /// Raised by SaveCategories, and only for a non-empty list.
    /// </summary>
    public UnityEvent OnChangeCategories { get; private set; }

    /// <summary>
    /// Raised by SaveLibrary when at least one library row came back.
    /// </summary>
    public UnityEvent OnChangeLibrary { get; private set; }

    //-------------------------------------------------------

    private string mErrorCode = "";

    /// <summary>
    /// Format used by SetError: SetError(eStatusData.SAVE_SPACE) yields [SAVE_SPACE_ERROR].
    /// </summary>
    private const string ERROR_HEADER = "[{0}_ERROR]";

    /// <summary>
    /// Set by LoadAllData or LoadAllDataUploadManager once their batch succeeds, and cleared by
    /// ClearData. Update requires it before it schedules any automatic refresh.
    /// </summary>
    public bool IsInit { get; private set; } = false;
    /// <summary>
    /// Set only through LoadingCompleted, which also restarts the refresh timer. ClearData clears
    /// it.
    /// </summary>
    public bool IsLoadingCompleted { get; private set; } = false;
    /// <summary>
    /// While true, Update holds back automatic refreshes. Callers set and clear it around project
    /// creation.
    /// </summary>
    public bool CurrentlyCreateProject { get; set; } = false;

    //-------------------- Temporary Datas -----------------

    private bool mError;

    /// <summary>
    /// Each m...Tmp field holds the entity whose request is in flight. The request method sets it
    /// before calling DbManager. The matching UpdateDictionary helper reads it when the callback
    /// arrives and then resets it to null. An immediate request failure also resets it. A second
    /// request of the same kind sent before the callback would overwrite it.
    /// </summary>
    private DataSql.Project mProjectTmp;

    private DataSql.Space mSpaceTmp;

    private DataSql.Media mMediaTmp;

    private DataSql.MediaType mMediaTypeTmp;

    private DataSql.Hotspot mHotspotTmp;

    private DataSql.Category mCategoryTmp;

    private DataSql.Quizz mQuizzTmp;

    /// <summary>
    /// A single response and a batch of responses share one update path.
    /// UpdateQuizzResponsesDictionary handles whichever of the two is non-null and clears both.
    /// </summary>
    private DataSql.QuizzResponse mQuizzResponseTmp;
    private List<DataSql.QuizzResponse> mQuizzResponsesTmp;

    /// <summary>
    /// Medias passed to DeleteMedias. DeleteMedias_callback removes each of them from Medias once
    /// the batch succeeds.
    /// </summary>
    private List<DataSql.Media> mMediaToDeleteTmp;

    /// <summary>
    /// Time.time of the last successful full load, project load, gallery creation or refresh.
    /// Update compares it with TimeToRefresh.
    /// </summary>
    private float mLastRefreshTimer;

    /// <summary>
    /// Refresh lock: false while RefreshData runs. IsIdle, AddAction and LoadProject_coroutine
    /// check it before touching shared state.
    /// </summary>
    private bool mRefreshCompleted = true;

    /// <summary>
    /// Handle of the running refresh, kept so ClearData can stop it and release the lock.
    /// </summary>
    private Coroutine mRefreshCoroutine;

    /// <summary>
    /// Completion callback of DeleteProject. DeleteProjectData_Callback invokes it once and then
    /// clears it.
    /// </summary>
    private UnityAction mCallback;

    /// <summary>
    /// Space whose hotspots SaveAllHotspot last sent. LoadHotspot refetches this space after a
    /// successful save.
    /// </summary>
    private int mCurrentIdSpace = 0;

    /// <summary>
    /// Staging lists filled by SplitRefreshData and SplitHotspotsData and merged into live data by
    /// SynchroData. RefreshData clears all of them at its start.
    /// </summary>
    private List<Project> mProjectsData = new List<Project>();
    private List<Media> mMediasData = new List<Media>();
    private List<Space> mSpacesData = new List<Space>();
    private List<Hotspot> mHotspotsData = new List<Hotspot>();
    /// <summary>
    /// Every user's session state as last fetched, replaced wholesale on each load and refresh.
    /// GetNbUserInProject and GetNbUserInSpace count from it.
    /// </summary>
    private List<UserState> mUserStates = new List<UserState>();
    private List<Category> mCategoriesData = new List<Category>();

    /// <summary>
    /// One action queued by AddAction while a refresh runs. Queuing a second action replaces the
    /// first. RefreshData or ErrorRefresh runs the action and clears the field.
    /// </summary>
    private UnityAction mNextAction = null;

    public eStatusData CurrentStatus
    {
        get => mCurrentStatus;
        // Every assignment raises OnChangeStatusLoadingData with the current mErrorCode, even when
        // the value does not change. For that reason mErrorCode is set before ERROR is assigned.
        private set
        {
            mCurrentStatus = value;
            if (OnChangeStatusLoadingData != null)
            {
                OnChangeStatusLoadingData.Invoke(mCurrentStatus
                    , mErrorCode);
            }
        }
    }

    //-------------------- Singleton -----------------------

    private static DataManager mInstance;

    /// <summary>
    /// Null until some instance's Awake has run.
    /// </summary>
    public static DataManager Get
    {
        get { return mInstance; }
    }

    //-------------------- Events --------------------------

    public class Event_OnChangeStatusLoadingData : UnityEvent<eStatusData, string>
    {
    }

    //--------------------- Enum ---------------------------

    public enum eStatusData
    {
        /// <summary>
        /// Only NEXT_STEP and IS_DONE, or a set mError, make IsStepCompleted true. REFRESH_IS_DONE
        /// counts only in IsIdle. The GET_, SAVE_, UPDATE_ and DELETE_ values mark a step in
        /// flight, and UpdateDictionary also uses them to pick the collection to change.
        /// </summary>
        GET_ALL_DATA
        , GET_SPACE
        , GET_MEDIAS
        , GET_MEDIA_TYPE
        , GET_HOTSPOT
        , GET_USER
        , GET_QUIZZ
        , GET_CATEGORY
        , GET_QUIZZ_RESPONSE
        , REFRESH_DATA
        , SAVE_LIBRARY
        , SAVE_SPACE
        , SAVE_MEDIA
        , SAVE_MEDIA_TYPE
        , SAVE_HOTSPOT
        , SAVE_USER
        , SAVE_QUIZZ
        , SAVE_CATEGORY
        , SAVE_QUIZZ_RESPONSE
        , SAVE_ALL_HOTSPOT
        , SAVE_PROJECT
        , SAVE_USERSTATE
        , DELETE_SPACE
        , DELETE_MEDIA
        , DELETE_MEDIAS
        , DELETE_MEDIA_TYPE
        , DELETE_HOTSPOT
        , DELETE_USER
        , DELETE_QUIZZ
        , DELETE_CATEGORY
        , DELETE_QUIZZ_RESPONSE
        , DELETE_QUIZZ_RESPONSES
        , DELETE_PROJECT
        , DELETE_USERSTATE
        , UPDATE_SPACE
        , UPDATE_MEDIA
        , UPDATE_MEDIA_TYPE
        , UPDATE_HOTSPOT
        , UPDATE_USER
        , UPDATE_QUIZZ
        , UPDATE_CATEGORY
        , UPDATE_QUIZZ_RESPONSE
        , UPDATE_PROJECT
        , UPDATE_USERSTATE
        , DUPPLICATE_PROJECT
        , CLEAR_PROJECT
        , IS_DONE
        , REFRESH_IS_DONE
        , NOT_START
        , NEXT_STEP
        , ERROR
    }

    /// <summary>
    /// Marked serializable so Unity can show the public CurrentUser field and its lists in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class UserData
    {
        //-------------- Public DataSql Class ----------------
        public User Data;
        /// <summary>
        /// Project the user has open. LoadProject and the creation sequences set it.
        /// DupplicateProject resets it to null, and so does deleting the open project.
        /// </summary>
        public Project CurrentProject;
        /// <summary>
        /// Taken from the first library row at load, or created by SaveNewLibrary. LoadMedias reads
        /// its Id.
        /// </summary>
        public Library Library;
        public List<Project> Projects = new List<Project>();
        public List<Category> Categories = new List<Category>();
        /// <summary>
        /// This session's state row. InitUserState creates it, and deleting it after a LOGOUT
        /// action sets it back to null. GetCurrentUserAction and GetCurrentGuid need it to be
        /// non-null.
        /// </summary>
        public UserState UserState;

        /// <summary>
        /// Joins id and login with an underscore: Id 12 and Login demo give 12_demo. Returns null
        /// when no user row is loaded. SaveNewLibrary stores the result as the library path.
        /// </summary>
        public string FTPPath
        {
            get
            {
                if (Data != null)
                    return Data.Id + "_" + Data.Login;
                else
                    return null;
            }
        }

        public UserAction GetCurrentUserAction()
        {
            return UserState.CurrentAction;
        }

        public string GetCurrentGuid()
        {
            return UserState.Guid;
        }
    }
    //-----------------------------------------------------
    void Awake()
    {
        //If something is initialized and we have an other
        //instance of singleton we destroy this one 
        if (mInstance != null && mInstance != this)
        {
            // The return keeps the duplicate from reaching the event creation below.
            Destroy(this.gameObject);
            return;
        }
        else
        {
            //First time we make singleton object
            if (mInstance == null)
            {
                mInstance = this;
            }
            //If there is no parent make gameobject DontDestroy
            if (this.transform.parent == null)
            {
                DontDestroyOnLoad(this.gameObject);
            }
        }

        // Events are created here, so listeners must subscribe after this Awake has run; before
        // that the properties are null.
        OnChangeStatusLoadingData = new Event_OnChangeStatusLoadingData();
        OnChangeSpacesDictionary = new UnityEvent();
        OnChangeMediasDictionary = new UnityEvent();
        OnChangeMediaTypesDictionary = new UnityEvent();
        OnChangeHotspotsDictionary = new UnityEvent();
        OnChangeUsers = new UnityEvent();
        OnChangeQuizzsDictionary = new UnityEvent();
        OnChangeQuizzResponsesDictionary = new UnityEvent();
        OnChangeProjects = new UnityEvent();
        OnChangeCategories = new UnityEvent();
        OnChangeLibrary = new UnityEvent();
    }

    void Start()
    {
        // Overrides the inspector value, so step sequences add no extra delay after sending a
        // request.
        DebugTimer = 0f;
        ClearData();
    }

    void Update()
    {
        // The periodic refresh starts only after login data and project loading have finished. It
        // requires that no earlier refresh is running and no step waits for its answer, that no
        // popup is open, and that no project is being created. The timer is measured from
        // mLastRefreshTimer, which successful loads and refreshes also reset.
        if (this.IsInit && this.IsLoadingCompleted && AutoRefresh && mLastRefreshTimer + TimeToRefresh <= Time.time && IsIdle() &&
            !PopupCanvas.Get.IsOpen && !CurrentlyCreateProject)
        {
            // The handle is kept so ClearData can stop this refresh and release its lock.
            mRefreshCoroutine = StartCoroutine(RefreshData());
        }
    }

    //----------- Load methods -------------
    public void LoadUser(string login, string pwd)
    {
        // Progress and failure are visible only through CurrentStatus, mErrorCode and
        // OnChangeStatusLoadingData; nothing is returned to the caller.
        StartCoroutine(Authentification(login, pwd));
    }
    public void LoadData()
    {
        // Loads projects, library, media types, user states and categories in one batch. IsInit
        // becomes true only when it succeeds.
        StartCoroutine(LoadAllData());
    }

    public void LoadUploadManagerData()
    {
        // Loads only projects, library and media types, then sets IsInit in the same way as
        // LoadData.
        StartCoroutine(LoadAllDataUploadManager());
    }

    //----------- Clear Data ---------------
    public void ClearData()
    {
        // The dictionaries are replaced rather than cleared, so code still holding a reference to
        // an old dictionary keeps its old contents.
        Spaces = new Dictionary<int, Space>();
        Medias = new Dictionary<int, Media>();
        MediaTypes = new Dictionary<int, MediaType>();
        Hotspots = new Dictionary<int, Hotspot>();
        Quizzs = new Dictionary<int, Quizz>();
        QuizzResponses = new Dictionary<int, QuizzResponse>();
        // NOT_START is neither a completed status nor an idle one. Update therefore cannot start a
        // refresh, and a waiting step sequence keeps waiting until some later step sets a
        // completed status.
        CurrentStatus = eStatusData.NOT_START;
        mError = false;
        mErrorCode = "";
        this.IsInit = false;
        this.IsLoadingCompleted = false;

        // Drops the user row, library, projects, categories and session state all at once.
        CurrentUser = new UserData();

        // A refresh stopped midway leaves the synchro panel visible and the refresh lock taken, so
        // the panel is hidden and the lock released here.
        if (mRefreshCoroutine != null)
        {
            this.StopCoroutine(mRefreshCoroutine);
            mRefreshCoroutine = null;
            mRefreshCompleted = true;
            MainManager.Get.SynchroPanel.SetActive(false);
        }
    }


    //-------- LoadSpecificData ------------

    public void LoadMedias()
    {
        mError = false;
        CurrentStatus = eStatusData.GET_MEDIAS;
        // Needs CurrentUser.Library to be set. A false return means the request was not sent, and
        // the failure is reported at once. On success LoadMedias_callback replaces Medias and sets
        // IS_DONE.
        if (!DbManager.GetMedias(CurrentUser.Library.Id, LoadMedias_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    /// <summary>
    /// Marks the end of initial project loading and restarts the refresh timer, so Update begins
    /// automatic refreshes TimeToRefresh seconds after this call.
    /// </summary>
    public void LoadingCompleted()
    {
        this.IsLoadingCompleted = true;
        mLastRefreshTimer = Time.time;
    }

    //---------- Get methods ---------------
    public Space GetSpace(int id)
    {
        if (Spaces.TryGetValue(id, out Space space))
        {
            return space;
        }

        return null;
    }

    /// <summary>
    /// Returns the id of the first space with exactly this name, or 1 when none matches. The result
    /// alone does not tell whether a match was found.
    /// </summary>
    public int GetIdSpace(string name)
    {
        foreach (KeyValuePair<int, Space> kvp in Spaces)
        {
            if (name == kvp.Value.Name)
            {
                return kvp.Value.Id;
            }
        }

        return 1;
    }

    /// <summary>
    /// Needs an open project. Returns its IdSpace, passing -1 through unchanged.
    /// </summary>
    public int GetIdDefaultSpace()
    {
        if (CurrentUser.CurrentProject.IdSpace != -1)
            return CurrentUser.CurrentProject.IdSpace;

        return -1;
    }

    /// <summary>
    /// Names follow the dictionary's enumeration order and may repeat.
    /// </summary>
    public List<string> GetSpacesName()
    {
        List<string> names = new List<string>();
        foreach (KeyValuePair<int, Space> kvp in Spaces)
        {
            names.Add(kvp.Value.Name);
        }

        return names;
    }

    /// <summary>
    /// Linear scan of CurrentUser.Projects; returns the first project with this id, or null.
    /// </summary>
    public Project GetProject(int id)
    {
        foreach (var item in CurrentUser.Projects)
        {
            if (item.Id == id)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Same linear scan over CurrentUser.Categories; returns null when no category has this id.
    /// </summary>
    public Category GetCategory(int id)
    {
        foreach (var item in CurrentUser.Categories)
        {
            if (item.Id == id)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches the exact name. When names repeat, the first project in list order is returned.
    /// </summary>
    public Project GetProject(string name)
    {
        foreach (var item in CurrentUser.Projects)
        {
            if (item.Name == name)
            {
                return item;
            }
        }

        return null;
    }

    public Media GetMedia(int id)
    {
        if (Medias.TryGetValue(id, out Media media))
        {
            return media;
        }

        return null;
    }

    /// <summary>
    /// Compares each media's Description with idQuizz and returns the first match, or null.
    /// </summary>
    public Media GetMediaQuizz(string idQuizz)
    {
        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            if (kvp.Value.Description == idQuizz)
            {
                return kvp.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects the medias of one type. A media with IdLibrary 1 is included when the current user
    /// id is 0; otherwise it is included only if DownloadManager.IsDefaultFileIsPublic accepts its
    /// name and url. Medias of any other library are always included.
    /// </summary>
    public List<Media> GetMedias(eMediaType type)
    {
        List<Media> mediasResult = new List<Media>();
        // An unknown type maps to id 1 through GetIdMediaType, so the loop below then collects the
        // medias of type 1.
        int idType = GetIdMediaType(type);
        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            if (kvp.Value.IdMediaType != idType)
                continue;
            if (kvp.Value.IdLibrary == 1)
            {
                if (CurrentUser.Data.Id == 0)
                    mediasResult.Add(kvp.Value);
                else if (DownloadManager.Get.IsDefaultFileIsPublic(kvp.Value.Name, kvp.Value.Url))
                    mediasResult.Add(kvp.Value);
            }
            else
                mediasResult.Add(kvp.Value);
        }

        return mediasResult;
    }

    /// <summary>
    /// Unlike the single-type overload, there is no public-file check here. Medias with IdLibrary 1
    /// are kept or dropped as a group by DefaultLibraryIncluded.
    /// </summary>
    public List<Media> GetMedias(List<eMediaType> types, bool DefaultLibraryIncluded = true)
    {
        List<Media> mediasResult = new List<Media>();

        List<int> idsType = new List<int>();
        foreach (var item in types)
        {
            idsType.Add(GetIdMediaType(item));
        }

        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            // In effect: keep a media when it is outside library 1, or when DefaultLibraryIncluded
            // is true.
            if ((kvp.Value.IdLibrary != 1) || ((kvp.Value.IdLibrary == 1) && DefaultLibraryIncluded))
            {
                if (idsType.Contains(kvp.Value.IdMediaType))
                {
                    mediasResult.Add(kvp.Value);
                }
            }
        }

        return mediasResult;
    }

    /// <summary>
    /// Both name and url must match exactly. Returns 1 when nothing matches.
    /// </summary>
    public int GetIdMedia(string name, string url)
    {
        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            if (name == kvp.Value.Name && url == kvp.Value.Url)
            {
                return kvp.Value.Id;
            }
        }

        return 1;
    }

    /// <summary>
    /// Returns the key of the first library-1 media whose Url is exactly Spot.png, or 0 when there
    /// is none.
    /// </summary>
    public int GetDefaultHotspot()
    {
        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            if (kvp.Value.IdLibrary == 1)
            {
                if (kvp.Value.Url == "Spot.png")
                {
                    return kvp.Key;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the key of the first library-1 media whose Url is exactly BGBlack.png, or 0 when
    /// there is none.
    /// </summary>
    public int GetIdBgByDefault()
    {
        foreach (KeyValuePair<int, Media> kvp in Medias)
        {
            if (kvp.Value.IdLibrary == 1)
            {
                if (kvp.Value.Url == "BGBlack.png")
                {
                    return kvp.Key;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Example: with space ids 3, 7, 9 and 12 and number 2, the sorted list has four entries and
    /// GetRange(2, 2) returns spaces 9 and 12, lower id first. A number of 0 returns an empty list.
    /// </summary>
    public List<Space> GetLastSpace(int number)
    {
        List<Space> searchSpaces = new List<Space>();
        // Takes the `number` highest ids, the newest spaces (the dictionary's order reuses the
        // slots of removed spaces). A number larger than Spaces.Count throws ArgumentException.
        List<KeyValuePair<int, Space>> subSpaces = Spaces.OrderBy(kvp => kvp.Key).ToList().GetRange(Spaces.Count - number, number);
        foreach (KeyValuePair<int, Space> kvp in subSpaces)
        {
            searchSpaces.Add(kvp.Value);
        }
        return searchSpaces;
    }

    public int CountMediaUsed(int idMedia)
    {
        return 0;
    }

    public MediaType GetMediaType(int id)
    {
        if (MediaTypes.TryGetValue(id, out MediaType mediaType))
        {
            return mediaType;
        }

        return null;
    }

    /// <summary>
    /// Returns the row id of the first media type whose Name equals the enum value, or 1 when none
    /// matches.
    /// </summary>
    public int GetIdMediaType(eMediaType name)
    {
        foreach (KeyValuePair<int, MediaType> kvp in MediaTypes)
        {
            if (name == kvp.Value.Name)
            {
                return kvp.Value.Id;
            }
        }

        return 1;
    }

    public Hotspot GetHotspot(int id)
    {
        if (Hotspots.TryGetValue(id, out Hotspot hotspot))
        {
            return hotspot;
        }

        return null;
    }

    /// <summary>
    /// Filters the loaded hotspots by IdSpace. A space whose hotspots were never loaded yields an
    /// empty list.
    /// </summary>
    public List<Hotspot> GetHotSpotInSpace(int idSpace)
    {
        List<Hotspot> hotspots = new List<Hotspot>();
        foreach (KeyValuePair<int, Hotspot> entry in Hotspots)
        {
            if (entry.Value.IdSpace == idSpace)
            {
                hotspots.Add(entry.Value);
            }
        }

        return hotspots;
    }

    public Quizz GetQuizz(int id)
    {
        if (Quizzs.TryGetValue(id, out Quizz quizz))
        {
            return quizz;
        }

        return null;
    }

    public List<Quizz> GetQuizzs()
    {
        List<Quizz> quizzs = new List<Quizz>();
        foreach (KeyValuePair<int, Quizz> entry in Quizzs)
        {
            quizzs.Add(entry.Value);
        }

        return quizzs;
    }

    /// <summary>
    /// Reads from QuizzResponses, which only refreshes fill, and only while a project is open.
    /// </summary>
    public List<QuizzResponse> GetQuizzResponses(int idQuizz)
    {
        List<QuizzResponse> quizzResponses = new List<QuizzResponse>();
        foreach (KeyValuePair<int, QuizzResponse> entry in QuizzResponses)
        {
            if(entry.Value.IdQuizz == idQuizz)
            {
                quizzResponses.Add(entry.Value);
            }
        }

        return quizzResponses;
    }

    /// <summary>
    /// Counts published projects owned by the current user. Projects of other users in the same
    /// list are ignored.
    /// </summary>
    public int GetPublishProject()
    {
        int count = 0;
        foreach (Project project in CurrentUser.Projects)
        {
            if (project.IsPublish && project.IdUser == CurrentUser.Data.Id)
                count++;
        }

        return count;
    }

    /// <summary>
    /// Returns 0 when no user states are loaded. Otherwise it needs CurrentUser.UserState, because
    /// each state's guid is compared with this session's guid.
    /// </summary>
    public int GetNbUserInProject(int id)
    {
        if (mUserStates == null || mUserStates.Count == 0)
            return 0;

        int count = 0;
        foreach (UserState userState in mUserStates)
        {
            // Counts other users who are in the project, whether in a space of it or on the
            // project itself. The current user's own states (this session's guid) are excluded.
            if (userState.CurrentAction.Event == eUserEventAction.IN_SPACE && userState.CurrentAction.IdProject == id && userState.Guid != CurrentUser.UserState.Guid)
                count++;
            else if(userState.CurrentAction.Event == eUserEventAction.IN_PROJECT && userState.CurrentAction.IdProject == id && userState.Guid != CurrentUser.UserState.Guid)
                count++;
        }

        return count;
    }

    /// <summary>
    /// Counts only IN_SPACE states for this space id. States that carry this session's guid are
    /// excluded.
    /// </summary>
    public int GetNbUserInSpace(int id)
    {
        if (mUserStates == null || mUserStates.Count == 0)
            return 0;

        int count = 0;
        foreach (UserState userState in mUserStates)
        {
            if (userState.CurrentAction.Event == eUserEventAction.IN_SPACE && userState.CurrentAction.IdSpace == id && userState.Guid != CurrentUser.UserState.Guid)
                count++;
        }

        return count;
    }

    //--------------- User State Database Handling -------------------
    public void InitUserState()
    {
        // Needs CurrentUser.Data, so it runs after a successful login. UpdateUserState inserts the
        // new state when its Id is -1, and the SAVE_USERSTATE branch of UpdateDictionary then
        // stores the returned id on it.
        CurrentUser.UserState = new UserState();
        CurrentUser.UserState.InitUserState(CurrentUser.Data.Id);

        StartCoroutine(UpdateUserState_Coroutine());
    }

    public void UpdateUserState(eUserEventAction action, int idProject = -1, int idSpace = -1)
    {
        // Replaces the action object instead of editing it, and stamps LastUpdated with local
        // time. The coroutine then sends a delete, an insert or an update, depending on the state.
        CurrentUser.UserState.CurrentAction = new UserAction(action, idProject, idSpace);
        CurrentUser.UserState.LastUpdated = System.DateTime.Now;

        StartCoroutine(UpdateUserState_Coroutine());
    }

    public void RefreshUserState()
    {
        // Only the timestamp changes; the action is kept as it is.
        CurrentUser.UserState.LastUpdated = System.DateTime.Now;
        StartCoroutine(UpdateUserState_Coroutine());
    }

    /// <summary>
    /// Waits for any refresh and any step under way to finish first, because the user state call
    /// shares the status and error flags.
    /// </summary>
    public IEnumerator UpdateUserState_Coroutine()
    {
        yield return new WaitUntil(() => IsIdle());

        // Returns right after sending, and the callback later sets IS_DONE. When UserState is null
        // nothing is sent, the status is still the completed one that let IsIdle pass, and the
        // wait below ends at once.
        UpdateUserState();
        
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            yield break;
        }

        yield return null;
    }

    /// <summary>
    /// Chooses the request from the state. A LOGOUT action deletes the row, and the delete callback
    /// then sets UserState to null. An Id of -1 inserts the row. Anything else updates it. A null
    /// UserState leaves the status as it was.
    /// </summary>
    public void UpdateUserState()
    {
        mError = false;

        UserState state = CurrentUser.UserState;
        if(state == null)
            return;

        if (state.CurrentAction.Event == eUserEventAction.LOGOUT)
        {
            CurrentStatus = eStatusData.DELETE_USERSTATE;

            if (!DbManager.DeleteUserState(state.Id, DeleteData_Callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                return;
            }
        }
        else if (state.Id == -1)
        {
            CurrentStatus = eStatusData.SAVE_USERSTATE;

            if (!DbManager.NewUserState(state, SaveData_Callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                return;
            }
        }
        else
        {            
            mError = false;
            CurrentStatus = eStatusData.UPDATE_USERSTATE;
            if (!DbManager.UpdateUserState(state, UpdateData_Callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
            }
        }
    }

    /// <summary>
    /// Stamps the app version and inserts the project. On success, if its Id is -1, UpdateProjects
    /// writes the new id onto this same object and appends it to CurrentUser.Projects, so callers
    /// can read newProject.Id once the step completes.
    /// </summary>
    public void SaveNewProject(Project newProject)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_PROJECT;

        newProject.Version = MainManager.Get.Version;

        mProjectTmp = newProject;
        if (!DbManager.NewProject(newProject, SaveData_Callback))
        {
            mProjectTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    /// <summary>
    /// Runs the action now when no refresh is running. Otherwise it stores the action in
    /// mNextAction, replacing any action already stored, and RefreshData runs it when it ends,
    /// whether it succeeds or fails.
    /// </summary>
    public void AddAction(UnityAction action)
    {
        if (IsRefreshCompleted())
        {
            action.Invoke();
        }
        else
        {
            mNextAction = action;
        }
    }

    /// <summary>
    /// Creates a library owned by the current user, with FTPPath as its path, and inserts it. The
    /// SAVE_LIBRARY branch of UpdateDictionary stores the returned id on CurrentUser.Library.
    /// </summary>
    public void SaveNewLibrary()
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_LIBRARY;

        CurrentUser.Library = new Library();
        CurrentUser.Library.IdUser = CurrentUser.Data.Id;
        CurrentUser.Library.Path = CurrentUser.FTPPath;

        if (!DbManager.NewLibrary(CurrentUser.Library, SaveData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }


    /// <summary>
    /// UpdateSpaceDictionary adds the space to Spaces under the returned id only when its Id is -1.
    /// With any other id, the callback just replaces an existing entry with that id.
    /// </summary>
    public void SaveNewSpace(Space newSpace)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_SPACE;

        mSpaceTmp = newSpace;
        if (!DbManager.NewSpace(newSpace, SaveData_Callback))
        {
            mSpaceTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void SaveNewMedia(Media newMedia)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_MEDIA;

        // Diacritics are stripped before the insert, so the passed media and the saved row both
        // keep the stripped Url and UrlThumb.
        newMedia.Url = Utils.RemoveDiacritics(newMedia.Url);
        newMedia.UrlThumb = Utils.RemoveDiacritics(newMedia.UrlThumb);

        mMediaTmp = newMedia;
        if (!DbManager.NewMedia(newMedia, SaveData_Callback))
        {
            mMediaTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void SaveNewMediaType(MediaType newMediaType)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_MEDIA_TYPE;

        mMediaTypeTmp = newMediaType;
        if (!DbManager.NewMediaType(newMediaType, SaveData_Callback))
        {
            mMediaTypeTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    /// <summary>
    /// Inserts one hotspot per request. SaveAllHotspot and SaveNewHotspots send many hotspots in
    /// one batch instead.
    /// </summary>
    public void SaveNewHotspot(Hotspot newHotspot)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_HOTSPOT;

        mHotspotTmp = newHotspot;
        if (!DbManager.NewHotspot(newHotspot, SaveData_Callback))
        {
            mHotspotTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void SaveNewCategory(Category newCategory)
    {
        mError = false;
        CurrentStatus = eStatusData.SAVE_CATEGORY;

        mCategoryTmp = newCategory;
        if (!DbManager.NewCategory(newCategory, SaveData_Callback))
        {
            mCategoryTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    /// <summary>
    /// Loads the project's spaces, then their hotspots, and makes the project current. The callback
    /// receives 0 on success and -1 on failure, each with a message.
    /// </summary>
    public void LoadProject(int idProject, UnityAction<int, string> callback)
    {
        StartCoroutine(LoadProject_coroutine(idProject, callback));
    }

    private IEnumerator LoadProject_coroutine(int id, UnityAction<int, string> callback)
    {
        // Waits only for the refresh lock, not for another step that may be in flight.
        yield return new WaitUntil(() => IsRefreshCompleted());
        //Load World
        mError = false;
        CurrentStatus = eStatusData.GET_SPACE;
        // GetSpacesData_callback replaces Spaces with those of the project's spaces whose Id is
        // above 0.
        if (!DbManager.GetSpaces(id, GetSpacesData_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
        
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback?.Invoke(-1, "Erreur lors de la récupération des espaces");
            yield break;
        }

        //Load hotspot
        PopupCanvas.Get.ShowWaiting("[LOAD_HOTSPOT]");
        // Cleared here because GetHotspotsDataForProject_callback merges into Hotspots without
        // clearing it.
        Hotspots.Clear();
        List<KeyValuePair<int, Space>> subSpaces = Spaces.ToList();
        if (subSpaces != null && subSpaces.Count > 0)
        {
            // One select request per space, all sent in one batch. The callback flattens every
            // result into mHotspotsData before merging.
            List<Request> requests = new List<Request>();
            foreach (KeyValuePair<int, Space> kvp in subSpaces)
            {
                requests.Add(Hotspot.GetSelectRequest(kvp.Value.Id));
            }

            mError = false;
            CurrentStatus = eStatusData.GET_HOTSPOT;
            if (!DbManager.ExecMultiRequest(requests, GetHotspotsDataForProject_callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
            }

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                callback?.Invoke(-1, "Erreur lors de la récupération des hotspots");
                yield break;
            }
        }

        // GetProject returns null when the id is not in CurrentUser.Projects, and then no project
        // is open.
        CurrentUser.CurrentProject = GetProject(id);
        // Restarts the refresh timer, so no automatic refresh follows straight after the load.
        mLastRefreshTimer = Time.time;

        callback?.Invoke(0, "Chargement du projet succés");

        yield return null;
    }

    /// <summary>
    /// Creates a project with one space per list entry, linked by Prev and Next hotspots. The
    /// project's start space becomes spaces[0], so the list must not be empty.
    /// </summary>
    public void SaveNewProjectGalery(Project project, List<Space> spaces, UnityAction<int, string> callback)
    {
        Spaces.Clear();
        Hotspots.Clear();
        StartCoroutine(SaveNewProjectGalery_coroutine(project, spaces, callback));
    }

    private IEnumerator SaveNewProjectGalery_coroutine(Project project, List<Space> spaces, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        SaveNewProject(project);
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT]");
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la sauvegarde du projet");
            yield break;
        }

        // Each space gets the id the project received in the save step above.
        for (int i = 0; i < spaces.Count; i++)
        {
            spaces[i].IdProject = project.Id;
            SaveNewSpace(spaces[i]);
            PopupCanvas.Get.ShowWaiting("[SAVE_SPACE_X]", i + 1, spaces.Count);

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                callback.Invoke(-1, "Erreur lors de la sauvegarde des espaces");
                yield break;
            }
        }

        // spaces[0].Id is read after that space's save, so the project points at the saved row.
        project.IdSpace = spaces[0].Id;
        UpdateProject(project);
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la mise à jour du projet");
            yield break;
        }

        // Hotspots are generated only after the spaces are saved, because they store space ids
        // both in IdSpace and in their GO_TO_SPACE actions.
        List<Hotspot> hotspots = GenerateHotspotsGalery(spaces);
        PopupCanvas.Get.ShowWaiting("[GENERATE_HOTSPOT]");

        // The nulls mean no callback and no hotspot reload. SaveNewHotspots runs in its own
        // coroutine, and this sequence waits on the shared status.
        SaveNewHotspots(hotspots, null, null);
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la création des hotspots");
            yield break;
        }

        CurrentUser.CurrentProject = project;
        mLastRefreshTimer = Time.time;
        callback.Invoke(0, "Création projet succés");

        yield return null;
    }

    /// <summary>
    /// Works like SaveNewProjectGalery but does not save the project, so project.Id must already be
    /// a database id. With a single space no hotspots are generated, and the hotspot save is
    /// skipped.
    /// </summary>
    public void SaveNewProjectGaleryArchi(Project project, List<Space> spaces, UnityAction<int, string> callback)
    {
        Spaces.Clear();
        Hotspots.Clear();
        StartCoroutine(SaveNewProjectGaleryArchi_coroutine(project, spaces, callback));
    }

    private IEnumerator SaveNewProjectGaleryArchi_coroutine(Project project, List<Space> spaces, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        for (int i = 0; i < spaces.Count; i++)
        {
            spaces[i].IdProject = project.Id;
            SaveNewSpace(spaces[i]);

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                callback.Invoke(-1, "Erreur lors de la sauvegarde des espaces");
                yield break;
            }
        }

        project.IdSpace = spaces[0].Id;
        UpdateProject(project);
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la mise à jour du projet");
            yield break;
        }

        List<Hotspot> hotspots = GenerateHotspotsGalery(spaces);
        if (hotspots != null && hotspots.Count > 0)
        {
            SaveNewHotspots(hotspots, null, null);
        }
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la création des hotspots");
            yield break;
        }

        CurrentUser.CurrentProject = project;
        callback.Invoke(0, "Création projet succés");

        yield return null;
    }

    /// <summary>
    /// Builds a hotspot named Prev in idSpace, placed left of centre at x -1, with a fixed size and
    /// media id. Its one ON_CLICK GO_TO_SPACE action holds idSpaceToGo as a string.
    /// </summary>
    private Hotspot CreatePrevHotspot(int idSpace, int idSpaceToGo)
    {
        Hotspot prev = new Hotspot();
        prev.Name = "Prev";
        prev.SetPosition(new Vector3(-1f, -3f, 9.5f));
        prev.SetSize(new Vector2(100, 100));
        prev.IdSpace = idSpace;
        prev.IdMedia = 319;

        DataSql.Action action = new DataSql.Action();
        action.Event = eEventAction.ON_CLICK;
        action.Id = idSpaceToGo.ToString();
        action.Type = eActionHotspot.GO_TO_SPACE;
        prev.ListActions.Add(action);

        return prev;
    }

    /// <summary>
    /// Same as CreatePrevHotspot, but named Next, placed at x 1, and using a different fixed media
    /// id.
    /// </summary>
    private Hotspot CreateNextHotspot(int idSpace, int idSpaceToGo)
    {
        Hotspot next = new Hotspot();
        next.Name = "Next";
        next.SetPosition(new Vector3(1f, -3f, 9.5f));
        next.SetSize(new Vector2(100, 100));
        next.IdSpace = idSpace;
        next.IdMedia = 321;

        DataSql.Action action = new DataSql.Action();
        action.Event = eEventAction.ON_CLICK;
        action.Id = idSpaceToGo.ToString();
        action.Type = eActionHotspot.GO_TO_SPACE;
        next.ListActions.Add(action);

        return next;
    }

    /// <summary>
    /// Links consecutive spaces. Every space except the last gets a Next to the following space,
    /// and every space except the first gets a Prev to the preceding one. For spaces A, B and C
    /// this gives A Next to B, B Next to C, B Prev to A on layer 1, and C Prev to B on layer 0.
    /// That is four hotspots, 2 × (n − 1) in general, and none for a single space.
    /// </summary>
    private List<Hotspot> GenerateHotspotsGalery(List<Space> spaces)
    {
        List<Hotspot> hotspots = new List<Hotspot>();

        for (int i = 0; i < spaces.Count; i++)
        {
            int layer = 0;
            if (i != spaces.Count - 1)
            {
                Hotspot next = CreateNextHotspot(spaces[i].Id, spaces[i + 1].Id);
                hotspots.Add(next);
                // layer counts the hotspots already placed in this space, so a Prev that shares
                // its space with a Next goes on layer 1.
                layer++;
            }
            if (i != 0)
            {
                Hotspot prev = CreatePrevHotspot(spaces[i].Id, spaces[i - 1].Id);
                prev.Layer = layer;
                hotspots.Add(prev);
            }
        }

        return hotspots;
    }

    //------------ Create Project --------------------------
    public void CreateProject(Project project, UnityAction<int, string> callback)
    {
        // Inserts the project on its own. Unlike the other sequences, it sends the request at once
        // without waiting for IsIdle.
        StartCoroutine(CreateProject_coroutine(project, callback));
    }

    private IEnumerator CreateProject_coroutine(Project project, UnityAction<int, string> callback)
    {
        SaveNewProject(project);

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la sauvegarde du projet");
            yield break;
        }

        // Reports the id of the last project in CurrentUser.Projects, which is where
        // UpdateProjects appends a newly inserted project.
        callback.Invoke(CurrentUser.Projects.Last().Id, "Création projet succés");
        yield return null;
    }

    //------------ Clear Project ---------------------------
    public void ClearProject(int idProject, UnityAction<int, string> callback)
    {
        // Deletes every space row of the project with one DELETE request. Spaces and Hotspots in
        // memory are left as they are.
        StartCoroutine(ClearProject_coroutine(idProject, callback));
    }

    private IEnumerator ClearProject_coroutine(int idProject, UnityAction<int, string> callback)
    {
        Request request = new Request();
        List<Request> requests = new List<Request>();

        request.FctParameter = MySqlData.eFctParameters.DELETE;
        request.Tables = new List<string>() { "space" };
        // The integer id is appended to the condition, so idProject 42 gives space.id_Project =
        // 42.
        request.Condition = "space.id_Project = " + idProject;

        requests.Add(request);

        mError = false;
        CurrentStatus = eStatusData.CLEAR_PROJECT;
        if (!DbManager.ExecMultiRequest(requests, ClearProject_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            callback.Invoke(-1, "Erreur lors de la sauvegarde du projet");
            yield break;
        }

        CurrentStatus = eStatusData.IS_DONE;
        // On success the callback receives the project id rather than 0.
        callback.Invoke(idProject, "Projet nettoyé");
    }

    //------------ Save Project and Space-----------------
    public void SaveNewProject(Project project, Space space, Media media, UnityAction<int, string> callback)
    {
        // Creates a project with one space, both using media.Id as their media, then points the
        // project at that space. Callers get 0 on success and -1 at the first failing step.
        Spaces.Clear();
        Hotspots.Clear();
        StartCoroutine(SaveNewProject_coroutine(project, space, media, callback));
    }

    private IEnumerator SaveNewProject_coroutine(Project project, Space space, Media media, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        project.IdMedia = media.Id;
        SaveNewProject(project);
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT]");
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la sauvegarde du projet");
            yield break;
        }

        // project.Id is available here because the insert callback wrote the new id onto this
        // object.
        space.IdMedia = media.Id;
        space.IdProject = project.Id;
        SaveNewSpace(space);
        PopupCanvas.Get.ShowWaiting("[SAVE_SPACE]");

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la sauvegarde de l'espace");
            yield break;
        }

        project.IdSpace = space.Id;
        UpdateProject(project);
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la mise à jour du projet");
            yield break;
        }

        CurrentUser.CurrentProject = project;
        callback.Invoke(0, "Création projet succés");
        yield return null;
    }

    //------------ Dupplicate Project ---------------------------
    public void DupplicateProject(int idProject, UnityAction<int, string> callback)
    {
        // Copies a project with its spaces and hotspots under new ids, then rewrites hotspot
        // actions that point at copied spaces or hotspots. The callback receives the new project
        // id, or -1 on failure.
        StartCoroutine(DupplicateProject_coroutine(idProject, callback));
    }

    private IEnumerator DupplicateProject_coroutine(int idProject, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        //Get project
        mError = false;
        CurrentStatus = eStatusData.DUPPLICATE_PROJECT;
        // A new Project built from the listed one. The code below changes its id, owner, name and
        // publish fields.
        Project project = new Project(GetProject(idProject));
        List<Space> spaces = new List<Space>();
        List<Hotspot> hotspots = new List<Hotspot>();
        // spacesId and hotspotsId map each original id to the id its copy received. For example,
        // space 10 saved again as 25 gives spacesId[10] = 25.
        Dictionary<int, int> spacesId = new Dictionary<int, int>();
        Dictionary<int, int> hotspotsId = new Dictionary<int, int>();
        List<Hotspot> hotspotsToUpdate = new List<Hotspot>();
        List<Request> requests = new List<Request>();

        //Load project
        yield return LoadProject_coroutine(idProject, null);

        //Naming
        project.SetIdProject(-1);
        // A project with IdUser 0 is taken over by the current user and keeps its name. Any other
        // project keeps its owner and gets a _copy suffix.
        if (project.IdUser == 0)
        {
            project.IdUser = CurrentUser.Data.Id;
        }
        else
        {
            project.Name += "_copy";
        }
        // The copy starts unpublished, not private, and with an empty access key.
        project.IsPublish = false;
        project.Private = false;
        project.KeyAccess = "";

        //Dupplicate
        SaveNewProject(project);
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT]");
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la dupplication du projet");
            yield break;
        }

        //Set Spaces
        foreach (KeyValuePair<int, Space> kvp in Spaces)
        {
            // The project's start space is placed first; the others follow in the dictionary's
            // enumeration order.
            if (kvp.Key == project.IdSpace)
                spaces.Insert(0, kvp.Value);
            else
                spaces.Add(kvp.Value);
        }

        //Set Hotspots
        foreach (KeyValuePair<int, Hotspot> kvp in Hotspots)
        {
            hotspots.Add(kvp.Value);
        }

        //Save Spaces in db and moddify hotspot
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT_SPACES]");
        for (int i = 0; i < spaces.Count; i++)
        {
            int oldIdSpace = spaces[i].Id;
            // An id of -1 makes SaveNewSpace insert a new row, and lets UpdateSpaceDictionary
            // write the new id onto this same object, which is then read back for spacesId.
            spaces[i].SetIdSpace(-1);
            spaces[i].IdProject = project.Id;
            SaveNewSpace(spaces[i]);

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                callback.Invoke(-1, "Erreur lors de la copie de l'espace");
                yield break;
            }

            spacesId.Add(oldIdSpace, spaces[i].Id);
        }

        //Save Hotspot in db and moddify hotspot
        PopupCanvas.Get.ShowWaiting("[SAVE_PROJECT_HOTSPOTS]");
        for (int i = 0; i < hotspots.Count; i++)
        {
            int oldIdHotspot = hotspots[i].Id;
            hotspots[i].SetIdHotspot(-1);
            // Moves the hotspot to its copied space. The lookup throws KeyNotFoundException if the
            // hotspot's space was not among the loaded spaces.
            hotspots[i].IdSpace = spacesId[hotspots[i].IdSpace];
            SaveNewHotspot(hotspots[i]);

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                callback.Invoke(-1, "Erreur lors de la copie du hotspot");
                yield break;
            }

            hotspotsId.Add(oldIdHotspot, hotspots[i].Id);
        }

        //Modify GOTO actions
        foreach (Hotspot hotspot in hotspots)
        {
            // Only ids found in the maps are rewritten, so actions that point outside the copied
            // project keep their ids. A hotspot is added to hotspotsToUpdate once for each action
            // rewritten.
            foreach (DataSql.Action item in hotspot.ListActions.List)
            {
                switch (item.Type)
                {
                    case eActionHotspot.GO_TO_SPACE:
                        if (spacesId.ContainsKey(item.getId))
                        {
                            item.Id = spacesId[item.getId].ToString();
                            hotspotsToUpdate.Add(hotspot);
                        }
                        break;
                    case eActionHotspot.SHOW_HOTSPOT:
                    case eActionHotspot.HIDE_HOTSPOT:
                    case eActionHotspot.SHOW_HIDE_HOTSPOT:
                        if (hotspotsId.ContainsKey(item.getId))
                        {
                            item.Id = hotspotsId[item.getId].ToString();
                            hotspotsToUpdate.Add(hotspot);
                        }
                        break;
                }
            }
        }

        //Generate Request
        foreach (Hotspot hotspot in hotspotsToUpdate)
        {
            Request request = GenerateUpdateHotspot(hotspot);
            if (request != null)
            {
                requests.Add(request);
            }
        }

        //Save in db
        mError = false;
        CurrentStatus = eStatusData.SAVE_ALL_HOTSPOT;
        // Sends all the hotspot updates as one batch. GenerateUpdateHotspot also stamps
        // LastChanged on each hotspot.
        if (!DbManager.ExecMultiRequest(requests, DupplicateAllHotspot_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la mise à jour des id d'hotspot");
            yield break;
        }

        // Remaps the copy's start space. This throws if the original start space was not among the
        // loaded spaces.
        project.IdSpace = spacesId[project.IdSpace];
        UpdateProject(project);
        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback.Invoke(-1, "Erreur lors de la mise à jour du projet");
            yield break;
        }

        // After duplication no project is open, including the original loaded above.
        CurrentUser.CurrentProject = null;
        callback.Invoke(project.Id, "Dupplication du projet succés");
        yield return null;
    }

    //------------ Spaces -------------

    public void SaveNewSpaces(List<Space> spaces, UnityAction<int, string> callback)
    {
        // Inserts spaces one at a time, waiting for each callback. It stops at the first failure
        // and reports -1, or reports 1 when all spaces are saved. A null callback is allowed.
        StartCoroutine(SaveNewSpaces_coroutine(spaces, callback));
    }

    private IEnumerator SaveNewSpaces_coroutine(List<Space> spaces, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        for (int i = 0; i < spaces.Count; i++)
        {
            SaveNewSpace(spaces[i]);

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
                callback?.Invoke(-1, "Erreur lors de la création de l'espace");
                yield break;
            }
        }

        if (callback != null)
        {
            callback.Invoke(1, "Création de plusieur espaces validés");
            yield return null;
        }
    }

    //------------- Hotspot ------------

    public void SaveNewHotspots(List<Hotspot> hotspots, List<Space> spaces, UnityAction<int, string> callback)
    {
        // Inserts all the hotspots in one multi-row INSERT. When spaces are given, it then reloads
        // those spaces' hotspots into Hotspots so they carry their database ids.
        StartCoroutine(SaveNewHotspots_coroutine(hotspots, spaces, callback));
    }

    private IEnumerator SaveNewHotspots_coroutine(List<Hotspot> hotspots, List<Space> spaces, UnityAction<int, string> callback)
    {
        yield return new WaitUntil(() => IsIdle());

        List<Request> requests = new List<Request>();

        // GenerateSaveHotspot returns null for an empty list, which leaves requests empty.
        Request request = GenerateSaveHotspot(hotspots);
        if (request != null)
            requests.Add(request);

        CurrentStatus = eStatusData.SAVE_ALL_HOTSPOT;
        if (!DbManager.ExecMultiRequest(requests, SaveNewHotspots_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            callback?.Invoke(-1, "Erreur lors de la création de plusieurs hotspots");
            yield break;
        }

        // The reload merges into Hotspots without clearing it, so entries of other spaces remain.
        if (spaces != null && spaces.Count > 0)
        {
            requests = new List<Request>();
            foreach (Space space in spaces)
            {
                requests.Add(Hotspot.GetSelectRequest(space.Id));
            }

            mError = false;
            CurrentStatus = eStatusData.GET_HOTSPOT;
            if (!DbManager.ExecMultiRequest(requests, GetHotspotsDataForProject_callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
            }

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                if (callback != null)
                    callback.Invoke(-1, "Erreur lors de la récupération des hotspots");
                yield break;
            }
        }

        if (callback != null)
        {
            callback.Invoke(1, "Création de plusieurs hotspots validés");
        }
        yield return null;
    }

    //------------ Update Project -------------------

    public void UpdateProject(Project projectToUpdate)
    {
        mError = false;
        CurrentStatus = eStatusData.UPDATE_PROJECT;

        // Stamps the app version before the update. UpdateProjects then puts this object in place
        // of the list entry with the same id.
        projectToUpdate.Version = MainManager.Get.Version;

        mProjectTmp = projectToUpdate;
        if (!DbManager.UpdateProject(projectToUpdate, UpdateData_Callback))
        {
            mProjectTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //------------ Update Space -------------------

    public void UpdateSpace(Space spaceToUpdate)
    {
        // UpdateSpaceDictionary replaces the entry with the same id. A space that is not in Spaces
        // is not added.
        mError = false;
        CurrentStatus = eStatusData.UPDATE_SPACE;
        mSpaceTmp = spaceToUpdate;
        if (!DbManager.UpdateSpace(spaceToUpdate, UpdateData_Callback))
        {
            mSpaceTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //------------ Update Media -------------------

    public void UpdateMedias(List<Media> medias)
    {
        // A null or empty list completes at once with IS_DONE, without sending a request.
        if (medias == null || medias.Count == 0)
        {
            CurrentStatus = eStatusData.IS_DONE;
            return;
        }

        List<Request> requests = new List<Request>();
        Request request = new Request();

        foreach (Media media in medias)
        {
            // GenerateUpdateMedia builds a request for every media, covering all columns from
            // Media.GetColumns(true).
            request = GenerateUpdateMedia(media);
            if (request != null)
            {
                requests.Add(request);
            }            
        }

        mError = false;
        CurrentStatus = eStatusData.UPDATE_MEDIA;
        // UpdateCategoryMedias_callback only sets the status; this path does not touch the Medias
        // dictionary.
        if (!DbManager.ExecMultiRequest(requests, UpdateCategoryMedias_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        // Only an immediate send failure can set mError at this point. The callback's result is
        // seen later by whoever waits on the status.
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            return;
        }
    }

    public void UpdateMedia(Media mediaToUpdate)
    {
        mError = false;
        CurrentStatus = eStatusData.UPDATE_MEDIA;
        mMediaTmp = mediaToUpdate;
        if (!DbManager.UpdateMedia(mediaToUpdate, UpdateData_Callback))
        {
            mMediaTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void UpdateCategory(Category categoryToUpdate)
    {
        mError = false;
        CurrentStatus = eStatusData.UPDATE_CATEGORY;
        // On success UpdateCategory(int) puts this object in place of the list entry with the same
        // id.
        mCategoryTmp = categoryToUpdate;
        if (!DbManager.UpdateCategory(categoryToUpdate, UpdateData_Callback))
        {
            mCategoryTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //------------ Delete Space -------------------
    public void DeleteSpace(int idSpaceToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_SPACE;

        // TryGetValue both checks that the space is loaded and stores it in mSpaceTmp for the
        // callback. On a miss the step fails without sending a request.
        if (!Spaces.TryGetValue(idSpaceToDelete, out mSpaceTmp))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            return;
        }

        if (!DbManager.DeleteSpace(idSpaceToDelete, DeleteData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void DeleteCategory(int idCategoryToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_CATEGORY;

        // GetCategory may return null. The row is then still deleted, but UpdateCategory only logs
        // a warning and leaves the list as it is.
        mCategoryTmp = GetCategory(idCategoryToDelete);

        if (!DbManager.DeleteCategory(idCategoryToDelete, DeleteData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //-------------- Delete Media ------------------
    public void DeleteMedia(int idMediaToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_MEDIA;

        // The media must be in Medias. TryGetValue also hands it to the callback, which clears
        // references to it in spaces and hotspots.
        if (!Medias.TryGetValue(idMediaToDelete, out mMediaTmp))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            return;
        }

        if (!DbManager.DeleteMedia(idMediaToDelete, DeleteData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    /// <summary>
    /// Deletes a batch of medias in one multi-request; GenerateDeleteMedia skips medias with Id
    /// below 1. On success DeleteMedias_callback removes each listed media from Medias. Unlike
    /// DeleteMedia, it does not clear references to them in spaces or hotspots.
    /// </summary>
    public void DeleteMedias(List<Media> medias)
    {
        if (medias == null || medias.Count == 0)
        {
            CurrentStatus = eStatusData.IS_DONE;
            return;
        }

        mMediaToDeleteTmp = medias;

        List<Request> requests = new List<Request>();
        Request request = new Request();

        foreach (Media media in medias)
        {
            request = GenerateDeleteMedia(media);
            if (request != null)
            {
                requests.Add(request);
            }            
        }

        mError = false;
        CurrentStatus = eStatusData.DELETE_MEDIAS;
        if (!DbManager.ExecMultiRequest(requests, DeleteMedias_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            return;
        }
    }

    /// <summary>
    /// Unlike the id overload, the media does not need to be in Medias; the callback removes it
    /// only if it is present.
    /// </summary>
    public void DeleteMedia(Media MediaToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_MEDIA;

        mMediaTmp = MediaToDelete;
        if (!DbManager.DeleteMedia(MediaToDelete.Id, DeleteData_Callback))
        {
            mMediaTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void DeleteProject(int idProjectToDelete, UnityAction callback)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_PROJECT;
        mProjectTmp = GetProject(idProjectToDelete);
        // Stored for DeleteProjectData_Callback, which runs it after removing the project locally.
        mCallback = callback;

        if (!DbManager.DeleteProject(idProjectToDelete, DeleteProjectData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //------------ Delete Hotspot -------------------

    public void DeleteHotspot(int idHotspotToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_HOTSPOT;

        // The hotspot must be loaded. On a miss the step fails without sending a request.
        if (!Hotspots.TryGetValue(idHotspotToDelete, out mHotspotTmp))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            return;
        }

        if (!DbManager.DeleteHotspot(idHotspotToDelete, DeleteData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void DeleteHotspot(Hotspot HotspotToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_HOTSPOT;

        // Unlike the id overload, this sends the request even for a hotspot that is not in
        // Hotspots.
        mHotspotTmp = HotspotToDelete;
        if (!DbManager.DeleteHotspot(HotspotToDelete.Id, DeleteData_Callback))
        {
            mHotspotTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void DeleteQuizz(Quizz quizzToDelete)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_QUIZZ;

        // The callback removes the quiz from Quizzs; its responses stay in QuizzResponses.
        mQuizzTmp = quizzToDelete;
        if (!DbManager.DeleteQuizz(quizzToDelete.Id, DeleteData_Callback))
        {
            mQuizzTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    public void DeleteQuizzResponses(List<QuizzResponse> quizzResponses)
    {
        mError = false;
        CurrentStatus = eStatusData.DELETE_QUIZZ_RESPONSES;

        // Deletes by the quiz id of the first entry, so every response of that quiz is deleted on
        // the server, while the callback removes only the listed responses locally. The list must
        // not be empty.
        mQuizzResponsesTmp = quizzResponses;
        if (!DbManager.DeleteQuizzResponseWithIdQuizz(quizzResponses[0].IdQuizz, DeleteData_Callback))
        {
            mQuizzResponsesTmp = null;
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }
    }

    //------------ Save Hotspot ---------------------

    public void SaveAllHotspot(List<Hotspot> hotspots, List<Hotspot> hotspotsToDelete, int idSpace)
    {
        // Saves one space's hotspot edits in a single batch. Hotspots with Id above 0 become
        // UPDATE requests, the rest form one multi-row INSERT, and each hotspot in
        // hotspotsToDelete with Id of 1 or more becomes a DELETE. On success
        // SaveAllHotspot_Callback reloads that space's hotspots.
        List<Request> requests = new List<Request>();
        Request request;
        List<Hotspot> hotspotsToAdd = new List<Hotspot>();
        List<Hotspot> hotspotsToUpdate = new List<Hotspot>();
        mCurrentIdSpace = idSpace;

        foreach (Hotspot hotspot in hotspots)
        {
            // Any Id of 0 or less counts as a new hotspot.
            if (hotspot.Id > 0)
            {
                hotspotsToUpdate.Add(hotspot);
            }
            else
            {
                hotspotsToAdd.Add(hotspot);
            }
        }

        foreach(Hotspot hotspot in hotspotsToUpdate)
        {
            request = GenerateUpdateHotspot(hotspot);
            if (request != null)
                requests.Add(request);
        }

        request = GenerateSaveHotspot(hotspotsToAdd);
        if (request != null)
            requests.Add(request);

        foreach (Hotspot hotspot in hotspotsToDelete)
        {
            request = GenerateDeleteHotspot(hotspot);
            if (request != null)
                requests.Add(request);
        }

        mError = false;
        CurrentStatus = eStatusData.SAVE_ALL_HOTSPOT;

        if (!DbManager.ExecMultiRequest(requests, SaveAllHotspot_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            return;
        }

        // NEXT_STEP is set as soon as the batch is handed off. The callback sets the status again
        // when the answer arrives.
        CurrentStatus = eStatusData.NEXT_STEP;
    }

    /// <summary>
    /// Builds an UPDATE on the hotspot table for the columns from Hotspot.GetColumns(false), keyed
    /// on the hotspot id. It stamps LastChanged on the object before reading its values, so the
    /// caller's hotspot changes too.
    /// </summary>
    private Request GenerateUpdateHotspot(Hotspot hotspot)
    {
        Request request = new Request();
        request.FctParameter = MySqlData.eFctParameters.UPDATE;
        request.Tables = new List<string>() { "hotspot" };
        request.Columns = Hotspot.GetColumns(false);
        hotspot.LastChanged = System.DateTime.Now;
        request.Values = hotspot.GetValues(false);
        request.Condition = "hotspot.id = " + hotspot.Id;

        return request;
    }
    /// <summary>
    /// Returns null for a null or empty list. Otherwise all hotspots share one column list and
    /// their values are appended in order, so two hotspots with five columns each give ten values
    /// in a single INSERT request.
    /// </summary>
    private Request GenerateSaveHotspot(List<Hotspot> hotspots)
    {
        if (hotspots == null || hotspots.Count < 1)
        {
            return null;
        }

        Request request = new Request();
        request.FctParameter = MySqlData.eFctParameters.INSERT;
        request.Tables = new List<string>() { "hotspot" };
        request.Columns = Hotspot.GetColumns(false);
        List<string> values = new List<string>();

        foreach (Hotspot hotspot in hotspots)
        {
            hotspot.LastChanged = System.DateTime.Now;
            values.AddRange(hotspot.GetValues(false));
        }

        request.Values = values;

        return request;
    }
    /// <summary>
    /// Returns null for a hotspot with Id below 1, since it has no row to delete.
    /// </summary>
    private Request GenerateDeleteHotspot(Hotspot hotspot)
    {
        if (hotspot.Id < 1)
        {
            return null;
        }

        Request request = new Request();
        request.FctParameter = MySqlData.eFctParameters.DELETE;
        request.Tables = new List<string>() { "hotspot" };
        request.Condition = "hotspot.id = " + hotspot.Id;

        return request;
    }

    /// <summary>
    /// Uses GetColumns(true) and GetValues(true), while the hotspot requests pass false.
    /// </summary>
    private Request GenerateUpdateMedia(Media media)
    {
        Request request = new Request();
        request.FctParameter = MySqlData.eFctParameters.UPDATE;
        request.Tables = new List<string>() { "media" };
        request.Columns = Media.GetColumns(true);
        request.Values = media.GetValues(true);
        request.Condition = "media.id = " + media.Id;

        return request;
    }

    /// <summary>
    /// Returns null for a media with Id below 1, so DeleteMedias sends nothing for it.
    /// </summary>
    private Request GenerateDeleteMedia(Media media)
    {
        if (media.Id < 1)
        {
            return null;
        }

        Request request = new Request();
        request.FctParameter = MySqlData.eFctParameters.DELETE;
        request.Tables = new List<string>() { "media" };
        request.Condition = "media.id = " + media.Id;

        return request;
    }

    //------------- Manage State/Error -------------
    public bool IsStepCompleted()
    {
        // True after a step reaches NEXT_STEP or IS_DONE, and whenever mError is set. Waiters
        // therefore also wake on failure and must check mError themselves. NOT_START and
        // REFRESH_IS_DONE do not count.
        if (mCurrentStatus == eStatusData.NEXT_STEP
            || mCurrentStatus == eStatusData.IS_DONE || mError)
        {
            return true;
        }

        return false;
    }

    public bool IsRefreshCompleted()
    {
        return mRefreshCompleted;
    }

    /// <summary>
    /// No refresh runs and no step waits for its answer: the status rests where the last step or
    /// refresh left it.
    /// </summary>
    public bool IsIdle()
    {
        // REFRESH_IS_DONE is accepted so the manager counts as idle right after a refresh, even
        // though IsStepCompleted rejects it.
        return mRefreshCompleted && (IsStepCompleted() || mCurrentStatus == eStatusData.REFRESH_IS_DONE);
    }

    /// <summary>
    /// Sets mError as a side effect and returns the formatted code. Callers assign the result to
    /// mErrorCode before setting ERROR, so the status event carries it.
    /// </summary>
    private string SetError(eStatusData step)
    {
        mError = true;
        return string.Format(ERROR_HEADER, step);
    }

    //----------- DataSql Update dictionary ----------
    private void SaveListSpaceToDico(List<Space> spaces)
    {
        // Spaces with Id 0 or less are not added. For a null or empty list the method returns
        // before raising OnChangeSpacesDictionary, so listeners are not told that the dictionary
        // was emptied.
        Spaces.Clear();
        if (spaces == null || spaces.Count <= 0)
        {
            return;
        }

        foreach (Space current in spaces)
        {
            if (current.Id > 0)
                Spaces.Add(current.Id, current);
        }

        if (OnChangeSpacesDictionary != null)
        {
            OnChangeSpacesDictionary.Invoke();
        }
    }

    private void SaveListMediaToDico(List<Media> medias)
    {
        Medias.Clear();
        if (medias == null || medias.Count <= 0)
        {
            return;
        }

        // Dictionary.Add throws ArgumentException if two fetched medias share an id.
        foreach (Media current in medias)
        {
            Medias.Add(current.Id, current);
        }

        if (OnChangeMediasDictionary != null)
        {
            OnChangeMediasDictionary.Invoke();
        }
    }

    private void SaveListMediaTypeToDico(List<MediaType> mediaTypes)
    {
        MediaTypes.Clear();
        if (mediaTypes == null || mediaTypes.Count <= 0)
        {
            return;
        }

        foreach (MediaType current in mediaTypes)
        {
            MediaTypes.Add(current.Id, current);
        }

        if (OnChangeMediaTypesDictionary != null)
        {
            OnChangeMediaTypesDictionary.Invoke();
        }
    }

    /// <summary>
    /// With clear set to false, entries are merged: existing ids are replaced, new ids are added,
    /// and all other entries are kept. This is how hotspots from several spaces, or from one
    /// reloaded space, accumulate.
    /// </summary>
    private void SaveListHotspotToDico(List<Hotspot> hotspots, bool clear = true)
    {
        if (clear)
            Hotspots.Clear();

        if (hotspots == null || hotspots.Count <= 0)
        {
            return;
        }

        foreach (Hotspot current in hotspots)
        {
            if (Hotspots.ContainsKey(current.Id))
            {
                Hotspots[current.Id] = current;
            }
            else
            {
                Hotspots.Add(current.Id, current);
            }
        }

        if (OnChangeHotspotsDictionary != null)
        {
            OnChangeHotspotsDictionary.Invoke();
        }
    }

    private void SaveListQuizzToDico(List<Quizz> quizzs)
    {
        Quizzs.Clear();
        if (quizzs == null || quizzs.Count <= 0)
        {
            return;
        }

        foreach (Quizz current in quizzs)
        {
            Quizzs.Add(current.Id, current);
        }

        if (OnChangeQuizzsDictionary != null)
        {
            OnChangeQuizzsDictionary.Invoke();
        }
    }

    private void SaveListQuizzResponseToDico(List<QuizzResponse> quizzResponses)
    {
        QuizzResponses.Clear();
        if (quizzResponses == null || quizzResponses.Count <= 0)
        {
            return;
        }

        foreach (QuizzResponse current in quizzResponses)
        {
            QuizzResponses.Add(current.Id, current);
        }

        if (OnChangeQuizzResponsesDictionary != null)
        {
            OnChangeQuizzResponsesDictionary.Invoke();
        }
    }


    /// <summary>
    /// Clears and refills the existing list object, so references to CurrentUser.Projects stay
    /// valid here. SynchroProjectData, by contrast, assigns a new list.
    /// </summary>
    private void SaveListProjects(List<Project> projects)
    {
        CurrentUser.Projects.Clear();
        if (projects == null || projects.Count <= 0)
        {
            return;
        }

        foreach (Project current in projects)
        {
            CurrentUser.Projects.Add(current);
        }

        if (OnChangeProjects != null)
        {
            OnChangeProjects.Invoke();
        }
    }

    /// <summary>
    /// Clears and refills CurrentUser.Categories; the event is raised only for a non-empty list.
    /// </summary>
    private void SaveCategories(List<Category> categories)
    {
        CurrentUser.Categories.Clear();
        if (categories == null || categories.Count <= 0)
        {
            return;
        }

        foreach (Category current in categories)
        {
            CurrentUser.Categories.Add(current);
        }

        if (OnChangeCategories != null)
        {
            OnChangeCategories.Invoke();
        }
    }

    /// <summary>
    /// Only the first returned library is kept. When none is returned, CurrentUser.Library stays
    /// null.
    /// </summary>
    private void SaveLibrary(List<Library> libraries)
    {
        CurrentUser.Library = null;
        if (libraries == null || libraries.Count <= 0)
        {
            return;
        }

        CurrentUser.Library = libraries[0];
        if (OnChangeLibrary != null)
        {
            OnChangeLibrary.Invoke();
        }
    }

    //------------- Load Methods ------------
    private IEnumerator LoadAllData()
    {
        // The request order fixes the response order. SplitResponse reads projects at index 0,
        // library at 1, media types at 2, user states at 3 and categories at 4.
        List<Request> requests = new List<Request>();
        requests.Add(Project.GetDefaultSelectRequest());
        requests.Add(Library.GetDefaultSelectRequest());
        requests.Add(MediaType.GetDefaultSelectRequest());
        requests.Add(UserState.GetDefaultSelectRequest());
        requests.Add(Category.GetDefaultSelectRequest());

        mError = false;
        CurrentStatus = eStatusData.GET_ALL_DATA;
        if (!DbManager.ExecMultiRequest(requests, GetData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            yield break;
        }

        // Reached only on success. IsInit then lets Update schedule refreshes once
        // IsLoadingCompleted is set as well.
        CurrentStatus = eStatusData.IS_DONE;
        mLastRefreshTimer = Time.time;
        this.IsInit = true;
    }

    private IEnumerator LoadAllDataUploadManager()
    {
        // Three requests, read back by SplitResponseDataUploadManager at indices 0 to 2.
        List<Request> requests = new List<Request>();
        requests.Add(Project.GetDefaultSelectRequest());
        requests.Add(Library.GetDefaultSelectRequest());
        requests.Add(MediaType.GetDefaultSelectRequest());

        mError = false;
        CurrentStatus = eStatusData.GET_ALL_DATA;
        if (!DbManager.ExecMultiRequest(requests, GetDataUploadManager_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            yield break;
        }

        CurrentStatus = eStatusData.IS_DONE;
        mLastRefreshTimer = Time.time;
        this.IsInit = true;
    }

    private IEnumerator Authentification(string login, string pwd)
    {
        // Makes up to three posts in a row: the credentials to the authentication script, the user
        // id to RolesServer, then the role name to the role settings script. Each response handler
        // sets mError or a completed status, which the following WaitUntil picks up.
        mError = false;
        CurrentStatus = eStatusData.GET_USER;
        // PHP folder URL plus the authentication script name, both read from MySqlHandler.
        string url = MySqlHandler.Get.Data.GetUrlPhpFolder() + MySqlHandler.Get.Data.Authentification;

        WWWForm form = new WWWForm();

        form.AddField("Login", login);
        form.AddField("Pwd", pwd);

        // The using block disposes of the request after its response has been handled.
        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            CheckAuthentificationResponse(www);
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());

        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            yield break;
        }

        //--- Temporary non connexted mode ---

        if (CurrentUser.Data.Id == 0)
        {
            // A user row with id 0 gets the admin role from RolesManager, and the login ends with
            // IS_DONE without either role lookup.
            RolesManager.Get.LoadAdminRole();
            CurrentStatus = eStatusData.IS_DONE;
            yield break;
        }

        //--- Temporary non connexted mode ---

        url = RolesServer;
        // The same form is reused, so this post carries Login and Pwd as well as userId.
        form.AddField("userId", CurrentUser.Data.Id);
        string roleResponse = "";

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            roleResponse = CheckRoleResponse(www);
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());

        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            yield break;
        }

        url = MySqlHandler.Get.Data.GetUrlPhpFolder() + MySqlHandler.Get.Data.GetRole;

        // The role name from RolesServer is lowercased before it is sent. The form now holds
        // Login, Pwd, userId and role.
        form.AddField("role", roleResponse.ToLower());

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            GetRoleResponse(www);
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());

        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            yield break;
        }

        CurrentStatus = eStatusData.IS_DONE;

        yield break;
    }

    /// <summary>
    /// A network failure writes -3 into mErrorCode and an HTTP failure writes -1. Otherwise the
    /// body is split on ';', the first non-empty piece fills a User, and that User is passed on as
    /// a NO_ERROR result, which sets CurrentUser.Data and NEXT_STEP.
    /// </summary>
    private void CheckAuthentificationResponse(UnityWebRequest www)
    {
        string jsonData = www.downloadHandler.text;

        if (www.isNetworkError)
        {
            Debug.LogError(www.error);
            mError = true;
            mErrorCode = "-3";
        }
        else if (www.isHttpError)
        {
            Debug.LogError(jsonData);
            mError = true;
            mErrorCode = "-1";
        }
        else
        {
            List<string> data = SplitData(jsonData, ';');

            User user = new User();
            user.Fill(DbManager.SplitString(data[0]));
            GetUserData_Callback(user, DbManager.ErrorDB.NO_ERROR);
        }
    }

    /// <summary>
    /// Returns the trimmed body as the role name, and a body of exactly error sets code -4.
    /// NEXT_STEP is set in every case; a failure still stops the sequence, because mError also ends
    /// the wait and is checked right after.
    /// </summary>
    private string CheckRoleResponse(UnityWebRequest www)
    {
        string jsonData = www.downloadHandler.text;

        if (www.isNetworkError)
        {
            Debug.LogError(www.error);
            mError = true;
            mErrorCode = "-3";
        }
        else if (www.isHttpError)
        {
            Debug.LogError(jsonData);
            mError = true;
            mErrorCode = "-1";
        }
        else
        {
            jsonData = jsonData.Trim();
            if(jsonData == "error")
            {
                Debug.LogError("No role found");
                mError = true;
                mErrorCode = "-4";
            }
        }

        CurrentStatus = eStatusData.NEXT_STEP;
        return jsonData;
    }

    /// <summary>
    /// On success it passes the trimmed body to RolesManager.SetRole and sets NEXT_STEP. A failure
    /// sets mError with -3, -1 or -5 and returns early, which is enough for IsStepCompleted.
    /// </summary>
    private void GetRoleResponse(UnityWebRequest www)
    {
        string jsonData = www.downloadHandler.text;

        if (www.isNetworkError)
        {
            Debug.LogError(www.error);
            mError = true;
            mErrorCode = "-3";
            return;
        }
        else if (www.isHttpError)
        {
            Debug.LogError(jsonData);
            mError = true;
            mErrorCode = "-1";
            return;
        }
        else
        {
            jsonData = jsonData.Trim();
            if (jsonData == "error")
            {
                Debug.LogError("no settings for the role");
                mError = true;
                mErrorCode = "-5";
                return;
            }
        }

        RolesManager.Get.SetRole(jsonData);

        CurrentStatus = eStatusData.NEXT_STEP;
    }

    private IEnumerator LoadHotspot()
    {
        // Refetches the hotspots of mCurrentIdSpace after SaveAllHotspot. It waits until idle,
        // drops that space's entries from Hotspots, then merges the fresh rows so newly inserted
        // hotspots appear with their database ids.
        yield return new WaitUntil(() => IsIdle());

        mError = false;
        CurrentStatus = eStatusData.GET_HOTSPOT;
        ClearHotspotInSpace(mCurrentIdSpace);
        if (!DbManager.GetHotspots(mCurrentIdSpace, GetHotspotsData_callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            yield break;
        }

        CurrentStatus = eStatusData.IS_DONE;
    }

    //------------ CallBack Methods ---------
    private void GetUserData_Callback(User data, DbManager.ErrorDB error)
    {
        // NO_RESULT moves on without setting CurrentUser.Data. SQL and instantiation errors write
        // [INTERN_ERROR]. Any other value falls to default and changes nothing.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                this.CurrentUser.Data = data;
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void GetSpacesData_callback(List<Space> datas, DbManager.ErrorDB error)
    {
        // Both NO_RESULT and NO_ERROR replace Spaces, so an empty answer leaves Spaces empty.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                SaveListSpaceToDico(datas);
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                SaveListSpaceToDico(datas);
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void GetHotspotsDataForProject_callback(List<Response> hotspots, DbManager.ErrorDB error)
    {
        // Used by LoadProject and SaveNewHotspots. This path merges whatever SplitHotspotsData
        // left in mHotspotsData without checking its result; the refresh variant checks it.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                SplitHotspotsData(hotspots);
                SaveListHotspotToDico(mHotspotsData, false);
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void GetHotspotsData_callback(List<Hotspot> datas, DbManager.ErrorDB error)
    {
        // Merges one space's hotspots for LoadHotspot, which has already removed that space's old
        // entries.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                SaveListHotspotToDico(datas, false);
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                SaveListHotspotToDico(datas, false);
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void GetDataUploadManager_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // NO_RESULT advances without storing anything. NO_ERROR needs
        // SplitResponseDataUploadManager to accept every response, and a false result becomes
        // [INTERN_ERROR].
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                if (!SplitResponseDataUploadManager(datas))
                {
                    mErrorCode = "[INTERN_ERROR]";
                    mError = true;
                    CurrentStatus = eStatusData.ERROR;
                    break;
                }
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void GetData_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // NO_RESULT advances without storing anything. NO_ERROR needs SplitResponse to accept all
        // five responses, and a false result becomes [INTERN_ERROR].
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                if (!SplitResponse(datas))
                {
                    mErrorCode = "[INTERN_ERROR]";
                    mError = true;
                    CurrentStatus = eStatusData.ERROR;
                    break;
                }
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveAllHotspot_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // NO_RESULT counts as success, but the space's hotspots are not reloaded.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            // NEXT_STEP is set before LoadHotspot starts. LoadHotspot waits until no refresh or
            // other step is under way and then refetches the hotspots of mCurrentIdSpace, so the
            // dictionary gets the ids the server assigned.
            case DbManager.ErrorDB.NO_ERROR:
                CurrentStatus = eStatusData.NEXT_STEP;
                StartCoroutine(LoadHotspot());
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void DeleteMedias_callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // Removes from Medias each media sent to DeleteMedias; ids that are already gone are
        // ignored.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                foreach (Media mediaToDelete in mMediaToDeleteTmp)
                {
                    if (Medias.ContainsKey(mediaToDelete.Id))
                    {
                        Medias.Remove(mediaToDelete.Id);
                    }
                }
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void ClearProject_callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // Sets only the status; local spaces and hotspots are left unchanged.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void DupplicateAllHotspot_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // Sets only the status. The hotspot objects edited by DupplicateProject_coroutine are the
        // same instances held in Hotspots.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveNewHotspots_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void LoadMedias_callback(List<Media> datas, DbManager.ErrorDB error)
    {
        // Replaces Medias and finishes with IS_DONE. An empty answer empties Medias.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                SaveListMediaToDico(datas);
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveData_Callback(string lastId, DbManager.ErrorDB error)
    {
        // An insert reports success as NO_RESULT, with the new row id as a string. A parsable id
        // goes to UpdateDictionary, which uses mCurrentStatus to pick the entity. An unparsable id
        // skips the dictionary update but still ends with IS_DONE.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                int intId = -1;
                if (int.TryParse(lastId, out intId))
                {
                    UpdateDictionary(intId);
                }
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveDataAndNext_Callback(string lastId, DbManager.ErrorDB error)
    {
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                int intId = -1;
                if (int.TryParse(lastId, out intId))
                {
                    UpdateDictionary(intId);
                }
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveDataAndDone_Callback(DbManager.ErrorDB error)
    {
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void SaveDataAndNext_Callback(DbManager.ErrorDB error)
    {
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void DeleteProjectData_Callback(DbManager.ErrorDB error)
    {
        // Closes the project if it was the open one, removes the instance DeleteProject found
        // through GetProject from CurrentUser.Projects, sets IS_DONE, then runs and clears
        // mCallback.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                if (CurrentUser.CurrentProject != null && CurrentUser.CurrentProject.Id == mProjectTmp.Id)
                    CurrentUser.CurrentProject = null;

                CurrentUser.Projects.Remove(mProjectTmp);
                CurrentStatus = eStatusData.IS_DONE;
                if (mCallback != null)
                    mCallback.Invoke();
                mCallback = null;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void DeleteData_Callback(DbManager.ErrorDB error)
    {
        // A delete reports success as NO_RESULT. UpdateDictionary gets the default lastId of -1,
        // which the delete branches ignore. DELETE_QUIZZ_RESPONSE ends with NEXT_STEP; every other
        // delete ends with IS_DONE.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                UpdateDictionary();
                if (mCurrentStatus == eStatusData.DELETE_QUIZZ_RESPONSE)
                {
                    CurrentStatus = eStatusData.NEXT_STEP;
                }
                else
                {
                    CurrentStatus = eStatusData.IS_DONE;
                }
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void UpdateData_Callback(DbManager.ErrorDB error)
    {
        // An update reports success as NO_RESULT. UpdateDictionary gets -1, and its update
        // branches replace entries by their existing id. UPDATE_QUIZZ and UPDATE_QUIZZ_RESPONSE
        // end with NEXT_STEP; all others end with IS_DONE.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                UpdateDictionary();
                if (mCurrentStatus == eStatusData.UPDATE_QUIZZ || mCurrentStatus == eStatusData.UPDATE_QUIZZ_RESPONSE)
                {
                    CurrentStatus = eStatusData.NEXT_STEP;
                } else
                {
                    CurrentStatus = eStatusData.IS_DONE;
                }
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void UpdateCategoryMedias_callback(List<Response> response, DbManager.ErrorDB error)
    {
        // Sets only the status for the batched media updates.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
            case DbManager.ErrorDB.NO_ERROR:
                CurrentStatus = eStatusData.IS_DONE;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    //------------- Update Dictionary -------------------
    private void UpdateDictionary(int lastId = -1)
    {
        // Dispatches on mCurrentStatus, so the status set when the request started must still be
        // in place when the callback fires. A step started in between would send the result to the
        // wrong collection. lastId is the inserted row id for saves and -1 for updates and
        // deletes.
        switch (mCurrentStatus)
        {
            case eStatusData.SAVE_PROJECT:
            case eStatusData.DELETE_PROJECT:
            case eStatusData.UPDATE_PROJECT:
                UpdateProjects(lastId);
                break;
            case eStatusData.SAVE_SPACE:
            case eStatusData.DELETE_SPACE:
            case eStatusData.UPDATE_SPACE:
                UpdateSpaceDictionary(lastId);
                break;
            case eStatusData.SAVE_MEDIA:
            case eStatusData.DELETE_MEDIA:
            case eStatusData.UPDATE_MEDIA:
                UpdateMediaDictionary(lastId);
                break;
            case eStatusData.SAVE_MEDIA_TYPE:
            case eStatusData.DELETE_MEDIA_TYPE:
            case eStatusData.UPDATE_MEDIA_TYPE:
                UpdateMediaTypeDictionary(lastId);
                break;
            case eStatusData.SAVE_HOTSPOT:
            case eStatusData.DELETE_HOTSPOT:
            case eStatusData.UPDATE_HOTSPOT:
                UpdateHotspotDictionary(lastId);
                break;
            case eStatusData.SAVE_QUIZZ:
            case eStatusData.DELETE_QUIZZ:
            case eStatusData.UPDATE_QUIZZ:
                UpdateQuizzsDictionary(lastId);
                break;
            case eStatusData.SAVE_QUIZZ_RESPONSE:
            case eStatusData.DELETE_QUIZZ_RESPONSE:
            case eStatusData.DELETE_QUIZZ_RESPONSES:
            case eStatusData.UPDATE_QUIZZ_RESPONSE:
                UpdateQuizzResponsesDictionary(lastId);
                break;
            case eStatusData.SAVE_LIBRARY:
                // No temporary field is needed here, because CurrentUser.Library is the object
                // that was inserted.
                CurrentUser.Library.SetIdLibrary(lastId);
                break;
            case eStatusData.SAVE_CATEGORY:
            case eStatusData.DELETE_CATEGORY:
            case eStatusData.UPDATE_CATEGORY:
                UpdateCategory(lastId);
                break;
            case eStatusData.SAVE_USERSTATE:
            case eStatusData.DELETE_USERSTATE:
            case eStatusData.UPDATE_USERSTATE:
                UpdateUserState(lastId);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Deleting a space also removes its hotspots from Hotspots, and sets IdSpaceOnEnded to 0 in
    /// every space that pointed at it.
    /// </summary>
    private void UpdateSpaceDictionary(int lastId)
    {
        if (mSpaceTmp == null)
        {
            Debug.LogWarning("Update Space dictionary with Space = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_SPACE)
        {
            if (Spaces.ContainsKey(mSpaceTmp.Id))
            {
                Spaces.Remove(mSpaceTmp.Id);
                UpdateHotspotAfterDeleteSpace(mSpaceTmp.Id);
                UpdateSpaceAfterDeleteSpaceOnEnded(mSpaceTmp.Id);
                UpdateHotspotAfterDeleteSpaceGoTo(mSpaceTmp.Id);
            }
        }
        else
        {
            // An Id of -1 marks a space that was never saved. The returned id is written onto the
            // same object, which is how callers learn the new id.
            if (mSpaceTmp.Id == -1)
            {
                mSpaceTmp.SetIdSpace(lastId);
                Spaces.Add(lastId, mSpaceTmp);
            }
            else
            {
                // An update for a space that is not in Spaces is dropped.
                if (Spaces.ContainsKey(mSpaceTmp.Id))
                {
                    Spaces[mSpaceTmp.Id] = mSpaceTmp;
                }
            }
        }

        mSpaceTmp = null;
        if (OnChangeSpacesDictionary != null)
        {
            OnChangeSpacesDictionary.Invoke();
        }
    }

    /// <summary>
    /// A save appends the project after setting its new id. An update puts this object at the index
    /// of the matching id in CurrentUser.Projects.
    /// </summary>
    private void UpdateProjects(int lastId)
    {
        if (mProjectTmp == null)
        {
            Debug.LogWarning("Update Space dictionary with Project = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_PROJECT)
        {
            Debug.LogWarning("Not implemented");
            return;
        }
        else
        {
            if (mProjectTmp.Id == -1)
            {
                mProjectTmp.SetIdProject(lastId);
                CurrentUser.Projects.Add(mProjectTmp);
            }
            else
            {
                for (int i = 0; i < CurrentUser.Projects.Count; i++)
                {
                    if (mProjectTmp.Id == CurrentUser.Projects[i].Id)
                    {
                        CurrentUser.Projects[i] = mProjectTmp;
                        break;
                    }
                }
            }
        }

        mProjectTmp = null;
    }

    /// <summary>
    /// A delete removes the stored instance. A save appends it after setting the new id. An update
    /// puts it at the index of the matching id.
    /// </summary>
    private void UpdateCategory(int lastId)
    {
        if (mCategoryTmp == null)
        {
            Debug.LogWarning("Update Space dictionary with Category = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_CATEGORY)
        {
            CurrentUser.Categories.Remove(mCategoryTmp);
        }
        else
        {
            if (mCategoryTmp.Id == -1)
            {
                mCategoryTmp.SetIdCategory(lastId);
                CurrentUser.Categories.Add(mCategoryTmp);
            }
            else
            {
                for (int i = 0; i < CurrentUser.Categories.Count; i++)
                {
                    if (mCategoryTmp.Id == CurrentUser.Categories[i].Id)
                    {
                        CurrentUser.Categories[i] = mCategoryTmp;
                        break;
                    }
                }
            }
        }

        mCategoryTmp = null;
    }

    /// <summary>
    /// A delete sets UserState to null, which is the path a LOGOUT action takes. A save stores the
    /// returned id while it is still -1. An update changes nothing locally.
    /// </summary>
    private void UpdateUserState(int lastId)
    {
        if (mCurrentStatus == eStatusData.DELETE_USERSTATE)
        {
            CurrentUser.UserState = null;
        }
        else
        {
            if (CurrentUser.UserState.Id == -1)
            {
                CurrentUser.UserState.SetIdUserState(lastId);
            }
        }
    }

    /// <summary>
    /// Deleting a media sets IdMedia and IdSound to 0 in spaces that used it, and removes every
    /// hotspot whose IdMedia is that media.
    /// </summary>
    private void UpdateMediaDictionary(int lastId)
    {
        if (mMediaTmp == null)
        {
            Debug.LogWarning("Update Medias dictionary with Media = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_MEDIA)
        {
            if (Medias.ContainsKey(mMediaTmp.Id))
            {
                Medias.Remove(mMediaTmp.Id);
                UpdateSpaceAfterDeleteMedia(mMediaTmp.Id);
                UpdateHotspotAfterDeleteMedia(mMediaTmp.Id);
            }
        }
        else
        {
            if (mMediaTmp.Id == -1)
            {
                mMediaTmp.SetIdMedia(lastId);
                Medias.Add(lastId, mMediaTmp);
            }
            else
            {
                if (Medias.ContainsKey(mMediaTmp.Id))
                {
                    Medias[mMediaTmp.Id] = mMediaTmp;
                }
            }
        }

        mMediaTmp = null;
        if (OnChangeMediasDictionary != null)
        {
            OnChangeMediasDictionary.Invoke();
        }
    }

    /// <summary>
    /// Follows the same save, update and delete rules as the other dictionaries, without cleaning
    /// up dependent data.
    /// </summary>
    private void UpdateMediaTypeDictionary(int lastId)
    {
        if (mMediaTypeTmp == null)
        {
            Debug.LogWarning("Update MediaTypes dictionary with MediaType = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_MEDIA_TYPE)
        {
            if (MediaTypes.ContainsKey(mMediaTypeTmp.Id))
            {
                MediaTypes.Remove(mMediaTypeTmp.Id);
            }
        }
        else
        {
            if (mMediaTypeTmp.Id == -1)
            {
                mMediaTypeTmp.SetIdMediaType(lastId);
                MediaTypes.Add(lastId, mMediaTypeTmp);
            }
            else
            {
                if (MediaTypes.ContainsKey(mMediaTypeTmp.Id))
                {
                    MediaTypes[mMediaTypeTmp.Id] = mMediaTypeTmp;
                }
            }
        }

        mMediaTypeTmp = null;
        if (OnChangeMediaTypesDictionary != null)
        {
            OnChangeMediaTypesDictionary.Invoke();
        }
    }

    /// <summary>
    /// Deleting a hotspot only removes it; actions in other hotspots that name it keep their ids.
    /// </summary>
    private void UpdateHotspotDictionary(int lastId)
    {
        if (mHotspotTmp == null)
        {
            Debug.LogWarning("Update Hotspots dictionary with Hotspot = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_HOTSPOT)
        {
            if (Hotspots.ContainsKey(mHotspotTmp.Id))
            {
                Hotspots.Remove(mHotspotTmp.Id);
            }
        }
        else
        {
            if (mHotspotTmp.Id == -1)
            {
                mHotspotTmp.SetIdHotspot(lastId);
                Hotspots.Add(lastId, mHotspotTmp);
            }
            else
            {
                if (Hotspots.ContainsKey(mHotspotTmp.Id))
                {
                    Hotspots[mHotspotTmp.Id] = mHotspotTmp;
                }
            }
        }

        mHotspotTmp = null;
        if (OnChangeHotspotsDictionary != null)
        {
            OnChangeHotspotsDictionary.Invoke();
        }
    }

    /// <summary>
    /// Deleting a quiz leaves its responses in QuizzResponses.
    /// </summary>
    private void UpdateQuizzsDictionary(int lastId)
    {
        if (mQuizzTmp == null)
        {
            Debug.LogWarning("Update Quizzs dictionary with User = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_QUIZZ)
        {
            if (Quizzs.ContainsKey(mQuizzTmp.Id))
            {
                Quizzs.Remove(mQuizzTmp.Id);
            }
        }
        else
        {
            if (mQuizzTmp.Id == -1)
            {
                mQuizzTmp.SetIdQuizz(lastId);
                Quizzs.Add(lastId, mQuizzTmp);
            }
            else
            {
                if (Quizzs.ContainsKey(mQuizzTmp.Id))
                {
                    Quizzs[mQuizzTmp.Id] = mQuizzTmp;
                }
            }
        }

        mQuizzTmp = null;
        if (OnChangeQuizzsDictionary != null)
        {
            OnChangeQuizzsDictionary.Invoke();
        }
    }

    /// <summary>
    /// Handles a single response, a batch, or both. Deletes remove every listed id that is present.
    /// A saved batch gets consecutive ids from lastId in list order. A single response is added
    /// under lastId when new, or replaced by id.
    /// </summary>
    private void UpdateQuizzResponsesDictionary(int lastId)
    {
        if (mQuizzResponseTmp == null && mQuizzResponsesTmp == null)
        {
            Debug.LogWarning("Update QuizzResponses dictionary with QuizzResponse = null failed");
            return;
        }

        if (mCurrentStatus == eStatusData.DELETE_QUIZZ_RESPONSE || mCurrentStatus == eStatusData.DELETE_QUIZZ_RESPONSES)
        {
            if (mQuizzResponseTmp != null && QuizzResponses.ContainsKey(mQuizzResponseTmp.Id))
            {
                QuizzResponses.Remove(mQuizzResponseTmp.Id);
            }
            if (mQuizzResponsesTmp != null && mQuizzResponsesTmp.Count > 0)
            {
                foreach(QuizzResponse toRemove in mQuizzResponsesTmp)
                {
                    if (QuizzResponses.ContainsKey(toRemove.Id))
                    {
                        QuizzResponses.Remove(toRemove.Id);
                    }
                }
            }
        }
        else
        {
            if (mQuizzResponseTmp != null)
            {
                if (mQuizzResponseTmp.Id == -1)
                {
                    mQuizzResponseTmp.SetIdQuizzResponse(lastId);
                    QuizzResponses.Add(lastId, mQuizzResponseTmp);
                }
                else
                {
                    if (QuizzResponses.ContainsKey(mQuizzResponseTmp.Id))
                    {
                        QuizzResponses[mQuizzResponseTmp.Id] = mQuizzResponseTmp;
                    }
                }
            }

            if (mQuizzResponsesTmp != null && mQuizzResponsesTmp.Count > 0)
            {
                for (int i = 0; i < mQuizzResponsesTmp.Count; i++)
                {
                    // Example: lastId 40 with three responses gives ids 40, 41 and 42. Add throws
                    // if one of those ids is already a key.
                    mQuizzResponsesTmp[i].SetIdQuizzResponse(lastId + i);
                    QuizzResponses.Add(mQuizzResponsesTmp[i].Id, mQuizzResponsesTmp[i]);
                }
            }
        }

        mQuizzResponseTmp = null;
        mQuizzResponsesTmp = null;
        if (OnChangeQuizzResponsesDictionary != null)
        {
            OnChangeQuizzResponsesDictionary.Invoke();
        }
    }

    //--------------- Troncate -------------------

    private List<T> GetDatas<T>(List<string> data) where T : MotherSqlClass, new()
    {
        // Builds one T per result string, split by DbManager.SplitString and passed to Fill. Null
        // or empty input gives an empty list, never null.
        List<T> datas = new List<T>();
        if (data == null || data.Count <= 0)
        {
            return datas;
        }

        foreach (string current in data)
        {
            T instance = new T();
            instance.Fill(DbManager.SplitString(current));
            datas.Add(instance);
        }

        return datas;
    }

    private List<string> SplitData(string str, char c)
    {
        // Drops empty pieces: a;;b; split on ';' gives a and b.
        return str.Split(c).ToList().Where((string s) => { return !string.IsNullOrEmpty(s); }).ToList();
    }

    private bool SplitResponse(List<Response> datas)
    {
        // A single response flagged Error rejects the whole batch before anything is stored.
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].Error)
            {
                Debug.LogError("Error request " + i);
                return false;
            }
        }

        if (datas.Count < 5)
        {
            Debug.LogError("Not enougt data");
            return false;
        }

        // A parse failure is caught and reported as false. Save calls earlier in this block have
        // already replaced their data by then.
        try
        {
            SaveListProjects(GetDatas<Project>(datas[0].GetListResult()));
            SaveLibrary(GetDatas<Library>(datas[1].GetListResult()));
            SaveListMediaTypeToDico(GetDatas<MediaType>(datas[2].GetListResult()));
            mUserStates = GetDatas<UserState>(datas[3].GetListResult());
            SaveCategories(GetDatas<Category>(datas[4].GetListResult()));
        }
        catch
        {
            Debug.LogError("Error load datas");
            return false;
        }

        return true;
    }

    private bool SplitResponseDataUploadManager(List<Response> datas)
    {
        // Same checks for three responses, but without a try block, so a parse exception
        // propagates out of the callback.
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].Error)
            {
                Debug.LogError("Error request " + i);
                return false;
            }
        }

        if (datas.Count < 3)
        {
            Debug.LogError("Not enougt data");
            return false;
        }

        SaveListProjects(GetDatas<Project>(datas[0].GetListResult()));
        SaveLibrary(GetDatas<Library>(datas[1].GetListResult()));
        SaveListMediaTypeToDico(GetDatas<MediaType>(datas[2].GetListResult()));

        return true;
    }

    /// <summary>
    /// Writes 0 where a space referred to the removed media, for both its media and its sound.
    /// </summary>
    private void UpdateSpaceAfterDeleteMedia(int idMedia)
    {
        foreach (KeyValuePair<int, Space> kvp in Spaces)
        {
            if (kvp.Value.IdMedia == idMedia)
            {
                kvp.Value.IdMedia = 0;
            }

            if (kvp.Value.IdSound == idMedia)
            {
                kvp.Value.IdSound = 0;
            }
        }
    }

    /// <summary>
    /// Writes 0 where a space named the removed space as its IdSpaceOnEnded.
    /// </summary>
    private void UpdateSpaceAfterDeleteSpaceOnEnded(int idSpace)
    {
        foreach (KeyValuePair<int, Space> kvp in Spaces)
        {
            if (kvp.Value.IdSpaceOnEnded == idSpace)
            {
                kvp.Value.IdSpaceOnEnded = 0;
            }
        }
    }

    /// <summary>
    /// Keys are collected first, because removing from a Dictionary while enumerating it throws
    /// InvalidOperationException.
    /// </summary>
    private void UpdateHotspotAfterDeleteSpace(int idSpace)
    {
        List<int> hotspotsToDelete = new List<int>();
        foreach (KeyValuePair<int, Hotspot> kvp in Hotspots)
        {
            if (kvp.Value.IdSpace == idSpace)
            {
                hotspotsToDelete.Add(kvp.Key);
            }
        }
        if (hotspotsToDelete.Count > 0)
        {
            for (int i = 0; i < hotspotsToDelete.Count; i++)
            {
                Hotspots.Remove(hotspotsToDelete[i]);
            }
        }
    }

    /// <summary>
    /// Removes every hotspot whose IdMedia is the deleted media, collecting the keys first for the
    /// same reason as above.
    /// </summary>
    private void UpdateHotspotAfterDeleteMedia(int idMedia)
    {
        List<int> hotspotsToDelete = new List<int>();
        foreach (KeyValuePair<int, Hotspot> kvp in Hotspots)
        {
            if (kvp.Value.IdMedia == idMedia)
            {
                hotspotsToDelete.Add(kvp.Key);
            }
        }
        if (hotspotsToDelete.Count > 0)
        {
            for (int i = 0; i < hotspotsToDelete.Count; i++)
            {
                Hotspots.Remove(hotspotsToDelete[i]);
            }
        }
    }

    private void UpdateHotspotAfterDeleteSpaceGoTo(int idSpace)
    {
        Debug.LogWarning("Not implemented", this);
    }

    /// <summary>
    /// Removes one space's hotspots before LoadHotspot merges their fresh copies.
    /// </summary>
    private void ClearHotspotInSpace(int idSpace)
    {
        List<int> hotspotsToClear = new List<int>();
        foreach (KeyValuePair<int, Hotspot> kvp in Hotspots)
        {
            if (kvp.Value.IdSpace == idSpace)
            {
                hotspotsToClear.Add(kvp.Key);
            }
        }
        foreach (int id in hotspotsToClear)
        {
            Hotspots.Remove(id);
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, including a refresh and any step sequence. Unlike
    /// ClearData, it leaves mRefreshCompleted and the synchro panel as they are.
    /// </summary>
    public void StopCoroutine()
    {
        StopAllCoroutines();
    }

    public IEnumerator RefreshData()
    {
        // Emptied so that rows from the previous refresh cannot leak into this merge. mUserStates
        // is instead replaced by SplitRefreshData.
        mProjectsData.Clear();
        mMediasData.Clear();
        mSpacesData.Clear();
        mHotspotsData.Clear();
        mCategoriesData.Clear();

        // From here until mRefreshCompleted is set back, IsIdle is false, so step sequences and
        // the next refresh wait.
        mRefreshCompleted = false;
        MainManager.Get.DisplaySynchro();

        List<Request> requests = new List<Request>();

        requests.Add(Project.GetDefaultSelectRequest());
        requests.Add(Media.GetDefaultSelectRequest());
        requests.Add(UserState.GetDefaultSelectRequest());
        requests.Add(Category.GetDefaultSelectRequest());

        // Spaces, quizzes and their responses are requested only while a project is open. Those
        // requests then sit at indices 4 to 6, which SplitRefreshData checks before reading them.
        if (CurrentUser.CurrentProject != null && CurrentUser.CurrentProject.Id != -1)
        {
            requests.Add(Space.GetDefaultSelectRequest());
            requests.Add(Quizz.GetDefaultSelectRequest());
            requests.Add(QuizzResponse.GetDefaultSelectRequest());
        }

        mError = false;
        CurrentStatus = eStatusData.REFRESH_DATA;
        if (!DbManager.ExecMultiRequest(requests, RefreshData_Callback))
        {
            mErrorCode = SetError(mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
        }

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            ErrorRefresh();
            yield break;
        }

        // mSpacesData stays empty when no project is open, so hotspots are fetched only for an
        // open project.
        if (mSpacesData != null && mSpacesData.Count > 0)
        {
            requests = new List<Request>();
            foreach (Space space in mSpacesData)
            {
                requests.Add(Hotspot.GetSelectRequest(space.Id));
            }

            mError = false;
            CurrentStatus = eStatusData.GET_HOTSPOT;
            if (!DbManager.ExecMultiRequest(requests, RefreshHotspotsDataForProject_callback))
            {
                mErrorCode = SetError(mCurrentStatus);
                CurrentStatus = eStatusData.ERROR;
            }

            yield return new WaitForSeconds(DebugTimer);

            yield return new WaitUntil(() => IsStepCompleted());
            if (mError)
            {
                Debug.LogError("Error in Step: " + mCurrentStatus);
                ErrorRefresh();
                yield break;
            }
        }

        // Projects, medias, spaces, hotspots and categories are merged only after both batches
        // succeed. Quizzes and responses were already stored by SplitRefreshData.
        SynchroData();
        CurrentUser.UserState.LastUpdated = System.DateTime.Now;
        // Called directly rather than through UpdateUserState_Coroutine, which would wait on
        // IsIdle and therefore on this very refresh.
        UpdateUserState();

        yield return new WaitForSeconds(DebugTimer);

        yield return new WaitUntil(() => IsStepCompleted());
        if (mError)
        {
            Debug.LogError("Error in Step: " + mCurrentStatus);
            CurrentStatus = eStatusData.ERROR;
            ErrorRefresh();
            yield break;
        }

        // REFRESH_IS_DONE is the status IsIdle accepts. The queued action runs before the lock is
        // released, so during that action mRefreshCompleted is still false.
        CurrentStatus = eStatusData.REFRESH_IS_DONE;
        if (mNextAction != null)
        {
            mNextAction.Invoke();
            mNextAction = null;
        }
        MainManager.Get.DisplaySynchroCompleted(1);
        mLastRefreshTimer = Time.time;
        mRefreshCompleted = true;
    }

    /// <summary>
    /// Releases the lock and runs any queued action, but does not reset mLastRefreshTimer. Update
    /// therefore starts another refresh as soon as the manager is idle again.
    /// </summary>
    private void ErrorRefresh()
    {

        MainManager.Get.DisplaySynchroCompleted(1);
        mRefreshCompleted = true;
        if (mNextAction != null)
        {
            mNextAction.Invoke();
            mNextAction = null;
        }
    }

    private void RefreshData_Callback(List<Response> datas, DbManager.ErrorDB error)
    {
        // NO_RESULT stores nothing, so the staging lists stay empty from the start of RefreshData,
        // and the merge then removes everything from the live data except the open project and the
        // open space.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                if (!SplitRefreshData(datas))
                {
                    mErrorCode = "[INTERN_ERROR]";
                    mError = true;
                    CurrentStatus = eStatusData.ERROR;
                    break;
                }
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private void RefreshHotspotsDataForProject_callback(List<Response> hotspots, DbManager.ErrorDB error)
    {
        // NO_RESULT leaves mHotspotsData empty, which the merge treats as a space set with no
        // hotspots.
        switch (error)
        {
            case DbManager.ErrorDB.NO_RESULT:
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.NO_ERROR:
                if (!SplitHotspotsData(hotspots))
                {
                    mErrorCode = "[INTERN_ERROR]";
                    mError = true;
                    CurrentStatus = eStatusData.ERROR;
                    break;
                }
                CurrentStatus = eStatusData.NEXT_STEP;
                break;
            case DbManager.ErrorDB.SQL_ERROR:
            case DbManager.ErrorDB.INSTANTIATION_ERROR:
                mErrorCode = "[INTERN_ERROR]";
                mError = true;
                CurrentStatus = eStatusData.ERROR;
                break;
            default:
                break;
        }
    }

    private bool SplitRefreshData(List<Response> datas)
    {
        // A single response flagged Error fails the whole refresh before anything is read.
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].Error)
            {
                Debug.LogError("Error request " + i);
                return false;
            }
        }

        try
        {
            // Response indices follow the order of the requests built in RefreshData: projects,
            // medias, user states, categories, then spaces, quizzes and responses when present.
            mProjectsData = GetDatas<Project>(datas[0].GetListResult());
            mMediasData = GetDatas<Media>(datas[1].GetListResult());
            mUserStates = GetDatas<UserState>(datas[2].GetListResult());
            mCategoriesData = GetDatas<Category>(datas[3].GetListResult());

            // Quizzes and responses go straight into their dictionaries and replace them
            // completely, without going through SynchroData.
            if (CurrentUser.CurrentProject != null && CurrentUser.CurrentProject.Id != -1 && datas.Count >= 5)
            {
                mSpacesData = GetDatas<Space>(datas[4].GetListResult());
                SaveListQuizzToDico(GetDatas<Quizz>(datas[5].GetListResult()));
                SaveListQuizzResponseToDico(GetDatas<QuizzResponse>(datas[6].GetListResult()));
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }

        return true;
    }

    private bool SplitHotspotsData(List<Response> hotspots)
    {
        // Cleared first and then filled in request order. After a failure it is empty or holds
        // only the spaces read before the exception.
        mHotspotsData.Clear();

        for (int i = 0; i < hotspots.Count; i++)
        {
            if (hotspots[i].Error)
            {
                Debug.LogError("Error request " + i);
                return false;
            }
        }

        try
        {
            for (int i = 0; i < hotspots.Count; i++)
            {
                List<Hotspot> datas = GetDatas<Hotspot>(hotspots[i].GetListResult());
                if (datas != null && datas.Count > 0)
                    mHotspotsData.AddRange(datas);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }

        return true;
    }

    private void SynchroData()
    {
        // Each collection is merged on its own; the UI is told to refresh once, at the end.
        if (mProjectsData != null)
            SynchroProjectData();
        if (mMediasData != null)
            SynchroMediaData();
        if (mSpacesData != null)
            SynchroSpaceData();
        if (mHotspotsData != null)
            SynchroHotspotData();
        if (mCategoriesData != null)
            SynchroCategoriesData();

        MainManager.Get.UIManager.Refresh();
    }

    /// <summary>
    /// The open project is passed as currentId. Its local entry is kept even if the server no
    /// longer lists it, and the fetched row does not overwrite it.
    /// </summary>
    private void SynchroProjectData()
    {
        int idProject = GetGurrentProjectOpen();

        if (CurrentUser.Projects == null || CurrentUser.Projects.Count == 0)
        {
            // On first sync a copy of the fetched list is adopted, with no merge: the next refresh
            // clears the fetched list.
            CurrentUser.Projects = new List<Project>(mProjectsData);
        }
        else
        {
            Dictionary<int, Project> newProjects = ConvertToProjectDico(mProjectsData);
            Dictionary<int, Project> projects = ConvertToProjectDico(CurrentUser.Projects);

            projects = EraseData<Project>(projects, newProjects, idProject);
            projects = AddUpdateData<Project>(projects, newProjects, idProject);

            // The merged list is a new list built from the dictionary, in its enumeration order.
            CurrentUser.Projects = Utils.ConvertToList<Project>(projects);
        }
    }

    private void SynchroMediaData()
    {
        ConvertToMediaDico(mMediasData);

        //Unity For Now don't need Medias
    }

    /// <summary>
    /// The space open in a master space panel is protected from removal and replacement, so local
    /// edits to it survive. When the live dictionary is empty, the fetched one is taken whole.
    /// </summary>
    private void SynchroSpaceData()
    {
        Dictionary<int, Space> spaces = ConvertToSpaceDico(mSpacesData);
        int idSpaceOpen = GetCurrentSpaceOpen();
        if (Spaces == null || Spaces.Count == 0)
        {
            Spaces = spaces;
        }
        else
        {
            Spaces = EraseData<Space>(Spaces, spaces, idSpaceOpen);
            Spaces = AddUpdateData<Space>(Spaces, spaces, idSpaceOpen);
        }
    }

    /// <summary>
    /// Hotspots have no protected id. Every local hotspot missing from the fetched set is dropped,
    /// and every fetched one replaces its local copy.
    /// </summary>
    private void SynchroHotspotData()
    {
        Dictionary<int, Hotspot> hotspots = ConvertToHotspotDico(mHotspotsData);
        if (Hotspots == null || Hotspots.Count == 0)
        {
            Hotspots = hotspots;
        }
        else
        {
            Hotspots = EraseData<Hotspot>(Hotspots, hotspots, -1);
            Hotspots = AddUpdateData<Hotspot>(Hotspots, hotspots, -1);
        }
    }

    /// <summary>
    /// Same merge as for projects, with no protected category.
    /// </summary>
    private void SynchroCategoriesData()
    {
        Dictionary<int, Category> newCategories = ConvertToCategoryDico(mCategoriesData);
        if (CurrentUser.Categories == null || CurrentUser.Categories.Count == 0)
        {
            CurrentUser.Categories = new List<Category>(mCategoriesData);
        }
        else
        {
            Dictionary<int, Category> categories = ConvertToCategoryDico(CurrentUser.Categories);

            categories = EraseData<Category>(categories, newCategories, -1);
            categories = AddUpdateData<Category>(categories, newCategories, -1);

            CurrentUser.Categories = Utils.ConvertToList<Category>(categories);
        }
    }

    /// <summary>
    /// Returns a copy of datas without the ids missing from newData, but keeps currentId when
    /// present. When newData is empty, it returns only the entry for currentId, which must then be
    /// a key of datas, or nothing for -1. Example: datas {1,2,3} and newData {2,3,4} give {1,2,3}
    /// with currentId 1, and {2,3} with currentId -1.
    /// </summary>
    private Dictionary<int, T> EraseData<T>(Dictionary<int, T> datas, Dictionary<int, T> newData, int currentId)
    {
        if (newData.Count == 0)
        {
            Dictionary<int, T> toReturn = new Dictionary<int, T>();
            if (currentId != -1)
                toReturn.Add(currentId, datas[currentId]);
            return toReturn;
        }

        // A copy is edited because removing from datas while enumerating it would throw.
        Dictionary<int, T> tmp = new Dictionary<int, T>(datas);

        foreach (KeyValuePair<int, T> data in datas)
        {
            if (data.Key != currentId && !newData.ContainsKey(data.Key))
            {
                tmp.Remove(data.Key);
            }
        }

        return tmp;
    }

    /// <summary>
    /// Returns the space id only while the user is IN_SPACE and the UI manager's SpacePanel.Master
    /// is true. Otherwise it returns -1, which protects no space.
    /// </summary>
    private int GetCurrentSpaceOpen()
    {
        UserAction action = CurrentUser.GetCurrentUserAction();
        if(action.Event == eUserEventAction.IN_SPACE && MainManager.Get.UIManager.SpacePanel.Master)
            return action.IdSpace;

        return -1;
    }

    /// <summary>
    /// Returns the project id for IN_PROJECT or IN_SPACE actions, and -1 otherwise.
    /// </summary>
    private int GetGurrentProjectOpen()
    {
        UserAction action = CurrentUser.GetCurrentUserAction();
        if (action.Event == eUserEventAction.IN_PROJECT || action.Event == eUserEventAction.IN_SPACE)
            return action.IdProject;

        return -1;
    }

    /// <summary>
    /// Edits and returns the same dictionary. Fetched entries replace or join local ones, except
    /// currentId, whose local entry is left alone. Continuing the example with currentId 1, {1,2,3}
    /// becomes {1,2,3,4}, where 2 and 3 are the fetched objects and 1 is the local one.
    /// </summary>
    private Dictionary<int, T> AddUpdateData<T>(Dictionary<int, T> datas, Dictionary<int, T> newData, int currentId)
    {
        foreach (KeyValuePair<int, T> data in newData)
        {
            if (data.Key != currentId)
            {
                if (datas.ContainsKey(data.Key))
                {
                    datas[data.Key] = data.Value;
                }
                else
                {
                    datas.Add(data.Key, data.Value);
                }
            }
        }

        return datas;
    }

    /// <summary>
    /// Keyed by Id. Dictionary.Add throws ArgumentException when two items share an id, and the
    /// same holds for the other ConvertTo methods.
    /// </summary>
    private Dictionary<int, Project> ConvertToProjectDico(List<Project> data)
    {
        Dictionary<int, Project> dico = new Dictionary<int, Project>();
        foreach (Project el in data)
        {
            dico.Add(el.Id, el);
        }

        return dico;
    }

    private Dictionary<int, Media> ConvertToMediaDico(List<Media> data)
    {
        Dictionary<int, Media> dico = new Dictionary<int, Media>();
        foreach (Media el in data)
        {
            dico.Add(el.Id, el);
        }

        return dico;
    }

    private Dictionary<int, Space> ConvertToSpaceDico(List<Space> data)
    {
        Dictionary<int, Space> dico = new Dictionary<int, Space>();
        foreach (Space el in data)
        {
            dico.Add(el.Id, el);
        }

        return dico;
    }

    private Dictionary<int, Hotspot> ConvertToHotspotDico(List<Hotspot> data)
    {
        Dictionary<int, Hotspot> dico = new Dictionary<int, Hotspot>();
        foreach (Hotspot el in data)
        {
            dico.Add(el.Id, el);
        }

        return dico;
    }

    private Dictionary<int, Category> ConvertToCategoryDico(List<Category> data)
    {
        Dictionary<int, Category> dico = new Dictionary<int, Category>();
        foreach (Category el in data)
        {
            dico.Add(el.Id, el);
        }

        return dico;
    }
}

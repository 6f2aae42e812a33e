/*
 * A Unity component that logs a user in, lets them pick a local folder and a project name, then
 * repeatedly mirrors that folder's media files to the server as a gallery project with one scene
 * per file. Login runs as a chain of DataManager status callbacks (user, upload data, medias),
 * then deletes any project with the current project name before showing the first panel. Starting
 * synchronization calls Refresh, whose coroutine uploads new files, deletes vanished ones, then
 * creates or clears the project and saves its scenes. The Files list, mCurrentProjet and
 * mRefreshCompleted are shared across these steps, and mRefreshCompleted gates the automatic
 * refresh timer in Update.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DataSql;
using Space = DataSql.Space;

namespace Archi
{
    public class UploadAppli : MonoBehaviour
    {
        /// <summary>
        /// Seconds between automatic refreshes; Update compares CurrentTimer against it once a
        /// refresh has completed.
        /// </summary>
        public int TimerRefresh;

        public Button RefreshBtn, PreviewBtn, FolderBtn, StartBtn, BackBtn;
        public Button FinishBtn;
        public TMP_Text Text;
        public TMP_Text FolderName;
        public TMP_Text TimerText;

        public TMP_Text LoadingPanelText;
        public TMP_InputField Login, Pwd, ProjectNameInput;
        public Button LoginBtn;
        public GameObject FirstPanel;
        public GameObject SecondPanel;
        public GameObject LoadingPanel;

        public UIManager Manager;


        /// <summary>
        /// The setter only mirrors the path to the label; mFolderInfo, which Refresh actually
        /// scans, is set separately in GetFolderBtn_callback.
        /// </summary>
        public string FolderPath
        {
            get { return mFolderPath; }
            set
            {
                mFolderPath = value;
                FolderName.text = value;
            }
        }

        /// <summary>
        /// Files tracked across refreshes, matched by name, path and size; entries flagged
        /// NeedDelete are removed once their server copy is deleted.
        /// </summary>
        public List<File> Files { get; set; }
        public string ProjectName { get; set; }
        /// <summary>
        /// The setter shows the whole seconds left: with TimerRefresh 30 and a value of 12.4,
        /// FloorToInt(17.6) gives "17 secs"; setting 0 shows "30 secs".
        /// </summary>
        public float CurrentTimer
        {
            get { return mCurrentTimer; }
            set
            {
                int refresh = Mathf.FloorToInt(TimerRefresh - value);
                mCurrentTimer = value;
                TimerText.text = string.Format("{0} secs", refresh.ToString());
            }
        }

        private string mFolderPath;
        private DirectoryInfo mFolderInfo;
        private float mCurrentTimer;
        /// <summary>
        /// False while a refresh coroutine runs, which makes Update lock the second panel's buttons
        /// and stop the timer; Clear, RefreshCompleted and ErrorRefresh set it back to true.
        /// </summary>
        private bool mRefreshCompleted;
        private DataManager mData;
        /// <summary>
        /// Null until the first synchronization creates a project; later refreshes clear and refill
        /// it. OnEnable and BackBtnAction reset it, so the next synchronization creates a new
        /// project.
        /// </summary>
        private Project mCurrentProjet;
        /// <summary>
        /// Media being uploaded; SaveNewMedia fills its type before it is stored on the File entry.
        /// </summary>
        private Media mCurrentMedia;
        private DataSql.eMediaType mCurrentType;

        /// <summary>
        /// One local file; Media is set after upload and later supplies both the remote file name
        /// for deletion and the media id for its scene.
        /// </summary>
        public class File
        {
            public string Name;
            public string Path;
            public long Size;
            public bool Uploaded;
            public bool NeedDelete;
            public Media Media;
            public Space Space;
            public int Index = -1;

            public File(string name, string path, long size)
            {
                Name = name;
                Path = path;
                Size = size;
                Index = -1;
                Uploaded = false;
                NeedDelete = false;
                Media = null;
                Space = null;
            }

        }
        #region Init

        /// <summary>
        /// Creating the list here matters because Unity calls Awake before OnEnable and Start, both
        /// of which call Clear and so Files.Clear.
        /// </summary>
        private void Awake()
        {
            Files = new List<File>();
        }

        private void Start()
        {
            Clear();
            mData = DataManager.Get;

            if (LoadingPanelText != null)
            {
                LoadingPanelText.text = "";
            }
        }

        /// <summary>
        /// On first activation OnEnable runs before Start, so Clear runs twice; both leave the same
        /// state. Forgetting the project here makes a re-enabled component start a fresh project.
        /// </summary>
        private void OnEnable()
        {
            if (DataManager.Get != null)
            {
                DataManager.Get.CurrentlyCreateProject = true;
            }

            Clear();
            mCurrentProjet = null;
            mData = DataManager.Get;

            if (LoadingPanelText != null)
            {
                LoadingPanelText.text = "";
            }
        }

        public void OnDisable()
        {
            DataManager.Get.CurrentlyCreateProject = false;
        }

        #endregion

        #region Update

        /// <summary>
        /// Picks behaviour from the visible panel: the login panel needs both credentials, the
        /// first panel needs a folder and a project name, otherwise the second panel is locked
        /// during a refresh and otherwise counts toward the next one.
        /// </summary>
        private void Update()
        {
            if (LoadingPanel != null && LoadingPanel.activeSelf)
            {
                if ((string.IsNullOrEmpty(Login.text) || string.IsNullOrEmpty(Pwd.text)))
                {
                    LoginBtn.interactable = false;
                }
                else
                {
                    LoginBtn.interactable = true;
                }
            }
            else if (FirstPanel.activeSelf)
            {
                if (string.IsNullOrEmpty(FolderPath) || string.IsNullOrEmpty(ProjectNameInput.text))
                {
                    StartBtn.interactable = false;
                }
                else
                {
                    StartBtn.interactable = true;
                }
            }
            else
            {
                if (!mRefreshCompleted)
                {
                    RefreshBtn.interactable = false;
                    PreviewBtn.interactable = false;
                    BackBtn.interactable = false;

                    if (FinishBtn)
                    {
                        FinishBtn.interactable = false;
                    }
                }
                else
                {
                    if (mCurrentProjet == null)
                    {
                        PreviewBtn.interactable = false;
                    }
                    else
                    {
                        PreviewBtn.interactable = true;
                    }

                    // Refresh sets mRefreshCompleted to false at once, so this fires only once per
                    // cycle; RefreshCompleted resets the timer to 0, so with TimerRefresh 30 a
                    // refresh starts about 30 seconds after the previous one finished.
                    CurrentTimer += Time.deltaTime;
                    if (CurrentTimer >= TimerRefresh)
                    {
                        Refresh();
                    }
                }
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Delegates to the UI manager only when one is assigned.
        /// </summary>
        public void ShowProject()
        {
            if (Manager)
            {
                Manager.ShowListSpace();
            }
        }

        /// <summary>
        /// Shows the login panel when one is assigned, otherwise goes straight to the first panel;
        /// mRefreshCompleted is set true so the second panel starts unlocked.
        /// </summary>
        public void Clear()
        {
            Files.Clear();
            FirstPanel.SetActive(false);
            SecondPanel.SetActive(false);

            if (LoadingPanel != null)
            {
                LoadingPanel.SetActive(true);
            }
            else
            {
                FirstPanel.SetActive(true);
            }

            FolderPath = "";
            ProjectNameInput.text = "";
            mRefreshCompleted = true;
        }

        public void RefreshBtnAction()
        {
            Refresh();
        }

        /// <summary>
        /// The folder picker answers asynchronously through GetFolderBtn_callback.
        /// </summary>
        public void GetFolderBtn()
        {
            FileBrowserManager.Get.OpenFolder(GetFolderBtn_callback);
        }

        /// <summary>
        /// The project id comes from mCurrentProjet, which Update requires before enabling this
        /// button, while the published check reads the user's CurrentProject. A draft link
        /// Base64-encodes the whole query string into a single draft parameter; AbsoluteUri escapes
        /// the final address.
        /// </summary>
        public void PreviewWebVR()
        {
            DataManager.UserData data = mData.CurrentUser;
            int idUser = data.Data.Id;

            if (data.CurrentProject.IsPublish)
            {
                Application.OpenURL(new System.Uri(MainManager.SERVER_ADDR + "Player/index.php?projectId=" + mCurrentProjet.Id + "&userId=" + idUser).AbsoluteUri);
            }
            else
            {
                string url = "projectId=" + mCurrentProjet.Id + "&userId=" + idUser;
                url = Utils.Base64Encode(url);

                Application.OpenURL(new System.Uri(MainManager.SERVER_ADDR + "Player/index.php?draft=" + url).AbsoluteUri);
            }
        }

        /// <summary>
        /// The project name is captured now, so later edits to the input do not rename the project.
        /// Refresh needs mFolderInfo, which is set in the same callback that makes FolderPath
        /// non-empty, the condition Update uses to enable this button.
        /// </summary>
        public void StartSynchroBtn()
        {
            FirstPanel.SetActive(false);
            SecondPanel.SetActive(true);
            ProjectName = ProjectNameInput.text;

            Refresh();
        }

        /// <summary>
        /// Forgetting the project and the file list means the next start creates a new project and
        /// uploads every file again; nothing already on the server is deleted here.
        /// </summary>
        public void BackBtnAction()
        {
            FirstPanel.SetActive(true);
            SecondPanel.SetActive(false);
            mCurrentProjet = null;
            Files.Clear();
        }

        public void Login_Click()
        {
            InitUser();
        }

        #endregion

        #region DataManagement

        /// <summary>
        /// The listener is added before LoadUser so its status change cannot be missed; a French
        /// text is used when no localization manager exists.
        /// </summary>
        private void InitUser()
        {
            mData.OnChangeStatusLoadingData.AddListener(UserDataLoaded_callback);
            MainManager.Get.SetMainUrl();

            mData.LoadUser(Login.text, Pwd.text);

            if (Localization.LocalizationManager.Get)
            {
                LoadingPanelText.text = Localization.LocalizationManager.Get.GetValue("[CURRENT_CONNECTION]");
            }
            else
            {
                LoadingPanelText.text = "Connexion en cours";
            }
        }

        /// <summary>
        /// First link of the login chain: each stage removes its own listener and adds the next one
        /// before starting the next load, so each status is handled by exactly one stage. Statuses
        /// other than IS_DONE and ERROR leave the listener in place; on error the password field is
        /// emptied.
        /// </summary>
        private void UserDataLoaded_callback(DataManager.eStatusData statut, string msg)
        {
            if (statut == DataManager.eStatusData.IS_DONE)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(UserDataLoaded_callback);
                mData.OnChangeStatusLoadingData.AddListener(LoadAllData_callback);
                mData.LoadUploadManagerData();
            }
            else if (statut == DataManager.eStatusData.ERROR)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(UserDataLoaded_callback);
                DataSql.Convert.StringToInt(msg, out int errorCode);

                if (Localization.LocalizationManager.Get)
                {
                    LoadingPanelText.text = Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER]");
                }
                else
                {
                    LoadingPanelText.text = "Impossible de se connecter";
                }

                Pwd.text = "";
                return;
            }
        }

        /// <summary>
        /// Second stage, same pattern; on error the password is kept.
        /// </summary>
        private void LoadAllData_callback(DataManager.eStatusData statut, string msg)
        {
            if (statut == DataManager.eStatusData.IS_DONE)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(LoadAllData_callback);
                mData.OnChangeStatusLoadingData.AddListener(LoadMedias_callback);
                mData.LoadMedias();
            }
            else if (statut == DataManager.eStatusData.ERROR)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(LoadAllData_callback);
                DataSql.Convert.StringToInt(msg, out int errorCode);

                if (Localization.LocalizationManager.Get)
                {
                    LoadingPanelText.text = Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER]");
                }
                else
                {
                    LoadingPanelText.text = "Impossible de se connecter";
                }

                return;
            }
        }

        /// <summary>
        /// Last stage; success moves on to removing an existing project with the same name.
        /// </summary>
        private void LoadMedias_callback(DataManager.eStatusData statut, string msg)
        {
            if (statut == DataManager.eStatusData.IS_DONE)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(LoadMedias_callback);
                ClearProject();
            }
            else if (statut == DataManager.eStatusData.ERROR)
            {
                mData.OnChangeStatusLoadingData.RemoveListener(LoadMedias_callback);
                DataSql.Convert.StringToInt(msg, out int errorCode);

                if (Localization.LocalizationManager.Get)
                {
                    LoadingPanelText.text = Localization.LocalizationManager.Get.GetValue("[ERROR_SERVER]");
                }
                else
                {
                    LoadingPanelText.text = "Impossible de se connecter";
                }

                return;
            }
        }

        /// <summary>
        /// Looks up a project by whatever ProjectName holds at this moment and deletes it before
        /// showing the first panel; without a match it goes straight on.
        /// </summary>
        private void ClearProject()
        {
            DataSql.Project project = mData.GetProject(ProjectName);

            if (project != null)
            {
                mData.DeleteProject(project.Id, ClearProject_Callback);
            }
            else
            {
                InitCompleted();
            }
        }

        private void ClearProject_Callback()
        {
            InitCompleted();
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Flags every tracked file for deletion, then clears the flag on each one still found in
        /// the folder. GetFiles lists only the folder's top level. A file whose size changed fails
        /// the match: for a 2000-byte photo now 2500 bytes, the old entry stays flagged and is
        /// deleted while a new entry is uploaded.
        /// </summary>
        private void Refresh()
        {
            mRefreshCompleted = false;

            foreach (File current in Files)
            {
                current.NeedDelete = true;
            }

            FileInfo[] currentFolder = mFolderInfo.GetFiles();

            List<File> newFile = new List<File>();

            // Marque à supprimer les fichiers supprimés ou les ajoute à liste à uploader
            foreach (FileInfo file in currentFolder)
            {
                // Files with extensions outside the user's allowed types are ignored, so they are
                // neither uploaded nor kept.
                if (IsValidType(file.FullName))
                {
                    File current = new File(System.IO.Path.GetFileNameWithoutExtension(file.FullName), file.FullName, file.Length);

                    File inList = IsInTheList(current);
                    if (inList != null)
                    {
                        inList.NeedDelete = false;
                    }
                    else
                    {
                        current.NeedDelete = false;
                        current.Uploaded = false;
                        newFile.Add(current);
                    }
                }
            }

            // New entries are added only after the scan, so IsInTheList searches previously
            // tracked files only.
            Files.AddRange(newFile);

            if (Localization.LocalizationManager.Get)
            {
                Text.text = Localization.LocalizationManager.Get.GetValue("[SYNCHRO]");
            }
            else
            {
                Text.text = "Synchronisation des médias";
            }

            // This text is replaced when RefreshCompleted or ErrorRefresh sets CurrentTimer, whose
            // setter writes the countdown.
            TimerText.text = "En cours";

            if (PopupCanvas.Get)
            {
                PopupCanvas.Get.Waiting.SetEndAction(null);
                PopupCanvas.Get.ShowWaiting("[SYNCHRO]");
            }

            StartCoroutine(SaveAllMedia_coroutine());
        }

        /// <summary>
        /// Handles files one at a time: flagged files are deleted from upload storage by the file
        /// name of their Media.Url, unuploaded ones are created and uploaded. Their media records
        /// are then deleted in one batch. With files left it rebuilds the gallery; with none it
        /// finishes without touching the project.
        /// </summary>
        private IEnumerator SaveAllMedia_coroutine()
        {
            // Delete or update file
            List<Media> mediasToDelete = new List<Media>();
            List<File> filesToDelete = new List<File>();

            for (int i = 0; i < Files.Count; i++)
            {
                if (Files[i].NeedDelete)
                {
                    StartCoroutine(UploadManager.Get.DeleteFile(System.IO.Path.GetFileName(Files[i].Media.Url)));
                    // Waiting for the upload manager to go idle keeps deletions sequential.
                    yield return new WaitUntil(delegate { return !UploadManager.Get.IsBusy; });

                    mediasToDelete.Add(Files[i].Media);
                    filesToDelete.Add(Files[i]);
                }
                else if (!Files[i].Uploaded)
                {
                    // Both arguments are the same path, so CreateMedia takes its name from the
                    // second one.
                    mCurrentMedia = CreateMedia(Files[i].Path, Files[i].Path);

                    yield return StartCoroutine(SaveNewMedia(Files[i].Path, mCurrentMedia, IsVideo(Files[i].Path)));

                    // Marked uploaded only after the upload and the media save have completed, so
                    // the next refresh skips it.
                    Files[i].Uploaded = true;
                    Files[i].Media = mCurrentMedia;
                }
            }

            // Removal happens after the loop so the indices used above stay valid.
            foreach (File file in filesToDelete)
            {
                Files.Remove(file);
            }

            DataManager.Get.DeleteMedias(mediasToDelete);
            yield return new WaitUntil(delegate { return DataManager.Get.IsStepCompleted(); });

            if (Files != null && Files.Count > 0)
            {
                CreateProjectGalery();
            }
            else
            {
                RefreshCompleted();
            }

            yield return null;
        }

        /// <summary>
        /// The name comes from tmpPath unless it is empty. The Url gets a numeric prefix one past
        /// the largest existing media key, or 1 when there are none: keys {3, 7, 12} and
        /// "beach.jpg" give "13_beach.jpg". The media is linked to the current user's library.
        /// </summary>
        private Media CreateMedia(string path, string tmpPath)
        {
            Media media = new Media();
            string name = "";

            if (string.IsNullOrEmpty(tmpPath))
            {
                media.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                name = System.IO.Path.GetFileName(path);
            }
            else
            {
                media.Name = System.IO.Path.GetFileNameWithoutExtension(tmpPath);
                name = System.IO.Path.GetFileName(tmpPath);
            }

            if (DataManager.Get.Medias == null || DataManager.Get.Medias.Count == 0)
            {
                media.Url = "1_" + name;
            }
            else
            {
                media.Url = (DataManager.Get.Medias.Keys.Max() + 1) + "_" + name;
            }

            media.IdLibrary = DataManager.Get.CurrentUser.Library.Id;

            return media;
        }

        /// <summary>
        /// Converts and resizes the file, uploads it under the Url's file name and polls IsBusy
        /// each frame. The type is then detected from the bytes; a 360 video result becomes a plain
        /// video unless the caller passed true, which happens for .mp4 files through IsVideo. The
        /// media is saved and the coroutine waits for DataManager to finish.
        /// </summary>
        private IEnumerator SaveNewMedia(string path, Media media, bool is360Video)
        {
            byte[] filebytes = ResizeMedia.Get.ConvertAndResize(path);
            UploadManager.Get.UploadFtp(filebytes, path, System.IO.Path.GetFileName(media.Url));

            while (UploadManager.Get.IsBusy)
            {
                yield return null;
            }

            mCurrentType = Utils.GetType(filebytes, media.Url);

            if (mCurrentType == DataSql.eMediaType.VIDEO360 && !is360Video)
            {
                mCurrentType = DataSql.eMediaType.VIDEO;
            }

            media.IdMediaType = DataManager.Get.GetIdMediaType(mCurrentType);
            DataManager.Get.SaveNewMedia(media);

            yield return new WaitUntil(delegate
            {
                return DataManager.Get.IsStepCompleted();
            });
        }

        /// <summary>
        /// The first synchronization creates the project; later ones clear its content. Both
        /// continue in CreateSceneGalery.
        /// </summary>
        private void CreateProjectGalery()
        {
            if (mCurrentProjet == null)
            {
                mCurrentProjet = CreateProject();
                mData.CreateProject(mCurrentProjet, CreateSceneGalery);
            }
            else
            {
                mData.ClearProject(mCurrentProjet.Id, CreateSceneGalery);
            }
        }

        /// <summary>
        /// An id of -1 means failure and shows the message in red. Otherwise one space per file is
        /// built in Files order, named "Scene 1", "Scene 2" and so on, each pointing to its file's
        /// media; the first file's media also becomes the project's IdMedia. Three files give three
        /// scenes, all saved in one call.
        /// </summary>
        private void CreateSceneGalery(int idProject, string msg)
        {
            if (idProject == -1)
            {
                ErrorRefresh(msg);
                return;
            }

            mCurrentProjet.SetIdProject(idProject);

            if (Files == null || Files.Count == 0)
            {
                RefreshCompleted();
            }
            else
            {

                List<Space> spaces = new List<Space>();

                for (int i = 0; i < Files.Count; i++)
                {
                    int idMedia = Files[i].Media.Id;

                    if (i == 0)
                    {
                        mCurrentProjet.IdMedia = idMedia;
                    }

                    spaces.Add(CreateSpace("Scene " + (i + 1), idMedia));
                }

                DataManager.Get.SaveNewProjectGaleryArchi(mCurrentProjet, spaces, SaveNewProject_callback);
            }
        }

        /// <summary>
        /// New projects start unpublished, owned by the current user and tagged with the
        /// application version.
        /// </summary>
        private Project CreateProject()
        {
            Project project = new Project();

            project.Name = ProjectName;
            project.IdUser = DataManager.Get.CurrentUser.Data.Id;
            project.IsPublish = false;
            project.Version = MainManager.Get.Version;

            return project;
        }

        private Space CreateSpace(string name, int idMedia)
        {
            Space space = new Space();

            space.Name = name;
            space.IdMedia = idMedia;

            return space;
        }

        /// <summary>
        /// Returns the first entry whose name without extension, full path and byte size all match
        /// exactly, or null.
        /// </summary>
        private File IsInTheList(File current)
        {
            foreach (File file in Files)
            {
                if (current.Name == file.Name && current.Path == file.Path && current.Size == file.Size)
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Hides the login panel and shows folder and project selection.
        /// </summary>
        private void InitCompleted()
        {
            LoadingPanel.SetActive(false);
            FirstPanel.SetActive(true);
        }

        /// <summary>
        /// Restores the text colour after an earlier error; resetting CurrentTimer both restarts
        /// the countdown and replaces the "En cours" text.
        /// </summary>
        private void RefreshCompleted()
        {
            if (Localization.LocalizationManager.Get)
            {
                Text.text = Localization.LocalizationManager.Get.GetValue("[SYNCHRO_COMPLETED]");
            }
            else
            {
                Text.text = "Synchronisation terminée";
            }

            Text.color = Color.white;
            CurrentTimer = 0;
            mRefreshCompleted = true;
            RefreshBtn.interactable = true;
            PreviewBtn.interactable = true;
            BackBtn.interactable = true;

            if (FinishBtn)
            {
                FinishBtn.interactable = true;
            }

            if (PopupCanvas.Get)
            {
                PopupCanvas.Get.HidePopup();
            }
        }

        /// <summary>
        /// Also sets mRefreshCompleted, so Update keeps counting and tries again after TimerRefresh
        /// seconds.
        /// </summary>
        private void ErrorRefresh(string message)
        {
            Text.text = message;
            Text.color = Color.red;
            CurrentTimer = 0;
            mRefreshCompleted = true;
            RefreshBtn.interactable = true;
            PreviewBtn.interactable = false;
            BackBtn.interactable = true;

            if (FinishBtn)
            {
                FinishBtn.interactable = true;
            }

            if (PopupCanvas.Get)
            {
                PopupCanvas.Get.HidePopup();
            }
        }

        #endregion

        #region Callback

        /// <summary>
        /// An empty selection or empty first path is ignored, keeping the previous folder; only the
        /// first path is used.
        /// </summary>
        private void GetFolderBtn_callback(string[] result)
        {
            if (result.Length == 0 || string.IsNullOrEmpty(result[0]))
            {
                return;
            }

            mFolderInfo = new DirectoryInfo(result[0]);
            FolderPath = result[0];
        }

        /// <summary>
        /// An error code of 0 means the project and its scenes were saved.
        /// </summary>
        private void SaveNewProject_callback(int errorCode, string msg)
        {
            if (errorCode != 0)
            {
                Debug.LogError(msg);
                ErrorRefresh(msg);
            }
            else
            {
                RefreshCompleted();
            }
        }

        #endregion


        #region Utils

        /// <summary>
        /// The extension is lowercased, so ".JPG" passes. Audio (.wav, .mp3) and images (.jpg,
        /// .png) are always accepted; .mp4 only when the role allows both video and 360 video.
        /// </summary>
        bool IsValidType(string path)
        {
            string extension = System.IO.Path.GetExtension(path);
            extension = extension.ToLower();

            if (RolesManager.Get.CanUseVideo() && RolesManager.Get.CanUseVideo360())
            {
                if (extension == ".mp4" || extension == ".wav" || extension == ".mp3" || extension == ".jpg" || extension == ".png")
                {
                    return true;
                }

                return false;

            }
            else
            {
                if (extension == ".wav" || extension == ".mp3" || extension == ".jpg" || extension == ".png")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only for .mp4 in any letter case; SaveNewMedia uses it to decide whether a 360
        /// video classification is kept.
        /// </summary>
        bool IsVideo(string path)
        {
            string extension = System.IO.Path.GetExtension(path);
            extension = extension.ToLower();
            if (extension == ".mp4")
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}

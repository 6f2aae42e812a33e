using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ImageMagick;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Color = UnityEngine.Color;
using DataSql;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using Path = System.IO.Path;

public class DownloadManager : MonoBehaviour
{
    public LibraryFile Library;
    public LibraryFile DefaultLibrary;
    [Header("Editor")] public string Folder;
    
    
    public int MaxDownload = 5;
    private static DownloadManager mInstance;
    public static DownloadManager Get
    {
        get
        {
            if (mInstance == null)
            {
                Debug.LogError("DownloadManager not initializated");
            }

            return mInstance;
        }
    }
    public UnityAction<bool> Download_Completed { get; set; }
    public UnityAction<string> Progress_Updated { get; set; }
    private string mProgress;

    public string Progress
    {
        get => mProgress;
        set
        {
            mProgress = value;
            if (Progress_Updated != null)
            {
                Progress_Updated(mProgress);
            }
        }
    }
    
    private string mUrlServer
    {
        get
        {
            if (MainManager.Get != null)
            {
                return MainManager.Get.URLUserServer;
            }
            
            return null;
        }
    }

    public bool IsBusy { get { return mBusyCount > 0; } }

    private string PATH_FILE;
    private const string LIBRARY_FILE = "Library.json";

    private bool mCoroutineLaunch;
    private HashSet<VideoPlayer> mErrorVideo = new HashSet<VideoPlayer>();
    private Dictionary<KeyFile, List<UnityAction<File>>> mCurrentDataDownload;
    private Queue<UnityAction> mDownloadQueue;
    private int mCurrentDownloadCount;
    private int mBusyCount;
    
    #region Unity Callbacks

    private void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (mInstance == null)
        {
            mInstance = this;
        }

        if (transform.parent == null)
            DontDestroyOnLoad(gameObject);
        PATH_FILE = Application.persistentDataPath + "/";
        LoadLibrary();
        mCurrentDataDownload = new Dictionary<KeyFile, List<UnityAction<File>>>();
        mDownloadQueue = new Queue<UnityAction>();
        mCurrentDownloadCount = 0;
    }

    private void Update()
    {
        if (mCurrentDownloadCount >= MaxDownload)
            return;
        if (mDownloadQueue.Count > 0)
        {
            while (mDownloadQueue.Count > 0 && mCurrentDownloadCount < MaxDownload)
            {
                UnityAction download = mDownloadQueue.Dequeue();
                mCurrentDownloadCount++;
                download();
            }
        }
    }
    #endregion
    
    public void GenerateDefaultLibrary()
    {
        DirectoryInfo dir = new DirectoryInfo(Folder);
        WalkDirectoryTree(dir);
    }

    public void WalkDirectoryTree(System.IO.DirectoryInfo root)
    {
        System.IO.FileInfo[] files = null;
        System.IO.DirectoryInfo[] subDirs = null;

        // First, process all the files directly under this folder
        try
        {
            files = root.GetFiles("*.*");
        }
        // This is thrown if even one of the files requires permissions greater
        // than the application provides.
        catch (UnauthorizedAccessException e)
        {
            // This code just writes out the message and continues to recurse.
            Debug.LogError(e.Message);
        }

        catch (DirectoryNotFoundException e)
        {
            Debug.LogError(e.Message);
        }


        if (files != null)
        {
            foreach (System.IO.FileInfo fi in files)
            {
                if (IsCorrectType(fi.Name) &&  DefaultLibrary.Contains(Path.GetFileNameWithoutExtension(fi.Name), fi.Name) == -1)
                {
                    DefaultLibrary.Add(new File(Path.GetFileNameWithoutExtension(fi.Name), fi.Name));
                }
            }

            // Now find all the subdirectories under this directory.
            subDirs = root.GetDirectories();

            foreach (System.IO.DirectoryInfo dirInfo in subDirs)
            {
                // Resursive call for each subdirectory.
                WalkDirectoryTree(dirInfo);
            }
        }
    }

    private bool IsCorrectType(string path)
    {
        string ext = Path.GetExtension(path);
        ext = ext.ToLower();
        if (ext == ".jpg" || ext == ".png")
        {
            return true;
        }

        return false;
    }

    [Serializable]
    public class LibraryFile
    {
        public int UserId;
        public List<File> LocalFiles;

        public LibraryFile()
        {
            UserId = -1;
            LocalFiles = new List<File>();
        }

        public bool IsEmpty()
        {
            if (LocalFiles == null || LocalFiles.Count == 0)
                return true;
            return false;
        }

        public void ClearLocalFiles(List<File> files)
        {
            List<File> lstToDelete = new List<File>();
            bool checkContain = false;
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                checkContain = false;
                for (int j = 0; j < files.Count; j++)
                {
                    if (LocalFiles[i] == files[j])
                    {
                        checkContain = true;
                        break;
                    }
                }

                if (checkContain == false)
                {
                    lstToDelete.Add(LocalFiles[i]);
                }
            }

            foreach (File f in lstToDelete)
            {
                Delete(f);
            }
        }

        public void CheckFiles()
        {
            List<File> lstToDelete = new List<File>();
            foreach (File file in LocalFiles)
            {
                if (!System.IO.File.Exists(Path.Combine(Application.persistentDataPath, file.Url)))
                {
                    lstToDelete.Add(file);
                }
            }

            foreach (File file in lstToDelete)
            {
                Delete(file);
            }
        }

        public void ClearLocalFiles()
        {
            if (LocalFiles == null || LocalFiles.Count == 0)
                return;
            foreach (File file in LocalFiles)
            {
                string localPath = GetPathInside(Application.persistentDataPath, file.Url);
                if (localPath != null)
                    System.IO.File.Delete(localPath);
                file.Clear();
            }

            LocalFiles = new List<File>();
        }

        public File GetFileWithUrl(string url)
        {
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                if (LocalFiles[i].Url == url)
                    return LocalFiles[i];
            }

            return null;
        }

        public int Contains(string name, string url)
        {
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                if (LocalFiles[i].Name == name && LocalFiles[i].Url == url)
                    return i;
            }

            return -1;
        }

        public int Contains(File file)
        {
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                if (LocalFiles[i].Name == file.Name && LocalFiles[i].Url == file.Url)
                    return i;
            }

            return -1;
        }

        public int ContainsUrl(string url)
        {
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                if (LocalFiles[i].Url == url)
                    return i;
            }

            return -1;
        }

        public bool Add(File newFile)
        {
            foreach (File file in LocalFiles)
            {
                if (file == newFile)
                    return false;
            }

            LocalFiles.Add(newFile);
            return true;
        }

        public void Delete(File file)
        {
            for (int i = 0; i < LocalFiles.Count; i++)
            {
                if (LocalFiles[i] == file)
                {
                    Delete(i);
                    return;
                }
            }
        }

        public void Delete(int index, bool deleteLocalFile = true)
        {
            if (index < 0 || index >= LocalFiles.Count)
                return;
            if (deleteLocalFile)
            {
                string localPath = GetPathInside(Application.persistentDataPath, LocalFiles[index].Url);
                if (localPath != null)
                    System.IO.File.Delete(localPath);
            }
            LocalFiles[index].Clear();
            LocalFiles.RemoveAt(index);
        }
    }

    [Serializable]
    public class File
    {
        public string Name;
        public string Url;
        public Texture Texture;
        public Texture SkyTexture;
        public Sprite Sprite;
        public bool IsDefaultLibrary;
        public byte[] Data;
        public bool IsPrivate = true;
        
        public File()
        {
        }

        public File(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public static bool operator ==(File a, File b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object) a == null))
            {
                return false;
            }

            if (((object) b == null))
            {
                return false;
            }

            if (a.Name == b.Name && a.Url == b.Url)
                return true;
            return false;
        }

        public void Clear()
        {
            Destroy(Texture);
            Destroy(SkyTexture);
            Destroy(Sprite);
        }

        public static bool operator !=(File a, File b)
        {
            return !(a == b);
        }
    }
    #region Public

    public void ClearData()
    {
        if (Library != null)
        {
            Library.ClearLocalFiles();
            SaveLibrary();
        }
    }

    public string GetLocalUrlFiles(string urlFile)
    {
        File file = Library.GetFileWithUrl(urlFile);
        if (file == null)
            return null;
        return Path.Combine(PATH_FILE, file.Url);
    }

    public Texture GetTextureFiles(string urlFile, bool skyTexture = false)
    {
        File file = Library.GetFileWithUrl(urlFile);
        if (file == null)
            return null;
        if (skyTexture)
            return file.SkyTexture;
        return file.Texture;
    }

    public int FileExist(string name, string url)
    {
        return Library.Contains(name, url);
    }

    public IEnumerator LoadLocalAsset(byte[] data, string localPath, string name, string url,
        DataSql.eMediaType type)
    {
        File tmpFile = new File(name, url);
        string filePath = GetPathInside(PATH_FILE, url);
        if (filePath == null)
        {
            Debug.LogError("Invalid file path " + url);
            yield break;
        }
        Utils.CreateFolder(Path.GetDirectoryName(filePath));
        Debug.Log("Write file to " + filePath);
        System.IO.File.WriteAllBytes(filePath, data);

        if (type == DataSql.eMediaType.IMAGE || type == DataSql.eMediaType.IMAGE360)
        {
            var tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            tex.LoadImage(data);
            tmpFile.SkyTexture = tex;
            tmpFile.Texture = tex;
        }
        else if (type == DataSql.eMediaType.VIDEO || type == DataSql.eMediaType.VIDEO360)
        {
            VideoPlayer VideoController;
            VideoController = gameObject.AddComponent<VideoPlayer>();
            VideoController.audioOutputMode = VideoAudioOutputMode.None;
            VideoController.url = Path.Combine(PATH_FILE, localPath);
            VideoController.errorReceived += Player_errorReceived;
            VideoController.Prepare();
            while (VideoController.isPrepared == false && !mErrorVideo.Contains(VideoController))
            {
                yield return null;
            }

            if (!mErrorVideo.Remove(VideoController))
            {
                int width = (int) VideoController.width;
                int height = (int) VideoController.height;
                VideoController.frame = 2L;
                RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                VideoController.targetTexture = renderTexture;
                VideoController.Play();
                yield return new WaitForSeconds(1.0f);
                Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

                RenderTexture.active = VideoController.targetTexture;
                tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                tex.Apply();
                VideoController.Pause();
                RenderTexture.active = null;
                tmpFile.SkyTexture = tex;
                tmpFile.Texture = tex;
                VideoController.targetTexture = null;
                Destroy(renderTexture);
            }

            Destroy(VideoController);
        }

        // An entry already listed under this name and url is replaced (Delete ignores -1).
        Library.Delete(Library.Contains(tmpFile), false);
        Library.Add(tmpFile);
        SaveLibrary();
    }

    public void LoadMat_Default(string url, Material mat, bool skybox = false, UnityAction callback = null)
    {
        var file = DefaultLibrary.GetFileWithUrl(url);
        if (file == null)
        {
            file = Library.GetFileWithUrl(url);
        }

        LoadMat_callback(callback, file, mat, skybox);
    }

    public void LoadMat(File file, Material mat, bool skybox = false, UnityAction callback = null)
    {
        if (IsCurrentlyInProgress(file))
        {
            KeyFile keyFile = new KeyFile(file.Name, file.Url);
            mCurrentDataDownload[keyFile].Add((retFile) =>
            {
                LoadMat_callback(callback, retFile, mat, skybox);
                ;
            });
            return;
        }

        int indexLocal = Library.Contains(file);
        if (indexLocal != -1)
        {
            File localFile = Library.LocalFiles[indexLocal];
            if (localFile.Texture != null && localFile.SkyTexture != null)
            {
                LoadMat_callback(callback, localFile, mat, skybox);

                return;
            }
        }

        KeyFile newKeyFile = new KeyFile(file.Name, file.Url);

        mCurrentDataDownload.Add(newKeyFile, new List<UnityAction<File>>());
        mCurrentDataDownload[newKeyFile].Add((retFile) =>
        {
            LoadMat_callback(callback, retFile, mat, skybox);
            ;
        });
        var download = new UnityAction(() =>
        {
            StartCoroutine(
                LoadAsset_Coroutine(file,
                    (retFile) => { DownloadCompleted(retFile); }));
        });
        mDownloadQueue.Enqueue(download);
    }

    public void LoadMat_callback(UnityAction callback, File file, Material mat, bool skybox)
    {
        if (mat != null && file != null)
        {
            if (skybox)
                mat.mainTexture = file.SkyTexture;
            else
                mat.mainTexture = file.Texture;
        }

        if (callback != null && callback.Target != null)
        {
            callback();
        }
    }

    public void GetSprite(Media media, string url, RawImage img, UnityAction callback = null)
    {
        File file = null;
        if (media.IdLibrary == 1)
        {
            file = LoadSprite_Default(url, img, null);
        }

        if (file == null)
        {
            file = new File(media.Name, url);
            if (media.IdLibrary == 1)
            {
                file.IsDefaultLibrary = true;
            }
            
            var isVideo = (media.IdMediaType == (int) DataSql.eMediaType.VIDEO ||
                           media.IdMediaType == (int) DataSql.eMediaType.VIDEO360);
            LoadSprite(file, img, isVideo, callback);
        }
        else
        {
            LoadSprite_callback(callback, file, img);
        }
    }

    private File LoadSprite_Default(string url, RawImage img, UnityAction callback = null)
    {
        File file = DefaultLibrary.GetFileWithUrl(url);
        if (file == null)
        {
            file = Library.GetFileWithUrl(url);
        }

        if (file == null || file.Texture == null)
        {
            return null;
        }
        else
        {
            return file;
        }
    }

    private void LoadSprite(File file, RawImage img, bool isVideo = false, UnityAction callback = null)
    {
        if (IsCurrentlyInProgress(file))
        {
            KeyFile keyFile = new KeyFile(file.Name, file.Url);
            mCurrentDataDownload[keyFile].Add((retFile) =>
            {
                LoadSprite_callback(callback, retFile, img);
                ;
            });
            return;
        }

        int indexLocal = Library.Contains(file);
        if (indexLocal != -1)
        {
            File localFile = Library.LocalFiles[indexLocal];
            if (localFile.Texture != null)
            {
                LoadSprite_callback(callback, localFile, img);

                return;
            }
        }
        
        KeyFile newKeyFile = new KeyFile(file.Name, file.Url);

        mCurrentDataDownload.Add(newKeyFile, new List<UnityAction<File>>());
        mCurrentDataDownload[newKeyFile].Add((retFile) =>
        {
            LoadSprite_callback(callback, retFile, img);
            ;
        });

        if (isVideo)
        {
            var download = new UnityAction(() =>
            {
                StartCoroutine(LoadAssetVideo_Coroutine(file,
                    (retFile) =>
                    {
                        DownloadCompleted(retFile);
                        ;
                    }));
            });
            mDownloadQueue.Enqueue(download);
        }
        else
        {
            var download = new UnityAction(() =>
            {
                StartCoroutine(LoadAsset_Coroutine(file,
                    (retFile) =>
                    {
                        DownloadCompleted(retFile);
                        ;
                    }));
            });
            mDownloadQueue.Enqueue(download);
        }
    }

    public void LoadSprite_callback(UnityAction callback, File file, RawImage img)
    {
        if (img != null && file != null)
        {
            img.texture = file.Texture;
        }

        if (callback != null && callback.Target != null)
        {
            callback();
        }
    }


    public IEnumerator LoadAsset_Coroutine(File file, UnityAction<File> callback)
    {
        mBusyCount++;
        int indexFile = Library.Contains(file);

        if (indexFile == -1)
            yield return StartCoroutine(DownloadFile(file));


        indexFile = Library.Contains(file);
        if (indexFile == -1)
        {
            Debug.LogError("Error on loading file " + file.Url);
            mBusyCount--;
            if (callback != null)
                callback(file);
            yield break;
        }

        file = Library.LocalFiles[indexFile];

        if (file.Texture == null || file.SkyTexture == null)
        {
            byte[] rawData = null;
            try
            {
                using (var image = new MagickImage(Path.Combine(PATH_FILE, file.Url)))
                {
                    if (image.TransformColorSpace(ColorProfile.USWebCoatedSWOP, ColorProfile.SRGB))
                    {
                        Debug.Log(file.Name + " is transformed ");
                    }

                    rawData = image.ToByteArray();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                rawData = file.Data ?? new byte[0];
            }


            var tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            tex.LoadImage(rawData, false);
            file.SkyTexture = tex;
            file.Texture = tex;
        }

        mBusyCount--;
        if (callback != null)
            callback(file);
    }

    public IEnumerator LoadAssetVideo_Coroutine(File file, UnityAction<File> callback)
    {
        mBusyCount++;
        int indexFile = Library.Contains(file);

        if (indexFile == -1)
            yield return StartCoroutine(DownloadFile(file));


        indexFile = Library.Contains(file);
        if (indexFile == -1)
        {
            Debug.LogError("Error on loading file " + file.Url);
            mBusyCount--;
            if (callback != null)
                callback(file);
            yield break;
        }

        file = Library.LocalFiles[indexFile];


        if (file.Texture == null || file.SkyTexture == null)
        {
            VideoPlayer VideoController;
            VideoController = gameObject.AddComponent<VideoPlayer>();
            VideoController.audioOutputMode = VideoAudioOutputMode.None;
            VideoController.url = Path.Combine(PATH_FILE, file.Url);
            VideoController.errorReceived += Player_errorReceived;
            VideoController.Prepare();
            while (VideoController.isPrepared == false && !mErrorVideo.Contains(VideoController))
            {
                yield return null;
            }

            if (!mErrorVideo.Remove(VideoController))
            {
                int width = (int) VideoController.width;
                int height = (int) VideoController.height;
                VideoController.frame = 0L;
                RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                VideoController.targetTexture = renderTexture;
                VideoController.Play();
                yield return new WaitForSeconds(1.0f);
                Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

                RenderTexture.active = VideoController.targetTexture;
                tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                tex.Apply();
                VideoController.Pause();
                RenderTexture.active = null;
                file.SkyTexture = tex;
                file.Texture = tex;
                VideoController.targetTexture = null;
                Destroy(renderTexture);
            }

            Destroy(VideoController);
        }

        mBusyCount--;
        if (callback != null)
            callback(file);
    }

    public IEnumerator LoadAssetAudio_Coroutine(File file, UnityAction<File> callback)
    {
        mBusyCount++;
        int indexFile = Library.Contains(file);

        if (indexFile == -1)
            yield return StartCoroutine(DownloadFile(file));

        indexFile = Library.Contains(file);
        if (indexFile == -1)
        {
            Debug.LogError("Error on loading file " + file.Url);
            mBusyCount--;
            if (callback != null)
                callback(file);
            yield break;
        }

        mBusyCount--;
        if (callback != null)
            callback(file);
    }

    public void RemoveMediaInLibrary(List<string> urls)
    {
        foreach (string url in urls)
        {
            RemoveMediaInLibrary(url);
        }
    }

    public void RemoveMediaInLibrary(string url)
    {
        int index = Library.ContainsUrl(url);
        if (index >= 0)
            Library.Delete(index);
    }

    public void UpdateLibrary(string url, string name)
    {
        int index = Library.ContainsUrl(url);
        if (index >= 0)
            Library.LocalFiles[index].Name = name;
    }

    public Vector2Int GetSpriteSize(string name, string url)
    {
        int index = Library.Contains(name, url);
        if (index >= 0)
        {
            var file = Library.LocalFiles[index];
            if (file.Texture)
                return new Vector2Int(file.Texture.width, file.Texture.height);
        }

        index = DefaultLibrary.Contains(name, url);
        if (index >= 0)
        {
            var file = DefaultLibrary.LocalFiles[index];
            if (file.Texture)
                return new Vector2Int(file.Texture.width, file.Texture.height);
        }

        return new Vector2Int(100, 100);
    }

    public void ClearLocalFiles(List<Media> medias)
    {
        List<File> dataFile = new List<File>();
        foreach (Media media in medias)
        {
            File file = new File(media.Name, media.Url);
            dataFile.Add(file);
        }

        Library.CheckFiles();
        Library.ClearLocalFiles(dataFile);
    }

    public void SaveLibrary(int userId = -1)
    {
        if (userId != -1)
            Library.UserId = userId;
        Utils.ToJsonFile<LibraryFile>(Library, Path.Combine(PATH_FILE, LIBRARY_FILE));
    }

    public bool IsDefaultFileIsPublic(string name, string url)
    {
        int indexLibraryDef = DefaultLibrary.Contains(name, url);

        if (indexLibraryDef == -1)
            return false;

        if (DefaultLibrary.LocalFiles[indexLibraryDef].IsPrivate)
            return false;

        return true;
    }
    #endregion

    #region Private

    private bool IsCurrentlyInProgress(File file)
    {
        KeyFile key = new KeyFile(file.Name, file.Url);
        if (mCurrentDataDownload.ContainsKey(key))
        {
            return true;
        }

        return false;
    }

    private void DownloadCompleted(File file)
    {
        KeyFile key = new KeyFile(file.Name, file.Url);
        List<UnityAction<File>> list = mCurrentDataDownload[key];
        if (list != null)
        {
            foreach (UnityAction<File> action in list)
            {
                action(file);
            }
        }

        if (mCurrentDataDownload.ContainsKey(key))
        {
            mCurrentDataDownload.Remove(key);
        }

        mCurrentDownloadCount--;
    }
    private void LoadLibrary()
    {
        string path = Path.Combine(PATH_FILE, LIBRARY_FILE);

        Library = FromJsonFile<LibraryFile>(path);
        if (!mCoroutineLaunch)
        {
            if (Library == null)
            {
                Library = new LibraryFile();
                Debug.Log("New file Library.json create");
            }

            ClearCacheLibrary();
        }
    }

    private T FromJsonFile<T>(string path)
    {
        T obj;

        try
        {
            if (path.Contains("://"))
            {
                StartCoroutine(FromFileWithUrl(path, CallbackDownloadJsonFile));
                mCoroutineLaunch = true;
                return default;
            }

            if (!System.IO.File.Exists(path))
            {
                Debug.LogError("Not found the file in persistant folder");
                return default;
            }

            obj = JsonUtility.FromJson<T>(System.IO.File.ReadAllText(path, Encoding.UTF8));
        }
        catch (Exception e)
        {
            Debug.LogError("Serialization.FromjsonFile - exception " + e);
            return default;
        }

        return obj;
    }
    
    private IEnumerator FromFileWithUrl(string path, Action<string, bool> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get(new Uri(path));

        yield return www.SendWebRequest();

        string resultDownload = www.downloadHandler.text;
        if (www.isHttpError || www.isNetworkError)
        {
            callback(resultDownload, true);
        }
        else
        {
            callback(resultDownload, false);
        }
    }
    
    private void CallbackDownloadJsonFile(string data, bool error)
    {
        if (error)
        {
            Debug.LogError("Download json file Library.json failed: " + data);
        }

        if (string.IsNullOrEmpty(data))
        {
            Debug.LogError("Not found the file Library.json or is empty");
            Library = new LibraryFile();
            Debug.Log("New file Library.json create");
        }
        else
        {
            Library = Utils.FromJsonString<LibraryFile>(data);
        }

        ClearCacheLibrary();
        mCoroutineLaunch = false;
    }

    private static string GetPathInside(string baseFolder, string relativePath)
    {
        string fullBase = Path.GetFullPath(baseFolder);
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            fullBase += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(fullBase, relativePath));
        if (!fullPath.StartsWith(fullBase, StringComparison.Ordinal))
            return null;
        return fullPath;
    }

    private IEnumerator DownloadFile(File file)
    {
        string localPath = GetPathInside(PATH_FILE, file.Url);
        if (localPath == null)
        {
            Debug.LogError("Invalid file path " + file.Url);
            yield break;
        }

        UnityWebRequest uwr;
        if (file.IsDefaultLibrary)
            uwr = new UnityWebRequest(new Uri(Path.Combine(MainManager.Get.URLDefaultUserServer, file.Url)), "GET");
        else
            uwr = new UnityWebRequest(new Uri(Path.Combine(mUrlServer, file.Url)), "GET");

        Utils.CreateFolder(Path.GetDirectoryName(localPath));
        uwr.downloadHandler = new DownloadHandlerFile(localPath);

        var request = uwr.SendWebRequest();
        while (request.isDone == false)
        {
            yield return null;
        }

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.LogError("Download " + file.Name + " error: " + uwr.error);
            Debug.LogError(file.Url);
        }
        else
        {
            Library.Add(file);
            SaveLibrary(DataManager.Get.CurrentUser.Data.Id);
        }
        uwr.Dispose();
    }
    #endregion
    private void ClearCacheLibrary()
    {
        foreach (File file in Library.LocalFiles)
        {
            file.SkyTexture = null;
            file.Texture = null;
            file.Sprite = null;
        }
    }
    
    private void Player_errorReceived(VideoPlayer source, string message)
    {
        mErrorVideo.Add(source);
        Debug.LogError(message, this);
    }


    private struct KeyFile
    {
        public string Name;
        public string Url;

        public KeyFile(string name, string url)
        {
            Name = name;
            Url = url;
        }
    }
}

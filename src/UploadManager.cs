/*
 * Singleton that sends files to the user's server folder, either over FTP with WebClient or by an
 * HTTP multipart POST to a PHP script, and can also delete a file or create the folder over FTP.
 * The folder name is the last segment of MainManager's user server URL. IsBusy and Error are
 * shared by every operation, so a caller can wait for IsBusy to turn false and then read Error for
 * the latest transfer. DeleteFile sets IsBusy but never Error.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Net;
using System;
using System.Security.Cryptography.X509Certificates;

public class UploadManager : MonoBehaviour
{
    public string FTPUserName = "FTP_USER_PLACEHOLDER";
    public string FTPPassword = "FTP_PASSWORD_PLACEHOLDER";

    static UploadManager mInstance;

    private const string FILE_UPLOAD = "uploadFile.php";

    /// <summary>
    /// Returns null, after logging an error, when no instance has woken yet.
    /// </summary>
    public static UploadManager Get
    {
        get
        {
            if (mInstance == null)
                Debug.LogError("UploadManager not initializated");
            return mInstance;
        }
    }

    public bool IsBusy { get; set; }
    public bool Error { get; private set; }

    void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        else if (mInstance == null)
            mInstance = this;

        if (transform.parent == null)
            DontDestroyOnLoad(gameObject);
    }

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Only exceptions thrown while the upload starts are handled here; completion arrives in
    /// OnDataUploadCompleted, which clears IsBusy and disposes the client. path supplies only the
    /// remote name when filename is empty, so "C:/media/photo.jpg" gives "photo.jpg", and that name
    /// passes through Utils.RemoveDiacritics.
    /// </summary>
    public void UploadFtp(byte[] data, string path, string filename = null)
    {
        // World Variables
        IsBusy = true;
        Error = false;
        WebClient client = new WebClient();
        Uri uri = null;
        if (string.IsNullOrEmpty(filename))
            uri = new Uri(MainManager.FTP_SERVER_ADDR + Path.GetFileName(MainManager.Get.URLUserServer) + "/" + Utils.RemoveDiacritics(new FileInfo(path).Name));
        else
            uri = new Uri(MainManager.FTP_SERVER_ADDR + Path.GetFileName(MainManager.Get.URLUserServer) + "/" + Utils.RemoveDiacritics(filename));

        client.UploadProgressChanged += new UploadProgressChangedEventHandler(OnFileUploadProgressChanged);
        client.UploadDataCompleted += new UploadDataCompletedEventHandler(OnDataUploadCompleted);
        client.Credentials = new NetworkCredential(FTPUserName, FTPPassword);
        try
        {
            client.UploadDataAsync(uri, data);
        }
        catch (Exception ex)
        {
            Debug.Log("Error : " + ex.Message);
            client.Dispose();
            Error = true;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Both flags are set before the coroutine starts, so a caller sees IsBusy at once.
    /// </summary>
    public void UploadFtp(byte[] data, string filename)
    {
        IsBusy = true; 
        Error = false;
        StartCoroutine(UploadFtp_Coroutine(data, filename));
    }

    public IEnumerator UploadFtp_Coroutine(byte[] data, string filename)
    {
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        // The server script receives the user folder name next to the file section.
        formData.Add(new MultipartFormDataSection("userFolder", Path.GetFileName(MainManager.Get.URLUserServer)));
        formData.Add(new MultipartFormFileSection(filename, data));

        string url = MySql.MySqlHandler.Get.Data.GetUrlPhpFolder() + MySql.MySqlHandler.Get.Data.UploadFile;
        UnityWebRequest www = UnityWebRequest.Post(url, formData);
        yield return www.SendWebRequest();
        // isNetworkError covers connection failures and isHttpError a response code of 400 or
        // more; either one sets Error.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError(www.error);
            IsBusy = false;
            Error = true;
        }
        else
        {
            Debug.Log("WWWForm: " + www.downloadHandler.text);
            IsBusy = false;
            Error = false;
        }
        www.Dispose();
    }

    /// <summary>
    /// The FTP delete runs synchronously before the single yield, so the frame blocks until the
    /// server answers; any exception just clears IsBusy.
    /// </summary>
    public IEnumerator DeleteFile(string path)
    {
        IsBusy = true;
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(MainManager.FTP_SERVER_ADDR + Path.GetFileName(MainManager.Get.URLUserServer) + "/" + path);
        request.Method = WebRequestMethods.Ftp.DeleteFile;
        request.Credentials = new NetworkCredential(FTPUserName, FTPPassword);

        try
        {
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                IsBusy = false;
                Debug.Log(response.StatusDescription);
            }
        }
        catch { IsBusy = false; }

        yield return null;
    }

    /// <summary>
    /// Blocks until the server replies and returns the FTP status code as an int, such as 257 for
    /// PathnameCreated; any other returned code is logged as an error.
    /// </summary>
    public int MakeLibraryDir()
    {
        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(MainManager.FTP_SERVER_ADDR + Path.GetFileName(MainManager.Get.URLUserServer));
        request.Method = WebRequestMethods.Ftp.MakeDirectory;
        request.Credentials = new NetworkCredential(FTPUserName, FTPPassword);

        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
        {
            if(response.StatusCode != FtpStatusCode.PathnameCreated)
                Debug.LogError(response.StatusDescription);
            return (int)response.StatusCode;
        }
    }

    private void OnFileUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
    {
        Debug.Log("Uploading Progreess: " + e.ProgressPercentage);
    }

    /// <summary>
    /// Runs when the asynchronous upload ends; Error is set before IsBusy falls, so anyone waiting
    /// on IsBusy reads the final error state.
    /// </summary>
    private void OnDataUploadCompleted(object sender, UploadDataCompletedEventArgs e)
    {
        Debug.Log("File Uploaded event");
        if(e.Error != null)
        {
            Debug.LogError(e.Error.Message);
            Error = true;
        }
        ((WebClient)sender).Dispose();
        IsBusy = false;
    }
}

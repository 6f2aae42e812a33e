/*
 * Opens native file and folder pickers through StandaloneFileBrowser, each limited to a set of
 * extensions, and passes the chosen paths to the caller's callback when the asynchronous dialog
 * returns. One instance is kept and reached through the static Get accessor set up in Awake. The
 * allowed video types depend on the current role in RolesManager, so the combined filters are
 * rebuilt from the role every time they are read. The callback receives whatever path array the
 * picker reports, with no checking done here.
 */
using SFB;
using UnityEngine;
using UnityEngine.Events;

public class FileBrowserManager : MonoBehaviour
{
    readonly string[] IMAGE_EXT = { "jpg", "png" };
    /// <summary>
    /// Reads RolesManager on each access, so a role change applies to the next dialog. It gives mp4
    /// only when a RolesManager exists and the role allows both plain and 360 video; otherwise it
    /// gives null.
    /// </summary>
    string[] VIDEO_EXT
    {
        get
        {
            if (RolesManager.Get != null && RolesManager.Get.CanUseVideo() && RolesManager.Get.CanUseVideo360())
                return new string[] { "mp4" };
            else
                return null;
        }
    }
    readonly string[] AUDIO_EXT = { "mp3", "wav" };
    /// <summary>
    /// Recomputed on every read because VIDEO_EXT can change with the role. The order is image
    /// extensions, then video, then audio.
    /// </summary>
    string[] ALL_EXT
    {
        get
        {
            return Utils.Concat(Utils.Concat(IMAGE_EXT, VIDEO_EXT), AUDIO_EXT);
        }
    }
    #region static
    private static FileBrowserManager mInstance;
    public static FileBrowserManager Get
    {
        get
        {
            if (mInstance == null)
                Debug.LogError("FileBrowserManager not initializated");
            return mInstance;
        }
    }
    /// <summary>
    /// A second copy destroys its whole GameObject and stops, so Get keeps pointing at the first
    /// instance. DontDestroyOnLoad is applied only when the object sits at the scene root, because
    /// Unity keeps only root objects across scene loads.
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
    }
    #endregion

    /// <summary>
    /// Stops every coroutine started on this component.
    /// </summary>
    public void Close()
    {
        this.StopAllCoroutines();
    }

    public void OpenAsset(UnityAction<string[]> callback, bool multiselect)
    {
        var extensions = new[] { new ExtensionFilter("All Files", ALL_EXT) };
        // Both branches make the same call and differ only in the dialog title, singular or
        // plural, which multiselect selects.
        if (multiselect)
        {
            StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez les fichiers à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
        }
        else
        {
            StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez le fichiers à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
        }
    }

    public void OpenFolder(UnityAction<string[]> callback)
    {
        // The multiselect argument is false, so the user picks a single folder; the resulting path
        // array is passed through unchanged.
        StandaloneFileBrowser.OpenFolderPanelAsync("Sélectionnez le dossiers à importer", "", false, (string[] paths) => { callback.Invoke(paths); });
    }

    public void Open360Asset(UnityAction<string[]> callback, bool multiselect)
    {
        // The 360 filter holds the image extensions plus the video part, which follows the role
        // check in VIDEO_EXT.
        var extensions = new[] { new ExtensionFilter("All Files", Utils.Concat(IMAGE_EXT, VIDEO_EXT)) };
        StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez les fichiers à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
    }

    public void OpenImage(UnityAction<string[]> callback, bool multiselect)
    {
        var extensions = new[] { new ExtensionFilter("Image", IMAGE_EXT) };
        StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez l'image à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
    }

    public void OpenVideo(UnityAction<string[]> callback, bool multiselect)
    {
        var extensions = new[] { new ExtensionFilter("Video", VIDEO_EXT) };
        StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez l'image à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
    }

    public void OpenAudio(UnityAction<string[]> callback, bool multiselect)
    {
        var extensions = new[] { new ExtensionFilter("Audio", AUDIO_EXT) };
        StandaloneFileBrowser.OpenFilePanelAsync("Sélectionnez l'image à importer", "", extensions, multiselect, (string[] paths) => { callback.Invoke(paths); });
    }
}

/*
 * A row for a file chosen for import that shows the file name without its extension, keeps the
 * full path, and hands itself to a delete callback. For .mp4 files it asks ResizeMedia to check
 * the video, and VideoInfo then either marks the row invalid or records whether the video is 360.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MediaItemBis : MonoBehaviour
{
    public TMP_Text Text;
    public Button DeleteBtn;

    public string PathFile { get; set; }
    public bool IsValid { get; set; }
    public bool IsVideo360 { get; set; }

    private UnityAction<MediaItemBis> mAction;

    public void Init(string path, UnityAction<MediaItemBis> deleteAction)
    {
        Text.text = Path.GetFileNameWithoutExtension(path);
        PathFile = path;
        mAction = deleteAction;

        // Non-video files stay valid; only the .mp4 check can clear IsValid.
        IsValid = true;
        IsVideo360 = false;

        if (IsVideo(path))
        {
            ResizeMedia.Get.IsCorrectVideo(path, VideoInfo);
        }
    }

    public void DeleteMedia()
    {
        if (mAction != null)
        {
            mAction.Invoke(this);
        }
    }

    public void VideoInfo(bool isValid, bool is360)
    {
        if (!isValid)
        {
            Text.text += " Erreur (fichier trop grand, il ne sera pas importé)";
            Text.color = Color.red;
            IsValid = false;
            return;
        }
        IsVideo360 = is360;
    }

    private bool IsVideo(string path)
    {
        // The extension is lowered first, so ".MP4" also counts as a video.
        if (Path.GetExtension(path).ToLower() == ".mp4") return true;
        return false;
    }

}

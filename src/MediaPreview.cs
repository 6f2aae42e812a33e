/*
 * A hover preview for a media. Show activates the panel, hides the image behind a loading
 * indicator and starts a download into it, and the callback then reveals the image once the
 * download completes.
 */
using DataSql;
using UnityEngine;
using UnityEngine.UI;

public class MediaPreview : MonoBehaviour
{
    public GameObject Loading;
    public RawImage Preview;

    public void Show(Media media)
    {
        gameObject.SetActive(true);
        Preview.gameObject.SetActive(false);
        Loading.SetActive(true);
        DownloadManager.Get.GetSprite(media, media.Url, Preview, DisplayPreview);
    }

    private void DisplayPreview()
    {
        if (Utils.IsNullOrDestroyed(this))
        {
            return; // L'objet Unity a été détruit
        }

        if (this == null && gameObject == null)
        {
            return; // Gérer le cas où l'objet Unity a été détruit
        }

        Preview.gameObject.SetActive(true);
        Loading.SetActive(false);
    }
}

/*
 * Activates itself and loads a media item's image from its URL into Img.
 */
using DataSql;
using UnityEngine;
using UnityEngine.UI;


public class UIMediaImage : MonoBehaviour
{
    public RawImage Img;

    public void Init(Media media)
    {
        gameObject.SetActive(true);
        DownloadManager.Get.GetSprite(media, media.Url, Img);
    }
}

/*
 * Shows a media's thumbnail with a loading indicator. LoadMedia hides the icon, shows loading and
 * asks the download manager for the sprite; its completion callback, ChangeImage, reveals the icon
 * and hides loading.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DataSql;

public class UIPreviewMedia : MonoBehaviour
{
    public RawImage Icon;
    public TMP_Text Name;
    public GameObject Loading;

    public UINewSpace NewSpace { get; set; }

    private UINewSpace.TypeMedia mType;
    
    public void LoadMedia(Media media)
    {
        StopAllCoroutines();

        if (Loading) Loading.SetActive(true);
        if (Name) Name.text = media.Name;
        Icon.enabled = false;

        mType = UINewSpace.TypeMedia.IMAGE;

        // Audio media get no thumbnail request, so loading stays visible and the icon stays
        // hidden.
        if (DataManager.Get.GetMediaType(media.IdMediaType).Name != eMediaType.AUDIO)
        {
            DownloadManager.Get.GetSprite(media, media.Url, Icon, ChangeImage);
        }
    }

    public void SetSelectedMedia()
    {
        NewSpace.SetSelectedMedia(transform.GetSiblingIndex(), Name.text, mType);
    }

    public void Clear()
    {
        Icon.enabled = false;
        if (Loading) Loading.SetActive(false);
    }

    private void ChangeImage()
    {
        // The callback can arrive after this component is destroyed; in that case it does nothing.
        if (Utils.IsNullOrDestroyed(this)) return;
        if (this == null && gameObject == null) return;

        if (Loading) Loading.SetActive(false);
        Icon.enabled = true;
    }
}

/*
 * A selectable thumbnail of a media in a media detail view. Setup loads its image, or the audio
 * icon for audio, sets a title and caches the media's ids and usage count. Clicking it highlights
 * it and makes it the parent's CurrentSelected, while deselecting only removes the highlight.
 */
using DataSql;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class MediaItemHotspot : MonoBehaviour
{
    public int IdMedia { get; set; }
    public RawImage Img;
    public GameObject Loading;
    public TMP_Text Title;
    public Image Selected;
    public Sprite AudioIcon;
    public int CountUsed { get; set; }
    public int IdLibrary { get; set; }
    public UIMediaDetail Parent { get; set; }
    public int IdCategory { get; set; }


    public void Setup(Media media)
    {
        if (DataManager.Get.GetMediaType(media.IdMediaType).Name != eMediaType.AUDIO)
        {
            Loading.SetActive(true);
            DownloadManager.Get.GetSprite(media, media.Url, Img, SpriteReady);
        }
        else
        {
            Img.texture = AudioIcon.texture;
            Loading.SetActive(false);
        }

        // Names in library 1 are treated as localization keys when the localization manager
        // reports them valid; otherwise the raw name is shown.
        if (media.IdLibrary == 1 && Localization.LocalizationManager.Get.IsValid(media.Name))
        {
            Title.text = Localization.LocalizationManager.Get.GetValue(media.Name);
        }
        else Title.text = media.Name;

        Selected.enabled = false;
        IdMedia = media.Id;
        IdLibrary = media.IdLibrary;
        IdCategory = media.IdCategory;

        // Counted once here; this class does not refresh it afterwards.
        CountUsed = DataManager.Get.CountMediaUsed(IdMedia);
    }

    /// <summary>
    /// The download can finish after this item has been destroyed, and the early returns keep the
    /// loading indicator and image from being touched then.
    /// </summary>
    private void SpriteReady()
    {
        if (Utils.IsNullOrDestroyed(this))
        {
            return; // L'objet Unity a été détruit
        }

        if (this == null && gameObject == null)
        {
            return; // Gérer le cas où l'objet Unity a été détruit
        }

        Loading.SetActive(false);
        Img.enabled = true;
    }

    public void OnSelected_Click()
    {
        Selected.enabled = true;

        if (Parent)
        {
            Parent.CurrentSelected = this;
        }
    }

    public void OnDeselected_Click()
    {
        Selected.enabled = false;
    }
}

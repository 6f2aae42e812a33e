using System;
using UnityEngine;

using UnityEngine.UI;

using DataSql;

/// <summary>
/// Holds a hotspot's media object and up to five action buttons around it, all reset on each Init.
/// </summary>
public class UIHotspotDisplayMedia : MonoBehaviour
{
    [Serializable]
    public class HotspotMedia
    {
        public Button Btn;
        public Text Text;

        public void SetActive(bool value)
        {
            Btn.gameObject.SetActive(value);
            Text.gameObject.SetActive(value);
            // Listeners are removed on hide so reused buttons do not stack handlers across
            // hotspots.
            if (!value) Btn.onClick.RemoveAllListeners();
        }
    }

    public HotspotMedia Center;
    public HotspotMedia Top;
    public HotspotMedia Bottom;
    public HotspotMedia Right;
    public HotspotMedia Left;

    private GameObject mMediaToDisplay;

    /// <summary>
    /// Permet d'initialiser le média pour afficher ou non les boutons supplémentaires
    /// </summary>
    /// <param name="media">Le media à afficher</param>
    public void Init(GameObject media, string name)
    {
        ResetBtns();
        mMediaToDisplay = media;
        // In VR preview the media starts hidden, and the centre button, named after the hotspot,
        // shows it.
        if (PreviewVR.Get.enabled)
        {
            mMediaToDisplay.SetActive(false);
            Center.Text.text = name;
            Center.SetActive(true);
            Center.Btn.onClick.AddListener(DisplayMediaWithCenterBtn);
        }
    }

    public void HideMedia()
    {
        if (mMediaToDisplay != null) mMediaToDisplay.SetActive(false);
    }

    /// <summary>
    /// Permet de désactiver tous les boutons
    /// </summary>
    private void ResetBtns()
    {
        Center.SetActive(false);
        Top.SetActive(false);
        Bottom.SetActive(false);
        Left.SetActive(false);
        Right.SetActive(false);
    }

    /// <summary>
    /// Juste afficher ou non le média
    /// </summary>
    private void DisplayMedia()
    {
        // Toggles, so each call flips visibility.
        mMediaToDisplay.SetActive(!mMediaToDisplay.activeSelf);
    }

    /// <summary>
    /// En plus d'afficher ou non le média, désactive le bouton central
    /// </summary>
    private void DisplayMediaWithCenterBtn()
    {
        mMediaToDisplay.SetActive(!mMediaToDisplay.activeSelf);
        Center.SetActive(false);
    }

    private void SetupIcon(Button btn, int idIcon)
    {
        // Icon id 0 means no custom icon; the button keeps its default image.
        if (idIcon != 0)
        {
            Media imageData = DataManager.Get.GetMedia(idIcon);
            if (imageData != null)
            {
                RawImage rawImage = btn.GetComponent<RawImage>();
                DownloadManager.Get.GetSprite(imageData, imageData.Url, rawImage);
            }
        }
    }
}

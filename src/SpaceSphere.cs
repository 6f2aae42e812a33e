/*
 * Shows one space on the sphere. Display looks up the space's media and routes it by media type to
 * the image or video manager, optionally resets the camera, then fills hotspots and audio. Start
 * hands this object to the video, image and hotspot managers and hides the sphere, so a Display
 * call must come before anything reads Space. The current space and media are held in Space and
 * mMedia, which the private display helpers read. ReturnToMainSphere and the int overload take the
 * same path after fetching the space from the data manager.
 */
using System.Collections.Generic;
using UnityEngine;

using DataSql;
using Space = DataSql.Space;

public class SpaceSphere : MonoBehaviour
{
    public VideoManager VideoManager;
    public ImageManager ImageManager;
    public HotspotManager HotspotManager;
    public AudioManager AudioManager;
    public Transform Sphere;

    public Space Space { get; set; }

    /// <summary>
    /// Media record of the current space, replaced on each Display call; null makes DisplayMedia
    /// show the default background.
    /// </summary>
    private Media mMedia;
    private DataManager mData;
    /// <summary>
    /// Resolved from DataManager.Get on first read and cached after that.
    /// </summary>
    public DataManager Data
    {
        get
        {
            if (mData == null) mData = DataManager.Get;
            return mData;
        }
    }

    private void Start()
    {
        VideoManager.SpaceSphere = this;
        ImageManager.SpaceSphere = this;
        HotspotManager.SpaceSphere = this;

        // The sphere stays hidden, with audio and video stopped, until a Display call.
        Disable();
    }

    private void Update()
    {

    }

    public void Disable()
    {
        StopAudio();
        StopVideo();
        Sphere.gameObject.SetActive(false);
    }

    public void Display(int idSpace, bool resetView)
    {
        Display(Data.GetSpace(idSpace), resetView);
    }

    public void Display(Space space, bool resetView)
    {
        Sphere.gameObject.SetActive(true);

        // données 
        Space = space;
        mMedia = Data.GetMedia(space.IdMedia);

        // affichage
        DisplayMedia();
        // The rotation reset runs after the media is set up and before the hotspots, so it uses
        // the new space's stored angles.
        if (resetView) SetRotation();
        DisplayHotspot();
        DisplayAudio();
    }

    /// <summary>
    /// Shows a supplied hotspot list instead of the space's own hotspots; it leaves audio
    /// untouched, and resetView defaults to false.
    /// </summary>
    public void Display(Space space, List<DataSql.Hotspot> hotspots, bool resetView = false)
    {
        Sphere.gameObject.SetActive(true);

        // données 
        Space = space;
        mMedia = Data.GetMedia(space.IdMedia);

        // affichage
        DisplayMedia();
        if (resetView) SetRotation();
        HotspotManager.Display(hotspots);
    }

    /// <summary>
    /// Va recupérer l'id de la sphere principal
    /// Affiche la sphere
    /// Créer des interactions s'il y en a
    /// </summary>
    public void ReturnToMainSphere()
    {
        int idMainSpace = Data.GetIdDefaultSpace();
        Display(Data.GetSpace(idMainSpace), true);
    }

    public void HighlightHotspot(Hotspot hotspot, bool value)
    {
        HotspotManager.HighlightHotspot(hotspot, value);
    }

    public void DisableHotspotEditor()
    {
        HotspotManager.SetHotspotEditor(false);
    }

    public void EnableHotspotEditor()
    {
        HotspotManager.SetHotspotEditor(true);
    }

    // --unified methods-- //

    public void PlayAudio()
    {
        DisplayAudio();
    }
    public void PlayVideo()
    {
        VideoManager.Play();
    }
    public void StopVideo()
    {
        VideoManager.ResetVideo();
    }
    public void StopAudio()
    {
        AudioManager.Stop();
    }


    public void SetRotation()
    {
        // The space's angles are applied as Euler degrees to the main camera, not to the sphere.
        Vector3 rotationParameters = Space.GetRotation();
        Quaternion rotation = new Quaternion();
        rotation.eulerAngles = rotationParameters;

        Camera.main.transform.rotation = rotation;
    }

    /// <summary>
    /// Permet d'afficher les différents boutons de la sphère
    /// et créer les interactions possibles 
    /// </summary>
    private void DisplayHotspot()
    {
        HotspotManager.Display(Space.Id);
    }

    private void DisplayMedia()
    {
        if (mMedia == null)
        {
            DisplayDefaultBg();
            return;
        }

        // A media type other than IMAGE360 or VIDEO360 hides both the image and the video manager.
        switch (Data.GetMediaType(mMedia.IdMediaType).Name)
        {
            case eMediaType.IMAGE360:
                DisplayImage360();
                break;

            case eMediaType.VIDEO360:
                DisplayVideo360();
                break;

            default:
                DisplayNothing();
                break;
        }
    }

    private void DisplayNothing()
    {
        if (ImageManager) ImageManager.gameObject.SetActive(false);
        if (VideoManager) VideoManager.gameObject.SetActive(false);
    }

    private void DisplayVideo360()
    {
        VideoManager.Display(mMedia, Space.IdSpaceOnEnded);
        ImageManager.gameObject.SetActive(false);
    }

    private void DisplayImage360()
    {
        ImageManager.Display(mMedia, Space.IdSpaceOnEnded, Space.Duration);
        VideoManager.gameObject.SetActive(false);
    }

    private void DisplayDefaultBg()
    {
        ImageManager.DisplayDefaultImage(Space.IdSpaceOnEnded, Space.Duration);
        VideoManager.gameObject.SetActive(false);
    }

    private void DisplayAudio()
    {
        // An IdSound of 0 means no sound, so playback stops.
        if (Space.IdSound == 0)
        {
            AudioManager.Stop();
            return;
        }

        // Sound starts only while VR preview is enabled; otherwise a nonzero IdSound leaves the
        // current audio as it is.
        if (PreviewVR.Get.enabled)
        {
            Media media = Data.GetMedia(Space.IdSound);
            if(media != null) AudioManager.PlayMedia(media.Url);
        }
    }
}

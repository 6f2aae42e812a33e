/*
 * Plays a video media item inside a UI raw image. Init wires the preparation and start events,
 * uses a local file path when the download manager has one and a server URL otherwise, shows the
 * thumbnail and starts preparation. Once preparation ends, the video renders into a RenderTexture
 * that this component owns and frees in OnDestroy. Play, pause and rewind keep the play button's
 * sprite in step with the player state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using DataSql;

public class UIMediaVideo : MonoBehaviour
{
    public VideoPlayer Player;
    public Button BtnPlay;
    public Sprite PauseSprite;
    public Sprite PlaySprite;
    public RawImage Image;

    /// <summary>
    /// Output texture created by GenerateTexture; it is destroyed and replaced when the video size
    /// changes.
    /// </summary>
    private RenderTexture mTexture;
    private bool mAutoplay;
    private bool mLoop;

    public void OnDestroy()
    {
        if (mTexture != null) Destroy(mTexture);
        mTexture = null;
    }

    public void Init(Media media, bool autoplay, bool loop)
    {
        gameObject.SetActive(true);
        mAutoplay = autoplay;
        mLoop = loop;

        Player.prepareCompleted += Player_prepareCompleted;
        Player.started += Player_started;

        string filePath = DownloadManager.Get.GetLocalUrlFiles(media.Url);
        // A cached local file comes first; otherwise media with IdLibrary 1 load from the default
        // user server and all other media from the user server, joined to the media's Url with a
        // slash.
        if (!string.IsNullOrEmpty(filePath)) Player.url = filePath;
        else if(media.IdLibrary == 1) Player.url = MainManager.Get.URLDefaultUserServer + "/" + media.Url;
        else Player.url = MainManager.Get.URLUserServer + "/" + media.Url;

        Player.isLooping = mLoop;

        Image.texture = DownloadManager.Get.GetTextureFiles(media.Url, false);

        Player.Prepare();
    }

    /// <summary>
    /// On cache au lieu de fermer la vidéo
    /// car la vidéo continue de tourner 
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible)
        {
            gameObject.SetActive(true);
            // Showing resumes playback only when autoplay was requested; hiding stops the player
            // instead of pausing it.
            if (mAutoplay) Player.Play();
        }
        else
        {
            Player.Stop();
            gameObject.SetActive(false);
        }
    }

    private void Player_prepareCompleted(VideoPlayer source)
    {
        // Player.width and height are valid only after preparation, hence the texture is built
        // here, again for a video of another size; Init showed the thumbnail meanwhile.
        if (Player.targetTexture == null || Player.targetTexture.width != Player.width || Player.targetTexture.height != Player.height) GenerateTexture();
        else Image.texture = Player.targetTexture;
    }

    public void PlayPause()
    {
        if (Player.isPlaying) Player.Pause();
        else Player.Play();

        // The sprite is switched after the call so that it reflects the new isPlaying state.
        SwitchSpriteBtn();
    }

    public void StopPlayer()
    {
        Player.frame = 1;
        Player.Stop();
    }

    public void Rewind()
    {
        StopPlayer();
        SwitchSpriteBtn();
    }

    private void SwitchSpriteBtn()
    {
        if (Player.isPlaying) BtnPlay.image.sprite = PauseSprite;
        else BtnPlay.image.sprite = PlaySprite;
    }

    private void Player_started(VideoPlayer source)
    {
        SwitchSpriteBtn();
    }

    private void GenerateTexture()
    {
        if (mTexture != null) Destroy(mTexture);
        // Sized from the prepared video, with a 24-bit depth buffer and ARGB32 colour.
        mTexture = new RenderTexture((int)Player.width, (int)Player.height, 24, RenderTextureFormat.ARGB32);

        Player.targetTexture = mTexture;
        Image.texture = mTexture;
    }
}

/*
 * Plays a space's video through a VideoPlayer into one of several preset RenderTextures, which is
 * also set on a material. Display picks the default server or the user server URL, shows a loading
 * title and prepares the clip. The prepare callback chooses a texture by video width and starts
 * playback. Outside VR preview, the start callback jumps to one second and pauses to leave a still
 * frame; in VR, the end of the clip can load another space. Disabling the component stops the
 * player, clears the texture to black and hides the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using DataSql;

public class VideoManager : MonoBehaviour
{
    public SpaceSphere SpaceSphere { get; set; }

    public VideoPlayer Player;
    public Text Title;
    public Button BackBtn;
    public Material Mat;

    public List<VideoTexture> Textures;

    /// <summary>
    /// Each entry pairs a maximum video width with its render target, and entries are tried in list
    /// order.
    /// </summary>
    [System.Serializable]
    public class VideoTexture
    {
        public uint Width;
        public uint Heigh;
        public RenderTexture Render;
    }

    // Use this for initialization
    void Start()
    {
        if (BackBtn)
        {
            BackBtn.onClick.AddListener(StopPlayer);
        }
        Player.started += Player_started;
        Player.errorReceived += Player_errorReceived;
        Player.prepareCompleted += Player_prepareCompleted;
        Player.loopPointReached += Player_loopPointReached;
    }

    private void OnEnable()
    {
        Player.enabled = true;
    }

    private void OnDisable()
    {
        Player.enabled = false;
        StopPlayer();
        gameObject.SetActive(false);
    }

    public void Display(Media media, int onEnded)
    {
        enabled = true;
        gameObject.SetActive(true);

        // Library 1 is read from the default server, and every other library from the user's
        // server.
        if (media.IdLibrary == 1)
            Player.url = MainManager.Get.URLDefaultUserServer + "/" + media.Url;
        else
            Player.url = MainManager.Get.URLUserServer + "/" + media.Url;

        Title.gameObject.SetActive(true);
        Title.color = Color.white;
        Title.text = "Loading : " + media.Name;
        Player.isLooping = false;
        Player.Prepare();
        // Read when the clip ends; a value of 0 or less means no follow-up space.
        mOnEndedIdSpace = onEnded;
    }

    public void StopPlayer()
    {
        Player.Stop();
        // Clears the active target to black so the last frame does not stay on the material.
        RenderTexture.active = Player.targetTexture;
        GL.Clear(true, true, Color.black);
        RenderTexture.active = null;
        enabled = false;
    }

    public void Play()
    {
        if (enabled)
        {
            Player.Play();
        }
    }

    public void ResetVideo()
    {
        if (enabled)
        {
            // Moves back to frame 1 and pauses, so the next Play starts near the beginning.
            Player.frame = 1;
            Player.Pause();
        }
    }

    #region Player
    int mOnEndedIdSpace = -1;
    private void Player_prepareCompleted(VideoPlayer source)
    {
        Title.gameObject.SetActive(false);
        SetRenderTexture();
        Player.Play();
    }

    void SetRenderTexture()
    {
        // The first entry wide enough wins: with entries of 2048 and 4096 in that order, a clip
        // 3840 wide gets the 4096 texture, and anything wider than every entry falls back to the
        // last one.
        for (int i = 0; i < Textures.Count; i++)
        {
            if (Player.texture.width <= Textures[i].Width)
            {
                Player.targetTexture = Textures[i].Render;
                Mat.mainTexture = Textures[i].Render;
                return;
            }
        }
        Player.targetTexture = Textures[Textures.Count - 1].Render;
        Mat.mainTexture = Textures[Textures.Count - 1].Render;
    }

    private void Player_errorReceived(VideoPlayer source, string message)
    {
        Title.gameObject.SetActive(true);
        Title.color = Color.red;
        Title.text = "Erreur : Impossible de lire le fichier " + Path.GetFileName(Player.url);
        Debug.LogError(message, this);
    }

    private void Player_loopPointReached(VideoPlayer source)
    {
        // Another space loads only during VR preview and only when the stored id is positive.
        if (PreviewVR.Get.enabled && mOnEndedIdSpace > 0)
        {
            SpaceSphere.Display(mOnEndedIdSpace, true);
        }
    }

    private void Player_started(VideoPlayer source)
    {
        Title.gameObject.SetActive(false);
        // Outside VR preview the clip is parked at one second and paused, which shows a still
        // frame.
        if (!PreviewVR.Get.enabled)
        {
            Player.time = 1;
            Player.Pause();
        }
    }
    #endregion

    #region Coroutine
    /// <summary>
    /// Waits one frame, then pauses the player.
    /// </summary>
    IEnumerator PauseVideoTexture()
    {
        yield return 0;
        Player.Pause();
    }

    IEnumerator Countdown()
    {
        float duration = 3f; // 3 seconds you can change this to whatever you want
        float normalizedTime = 0f;
        while (normalizedTime <= 1f)
        {
            // Advances by a third of each frame's time, so at 60 fps the loop runs about 180
            // frames before the back button's listeners, including StopPlayer, are invoked.
            normalizedTime += Time.deltaTime / duration;
            yield return null;
        }
        BackBtn.onClick.Invoke();
    }
    #endregion
}

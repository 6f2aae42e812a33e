/*
 * Plays one audio clip through an AudioSource that is added on first use, and keeps a play/stop
 * button sprite in step with it. A relative url becomes a local downloaded file when
 * DownloadManager has one, otherwise a user-server address. A coroutine fetches it with
 * UnityWebRequest and stores the clip in audioBtn and the resolved path in mFullPath. PlayOrPause
 * compares against that path to toggle the current clip rather than fetch it again. Update
 * restores the play sprite on any frame the source is silent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;

public class AudioManager : MonoBehaviour
{
    public AudioClip audioBtn;
    public Image ImageBtn = null;
    public Sprite SpritePlay = null;
    public Sprite SpriteStop = null;
    private AudioSource mAudioSrc = null;

    /// <summary>
    /// Resolved path of the last clip fetched successfully; it is set only inside the coroutines,
    /// so a failed fetch leaves the previous path in place.
    /// </summary>
    private string mFullPath;
    /// <summary>
    /// Handle of the running play download, kept so that a newer PlayOrPause or PlayMedia call can
    /// cancel it.
    /// </summary>
    private Coroutine mPlayCoroutine;

    public AudioSource AudioSrc
    {
        get
        {
            // Created on first access, so the first Update call adds the AudioSource if nothing
            // else has.
            if (mAudioSrc == null)
            {
                mAudioSrc = gameObject.AddComponent<AudioSource>();
            }
            return mAudioSrc;
        }
    }

    public void Update()
    {
        if (AudioSrc != null)
        {
            // 播放完毕 改按钮图标
            if (!AudioSrc.isPlaying)
            {
                // This also runs on every frame while idle or while a clip is still downloading,
                // each time resetting the sprite to SpritePlay.
                Stop();
            }
        }
    }

    void OnDisable()
    {
        Stop();
    }

    public void SetActive(bool value)
    {
        if (ImageBtn)
        {
            ImageBtn.gameObject.SetActive(value);
        }
    }

    public void PlayOneTime(AudioClip audio, float volume = 1)
    {
        if (audio == null) return;
        // PlayOneShot does not replace the source's clip, and isPlaying reports the one-shot until
        // it ends, which is what Update watches.
        AudioSrc.PlayOneShot(audio, volume);

        if (ImageBtn)
        {
            ImageBtn.sprite = SpriteStop;
        }
    }

    /// <summary>
    /// 播放声音
    /// </summary>
    public void ButtonAudio()
    {
        // Pressing while sound plays stops it; otherwise the stored audioBtn is replayed from the
        // start, and nothing happens if no clip has loaded yet.
        if (AudioSrc.isPlaying)
        {
            Stop();
            return;
        }
        PlayOneTime(audioBtn);
    }

    /// <summary>
    /// 关闭声音
    /// </summary>
    public void Stop()
    {
        AudioSrc.Stop();
        if (ImageBtn)
        {
            ImageBtn.sprite = SpritePlay;
        }
    }

    public void PlayOrPause(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        // For example, "a.mp3" with no local copy becomes URLUserServer + "/a.mp3".
        string urlTmp = DownloadManager.Get.GetLocalUrlFiles(url);
        if (string.IsNullOrEmpty(urlTmp))
        {
            urlTmp = MainManager.Get.URLUserServer + "/" + url;
        }
        // A download still in progress is dropped, so its clip does not play over this choice.
        if (mPlayCoroutine != null) StopCoroutine(mPlayCoroutine);
        // When the resolved path matches the loaded clip, the call toggles that clip instead of
        // downloading it again.
        if (mFullPath == urlTmp)
        {
            ButtonAudio();
            return;
        }

        AudioSrc.Stop();
        mPlayCoroutine = StartCoroutine(PlayMedia_coroutine(urlTmp));
    }

    public void PlayMedia(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        string urlTmp = DownloadManager.Get.GetLocalUrlFiles(url);
        if (string.IsNullOrEmpty(urlTmp))
        {
            urlTmp = MainManager.Get.URLUserServer + "/" + url;
        }
        if (AudioSrc.isPlaying)
        {
            AudioSrc.Stop();
        }
        if (mPlayCoroutine != null) StopCoroutine(mPlayCoroutine);
        mPlayCoroutine = StartCoroutine(PlayMedia_coroutine(urlTmp));
    }
    /// <summary>
    /// 载入音频
    /// </summary>
    /// <param name="url"></param>
    public void LoadMedia(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        string urlTmp = DownloadManager.Get.GetLocalUrlFiles(url);
        if (string.IsNullOrEmpty(urlTmp))
        {
            urlTmp = MainManager.Get.URLUserServer + "/" + url;
        }
        // This coroutine is not stored in mPlayCoroutine, so later play calls do not cancel the
        // load.
        StartCoroutine(LoadMedia_coroutine(urlTmp));
        if (ImageBtn)
        {
            // Loading does not start playback, so the button shows play.
            ImageBtn.sprite = SpritePlay;
        }
    }

    /// <summary>
    /// 播放协处理器
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    IEnumerator PlayMedia_coroutine(string url)
    {
        UnityWebRequest AudioFiles = UnityWebRequestMultimedia.GetAudioClip(url, GetType(url));
        yield return AudioFiles.SendWebRequest();
        if (AudioFiles.isNetworkError || AudioFiles.isHttpError)
        {
            Debug.Log(AudioFiles.error);
            Debug.Log(url);
        }
        else
        {
            // Recorded only on success and before playing, so PlayOrPause can later toggle this
            // clip.
            mFullPath = url;
            AudioClip myClip = DownloadHandlerAudioClip.GetContent(AudioFiles);
            audioBtn = myClip;
            PlayOneTime(myClip);
        }
        AudioFiles.Dispose();
    }

    /// <summary>
    /// 载入协处理器
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    IEnumerator LoadMedia_coroutine(string url)
    {
        UnityWebRequest AudioFiles = UnityWebRequestMultimedia.GetAudioClip(url, GetType(url));
        yield return AudioFiles.SendWebRequest();
        if (AudioFiles.isNetworkError || AudioFiles.isHttpError)
        {
            Debug.Log(AudioFiles.error);
            Debug.Log(url);
        }
        else
        {
            mFullPath = url;
            AudioClip myClip = DownloadHandlerAudioClip.GetContent(AudioFiles);
            audioBtn = myClip;
        }
        AudioFiles.Dispose();
    }

    /// <summary>
    /// Chooses the decoder from the file extension without regard to case: ".WAV" gives WAV, ".mp3"
    /// gives MPEG, and anything else, such as ".ogg", returns UNKNOWN.
    /// </summary>
    private AudioType GetType(string path)
    {
        string extension = Path.GetExtension(path);
        extension = extension.ToLower();
        if (extension == ".wav")
        {
            return AudioType.WAV;
        }
        if (extension == ".mp3")
        {
            return AudioType.MPEG;
        }
        return AudioType.UNKNOWN;
    }
}

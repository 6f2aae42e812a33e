using System.Collections;
using System.Collections.Generic;
using DataSql;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On-sphere view of one hotspot (a marker): shows the hotspot's media, reports its transform back
/// to the editor and, only while the VR preview runs, plays the hotspot's actions (on start, on
/// click of the marker, after a delay).
/// </summary>
public class UIDefaultSlot : MonoBehaviour
{
    /// <summary>
    /// Root of the marker's media. Its sizeDelta is the hotspot size in pixels, and it is hidden
    /// when the hotspot is not visible.
    /// </summary>
    [SerializeField] public RectTransform Content;
    [SerializeField] public UIMediaImage MediaImage;
    [SerializeField] public UIMediaVideo MediaVideo;
    [SerializeField] public UIMediaText MediaText;
    [SerializeField] public GameObject AudioIcon;
    /// <summary>
    /// Plays the sound of an audio hotspot and the PLAY_SOUND actions; the sphere's AudioManager is
    /// used when it is not set.
    /// </summary>
    [SerializeField] public AudioManager AudioPlayer;
    [SerializeField] public GameObject Highlight;
    /// <summary>
    /// Marker frame shown in edit mode only.
    /// </summary>
    [SerializeField] public GameObject EditorFrame;
    /// <summary>
    /// Button covering the marker's media; its clicks run the ON_CLICK actions in the VR preview.
    /// </summary>
    [SerializeField] public Button ClickBtn;

    public Hotspot Hotspot { get; private set; }

    public SpaceSphere SpaceSphere { get; set; }

    /// <summary>
    /// True while the marker's content is shown.
    /// </summary>
    public bool Visible { get; private set; }

    /// <summary>
    /// The renderer GameObject that shows the current media, or null when there is none.
    /// </summary>
    protected GameObject CurrentMedia { get; private set; }

    private enum eSlotContent { NONE, IMAGE, VIDEO, TEXT, AUDIO }

    private eSlotContent mContentType = eSlotContent.NONE;
    private Media mMedia;

    private List<DataSql.Action> mClickActions = new List<DataSql.Action>();
    private List<DataSql.Action> mStartActions = new List<DataSql.Action>();
    private List<DataSql.Action> mTimerActions = new List<DataSql.Action>();

    /// <summary>
    /// True while the actions of the VR preview are started for this marker.
    /// </summary>
    private bool mIsRunning = false;

    private bool IsPreview
    {
        get { return PreviewVR.Get != null && PreviewVR.Get.enabled; }
    }

    #region Unity

    protected virtual void Awake()
    {
        if (ClickBtn)
            ClickBtn.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// The preview is switched on after the sphere has drawn its markers (PreviewVR.DisplayVRMode),
    /// so the actions start on the first frame the preview runs and stop when it ends.
    /// </summary>
    protected virtual void Update()
    {
        bool preview = IsPreview;
        if (preview == mIsRunning)
            return;

        if (preview)
            StartActions();
        else
            StopActions();
    }

    protected virtual void OnDestroy()
    {
        if (ClickBtn)
            ClickBtn.onClick.RemoveListener(OnClick);
    }

    #endregion

    #region Public

    public virtual void SetPosition(float x, float y, float z)
    {
        transform.position = new Vector3(x, y, z);
    }

    public virtual void SetRotation(int x, int y, int z)
    {
        transform.localEulerAngles = new Vector3(x, y, z);
    }

    public virtual void SetSize(int width, int height)
    {
        if (Content)
            Content.sizeDelta = new Vector2(width, height);
    }

    public virtual void SetScale(float x, float y, float z)
    {
        transform.localScale = new Vector3(x, y, z);
    }

    public virtual Vector3 GetPosition()
    {
        return transform.position;
    }

    public virtual Vector3 GetRotation()
    {
        return transform.localEulerAngles;
    }

    public virtual Vector2 GetSize()
    {
        if (Content)
            return Content.sizeDelta;
        return Vector2.zero;
    }

    public virtual Vector3 GetScale()
    {
        return transform.localScale;
    }

    /// <summary>
    /// Builds the marker's content from the hotspot: its text, or its media (image, video or audio
    /// icon). Called again by HotspotManager.UpdateHotspot after each edit.
    /// </summary>
    public virtual void InitSlot(Hotspot hotspot)
    {
        Hotspot = hotspot;
        // Named after the hotspot so that a marker can be found by name in the hierarchy.
        if (!string.IsNullOrEmpty(hotspot.Name))
            gameObject.name = hotspot.Name;

        HideAllMedia();
        mMedia = null;
        mContentType = eSlotContent.NONE;

        if (hotspot.IsText)
        {
            SetupText(hotspot);
        }
        else
        {
            mMedia = DataManager.Get.GetMedia(hotspot.IdMedia);
            if (mMedia == null)
            {
                Debug.LogWarning("Hotspot " + hotspot.Name + ": media " + hotspot.IdMedia + " not found", this);
            }
            else
            {
                SetupMedia(hotspot, mMedia);
            }
        }

        SetVisibleEditor(!IsPreview);
        SetVisible(hotspot.Visible, true);
    }

    /// <summary>
    /// Sorts the hotspot's actions by event. They run only in the VR preview: ON_START when the
    /// preview starts (or the space is shown in it), TIMER TimerAfer seconds later, ON_CLICK on a
    /// click of the marker.
    /// </summary>
    public void GenerateAction()
    {
        StopActions();

        mClickActions.Clear();
        mStartActions.Clear();
        mTimerActions.Clear();

        if (Hotspot == null || Hotspot.ListActions == null || Hotspot.ListActions.List == null)
            return;

        foreach (DataSql.Action action in Hotspot.ListActions.List)
        {
            switch (action.Event)
            {
                case eEventAction.ON_CLICK:
                    mClickActions.Add(action);
                    break;
                case eEventAction.ON_START:
                    mStartActions.Add(action);
                    break;
                case eEventAction.TIMER:
                    mTimerActions.Add(action);
                    break;
            }
        }
    }

    public void SetVisibleEditor(bool value)
    {
        if (EditorFrame)
            EditorFrame.SetActive(value);
    }

    public void SetHighlight(bool value)
    {
        if (Highlight)
            Highlight.SetActive(value);
    }

    /// <summary>
    /// Shows or hides the marker's content. Without force nothing is done when the marker is
    /// already in that state; with force the state is applied again (a shown video starts again
    /// when it has autoplay).
    /// </summary>
    public void SetVisible(bool visible, bool force)
    {
        if (!force && visible == Visible)
            return;

        Visible = visible;
        if (Content)
            Content.gameObject.SetActive(visible);

        // A video plays only in the preview; in the editor it keeps its thumbnail.
        if (mContentType == eSlotContent.VIDEO && IsPreview && mIsRunning)
            MediaVideo.SetVisible(visible);

        if (!visible && mContentType == eSlotContent.AUDIO && IsPreview)
            StopAudio();
    }

    #endregion

    #region Private

    private void HideAllMedia()
    {
        CurrentMedia = null;
        if (MediaImage)
            MediaImage.gameObject.SetActive(false);
        if (MediaVideo)
        {
            if (MediaVideo.Player)
                MediaVideo.Player.Stop();
            MediaVideo.gameObject.SetActive(false);
        }
        if (MediaText)
            MediaText.gameObject.SetActive(false);
        if (AudioIcon)
            AudioIcon.SetActive(false);
    }

    private void SetupMedia(Hotspot hotspot, Media media)
    {
        MediaType mediaType = DataManager.Get.GetMediaType(media.IdMediaType);
        if (mediaType == null)
        {
            Debug.LogWarning("Hotspot " + hotspot.Name + ": media type " + media.IdMediaType + " not found", this);
            return;
        }

        switch (mediaType.Name)
        {
            case eMediaType.IMAGE:
            case eMediaType.IMAGE360:
            case eMediaType.AR:
                mContentType = eSlotContent.IMAGE;
                MediaImage.Init(media);
                CurrentMedia = MediaImage.gameObject;
                break;
            case eMediaType.VIDEO:
            case eMediaType.VIDEO360:
                mContentType = eSlotContent.VIDEO;
                MediaVideo.Init(media, hotspot.Autoplay, hotspot.Loop);
                CurrentMedia = MediaVideo.gameObject;
                break;
            case eMediaType.AUDIO:
                mContentType = eSlotContent.AUDIO;
                AudioIcon.SetActive(true);
                CurrentMedia = AudioIcon;
                break;
        }
    }

    /// <summary>
    /// Shows the text with the hotspot's size, colour and alignment; the font name is a TMP font
    /// (MainManager.FontList) and does not apply to this legacy Text.
    /// </summary>
    private void SetupText(Hotspot hotspot)
    {
        mContentType = eSlotContent.TEXT;
        MediaText.Init(hotspot);
        CurrentMedia = MediaText.gameObject;

        Text txt = MediaText.Txt;
        if (hotspot.FontSize > 0)
            txt.fontSize = hotspot.FontSize;

        Color color;
        if (!string.IsNullOrEmpty(hotspot.FontColor) && ColorUtility.TryParseHtmlString(hotspot.GetFontColorHex(), out color))
            txt.color = color;

        switch (hotspot.FontAlignement)
        {
            case eFontAlignement.LEFT:
                txt.alignment = TextAnchor.MiddleLeft;
                break;
            case eFontAlignement.RIGHT:
                txt.alignment = TextAnchor.MiddleRight;
                break;
            default:
                txt.alignment = TextAnchor.MiddleCenter;
                break;
        }
    }

    private void StartActions()
    {
        mIsRunning = true;

        if (mContentType == eSlotContent.VIDEO && Visible)
            MediaVideo.SetVisible(true);

        foreach (DataSql.Action action in mStartActions)
            RunAction(action);

        foreach (DataSql.Action action in mTimerActions)
            StartCoroutine(RunActionAfterDelay(action));
    }

    private void StopActions()
    {
        StopAllCoroutines();

        if (!mIsRunning)
            return;
        mIsRunning = false;

        if (mContentType == eSlotContent.VIDEO && MediaVideo.Player)
            MediaVideo.StopPlayer();
        if (mContentType == eSlotContent.AUDIO)
            StopAudio();
    }

    private IEnumerator RunActionAfterDelay(DataSql.Action action)
    {
        // TimerAfer is typed in seconds in UIActionPanel (whole numbers, 1 by default).
        yield return new WaitForSeconds(action.TimerAfer);
        RunAction(action);
    }

    private void OnClick()
    {
        if (!IsPreview)
            return;

        AudioManager audio = GetAudioManager();
        if (mContentType == eSlotContent.AUDIO && mMedia != null && audio != null)
            audio.PlayOrPause(mMedia.Url);

        foreach (DataSql.Action action in mClickActions)
            RunAction(action);
    }

    private void RunAction(DataSql.Action action)
    {
        if (!IsPreview)
            return;

        switch (action.Type)
        {
            case eActionHotspot.SHOW_HIDE_HOTSPOT:
            case eActionHotspot.SHOW_HOTSPOT:
            case eActionHotspot.HIDE_HOTSPOT:
                ShowHideHotspot(action);
                break;
            case eActionHotspot.GO_TO_SPACE:
                GoToSpace(action.getId);
                break;
            case eActionHotspot.PLAY_SOUND:
                PlaySound(action.getId);
                break;
            case eActionHotspot.OPEN_URL:
                if (!string.IsNullOrEmpty(action.Id))
                    Application.OpenURL(action.Id);
                break;
            default:
                Debug.LogWarning("Action " + action.Type + " is not handled", this);
                break;
        }
    }

    /// <summary>
    /// HotspotManager matches the targets by Id, so the stored hotspot stands for the marker's
    /// copy in the editor.
    /// </summary>
    private void ShowHideHotspot(DataSql.Action action)
    {
        HotspotManager manager = GetHotspotManager();
        Hotspot target = DataManager.Get.GetHotspot(action.getId);
        if (manager == null || target == null)
        {
            Debug.LogWarning("Target hotspot " + action.Id + " not found", this);
            return;
        }

        List<Hotspot> targets = new List<Hotspot>() { target };
        switch (action.Type)
        {
            case eActionHotspot.SHOW_HIDE_HOTSPOT:
                manager.ShowHideHotspot(targets);
                break;
            case eActionHotspot.SHOW_HOTSPOT:
                manager.ShowHotspots(targets, true);
                break;
            case eActionHotspot.HIDE_HOTSPOT:
                manager.ShowHotspots(targets, false);
                break;
        }
    }

    private HotspotManager GetHotspotManager()
    {
        if (SpaceSphere != null && SpaceSphere.HotspotManager != null)
            return SpaceSphere.HotspotManager;
        return GetComponentInParent<HotspotManager>();
    }

    private void GoToSpace(int idSpace)
    {
        if (SpaceSphere == null)
        {
            Debug.LogWarning("No SpaceSphere to go to space " + idSpace, this);
            return;
        }

        if (DataManager.Get.GetSpace(idSpace) == null)
        {
            Debug.LogWarning("Target space " + idSpace + " not found", this);
            return;
        }

        SpaceSphere.Display(idSpace, true);
    }

    private void PlaySound(int idMedia)
    {
        Media media = DataManager.Get.GetMedia(idMedia);
        AudioManager audio = GetAudioManager();
        if (media == null || audio == null)
        {
            Debug.LogWarning("Sound " + idMedia + " not found", this);
            return;
        }

        audio.PlayMedia(media.Url);
    }

    private void StopAudio()
    {
        AudioManager audio = GetAudioManager();
        if (audio != null)
            audio.Stop();
    }

    private AudioManager GetAudioManager()
    {
        if (AudioPlayer)
            return AudioPlayer;
        if (SpaceSphere != null)
            return SpaceSphere.AudioManager;
        return null;
    }

    #endregion
}

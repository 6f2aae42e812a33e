/*
 * Form for creating or editing a space: the user enters a name, picks a 360 image or video through
 * the media panel, and can choose a follow-up space and a sound. Show calls Clear, which rebuilds
 * the space and audio dropdowns; for editing, Setup must then load an existing space into
 * mNewSpace, which Update_Click changes in place. Saving and updating queue work on the data
 * manager behind a waiting popup, and the popup's end action hides the form and refreshes the
 * space panels. Dropdown indices map to ids through mListIdSpace and mListIdAudio, where index 0
 * is the none entry with id 0.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

using DataSql;
using Space = DataSql.Space;

public class UINewSpace : UIPanel
{
    public GameObject Overlay;
    public TMP_InputField Name;
    public TMP_Dropdown Spaces;
    public Button SaveBtn;
    public Button ImageBtn;
    public Button VideoBtn;
    public GameObject ImagePanel;
    public TMP_Text NameMediaImage;
    public GameObject VideoPanel;
    public TMP_Text NameMediaVideo;
    public TMP_Dropdown ListAudioName;
    public UIPreviewMedia Preview;
    public UIMediaDetail MediaPanel;

    /// <summary>
    /// When set, this runs instead of Save_Callback as the end action of a new-space save.
    /// </summary>
    public UnityEngine.Events.UnityAction SaveAction_Callback;

    /// <summary>
    /// Parallel to the Spaces dropdown options: index 0 is the none entry with id 0, followed by
    /// one id per space in dictionary order.
    /// </summary>
    private List<int> mListIdSpace;
    /// <summary>
    /// Parallel to the audio dropdown: index 0 is none with id 0, followed by one id per audio
    /// media.
    /// </summary>
    private List<int> mListIdAudio;
    private TypeMedia mTypeMediaSelected;
    private Space mNewSpace;
    private Media mMediaSelected;

    public enum TypeMedia
    {
        IMAGE,
        VIDEO
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Saving needs both a name and a selected media; Save_Click and Update_Click rely on this
        // because they read mMediaSelected.Id.
        if (string.IsNullOrEmpty(Name.text) || mMediaSelected == null) SaveBtn.interactable = false;
        else SaveBtn.interactable = true;
    }

    public void Save_Click()
    {
        mNewSpace = new Space();
        mNewSpace.Name = Name.text;
        mNewSpace.IdMedia = mMediaSelected.Id;
        mNewSpace.IdSound = GetIdSound();
        // Options are written as a radius of 10 on every save and update.
        mNewSpace.Options = "radius='10'";

        // A follow-up space is kept only for video spaces; image spaces, and the none entry at
        // index 0, store 0. Example: Spaces.value 2 with a video selected stores mListIdSpace[2].
        if (Spaces.value != 0 && mTypeMediaSelected == TypeMedia.VIDEO) mNewSpace.IdSpaceOnEnded = mListIdSpace[Spaces.value];
        else mNewSpace.IdSpaceOnEnded = 0;

        // The new space belongs to the current user's current project.
        mNewSpace.IdProject = DataManager.Get.CurrentUser.CurrentProject.Id;

        mNewSpace.Duration = 0;

        PopupCanvas.Get.ShowWaiting("[SAVE_SPACE]");
        // The waiting popup is shown first; the queued action then binds it to the loading-status
        // event and sets its end action before the save starts, so completion triggers the
        // callback.
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);

            if (SaveAction_Callback != null) PopupCanvas.Get.Waiting.SetEndAction(SaveAction_Callback);
            else PopupCanvas.Get.Waiting.SetEndAction(Save_Callback);

            DataManager.Get.SaveNewSpace(mNewSpace);
        });
    }

    public void Update_Click()
    {
        mNewSpace.Name = Name.text;
        mNewSpace.IdMedia = mMediaSelected.Id;
        mNewSpace.Options = "radius='10'";
        if (Spaces.value != 0 && mTypeMediaSelected == TypeMedia.VIDEO) mNewSpace.IdSpaceOnEnded = mListIdSpace[Spaces.value];
        else mNewSpace.IdSpaceOnEnded = 0;
        mNewSpace.IdSound = GetIdSound();
        mNewSpace.Duration = 0;

        PopupCanvas.Get.ShowWaiting("[UPDATE_SPACE]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);

            // If the current project's IdSpace is this space and its media changed, the project is
            // updated through UpdateProject_callback before the refresh; otherwise the update ends
            // directly with Update_Callback.
            if (DataManager.Get.CurrentUser.CurrentProject.IdSpace == mNewSpace.Id && DataManager.Get.CurrentUser.CurrentProject.IdMedia != mNewSpace.IdMedia) PopupCanvas.Get.Waiting.SetEndAction(UpdateProject_callback);
            else PopupCanvas.Get.Waiting.SetEndAction(Update_Callback);

            DataManager.Get.UpdateSpace(mNewSpace);
        });
    }

    public void Save_Callback()
    {
        Hide();
        UIManager.ListSpacesPanel.AddSpace(mNewSpace.Id);
    }

    public void UpdateProject_callback()
    {
        PopupCanvas.Get.ShowWaiting("[UPDATE_SPACE]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(Update_Callback);

            // Copies the newly selected media onto the project record, then saves the project; the
            // end action refreshes the space panel and hides the form.
            DataManager.Get.CurrentUser.CurrentProject.IdMedia = mMediaSelected.Id;
            DataManager.Get.UpdateProject(DataManager.Get.CurrentUser.CurrentProject);
        });
    }

    public void Update_Callback()
    {
        UIManager.SpacePanel.UpdateSpace();
        Hide();
    }

    public void Clear()
    {
        Name.text = "";
        // With no selected media, saving stays disabled until a new media is picked.
        mMediaSelected = null;
        MediaPanel.Close();

        ShowNothing();
        // The dropdowns are rebuilt from current data each time the form opens, so spaces or
        // sounds added since the last opening appear.
        GenerateListSpace();
        GenerateListAudio();
    }

    public override void Hide()
    {
        base.Hide();
        if (Overlay) Overlay.SetActive(false);
    }

    public override void Show()
    {
        base.Show();
        Clear();

        if (Overlay) Overlay.SetActive(true);

        // The video button is visible only for users allowed to use 360 video.
        SetVideoBtnState();
    }

    public void ShowNothing()
    {
        ImageBtn.interactable = true;
        VideoBtn.interactable = true;
        ImagePanel.SetActive(false);
        VideoPanel.SetActive(false);
        Preview.Clear();
    }

    public void ShowImage(bool refresh)
    {
        ImagePanel.SetActive(true);
        VideoPanel.SetActive(false);

        if (refresh && mMediaSelected != null) NameMediaImage.text = mMediaSelected.Name;
    }

    public void ShowVideo(bool refresh)
    {
        ImagePanel.SetActive(false);
        VideoPanel.SetActive(true);

        if (refresh && mMediaSelected != null) NameMediaVideo.text = mMediaSelected.Name;
    }

    public void SetSelectedMedia(int index, string name, TypeMedia type)
    {
        mTypeMediaSelected = type;
    }

    public void Setup(Space space)
    {
        mNewSpace = space;
        Name.text = mNewSpace.Name;

        // An unknown follow-up id falls back to index 0 through GetindexSpace, which shows none.
        if (mNewSpace.IdSpaceOnEnded == 0) Spaces.value = 0;
        else Spaces.value = GetindexSpace(mNewSpace.IdSpaceOnEnded);

        // A missing media resets IdMedia to 0 and empties both name labels.
        Media media = DataManager.Get.GetMedia(mNewSpace.IdMedia);
        if (media == null)
        {
            mMediaSelected = null;
            NameMediaImage.text = "";
            NameMediaVideo.text = "";
            mNewSpace.IdMedia = 0;
            ShowNothing();
        }
        else
        {
            mMediaSelected = media;
            // The media kind decides which panel and name label are filled; names are shown
            // without their file extension.
            if (GetType(media) == TypeMedia.IMAGE)
            {
                mTypeMediaSelected = TypeMedia.IMAGE;
                ShowImage(false);
                NameMediaImage.text = System.IO.Path.GetFileNameWithoutExtension(media.Name);
                Preview.LoadMedia(media);
            }
            else //VIDEO
            {
                mTypeMediaSelected = TypeMedia.VIDEO;
                ShowVideo(false);
                NameMediaVideo.text = System.IO.Path.GetFileNameWithoutExtension(media.Name);
                Preview.LoadMedia(media);
            }
        }

        // This relies on Clear having run through Show, so that mListIdAudio exists; with no
        // sound, the audio dropdown keeps the none entry.
        if (mNewSpace.IdSound == 0) return;

        Media audioMedia = DataManager.Get.GetMedia(mNewSpace.IdSound);
        if (audioMedia == null) ListAudioName.value = 0;
        else
        {
            // A linear search maps the sound id back to its dropdown index; a sound missing from
            // the audio list selects none.
            for (int i = 0; i < mListIdAudio.Count; i++)
            {
                if (mListIdAudio[i] == audioMedia.Id)
                {
                    ListAudioName.value = i;
                    return;
                }
            }
            ListAudioName.value = 0;
        }
    }

    public void SelectVideo()
    {
        // The media panel calls SetMediaSelected when an item is picked.
        MediaPanel.Click_event = SetMediaSelected;
        MediaPanel.ShowVideo360();
    }

    public void SelectImage()
    {
        MediaPanel.Click_event = SetMediaSelected;
        MediaPanel.ShowImage360();
    }

    /// <summary>
    /// Called by the media picker; the title is ignored and the kind is derived from the media
    /// record.
    /// </summary>
    private void SetMediaSelected(string title, int idMedia)
    {
        Media media = DataManager.Get.GetMedia(idMedia);
        mMediaSelected = media;
        mTypeMediaSelected = GetType(media);

        if (mTypeMediaSelected == TypeMedia.IMAGE)
        {
            NameMediaImage.text = System.IO.Path.GetFileNameWithoutExtension(media.Name);
            ShowImage(true);
        }
        else
        {
            NameMediaVideo.text = System.IO.Path.GetFileNameWithoutExtension(media.Name);
            ShowVideo(true);
        }

        Preview.LoadMedia(media);
    }

    private void GenerateListAudio()
    {
        ListAudioName.ClearOptions();
        mListIdAudio = new List<int>();

        List<Media> mediaList = DataManager.Get.GetMedias(eMediaType.AUDIO);
        List<string> list = new List<string>();

        // The none entry goes first, so index 0 maps to id 0, which GetIdSound returns as no
        // sound.
        mListIdAudio.Add(0);
        list.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));
        for (int i = 0; i < mediaList.Count; i++)
        {
            list.Add(mediaList[i].Name);
            mListIdAudio.Add(mediaList[i].Id);
        }

        ListAudioName.AddOptions(list);
        ListAudioName.value = 0;
    }

    private void GenerateListSpace()
    {
        Spaces.ClearOptions();
        Spaces.value = 0;
        Dictionary<int, Space> dico = DataManager.Get.Spaces;

        List<string> list = new List<string>();
        mListIdSpace = new List<int>();
        mListIdSpace.Add(0);
        list.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));

        foreach (KeyValuePair<int, Space> line in dico)
        {
            mListIdSpace.Add(line.Value.Id);
            list.Add(line.Value.Name);
        }

        Spaces.AddOptions(list);
    }

    private int GetIdSound()
    {
        // The dropdown value indexes mListIdAudio; for example, value 0 gives 0 and value 2 gives
        // the id of the second audio media.
        return mListIdAudio[ListAudioName.value];
    }

    private int GetindexSpace(int id)
    {
        for (int i = 0; i < mListIdSpace.Count; i++)
        {
            if (mListIdSpace[i] == id) return i;
        }

        // Returns 0, the none entry, when the id is not listed.
        return 0;
    }

    private TypeMedia GetType(Media media)
    {
        // IMAGE360 and IMAGE count as image; every other type, including unknown ones, is treated
        // as video.
        if (media.IdMediaType == (int)eMediaType.IMAGE360 || media.IdMediaType == (int)eMediaType.IMAGE) return TypeMedia.IMAGE;  // IMAGE
        else return TypeMedia.VIDEO;   //VIDEO
    }

    private void SetVideoBtnState()
    {
        if (RolesManager.Get.CanUseVideo360()) VideoBtn.gameObject.SetActive(true);
        else VideoBtn.gameObject.SetActive(false);
    }
}

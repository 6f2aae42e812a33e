/*
 * Acts as a media picker. The Show methods activate one of four panels (image, video, audio, AR),
 * and Display fills it with entries of the requested type, sorted by name, along with category
 * buttons. Choosing an item sets CurrentSelected, and Update enables the validate buttons only
 * while an item is selected. Validate passes the selected title and id to Click_event, and Close
 * then clears that callback. Importing picks a file for the current type, builds a Media record,
 * and SaveNewMedia checks, converts, uploads, loads and saves it while a waiting popup refreshes
 * the list at the end.
 */
using DataSql;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMediaDetail : MonoBehaviour
{
    public GameObject ImagePanel;
    public GameObject ContentImage;

    public GameObject ArImagePanel;
    public GameObject ContentArImage;

    public GameObject VideoPanel;
    public GameObject ContentVideo;

    public GameObject AudioPanel;
    public GameObject ContentAudio;

    public Button ValidateImageBtn;
    public Button ValidateVideoBtn;
    public Button ValidateAudioBtn;
    public Button ValidateArBtn;

    public MediaItemHotspot PrefabMedia;

    public List<ImportBtn> ImportFile;

    public Button AllFilesBtn;
    public Transform CategoryContent;
    public CategoryItem PrefabCategory;

    /// <summary>
    /// Set by the caller and cleared on every Close, so each callback is used for one pick at most.
    /// </summary>
    public UnityAction<string, int> Click_event { get; set; }

    private MediaItemHotspot mCurrentSelected;
    public MediaItemHotspot CurrentSelected
    {
        get
        {
            return mCurrentSelected;
        }

        // The previous item is deselected only when a different item, or null, is assigned;
        // assigning the same item again does nothing.
        set
        {
            if (mCurrentSelected != null && mCurrentSelected != value)
            {
                mCurrentSelected.OnDeselected_Click();
            }
            mCurrentSelected = value;
        }
    }

    private string mMediaSelected;
    private string mMediaSelectedPath;

    /// <summary>
    /// Read by Display, UploadMedia, CreateMedia and SaveNewMedia; each Show method sets it through
    /// Display.
    /// </summary>
    private DataSql.eMediaType mCurrentType;

    private Button mCurrentCategoryBtn;

    private List<MediaItemHotspot> mItems;
    private List<CategoryItem> mCategories;

    public void Start()
    {
        foreach (var item in ImportFile)
        {
            // Every import button goes to UploadMedia, which picks the file dialog from
            // mCurrentType rather than from the button.
            item.OnClick(UploadMedia);
        }
    }

    public void Update()
    {
        if (CurrentSelected == null)
        {
            ValidateImageBtn.interactable = false;
            ValidateVideoBtn.interactable = false;
            ValidateAudioBtn.interactable = false;
            ValidateArBtn.interactable = false;
        }
        else
        {
            ValidateImageBtn.interactable = true;
            ValidateVideoBtn.interactable = true;
            ValidateAudioBtn.interactable = true;
            ValidateArBtn.interactable = true;
        }
    }

    public void ShowImage()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(true);
        VideoPanel.SetActive(false);
        AudioPanel.SetActive(false);
        ArImagePanel.SetActive(false);

        Display(DataSql.eMediaType.IMAGE);
    }

    /// <summary>
    /// 360 images share the image panel, but Display loads only IMAGE360 medias.
    /// </summary>
    public void ShowImage360()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(true);
        VideoPanel.SetActive(false);
        AudioPanel.SetActive(false);
        ArImagePanel.SetActive(false);

        Display(DataSql.eMediaType.IMAGE360);
    }

    public void ShowVideo()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(false);
        VideoPanel.SetActive(true);
        AudioPanel.SetActive(false);
        ArImagePanel.SetActive(false);

        Display(DataSql.eMediaType.VIDEO);
    }

    public void ShowVideo360()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(false);
        VideoPanel.SetActive(true);
        AudioPanel.SetActive(false);
        ArImagePanel.SetActive(false);

        Display(DataSql.eMediaType.VIDEO360);
    }

    public void ShowAudio()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(false);
        VideoPanel.SetActive(false);
        AudioPanel.SetActive(true);
        ArImagePanel.SetActive(false);

        Display(DataSql.eMediaType.AUDIO);
    }

    public void ShowArImage()
    {
        gameObject.SetActive(true);

        ImagePanel.SetActive(false);
        VideoPanel.SetActive(false);
        AudioPanel.SetActive(false);
        ArImagePanel.SetActive(true);

        Display(DataSql.eMediaType.AR);
    }

    public void Validate()
    {
        if (Click_event != null)
        {
            Click_event(CurrentSelected.Title.text, CurrentSelected.IdMedia);
        }
        Close();
    }

    public void Cancel()
    {
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
        Click_event = null;
    }

    /// <summary>
    /// AR has no case, so importing while the AR panel is shown opens no dialog.
    /// </summary>
    public void UploadMedia()
    {
        switch (mCurrentType)
        {
            case DataSql.eMediaType.IMAGE:
            case DataSql.eMediaType.IMAGE360:
                FileBrowserManager.Get.OpenImage(Callback_FileSelected, false);
                break;
            case DataSql.eMediaType.VIDEO:
            case DataSql.eMediaType.VIDEO360:
                FileBrowserManager.Get.OpenVideo(Callback_FileSelected, false);
                break;
            case DataSql.eMediaType.AUDIO:
                FileBrowserManager.Get.OpenAudio(Callback_FileSelected, false);
                break;
            default:
                break;
        }
    }

    public void Refresh()
    {
        Display(mCurrentType);
    }

    /// <summary>
    /// Shows every item whatever its category and marks btn as the pressed filter.
    /// </summary>
    public void DisplayAllFiles(Button btn)
    {
        SwitchStateBtn(btn);

        foreach (var item in mItems)
        {
            item.gameObject.SetActive(true);
        }
    }

    public void DisplayDefaultFile(Button btn)
    {
        DisplayFiles(0, btn);
    }

    /// <summary>
    /// Shows only exact category matches; DisplayDefaultFile passes 0, so only items whose
    /// IdCategory is 0 are shown.
    /// </summary>
    public void DisplayFiles(int idCategory, Button btn)
    {
        SwitchStateBtn(btn);

        foreach (var item in mItems)
        {
            if (item.IdCategory == idCategory)
            {
                item.gameObject.SetActive(true);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Works like a radio group: the previously pressed category button is re-enabled and the new
    /// one is disabled, so the active filter's button cannot be clicked.
    /// </summary>
    private void SwitchStateBtn(Button btn)
    {
        if (mCurrentCategoryBtn)
        {
            mCurrentCategoryBtn.interactable = true;
        }

        mCurrentCategoryBtn = btn;
        mCurrentCategoryBtn.interactable = false;
    }

    /// <summary>
    /// The field is reset directly instead of through the setter, so items about to be destroyed
    /// are not sent a deselect. mItems gets a new list.
    /// </summary>
    private void Clear(GameObject content)
    {
        mCurrentSelected = null;

        foreach (Transform item in content.transform)
        {
            Destroy(item.gameObject);
        }

        mItems = new List<MediaItemHotspot>();
    }

    private void Display(DataSql.eMediaType type)
    {
        mCurrentType = type;

        GameObject content = null;
        switch (mCurrentType)
        {
            case DataSql.eMediaType.IMAGE:
            case DataSql.eMediaType.IMAGE360:
                content = ContentImage;
                break;
            case DataSql.eMediaType.VIDEO:
            case DataSql.eMediaType.VIDEO360:
                content = ContentVideo;
                break;
            case DataSql.eMediaType.AUDIO:
                content = ContentAudio;
                break;
            case DataSql.eMediaType.AR:
                content = ContentArImage;
                break;
            default:
                // An unhandled type returns before any content or category is cleared.
                return;
        }

        Clear(content);

        GenerateCategoryList();

        List<Media> medias = DataManager.Get.GetMedias(type);

        // Even with no medias, DisplayAllFiles runs so that AllFilesBtn becomes the pressed
        // filter.
        if (medias == null || medias.Count == 0)
        {
            DisplayAllFiles(AllFilesBtn);
            return;
        }

        medias = medias.OrderBy(x => x.Name).ToList();
        foreach (var item in medias)
        {
            MediaItemHotspot media = Instantiate(PrefabMedia, content.transform);
            media.Setup(item);
            media.Parent = this;
            mItems.Add(media);
        }

        DisplayAllFiles(AllFilesBtn);
    }

    private void Callback_FileSelected(string[] result)
    {
        // A cancelled or empty selection only resets the fields; no popup or upload follows.
        if (result.Length == 0 || string.IsNullOrEmpty(result[0]))
        {
            mMediaSelected = null;
            mMediaSelectedPath = null;
        }
        else
        {
            mMediaSelected = Path.GetFileNameWithoutExtension(result[0]);
            mMediaSelectedPath = result[0];
            Media media = CreateMedia(Path.GetFileName(result[0]));

            // When the waiting popup ends it calls Refresh, which redisplays the current type with
            // the new media.
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(Refresh);
            PopupCanvas.Get.ShowWaiting("[SAVE_MEDIA]");

            StartCoroutine(SaveNewMedia(media));
        }
    }

    private Media CreateMedia(string filename)
    {
        Media media = new Media();

        media.Name = Path.GetFileNameWithoutExtension(filename);
        media.IdMediaType = DataManager.Get.GetIdMediaType(mCurrentType);

        // The file prefix is the highest existing media key plus 1, or 1 when there are none. For
        // example, keys {4, 9} and "sea.jpg" give "10_sea.jpg".
        if (DataManager.Get.Medias == null || DataManager.Get.Medias.Count == 0)
        {
            media.Url = "1_" + filename;
        }
        else
        {
            media.Url = (DataManager.Get.Medias.Keys.Max() + 1) + "_" + filename;
        }
        
        media.IdLibrary = DataManager.Get.CurrentUser.Library.Id;

        return media;
    }

    private IEnumerator SaveNewMedia(Media media)
    {
        if (mCurrentType == DataSql.eMediaType.VIDEO || mCurrentType == DataSql.eMediaType.VIDEO360)
        {
            // A video above ResizeMedia's size or resolution limits is not imported.
            bool? isCorrect = null;
            ResizeMedia.Get.IsCorrectVideo(mMediaSelectedPath, (isValid, is360) => isCorrect = isValid);
            yield return new WaitUntil(() => isCorrect.HasValue);
            if (!isCorrect.Value)
            {
                PopupCanvas.Get.ShowInfo("[ERROR_VIDEO_TOO_LARGE]", media.Name);
                yield break;
            }
        }

        // Conversion runs only after the video check, and the same bytes go to both the upload and
        // the local load.
        byte[] data = ResizeMedia.Get.ConvertAndResize(mMediaSelectedPath);

        UploadManager.Get.UploadFtp(data, mMediaSelectedPath, Path.GetFileName(media.Url));

        // Polls every frame until the upload stops being busy. A failed upload saves no media.
        while (UploadManager.Get.IsBusy)
        {
            yield return null;
        }
        if (UploadManager.Get.Error)
        {
            PopupCanvas.Get.ShowInfo("[SAVE_MEDIA_ERROR]");
            yield break;
        }

        // The local asset finishes loading before the media record is saved.
        yield return StartCoroutine(DownloadManager.Get.LoadLocalAsset(data, mMediaSelectedPath, media.Name, media.Url, mCurrentType));

        DataManager.Get.SaveNewMedia(media);

        yield return null;
    }

    private void GenerateCategoryList()
    {
        List<Category> categories = DataManager.Get.CurrentUser.Categories;

        // Old category buttons are destroyed and the list is emptied on each call, so repeated
        // Display calls do not pile up duplicate buttons.
        if (mCategories != null && mCategories.Count > 0)
        {
            foreach (var item in mCategories)
            {
                Destroy(item.gameObject);
            }

            mCategories.Clear();
        }

        if (mCategories == null)
        {
            mCategories = new List<CategoryItem>();
        }

        foreach (var item in categories)
        {
            CategoryItem categorie = Instantiate(PrefabCategory.gameObject, CategoryContent).GetComponent<CategoryItem>();
            categorie.Init(item.Name, item.Id, this);
            mCategories.Add(categorie);
        }
    }
}

/*
 * Builds and keeps up the media library: one set of MediaItem rows per tab, the category buttons
 * and the filter they drive, plus the rename, delete and categorise operations. Each database
 * change follows the same path: the waiting popup is shown, a queued DataManager action ties it to
 * the loading status and sets an end action, and that end action ends in Refresh. Refresh rebuilds
 * categories and rows from DataManager, then applies the remembered tab and category filter again.
 * Deleting a category takes two queued steps: its media are moved to category 0 first, then the
 * category row is deleted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataSql;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Media library (UIManager.MediasPanel): one tab per group of media types, a category filter,
/// a hover preview, and the edit, delete and categorise operations on the user's media.
/// </summary>
public class UIMediaPanel : UIPanel
{
    /// <summary>
    /// Each PanelMedia groups some media types (Types), owns its rows (Medias) under Content and is
    /// linked back to this panel in Awake.
    /// </summary>
    [SerializeField] public List<PanelMedia> Tabs;
    [SerializeField] public MediaItem PrefabMedia;

    [Header("Categories")]
    [SerializeField] public Transform CategoryContent;
    [SerializeField] public CategoryItem PrefabCategory;
    [SerializeField] public Button AllCategoryBtn;
    [SerializeField] public Button AddCategoryBtn;
    [SerializeField] public CategoryPanel CategoryPanel;

    [Header("Preview")]
    [SerializeField] public MediaPreview Preview;

    [Header("Edit media")]
    [SerializeField] public GameObject MediaForm;
    [SerializeField] public TMP_InputField MediaName;
    [SerializeField] public Button MediaSaveBtn;
    [SerializeField] public Button MediaCancelBtn;

    /// <summary>
    /// Localization keys passed to ShowYesNo together with the name of the media or category.
    /// </summary>
    private const string CONFIRM_DELETE_MEDIA_KEY = "[CONFIRM_DELETE_MEDIA]";
    private const string CONFIRM_DELETE_CATEGORY_KEY = "[CONFIRM_DELETE_CATEGORY]";

    /// <summary>
    /// Null until Refresh picks the first tab; Update and UpdateMediaCategory read the ticks of
    /// this tab only.
    /// </summary>
    private PanelMedia mCurrentTab;
    /// <summary>
    /// 0 shows every category.
    /// </summary>
    private int mCurrentCategory = 0;
    /// <summary>
    /// Button of the active filter, kept non-interactable so it stays marked as the selected one.
    /// </summary>
    private Button mCurrentCategoryBtn;
    /// <summary>
    /// Category id to its row, rebuilt by GenerateCategories; Refresh uses it to check that the
    /// filtered category still exists.
    /// </summary>
    private Dictionary<int, CategoryItem> mCategories = new Dictionary<int, CategoryItem>();
    /// <summary>
    /// Media the edit form renames; HideMediaForm clears it, so SaveMedia does nothing once the
    /// form is closed.
    /// </summary>
    private Media mMediaToUpdate;

    #region Unity

    private void Awake()
    {
        foreach (PanelMedia tab in Tabs)
        {
            // Each listener captures its own tab.
            PanelMedia current = tab;
            current.UIMedia = this;
            if (current.Medias == null)
                current.Medias = new List<MediaItem>();
            current.Btn.onClick.AddListener(() => { ShowTab(current); HidePreview(); });
        }

        AllCategoryBtn.onClick.AddListener(() => ShowCategory(0, AllCategoryBtn));
        AddCategoryBtn.onClick.AddListener(ShowAddCategory);
        MediaSaveBtn.onClick.AddListener(SaveMedia);
        MediaCancelBtn.onClick.AddListener(HideMediaForm);
    }

    private void Update()
    {
        // Save is enabled only while the name is not empty, the same rule SaveMedia checks.
        if (MediaForm.activeSelf)
            MediaSaveBtn.interactable = !string.IsNullOrEmpty(MediaName.text);

        // Ticked media can be put into a category only when there are some.
        bool oneSelected = mCurrentTab != null && mCurrentTab.IsOneFileSelected();
        foreach (CategoryItem item in mCategories.Values)
        {
            if (item.AddBtn)
                item.AddBtn.interactable = oneSelected;
        }
    }

    #endregion

    #region Public

    /// <summary>
    /// Resets the tab and the filter, so reopening starts on the first tab with every category, and
    /// Refresh(false) drops earlier ticks.
    /// </summary>
    public override void Show()
    {
        base.Show();
        CategoryPanel.gameObject.SetActive(false);
        HideMediaForm();
        HidePreview();

        mCurrentTab = null;
        mCurrentCategory = 0;
        Refresh(false);
    }

    /// <summary>
    /// Called after each periodic synchronisation: the rows are rebuilt, keeping the tab, the
    /// category filter, the ticked media and the hover preview.
    /// </summary>
    public override void RefreshPanel()
    {
        base.RefreshPanel();
        Refresh(true);
    }

    public void Delete(MediaItem item)
    {
        Media media = item.Media;
        // The media is captured before the popup opens, so the Yes action still deletes it even if
        // the rows are rebuilt in between.
        PopupCanvas.Get.YesNo.SetYesNoAction(() => DeleteMedia(media));
        PopupCanvas.Get.ShowYesNo(CONFIRM_DELETE_MEDIA_KEY, media.Name);
    }

    public void ShowUpdateMedia(MediaItem item)
    {
        mMediaToUpdate = item.Media;
        MediaName.text = item.Media.Name;
        MediaForm.SetActive(true);
    }

    public void ShowPreview(Media media)
    {
        Preview.Show(media);
    }

    public void HidePreview()
    {
        if (Preview)
            Preview.gameObject.SetActive(false);
    }

    public void ShowCategory(int idCategory, Button btn)
    {
        mCurrentCategory = idCategory;
        SwitchCategoryBtn(btn);

        // Every tab is filtered, not only the shown one.
        foreach (PanelMedia tab in Tabs)
            tab.DisplayFiles(idCategory);
    }

    public void UpdateCategoryBtn(int idCategory)
    {
        CategoryPanel.ShowUpdateCategory(idCategory, SaveCategory);
    }

    /// <summary>
    /// The category's media are first taken out of it, so they keep no id of a deleted category.
    /// </summary>
    public void DeleteCategory(int idCategory)
    {
        Category category = DataManager.Get.GetCategory(idCategory);
        if (category == null)
            return;

        PopupCanvas.Get.YesNo.SetYesNoAction(() => ClearCategory(idCategory));
        PopupCanvas.Get.ShowYesNo(CONFIRM_DELETE_CATEGORY_KEY, category.Name);
    }

    /// <summary>
    /// Puts the media ticked in the shown tab into the category.
    /// </summary>
    public void UpdateMediaCategory(int idCategory)
    {
        if (mCurrentTab == null)
            return;

        List<Media> medias = new List<Media>();
        foreach (MediaItem item in mCurrentTab.Medias)
        {
            if (item.CheckBox.isOn)
                medias.Add(item.Media);
        }

        if (medias.Count == 0)
        {
            Debug.Log("No media ticked to put into category " + idCategory);
            return;
        }

        // The category id is changed on the cached Media objects before the update is sent.
        foreach (Media media in medias)
            media.IdCategory = idCategory;

        PopupCanvas.Get.ShowWaiting("[UPDATE_MEDIA]");
        // The queued action binds the waiting popup to the loading status and sets the end action
        // before the update starts.
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => Refresh(false));
            DataManager.Get.UpdateMedias(medias);
        });
    }

    #endregion

    #region Private

    /// <summary>
    /// Ticks are kept by media id because every row is destroyed and built again. Example: media 12
    /// and 15 ticked; after the rebuild the new rows for 12 and 15 are ticked again, unless a row
    /// is hidden by the filter or its checkbox is not interactable.
    /// </summary>
    private void Refresh(bool keepTicks)
    {
        HashSet<int> ticked = new HashSet<int>();
        if (keepTicks && mCurrentTab != null)
        {
            foreach (MediaItem item in mCurrentTab.Medias)
            {
                if (item.CheckBox.isOn)
                    ticked.Add(item.Media.Id);
            }
        }

        GenerateCategories();
        foreach (PanelMedia tab in Tabs)
            GenerateRows(tab);

        CategoryItem categoryItem;
        // A filter whose category no longer exists falls back to all categories.
        if (mCurrentCategory != 0 && mCategories.TryGetValue(mCurrentCategory, out categoryItem))
            ShowCategory(mCurrentCategory, categoryItem.ShowBtn);
        else
            ShowCategory(0, AllCategoryBtn);

        // After Show, mCurrentTab is null, so the first tab is picked.
        if (mCurrentTab == null && Tabs.Count > 0)
            mCurrentTab = Tabs[0];
        if (mCurrentTab != null)
            ShowTab(mCurrentTab);

        // Ticks are gathered only from mCurrentTab, so a non-empty set means mCurrentTab is not
        // null below.
        if (ticked.Count == 0)
            return;

        foreach (MediaItem item in mCurrentTab.Medias)
        {
            if (ticked.Contains(item.Media.Id) && item.gameObject.activeSelf && item.CheckBox.interactable)
                item.CheckBox.isOn = true;
        }
    }

    private void ShowTab(PanelMedia tab)
    {
        mCurrentTab = tab;
        // Every other tab is set back to its clickable state; the chosen one is then displayed and
        // filtered.
        foreach (PanelMedia other in Tabs)
        {
            if (other != tab)
                other.EnableForClick();
        }

        tab.Display();
        tab.DisplayFiles(mCurrentCategory);
    }

    private void GenerateRows(PanelMedia tab)
    {
        // Destroy removes the objects at the end of the frame, but the list is emptied at once so
        // no stale row is read.
        foreach (MediaItem item in tab.Medias)
            Destroy(item.gameObject);
        tab.Medias.Clear();

        List<Media> medias = new List<Media>();
        foreach (eMediaType type in tab.Types)
            medias.AddRange(DataManager.Get.GetMedias(type));

        // Rows of all the tab's types are sorted together by name, so a tab holding two types
        // shows them interleaved.
        foreach (Media media in medias.OrderBy(x => x.Name))
        {
            MediaItem item = Instantiate(PrefabMedia, tab.Content);
            item.MediaPanel = this;
            item.Init(media, GetIconId(media));
            tab.Medias.Add(item);
        }
    }

    private void GenerateCategories()
    {
        foreach (CategoryItem item in mCategories.Values)
            Destroy(item.gameObject);
        mCategories.Clear();

        // Only the current user's categories get a row.
        foreach (Category category in DataManager.Get.CurrentUser.Categories)
        {
            CategoryItem item = Instantiate(PrefabCategory, CategoryContent);
            item.Init(category.Name, category.Id, this);
            mCategories[category.Id] = item;
        }
    }

    /// <summary>
    /// MediaItem picks its icon by eMediaType value, which may differ from the database id.
    /// </summary>
    private int GetIconId(Media media)
    {
        MediaType mediaType = DataManager.Get.GetMediaType(media.IdMediaType);
        // When the type is unknown, the raw database id is used as the icon id.
        if (mediaType == null)
            return media.IdMediaType;
        return (int)mediaType.Name;
    }

    private void SwitchCategoryBtn(Button btn)
    {
        if (mCurrentCategoryBtn)
            mCurrentCategoryBtn.interactable = true;

        mCurrentCategoryBtn = btn;
        if (mCurrentCategoryBtn)
            mCurrentCategoryBtn.interactable = false;
    }

    private void DeleteMedia(Media media)
    {
        HidePreview();
        PopupCanvas.Get.ShowWaiting("[DELETE_MEDIA]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => MediaDeleted(media));
            DataManager.Get.DeleteMedia(media);
        });
    }

    /// <summary>
    /// Once the row is gone from the database, the cached copy and the file on the FTP are
    /// removed. Default-library files (library 1) are not in the user's FTP folder and stay.
    /// </summary>
    private void MediaDeleted(Media media)
    {
        DownloadManager.Get.RemoveMediaInLibrary(media.Url);
        DownloadManager.Get.SaveLibrary();

        if (media.IdLibrary != 1)
            StartCoroutine(UploadManager.Get.DeleteFile(Path.GetFileName(media.Url)));
        else
            Debug.Log("Default library file kept on the server: " + media.Url);

        // The deleted media no longer has a row, so its tick is not restored.
        Refresh(true);
    }

    private void SaveMedia()
    {
        if (mMediaToUpdate == null || string.IsNullOrEmpty(MediaName.text))
            return;

        Media media = mMediaToUpdate;
        // The new name is written into the cached Media before the server update runs.
        media.Name = MediaName.text;
        HideMediaForm();

        PopupCanvas.Get.ShowWaiting("[UPDATE_MEDIA]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => MediaUpdated(media));
            DataManager.Get.UpdateMedia(media);
        });
    }

    /// <summary>
    /// The cache finds files by name and url, so the cached entry takes the new name.
    /// </summary>
    private void MediaUpdated(Media media)
    {
        DownloadManager.Get.UpdateLibrary(media.Url, media.Name);
        DownloadManager.Get.SaveLibrary();
        Refresh(true);
    }

    private void HideMediaForm()
    {
        mMediaToUpdate = null;
        MediaForm.SetActive(false);
    }

    private void ShowAddCategory()
    {
        CategoryPanel.ShowAddCategory(SaveCategory);
    }

    /// <summary>
    /// Callback of CategoryPanel: a new category (id -1) is inserted, a renamed one updated.
    /// </summary>
    private void SaveCategory(Category category)
    {
        CategoryPanel.gameObject.SetActive(false);

        bool isNew = category.Id == -1;
        PopupCanvas.Get.ShowWaiting(isNew ? "[SAVE_CATEGORY]" : "[UPDATE_CATEGORY]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => Refresh(true));
            if (isNew)
                DataManager.Get.SaveNewCategory(category);
            else
                DataManager.Get.UpdateCategory(category);
        });
    }

    private void ClearCategory(int idCategory)
    {
        // Searches every cached media, of any type, not only those of the shown tab.
        List<Media> medias = DataManager.Get.Medias.Values.Where(x => x.IdCategory == idCategory).ToList();
        if (medias.Count == 0)
        {
            // With no media in the category, deletion starts at once.
            RemoveCategory(idCategory);
            return;
        }

        foreach (Media media in medias)
            media.IdCategory = 0;

        PopupCanvas.Get.ShowWaiting("[UPDATE_MEDIA]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            // The category is deleted only after its media have been updated.
            PopupCanvas.Get.Waiting.SetEndAction(() => RemoveCategory(idCategory));
            DataManager.Get.UpdateMedias(medias);
        });
    }

    private void RemoveCategory(int idCategory)
    {
        PopupCanvas.Get.ShowWaiting("[DELETE_CATEGORY]");
        DataManager.Get.AddAction(() =>
        {
            PopupCanvas.Get.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            PopupCanvas.Get.Waiting.SetEndAction(() => Refresh(true));
            DataManager.Get.DeleteCategory(idCategory);
        });
    }

    #endregion
}

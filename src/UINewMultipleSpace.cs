/*
 * Creates a given number of spaces that share one 360 image and can link them in a chain with
 * hotspots. Save_Click builds the spaces, shows a waiting popup and saves them through
 * DataManager. On success, the callback either finishes or builds forward and back hotspots and
 * saves them in a second request. Each success path hides the popup and the panel, then
 * regenerates SpacePanel.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UIPanel;

public class UINewMultipleSpace : UIPanel
{
    public GameObject       Overlay;
    public TMP_InputField   Name;
    public TMP_InputField   Number;
    public TMP_Dropdown     ListImageName;
    public Button           SaveBtn;
    public UIPreviewMedia   Preview;
    public Toggle           WithHotspot;


    public UIListSpacePanel SpacePanel { get; set; }

    /// <summary>
    /// The id list matches the image dropdown index for index. The selected index is -1 when no 360
    /// image exists.
    /// </summary>
    private List<int>       mListIdImage;
    private int             mIndexMediaSelected;

    void Start()
    {
        ListImageName.onValueChanged.AddListener(ListImageName_Listener);
    }

    // Update is called once per frame
    void Update()
    {
        // Save stays disabled while the name is empty, the count is empty or no image is
        // available.
        if (string.IsNullOrEmpty(Name.text) ||
            mIndexMediaSelected == -1 ||
            string.IsNullOrEmpty(Number.text))
        {
            SaveBtn.interactable = false;
        }
        else
        {
            SaveBtn.interactable = true;
        }
    }

    public override void Hide()
    {
        base.Hide();
        if (Overlay)
        {
            Overlay.SetActive(false);
        }
    }

    public override void Show()
    {
        base.Show();
        // Clear runs after base.Show, so every opening resets the fields and reloads the image
        // list.
        Clear();
        if (Overlay)
        {
            Overlay.SetActive(true);
        }
    }

    public void Clear()
    {
        Name.text = "Scéne";
        Number.text = "1";
        WithHotspot.isOn = false;
        GenerateListImage();
    }

    public void Save_Click()
    {
        List<DataSql.Space> spaces = new List<DataSql.Space>();
        // The first space keeps the name as typed, and later ones append i+1. For example, "Scéne"
        // with count 3 gives "Scéne", "Scéne2" and "Scéne3".
        for (int i = 0; i < int.Parse(Number.text); i++)
        {
            DataSql.Space space = new DataSql.Space();
            if (i == 0)
            {
                space.Name = Name.text;
            }
            else
            {
                space.Name = Name.text + (i+1).ToString();
            }
            space.IdMedia = mListIdImage[mIndexMediaSelected];
            space.IdProject = DataManager.Get.CurrentUser.CurrentProject.Id;
            space.Options = "radius='10'";
            space.IdSpaceOnEnded = 0;
            space.IdSound = 0;
            space.Duration = 0;
            spaces.Add(space);
        }
        PopupCanvas.Get.ShowWaiting("[SAVE_SPACES]");
        DataManager.Get.SaveNewSpaces(spaces, SaveNewSpacesCallback);
    }

    public void Save_Callback()
    {
        Hide();
        SpacePanel.GeneratePanel();
    }

    private void GenerateListImage()
    {
        ListImageName.ClearOptions();
        mListIdImage = new List<int>();
        var medias = DataManager.Get.GetMedias(DataSql.eMediaType.IMAGE360);

        List<string> listImageName = new List<string>();

        DataSql.Media media;
        for(int i = 0; i < medias.Count; i++)
        {
            listImageName.Add(medias[i].Name);
            mListIdImage.Add(medias[i].Id);
        }
        ListImageName.AddOptions(listImageName);
        // With no 360 images there is no preview and the index is -1, which keeps Save disabled in
        // Update.
        if (listImageName.Count > 0)
        {
            ListImageName.value = 0;
            mIndexMediaSelected = 0;
        }
        else
        {
            mIndexMediaSelected = -1;
            return;
        }
        
        media = DataManager.Get.GetMedia(mListIdImage[0]);
        Preview.LoadMedia(media);
    }

    private void ListImageName_Listener(int value)
    {
        // An index past the current options is ignored.
        if (ListImageName.options.Count <= value)
        {
            return;
        }
        mIndexMediaSelected = value;
        DataSql.Media media = DataManager.Get.GetMedia(mListIdImage[value]);
        Preview.LoadMedia(media);
    }

    private void SaveNewSpacesCallback(int errorCode, string msg)
    {
        // A negative errorCode means failure; the info popup takes the place of the waiting popup.
        if (errorCode < 0)
        {
            PopupCanvas.Get.ShowInfo("[ERROR_ADD_MULTIPLE_SPACE]");
            Debug.LogError(msg);
        }
        else
        {
            if (WithHotspot.isOn)
            {
                AddNewHotspot();   
            }else
            {
                PopupCanvas.Get.HidePopup();
                Save_Callback();
            }
        }
    }

    private void AddNewHotspot()
    {
        // Takes the spaces GetLastSpace returns for the requested count and sorts them by Id,
        // which sets the chain order.
        List<DataSql.Space> spaces = DataManager.Get.GetLastSpace(int.Parse(Number.text));
        List < DataSql.Hotspot > hotspots = new List<DataSql.Hotspot>();
        spaces = spaces.OrderBy(x => x.Id).ToList();
    
        // Each space gets a hotspot at (0,0,5) leading to the next space and one at (0,0,-5)
        // leading to the previous. The first space has no back hotspot and the last has no forward
        // one, so 3 spaces give 4 hotspots.
        for (int i = 0; i < spaces.Count; i++)
        {
            DataSql.Hotspot hotspot = null ;
            DataSql.Action action;
            if (i != spaces.Count - 1)
            {
                hotspot = CreateHotspot(spaces[i + 1].Name, spaces[i].Id, new Vector3(0, 0, 5)) ;
                hotspot.Text = spaces[i + 1].Name;
                action = new DataSql.Action();
                action.Type = DataSql.eActionHotspot.GO_TO_SPACE;
                action.Event = DataSql.eEventAction.ON_CLICK;
                action.Id = spaces[i+1].Id.ToString();
                hotspot.ListActions.Add(action);
                hotspots.Add(hotspot);
            }
            if (i != 0)
            {
                hotspot = CreateHotspot(spaces[i - 1].Name, spaces[i].Id, new Vector3(0, 0, -5));
                hotspot.Text = spaces[i - 1].Name;
                action = new DataSql.Action();
                action.Type = DataSql.eActionHotspot.GO_TO_SPACE;
                action.Event = DataSql.eEventAction.ON_CLICK;
                action.Id = spaces[i-1].Id.ToString();
                hotspot.ListActions.Add(action);
                hotspots.Add(hotspot);
            }
        }
        PopupCanvas.Get.ShowWaiting("[SAVE_MULTIPLE_HOTSPOTS]");
        DataManager.Get.SaveNewHotspots(hotspots, spaces, SaveNewHotspotsCallback);
    }

    private void SaveNewHotspotsCallback(int errorCode, string msg)
    {
        if (errorCode < 0)
        {
            PopupCanvas.Get.ShowInfo("[ERROR_ADD_MULTIPLE_HOTSPOT]");
            Debug.LogError(msg);
        }
        else
        {
            PopupCanvas.Get.HidePopup();
            Save_Callback();
        }
    }

    /// <summary>
    /// LookRotation from the origin toward pos gives rounded Euler angles. The point (0,0,5) yields
    /// 0,0,0, and (0,0,-5) yields a Y of 180. The size comes from the sprite of the default hotspot
    /// media.
    /// </summary>
    private DataSql.Hotspot CreateHotspot(string name, int idSpace, Vector3 pos)
    {
        DataSql.Hotspot hotspot = new DataSql.Hotspot();
        hotspot.Name = name; 
        hotspot.IdSpace = idSpace;
        Quaternion rotquat = Quaternion.LookRotation(pos - Vector3.zero);

        Vector3 euler = rotquat.eulerAngles;
        hotspot.PosX = pos.x;
        hotspot.PosY = pos.y;
        hotspot.PosZ = pos.z;
        hotspot.RotX = Mathf.RoundToInt(euler.x);
        hotspot.RotY = Mathf.RoundToInt(euler.y);
        hotspot.RotZ = Mathf.RoundToInt(euler.z);

        hotspot.IdMedia = DataManager.Get.GetDefaultHotspot();
        DataSql.Media media = DataManager.Get.GetMedia(hotspot.IdMedia);
        Vector2Int size = DownloadManager.Get.GetSpriteSize(media.Name, media.Url);
        hotspot.Width = size.x;
        hotspot.Height = size.y;
        return hotspot;
    }
}

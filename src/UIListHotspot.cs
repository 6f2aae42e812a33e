/*
 * Builds and manages the hotspot rows of one space, keeping row order, each Hotspot.Layer and
 * SpacePanel in step. Setup sorts the hotspots by Layer, renumbers them 0..n-1 and creates one row
 * per hotspot under Content. Selection goes through ShowProperties, which fills the Properties and
 * ListActions panels and moves the sphere highlight. The add buttons register a creation callback
 * on HotspotDetail and open its picker. For go-to hotspots, a second step through SpaceGoTo
 * chooses the target space before the hotspot is created with an on-click GO_TO_SPACE action.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIListHotspot : MonoBehaviour
{
    public GameObject       Content;
    public GameObject       PrefabHotspot;
    public GameObject       NewHotspotPanel;
    public UIListSpaceGoTo  SpaceGoTo;

    public UIProperties     Properties      { get; set; }
    public UIListActions    ListActions     { get; set; }
    public UIMediaDetail    HotspotDetail   { get; set; }
    public UISpacePanel     SpacePanel      { get; set; }

    /// <summary>
    /// The row whose properties are shown; null means nothing is selected.
    /// </summary>
    public UILineHotspot CurrentSelected    { get; set; }

    /// <summary>
    /// Holds the rows created by Setup and the add methods, the same rows instantiated under
    /// Content.
    /// </summary>
    private List<UILineHotspot> mListLineHotspot = new List<UILineHotspot>();

    /// <summary>
    /// The space being edited. Setup sets it, new hotspots take it as IdSpace, and SpaceGoTo
    /// excludes it from its choices.
    /// </summary>
    private int mIdSpace;

    /// <summary>
    /// Hold the name and media chosen in the first step of the go-to flow until SpaceGoTo returns
    /// the target space id.
    /// </summary>
    private int mTmpHotspotIdMedia;
    private string mTmpHotspotName;



    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the old child objects still exist
    /// during the rest of this frame.
    /// </summary>
    public void Clear()
    {
        CurrentSelected = null;
        mListLineHotspot.Clear();    
        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }
        NewHotspotPanel.SetActive(false);
        Properties.Show(null);
        ListActions.Show(null);
        SpaceGoTo.gameObject.SetActive(false);
    }
    public void Setup(int idSpace, List<DataSql.Hotspot> hotspots)
    {
        mIdSpace = idSpace;
        Clear();

        // OrderBy is stable and the list holds the same Hotspot objects, so ReAdjustLayer rewrites
        // the caller's data. For example, layers 5, 2, 2 become 0, 1, 2, and the two 2s keep their
        // input order.
        hotspots = hotspots.OrderBy(x => x.Layer).ToList();
        ReAdjustLayer(hotspots);

        for (int i = 0; i < hotspots.Count; i++)
        {
            // Rows are instantiated in sorted order, so each row's sibling index equals its
            // hotspot's Layer.
            UILineHotspot line = Instantiate(PrefabHotspot, Content.transform).GetComponent<UILineHotspot>();
            if (i != 0 && hotspots[i].Layer == 0)
                hotspots[i].Layer = i;
            line.ListHotspot = this;
            line.Setup(hotspots[i]);
            mListLineHotspot.Add(line);
        }
        // Called right after Clear with CurrentSelected already null, so it shows nothing and
        // highlights nothing.
        ShowProperties(null);
    }

    public void LockControl(bool value)
    {
        foreach(UILineHotspot line in mListLineHotspot)
        {
            line.LockControl(value);
        }
    }

    public void ShowNewtHotspotPanel()
    {
        NewHotspotPanel.SetActive(!NewHotspotPanel.activeSelf);
    }

    /// <summary>
    /// HotspotDetail calls Click_event with the chosen name and media id, and AddNewHotspot then
    /// builds the hotspot from them.
    /// </summary>
    public void AddNewImageHotspot_Click()
    {
        HotspotDetail.Click_event = AddNewHotspot;
        HotspotDetail.ShowImage();
    }

    public void AddNewGoToHotspot_Click()
    {
        // A go-to hotspot starts by picking an image, but the callback opens the space picker
        // instead of creating the hotspot right away.
        HotspotDetail.Click_event = DisplayListSpaceGoto;
        HotspotDetail.ShowImage();
    }

    public void AddNewVideoHotspot_Click()
    {
        HotspotDetail.Click_event = AddNewHotspot;
        HotspotDetail.ShowVideo();
    }

    public void AddNewAudioHotspot_Click()
    {
        HotspotDetail.Click_event = AddNewHotspot;
        HotspotDetail.ShowAudio(); 
    }

    // text
    public void AddNewText_Click()
    {
        // An idMedia of -1 makes CreateHotspot build a text hotspot.
        AddNewHotspot("Texte", -1);
    }

    /// <summary>
    /// The neighbour is fetched at index plus dir before the row moves, then takes the opposite
    /// shift. For example, if the row at index 2 moves up (dir -1), the child at index 1 is
    /// fetched, the row becomes index 1, and the neighbour drops to index 2 with its Layer raised
    /// by 1.
    /// </summary>
    public void UpdateLayer(UILineHotspot line, int dir)
    {
        Transform other = Content.transform.GetChild(line.transform.GetSiblingIndex()+dir);
        line.transform.SetSiblingIndex(line.transform.GetSiblingIndex() + dir);
        UILineHotspot otherLine = other.GetComponent<UILineHotspot>();
        if (otherLine) 
        {
            otherLine.UpdateLayer(-dir);
        }
        SpacePanel.Refresh(line.Hotspot);
    }

    public void DeleteHotspot(UILineHotspot line, DataSql.Hotspot hotspot)
    {
        mListLineHotspot.Remove(line);
        SpacePanel.DeleteHotspot(hotspot);
        // The selection, the space view's selected object and the properties panel are cleared
        // only when the deleted row is the selected one.
        if (CurrentSelected != null && CurrentSelected == line)
        {
            CurrentSelected = null;
            SpacePanel.SetObjectSelected(null);
            Properties.Clear();
        }
    }

    /// <summary>
    /// Finds the row by hotspot Id; if no row matches, nothing happens.
    /// </summary>
    public void ShowProperties(int idHotspot)
    {
        foreach (UILineHotspot lineHostpot in mListLineHotspot)
        {
            if (lineHostpot.Hotspot.Id == idHotspot)
            {
                ShowProperties(lineHostpot);
                break;
            }
        }
    }

    /// <summary>
    /// The previous row is deselected and unhighlighted first. The panels reload only when the
    /// selection actually changes, so clicking the selected row again leaves Properties as they
    /// are. The lock state from SpacePanel.IsLock is applied after each Show. Passing null clears
    /// the selection.
    /// </summary>
    public void ShowProperties(UILineHotspot lineHotspot)
    {
        if (CurrentSelected != null && CurrentSelected != lineHotspot)
        {
            CurrentSelected.OnDeseleted_Click();
            SpacePanel.Sphere.HighlightHotspot(CurrentSelected.Hotspot, false);
        }
        if (CurrentSelected != lineHotspot)
        {
            Properties.Show(lineHotspot);
            Properties.LockControl(SpacePanel.IsLock);
            ListActions.Show(lineHotspot);
            ListActions.LockControl(SpacePanel.IsLock);
        }
        CurrentSelected = lineHotspot;
        if (CurrentSelected != null) {
            SpacePanel.Sphere.HighlightHotspot(CurrentSelected.Hotspot, true);
        }
    }

    public void UpdateLineHotspot(DataSql.Hotspot hostspot)
    {
        // Compares by reference and ignores updates for any hotspot other than the selected one.
        if (CurrentSelected == null || CurrentSelected.Hotspot != hostspot)
        {
            return;
        }
        Properties.UpdateLineHotspot(CurrentSelected);
    }

    public void HighlightHotspot(DataSql.Hotspot hotspot)
    {
        foreach (UILineHotspot line in mListLineHotspot)
        {
            // Selection starting from the space view goes through the row's OnSelected_Click,
            // which ends up in ShowProperties.
            if (line.Hotspot == hotspot)
            { 
                line.OnSelected_Click();
                break;
            }
        }
    }

    private void ReAdjustLayer(List<DataSql.Hotspot> datas)
    {
        for (int i = 0; i < datas.Count; i++)
        {
            datas[i].Layer = i;
        }
    }

    /// <summary>
    /// The new hotspot's Layer is SpacePanel.Hotspots.Count, read before AddHotspot. For example,
    /// with 3 existing hotspots it gets Layer 3, matching its row appended as the last child.
    /// </summary>
    private void AddNewHotspot(string name, int idMedia)
    {
        DataSql.Hotspot newHotspot = null;
        newHotspot = CreateHotspot(name, idMedia);

        if (newHotspot != null)
        {
            UILineHotspot line = Instantiate(PrefabHotspot, Content.transform).GetComponent<UILineHotspot>();
            newHotspot.Layer = SpacePanel.Hotspots.Count;
            line.ListHotspot = this;
            line.Setup(newHotspot);
            SpacePanel.AddHotspot(newHotspot);
            mListLineHotspot.Add(line);
        }
        NewHotspotPanel.SetActive(false);
    }

    /// <summary>
    /// Passes the current space id so the picker leaves it out; the new-hotspot menu is closed
    /// before the picker opens.
    /// </summary>
    private void DisplayListSpaceGoto(string name, int idMedia)
    {
        mTmpHotspotName = name;
        mTmpHotspotIdMedia = idMedia;
        NewHotspotPanel.SetActive(false);
        SpaceGoTo.Click_event = AddNewGoToHotspot;
        SpaceGoTo.Display(mIdSpace);
    }

    private void AddNewGoToHotspot(int idSpace)
    {
        DataSql.Hotspot newHotspot = null;
        newHotspot = CreateHotspot(mTmpHotspotName, mTmpHotspotIdMedia);
        DataSql.Action action = new DataSql.Action();
        action.Type = DataSql.eActionHotspot.GO_TO_SPACE;
        action.Event = DataSql.eEventAction.ON_CLICK;
        // The action stores the target space id as a string.
        action.Id = idSpace.ToString();
        newHotspot.ListActions.Add(action);

        if (newHotspot != null)
        {
            UILineHotspot line = Instantiate(PrefabHotspot, Content.transform).GetComponent<UILineHotspot>();
            newHotspot.Layer = SpacePanel.Hotspots.Count;
            line.ListHotspot = this;
            line.Setup(newHotspot);
            SpacePanel.AddHotspot(newHotspot);
            mListLineHotspot.Add(line);
        }
    }

    /// <summary>
    /// Places the hotspot at the 3D point in the middle of the sphere camera's view. Audio hotspots
    /// are 100 by 100, other media take the sprite size from DownloadManager, and text hotspots are
    /// 200 by 50 with IdMedia 0. The hotspot is only returned; the caller adds it to the list and
    /// the space panel.
    /// </summary>
    private DataSql.Hotspot CreateHotspot(string name, int idMedia)
    {
        DataSql.Hotspot hotspot = new DataSql.Hotspot();
        hotspot.Name = name;
        hotspot.IdSpace = mIdSpace;
        Vector3 pos = Utils.GetCenterCameraTo3d(SpacePanel.SphereCamera);
        hotspot.PosX = pos.x;
        hotspot.PosY = pos.y;
        hotspot.PosZ = pos.z;
        if (idMedia != -1)
        {
            hotspot.IdMedia = idMedia;
            hotspot.IsText = false;
            DataSql.Media media = DataManager.Get.GetMedia(idMedia);
            if (DataManager.Get.GetMediaType(media.IdMediaType).Name == DataSql.eMediaType.AUDIO)
            {
                hotspot.Width = 100;
                hotspot.Height = 100;
            }
            else
            {
                Vector2Int size = DownloadManager.Get.GetSpriteSize(media.Name, media.Url);
                hotspot.Width = size.x;
                hotspot.Height = size.y;
            }
        }
        else // text
        {
            hotspot.IdMedia = 0;
            hotspot.IsText = true;
            hotspot.Width = 200;
            hotspot.Height = 50;
            hotspot.Text = "Nouveau texte";

        }
        return hotspot;
    }




}

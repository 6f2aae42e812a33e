/*
 * Editor panel for one space. Init builds an in-memory Space and hotspot list from DataManager,
 * fills the rotation and FOV fields, shows everything on the sphere, and sets Master from the
 * space's user count. Edits from the fields, the gizmo slots and the current-view button change
 * these in-memory objects and set NeedSave, which drives the save button animation. Saving is a
 * chain of queued DataManager actions, each started by the waiting popup's end action: the space
 * first, then the project media if needed, then all hotspots, then a reload from the store.
 * RefreshPanel reloads everything for a panel that is not master and locks the controls while
 * others are in the space.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DataSql;
using HSVPicker;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISpacePanel:UIPanel
{
    public UIListHotspot ListHotspot;
    public UIProperties Properties;
    public UIListActions ListActions;
    public UINewSpace NewSpace;
    public UIMediaDetail HotspotDetail;
    public ColorPicker Picker;
    public TMP_Text SpaceName;
    public TMP_Text SpaceNameBottom;
    
    public TMP_InputField RotX;
    public TMP_InputField RotY;
    public TMP_InputField RotZ;
    public TMP_InputField Fov;

    public UIAnimScale AnimSaveBtn;
    public Button SaveBtn;
    public Button SettingBtn;
    public Button AddAssetBtn;
    public Button CallBtn;
    
    public SpaceSphere Sphere;
    public Camera SphereCamera;
    public GameObject RightBar;
    public RTGManager RTGManager;
    public ZoomInOutFOV Zoom;
    public Button SetCurrentViewBtn;
    
    public Button VideoBtn;

    /// <summary>
    /// The listener only fires on a real change, so setting true repeatedly does not restart the
    /// save button animation.
    /// </summary>
    public bool NeedSave
    {
        get { return mNeedSave; }
        set
        {
            if (mNeedSave == value)
                return;
            mNeedSave = value;
            if (mNeedSaveListener != null)
                mNeedSaveListener.Invoke(mNeedSave);
        }
    }

    public DataSql.Space Space { get; set; }

    public List<Hotspot> Hotspots { get; set; }

    /// <summary>
    /// Caches PopupCanvas.Get on first use.
    /// </summary>
    public PopupCanvas Popup
    {
        get
        {
            if (mPopup == null)
            {
                mPopup = PopupCanvas.Get;
            }
            return mPopup;
        }
    }
    
    public bool IsLock { get; set; }
    
    /// <summary>
    /// Init sets this to true only when GetNbUserInSpace returns 0. RefreshPanel can later promote
    /// it to true once no users remain.
    /// </summary>
    public bool Master { get; private set; }

    private bool mNeedSave;
    private Event_OnChange mNeedSaveListener;
    private PopupCanvas mPopup;
    /// <summary>
    /// Hotspots removed since the last save. They are passed to SaveAllHotspot as deletions and
    /// cleared by RefreshHotspot.
    /// </summary>
    private List<Hotspot> mHotspotsToDelete;
    /// <summary>
    /// Panel to show once SaveHotspotAndExit has finished saving.
    /// </summary>
    private UIPanel mNextPanel;
    
    [DllImport("__Internal")]
    private static extern void openWindow(string url);

    /// <summary>
    /// Wires the sub-panels to shared references before Start and before any Init. The listener
    /// links NeedSave changes to the save button animation.
    /// </summary>
    private void Awake()
    {
        ListHotspot.Properties = Properties;
        ListHotspot.ListActions = ListActions;
        ListHotspot.HotspotDetail = HotspotDetail;
        ListHotspot.SpacePanel = this;
        Properties.SpacePanel = this;
        mNeedSaveListener = new Event_OnChange();
        mNeedSaveListener.AddListener(AnimSaveBtn.SetStateAnim);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The values are read when a field loses focus, not on each keystroke.
        RotX.onDeselect.AddListener(RotX_Listener);
        RotY.onDeselect.AddListener(RotY_Listener);
        RotZ.onDeselect.AddListener(RotZ_Listener);
        Fov.onDeselect.AddListener(Fov_Listener);
    }

    private void OnDestroy()
    {
        RotX.onDeselect.RemoveListener(RotX_Listener);
        RotY.onDeselect.RemoveListener(RotY_Listener);
        RotZ.onDeselect.RemoveListener(RotZ_Listener);
        Fov.onDeselect.RemoveListener(Fov_Listener);
    }

    /// <summary>
    /// Hotspots are rebuilt before ListHotspot.Setup and Display, which both use them. NeedSave is
    /// cleared afterwards so a flag left over from the previous space does not survive.
    /// </summary>
    public void Init(int idSpace)
    {
        Space = new DataSql.Space(DataManager.Get.GetSpace(idSpace));
        Zoom.Space = Space;
        SpaceName.text = Utils.RemoveDiacritics(Space.Name);
        SpaceNameBottom.text = Utils.RemoveDiacritics(Space.Name);
        RotX.text = Space.RotX.ToString();
        RotY.text = Space.RotY.ToString();
        RotZ.text = Space.RotZ.ToString();
        Fov.text = Space.Fov.ToString();
        List<DataSql.Hotspot> hotspots = DataManager.Get.GetHotSpotInSpace(idSpace);
        Hotspots = new List<DataSql.Hotspot>();
        mHotspotsToDelete = new List<Hotspot>();
        foreach (DataSql.Hotspot spot in hotspots)
        {
            Hotspots.Add(new Hotspot(spot));
        }
        ListHotspot.Setup(idSpace, Hotspots);
        Display(Space, Hotspots);
        NeedSave = false;
        DataManager.Get.UpdateUserState(DataSql.eUserEventAction.IN_SPACE, Space.IdProject, idSpace);
        if (DataManager.Get.GetNbUserInSpace(idSpace) == 0)
        {
            Master = true;
        }
        else
        {
            Master = false;
        }
    }

    /// <summary>
    /// Clears the sub-panels from any earlier session and shows the video button only for roles
    /// allowed to use it.
    /// </summary>
    public override void Show()
    {
        base.Show();
        Clear();
        SetVideoBtnState();
    }

    public void Display(DataSql.Space space, List<Hotspot> Hotspots, bool resetCamera = true)
    {
        OldRefresh(false);
        if (resetCamera)
        {
            ResetView();
        }
    }

    /// <summary>
    /// Rebuilds every hotspot on the sphere, while Refresh(hotspot) below updates a single one.
    /// </summary>
    public void OldRefresh(bool needSave)
    {
        Sphere.Display(Space, Hotspots);
        UpdateHighlight();
        if (needSave)
            NeedSave = true;
        RTGManager.Refresh();
    }

    public void Refresh(DataSql.Hotspot hotspot, bool needSave = true)
    {
        Sphere.HotspotManager.UpdateHotspot(hotspot);
        if (needSave)
            NeedSave = true;
        RTGManager.Refresh();
    }

    /// <summary>
    /// A master returns early and keeps its unsaved edits. Any other viewer reloads from the store,
    /// dropping local edits, and stays locked while users remain. When the count reaches 0 it
    /// unlocks and becomes master, so later refreshes skip the reload.
    /// </summary>
    public override void RefreshPanel()
    {
        base.RefreshPanel();
        if (Master == true)
            return;
        int id = Space.Id;
        Space = new DataSql.Space(DataManager.Get.GetSpace(id));
        SpaceName.text = Utils.RemoveDiacritics(Space.Name);
        SpaceNameBottom.text = Utils.RemoveDiacritics(Space.Name);
        RotX.text = Space.RotX.ToString();
        RotY.text = Space.RotY.ToString();
        RotZ.text = Space.RotZ.ToString();
        Fov.text = Space.Fov.ToString();
        List<DataSql.Hotspot> hotspots = DataManager.Get.GetHotSpotInSpace(id);
        Hotspots = new List<DataSql.Hotspot>();
        mHotspotsToDelete = new List<Hotspot>();
        foreach (DataSql.Hotspot spot in hotspots)
        {
            Hotspots.Add(new Hotspot(spot));
        }
        ListHotspot.Setup(id, Hotspots);
        Display(Space, Hotspots, false);
        NeedSave = false;
        if (DataManager.Get.GetNbUserInSpace(Space.Id) > 0)
        {
            LockControl(true);
        }
        else
        {
            LockControl(false);
            Master = true;
        }
    }

    /// <summary>
    /// Toggles the space settings panel. UIManager is passed on the first click, and Setup runs
    /// after Show.
    /// </summary>
    public void SettingSpace_Click()
    {
        if (NewSpace.UIManager == null)
        {
            NewSpace.UIManager = UIManager;
        }

        if (NewSpace.IsShow)
        {
            NewSpace.Hide();
        }
        else
        {
            NewSpace.Show();
            NewSpace.Setup(Space);
        }
    }

    public void UpdateSpace()
    {
        SpaceName.text = Utils.RemoveDiacritics(Space.Name);
        SpaceNameBottom.text = Utils.RemoveDiacritics(Space.Name);
        OldRefresh(false);
    }

    /// <summary>
    /// Adding or deleting saves the hotspots straight away instead of waiting for the save button;
    /// unsaved edits of the space are saved first, as the save button does, since the reload after
    /// the hotspots clears NeedSave.
    /// </summary>
    public void AddHotspot(DataSql.Hotspot hotspot)
    {
        Hotspots.Add(hotspot);
        if (NeedSave)
            Save_Click();
        else
            SaveHotspot();
    }

    public void DeleteHotspot(DataSql.Hotspot hotspot)
    {
        Hotspots.Remove(hotspot);
        mHotspotsToDelete.Add(hotspot);
        if (NeedSave)
            Save_Click();
        else
            SaveHotspot();
    }

    /// <summary>
    /// Nothing is sent unless NeedSave is set. After UpdateSpace finishes, the end action chooses
    /// the next step. If this space is the project's start space and its media differs, SaveProject
    /// copies the media id first. For example, project IdSpace 5 and IdMedia 10 with space 5
    /// holding IdMedia 12 stores 12 on the project. Otherwise the chain goes straight to
    /// SaveHotspot, then RefreshHotspot.
    /// </summary>
    public void Save_Click()
    {
        if (NeedSave == false)
            return;
        Popup.ShowWaiting("[SAVE_SPACE]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            if (DataManager.Get.CurrentUser.CurrentProject.IdSpace == Space.Id && DataManager.Get.CurrentUser.CurrentProject.IdMedia != Space.IdMedia)
            {
                Popup.Waiting.SetEndAction(SaveProject);
            }
            else
            {
                Popup.Waiting.SetEndAction(SaveHotspot);
            }
            DataManager.Get.UpdateSpace(Space);
        });
    }

    public void Undo_Click()
    {
        
    }

    public void UpdateHotspot(UIDefaultSlot slot)
    {
        Vector3 position = slot.GetPosition();
        Vector3 rotation = slot.GetRotation();
        Vector2 size = slot.GetSize();
        foreach (var hotspot in Hotspots)
        {
            if (hotspot == slot.Hotspot)
            {
                hotspot.SetPosition(position);
                hotspot.SetSize(size);
                ListHotspot.UpdateLineHotspot(hotspot);
                NeedSave = true;
            }
        }
    }

    public void UpdateRotation(UIDefaultSlot slot)
    {
        foreach (var hotspot in Hotspots)
        {
            if (hotspot == slot.Hotspot)
            {
                Vector3 rotation = slot.GetRotation();
                hotspot.SetRotation(rotation);
                ListHotspot.UpdateLineHotspot(hotspot);
                NeedSave = true;
            }
        }
    }

    public void UpdateScale(UIDefaultSlot slot)
    {
        foreach (var hotspot in Hotspots)
        {
            if (hotspot == slot.Hotspot)
            {
                Vector3 scale = slot.GetScale();
                // Each scale axis passes through Utils.Round with 2 before it is stored and
                // listed.
                scale.x = Utils.Round(scale.x, 2);
                scale.y = Utils.Round(scale.y, 2);
                scale.z = Utils.Round(scale.z, 2);
                hotspot.SetScale(scale);
                ListHotspot.UpdateLineHotspot(hotspot);
                NeedSave = true;
            }
        }
    }

    public void DisplayPreviewBtn_Click()
    {
        PreviewVR.Get.DisplayVRMode(Space.Id);
        RTGManager.DisableGizmos();
    }

    /// <summary>
    /// The user id sent is 0 when the project's IdUser is 0. Published projects open the player
    /// with a plain query and an escaped space name. Drafts put the same parameters, Base64
    /// encoded, into one draft parameter, which is escaped too because Base64 output can contain +,
    /// / and =.
    /// </summary>
    public void DisplayPreviewWebVrBtn_Click()
    {
        DataManager.UserData user = DataManager.Get.CurrentUser;
        int userId = user.Data.Id;
        if (user.CurrentProject.IdUser == 0)
        {
            userId = 0;
        }
        if (user.CurrentProject.IsPublish)
        {
            Application.OpenURL(new Uri($"{MainManager.SERVER_ADDR}Player/index.php?projectId={user.CurrentProject.Id}&userId={userId}&spaceName={Uri.EscapeDataString(Space.Name)}").AbsoluteUri);
            return;
        }
        string text = $"projectId={user.CurrentProject.Id}&userId={userId}&spaceName={Space.Name}";
        text = Utils.Base64Encode(text);
        Application.OpenURL(new Uri($"{MainManager.SERVER_ADDR}Player/index.php?draft={Uri.EscapeDataString(text)}").AbsoluteUri);
    }
    /// <summary>
    /// Yes saves the space and hotspots, and SaveHotspotAndExit then shows mNextPanel. No clears
    /// NeedSave and leaves at once, dropping the edits.
    /// </summary>
    public void AskSave(UIPanel nextPanel)
    {
        Popup.Save.SetYesNoAction(() =>
        {
            SaveBeforeExit();
            mNextPanel = nextPanel;
        }, () =>
        {
            NeedSave = false;
            UIManager.ShowPanel(nextPanel);
        });
        Popup.ShowSave("[CONFIRM_SAVE_BEFORE_QUIT_SPACE]");
    }

    public void HighlightHotspot(Hotspot hotspot)
    {
        ListHotspot.HighlightHotspot(hotspot);
    }

    public void UpdateHighlight()
    {
        // Clicks the current selection again to restore its highlight after the sphere has been
        // rebuilt.
        if (ListHotspot.CurrentSelected != null)
        {
              ListHotspot.CurrentSelected.OnSelected_Click();
        }
    }

    public void SetObjectSelected(DataSql.Hotspot hotspot)
    {
        // A null hotspot passes a null slot, which clears the gizmo target.
        UISpaceSlot_Sphere slot = null;
        if (hotspot != null)
        {
            slot = Sphere.HotspotManager.GetSpaceSlot(hotspot);
        }
        RTGManager.OnTargetObjectChanged(slot);
    }

    public void SaveCurrentView()
    {
        Vector3 rotation = Camera.main.transform.rotation.eulerAngles;
        Space.SetRotation(rotation);
        RotX.text = Space.RotX.ToString();
        RotY.text = Space.RotY.ToString();
        NeedSave = true;
    }

    public void ResetView()
    {
        Sphere.SetRotation();
        Zoom.Space = Sphere.Space;
        Zoom.ResetFov();
    }

    /// <summary>
    /// Turns every editing input and the gizmos off or on together. IsLock keeps the state for the
    /// rest of the code.
    /// </summary>
    public void LockControl(bool value)
    {
        IsLock = value;
        SaveBtn.interactable = !value;
        SettingBtn.interactable = !value;
        RotX.interactable = !value;
        RotY.interactable = !value;
        RotZ.interactable = !value;
        Fov.interactable = !value;
        AddAssetBtn.interactable = !value;
        ListHotspot.LockControl(value);
        SetCurrentViewBtn.interactable = !value;
        RTGManager.SetEnabled(!value);
    }

    public void Fullscreen_Click()
    {
        RightBar.SetActive(!RightBar.activeSelf);
    }

    public void OpenCall_Click()
    {
        Project project = DataManager.Get.GetProject(Space.IdProject);
        // The room name is built from the project owner id, the project name and the space name,
        // so everyone in the same space opens the same room. AbsoluteUri percent-encodes its
        // spaces.
        string room = $"user {project.IdUser} project {project.Name} space {Space.Name}";
        Application.OpenURL(new Uri($"{MainManager.JITSI_URL}{room}").AbsoluteUri);
    }

    private void SetVideoBtnState()
    {
        if (RolesManager.Get.CanUseVideo())
        {
            VideoBtn.gameObject.SetActive(true);
        }
        else
        {
            VideoBtn.gameObject.SetActive(false);
        }
    }

    private void Clear()
    {
        ListHotspot.Clear();
        RightBar.SetActive(true);
        Properties.Clear();
        NewSpace.Hide();
        Picker.gameObject.SetActive(false);
        HotspotDetail.Close();
    }

    private void SaveBeforeExit()
    {
        Popup.ShowWaiting("[SAVE_SPACE]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(SaveHotspotAndExit);
            DataManager.Get.UpdateSpace(Space);
        });
    }

    private void SaveHotspotAndExit()
    {
        // With no hotspots to save or delete, it leaves at once. Otherwise it leaves after
        // SaveAllHotspot completes, without reloading the list.
        if (Hotspots == null || Hotspots.Count == 0)
        {
            if (mHotspotsToDelete == null || mHotspotsToDelete.Count == 0)
            {
                NeedSave = false;
                UIManager.ShowPanel(mNextPanel);
                return;
            }
        }
        Popup.ShowWaiting("[SAVE_HOTSPOTS]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(() =>
            {
                NeedSave = false;
                UIManager.ShowPanel(mNextPanel);
            });
            DataManager.Get.SaveAllHotspot(Hotspots, mHotspotsToDelete, Space.Id);
        });
    }
    private void SaveProject()
    {
        Popup.ShowWaiting("[SAVE_SPACE]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(SaveHotspot);
            // Copies the space's media onto the current project before the project is updated,
            // then moves on to the hotspots.
            DataManager.Get.CurrentUser.CurrentProject.IdMedia = Space.IdMedia;
            DataManager.Get.UpdateProject(DataManager.Get.CurrentUser.CurrentProject);
        });
    }
    
    private void SaveHotspot()
    {
        // With both lists empty, the store call is skipped and only the reload runs.
        if (Hotspots == null || Hotspots.Count == 0)
        {
            if (mHotspotsToDelete == null || mHotspotsToDelete.Count == 0)
            {
                RefreshHotspot();
                return;
            }
        }
        Popup.ShowWaiting("[SAVE_HOTSPOTS]");
        DataManager.Get.AddAction(() =>
        {
            Popup.Waiting.SetEvent(DataManager.Get.OnChangeStatusLoadingData);
            Popup.Waiting.SetEndAction(RefreshHotspot);
            DataManager.Get.SaveAllHotspot(Hotspots, mHotspotsToDelete, Space.Id);
        });
    }

    /// <summary>
    /// Replaces the in-memory list with copies of the stored hotspots so new ones get their stored
    /// ids; Hotspots must not be null here or the Add fails.
    /// </summary>
    private void RefreshHotspot()
    {
        if (Hotspots != null)
            Hotspots.Clear();
        if (mHotspotsToDelete != null)
            mHotspotsToDelete.Clear();
        List<DataSql.Hotspot> hotspots = DataManager.Get.GetHotSpotInSpace(Space.Id);
        foreach (DataSql.Hotspot spot in hotspots)
        {
            Hotspots.Add(new Hotspot(spot));
        }
        ListHotspot.Setup(Space.Id, Hotspots);
        Display(Space, Hotspots, false);
        NeedSave = false;
    }

    private void RotX_Listener(string value)
    {
        // An empty field is reset to "0" without changing Space.RotX or NeedSave. Otherwise the
        // parsed value is only stored when it differs, for example "45" against 30.
        if (string.IsNullOrEmpty(value))
        {
            RotX.text = "0";
            return;
        }
        int result = 0;
        DataSql.Convert.StringToInt(value, out result);
        if (result != Space.RotX)
        {
            Space.RotX = result;
            NeedSave = true;
        }
    }
    
    private void RotY_Listener(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            RotY.text = "0";
            return;
        }
        int result = 0;
        DataSql.Convert.StringToInt(value, out result);
        if (result != Space.RotY)
        {
            Space.RotY = result;
            NeedSave = true;
        }
    }
    
    private void RotZ_Listener(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            RotZ.text = "0";
            return;
        }
        int result = 0;
        DataSql.Convert.StringToInt(value, out result);
        if (result != Space.RotZ)
        {
            Space.RotZ = result;
            NeedSave = true;
        }
    }
    
    private void Fov_Listener(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            // An empty field shows "50" but leaves Space.Fov unchanged.
            Fov.text = "50";
            return;
        }
        int result = 0;
        DataSql.Convert.StringToInt(value, out result);
        // The value is clamped and written back to the field. For example, "30" becomes 50 and
        // "200" becomes 120, and only a changed result sets NeedSave.
        result = Mathf.Clamp(result, 50, 120);
        Fov.text = result.ToString();
        if (result != Space.Fov)
        {
            Space.Fov = result;
            NeedSave = true;
        }
    }
    
    
    
    

    /// <summary>
    /// Concrete UnityEvent&lt;bool&gt; type used for the NeedSave listener.
    /// </summary>
    public class Event_OnChange:UnityEvent<bool>{ }
}

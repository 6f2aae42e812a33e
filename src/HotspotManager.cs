/*
 * Builds and maintains the on-screen hotspot widgets for a space. Each Hotspot record from
 * DataManager becomes an instance of PrefabHotSpot under Panel, placed and sized from the record's
 * stored values and tracked in mSlots. Display replaces the whole set, while the other public
 * methods search mSlots to highlight, toggle, refresh or return existing slots, so they act only
 * on slots already listed there. Editor mode and visibility changes are forwarded to each slot.
 * The prefab's LookAtTarget is pointed at SphereCamera but left disabled.
 */
using UnityEngine;
using DataSql;
using System.Collections.Generic;

public class HotspotManager : MonoBehaviour
{
    /// <summary>
    /// Must carry a UISpaceSlot_Sphere component, because CreateHotspotMedia reads that component
    /// and uses it without a null check.
    /// </summary>
    public GameObject PrefabHotSpot;
    public GameObject Panel;
    public GameObject SphereCamera;
    public SpaceSphere SpaceSphere;
    /// <summary>
    /// Holds slots in creation order. CreateHotspotMedia fills it and ClearChild empties it, and it
    /// is the only list the lookup methods search.
    /// </summary>
    List<UIDefaultSlot> mSlots = new List<UIDefaultSlot>();

    private DataManager mData;
    /// <summary>
    /// Fetched lazily from DataManager.Get on first use and then cached. If Get returned null, the
    /// next access tries again.
    /// </summary>
    public DataManager Data
    {
        get
        {
            if (mData == null)
            {
                mData = DataManager.Get;
            }
            return mData;
        }
    }

    #region Public

    public void Display(int idSpace)
    {
        List<Hotspot> hotspots = Data.GetHotSpotInSpace(idSpace);
        Display(hotspots);

        // Hides the editor visuals after building, so a freshly displayed space starts outside
        // editing mode.
        foreach (var slot in mSlots)
            slot.SetVisibleEditor(false);
    }

    public void Display(List<Hotspot> hotspots)
    {
        // An empty list deactivates this GameObject and returns before ClearChild, which leaves
        // mSlots as it was. Otherwise all slots are rebuilt, and GenerateAction runs in a second
        // pass after every slot has been created and initialised.
        if (hotspots.Count == 0)
        {
            this.gameObject.SetActive(false);
            return;
        }
        else
            this.gameObject.SetActive(true);

        ClearChild();

        foreach (Hotspot item in hotspots)
        {
            CreateHotspotMedia(item);
        }

        foreach (var item in mSlots)
            item.GenerateAction();
    }

    /// <summary>
    /// Matches with == on the Hotspot objects and stops at the first hit, so only one slot changes.
    /// ShowHotspots and ShowHideHotspot match by Id instead.
    /// </summary>
    public void HighlightHotspot(Hotspot hotspot, bool value)
    {
        foreach (var item in mSlots)
        {
            if (item.Hotspot == hotspot)
            {
                item.SetHighlight(value);
                break;
            }
        }
    }

    /// <summary>
    /// Turning the editor off also clears highlights. It hides the media buttons only on slots
    /// whose exact runtime type is UIMediaSlot_Sphere, because the GetType comparison does not
    /// match subclasses.
    /// </summary>
    public void SetHotspotEditor(bool value)
    {
        foreach (var item in mSlots)
        {
            if (!value)
                item.SetHighlight(false);

            item.SetVisibleEditor(value);
            if (item.GetType() == typeof(UIMediaSlot_Sphere) && !value)
                ((UIMediaSlot_Sphere)item).HotspotBtns.HideMedia();
        }
    }

    /// <summary>
    /// Repeats the setup order of CreateHotspotMedia on the matching slot: SpaceSphere first, then
    /// the transform values, then InitSlot, and finally a regenerated action. A hotspot with no
    /// slot is ignored.
    /// </summary>
    public void UpdateHotspot(Hotspot hotspot)
    {
        foreach (var item in mSlots)
        {
            if (hotspot == item.Hotspot)
            {
                item.SpaceSphere = this.SpaceSphere;
                item.SetPosition(hotspot.PosX, hotspot.PosY, hotspot.PosZ);
                item.SetRotation(hotspot.RotX, hotspot.RotY, hotspot.RotZ);
                item.SetSize(hotspot.Width, hotspot.Height);
                item.SetScale(hotspot.ScaleX, hotspot.ScaleY, hotspot.ScaleZ);
                item.InitSlot(hotspot);
                item.GenerateAction();
                break;
            }
        }
    }

    /// <summary>
    /// Flips the visibility of each slot whose hotspot Id appears in the list. An Id listed twice
    /// flips its slot twice, for example visible, then hidden, then visible again.
    /// </summary>
    public void ShowHideHotspot(List<Hotspot> hotspots)
    {
        foreach (var item in mSlots)
        {
            foreach (var hspot in hotspots)
            {
                if(hspot.Id == item.Hotspot.Id)
                    item.SetVisible(!item.Visible, false);
            }
        }
    }

    /// <summary>
    /// Forces the given visibility rather than toggling. Unlike ShowHideHotspot, it passes true as
    /// the second argument to SetVisible.
    /// </summary>
    public void ShowHotspots(List<Hotspot> hotspots, bool value)
    {
        foreach (var item in mSlots)
        {
            foreach (var hspot in hotspots)
            {
                if (hspot.Id == item.Hotspot.Id)
                    item.SetVisible(value, true);
            }
        }
    }

    /// <summary>
    /// Returns the UISpaceSlot_Sphere component of the first slot that matches by ==, or null when
    /// no slot matches.
    /// </summary>
    public UISpaceSlot_Sphere GetSpaceSlot(Hotspot hotspot)
    {
        foreach (var item in mSlots)
        {
            if (item.Hotspot == hotspot)
            {
                return item.GetComponent<UISpaceSlot_Sphere>();
            }
        }
        return null;
    }
    #endregion

    #region Private
    private void CreateHotspotMedia(Hotspot hotspot)
    {
        var obj = Instantiate(PrefabHotSpot, Panel.transform);
        SetupCamera(obj);
        UISpaceSlot_Sphere slot = obj.GetComponent<UISpaceSlot_Sphere>();
        slot.SpaceSphere = this.SpaceSphere;
        slot.SetPosition(hotspot.PosX, hotspot.PosY, hotspot.PosZ);
        slot.SetRotation(hotspot.RotX, hotspot.RotY, hotspot.RotZ);
        slot.SetSize(hotspot.Width, hotspot.Height);
        slot.SetScale(hotspot.ScaleX, hotspot.ScaleY, hotspot.ScaleZ);
        slot.InitSlot(hotspot);

        mSlots.Add(slot);
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the old widgets still exist briefly.
    /// mSlots, however, is emptied at once and no longer refers to them.
    /// </summary>
    private void ClearChild()
    {
        foreach (Transform t in Panel.transform)
        {
            Destroy(t.gameObject);
        }
        mSlots.Clear();
    }

    /// <summary>
    /// The prefab may lack LookAtTarget. When it is present, it gets the sphere camera as its
    /// target but is left disabled.
    /// </summary>
    private void SetupCamera(GameObject obj)
    {
        LookAtTarget lat = obj.GetComponent<LookAtTarget>();
        if (lat == null)
            return;

        lat.Target = SphereCamera.transform;
        lat.enabled = false;
    }
    #endregion
}

using DataSql;
using UnityEngine;

/// <summary>
/// Marker whose media opens from buttons around it (UIHotspotDisplayMedia) instead of being shown
/// at once: in the VR preview the media starts hidden, and leaving edit mode hides it
/// (HotspotManager.SetHotspotEditor). HotspotManager only instantiates PrefabHotSpot, so this
/// marker is used only by a prefab that carries it.
/// </summary>
public class UIMediaSlot_Sphere : UIDefaultSlot
{
    [SerializeField] public UIHotspotDisplayMedia HotspotBtns;

    #region Public

    public override void InitSlot(Hotspot hotspot)
    {
        base.InitSlot(hotspot);

        if (CurrentMedia != null)
            HotspotBtns.Init(CurrentMedia, hotspot.Name);
    }

    #endregion
}

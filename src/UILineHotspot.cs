/*
 * Displays one hotspot in the hotspot list, with its name, a media-type icon, a visibility toggle,
 * layer up/down buttons and a delete button. Setup needs ListHotspot assigned first, because
 * SetupLayerBtn reads ListHotspot.SpacePanel.Hotspots.Count. Visibility and layer changes edit the
 * shared DataSql.Hotspot directly, then ask ListHotspot or SpacePanel to refresh. Layer 0 is the
 * top row, matching the row's sibling index under the list's Content. Deleting goes through a
 * yes/no popup, whose callback removes the hotspot and destroys the row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UILineHotspot : MonoBehaviour
{
    public Image    Icon;
    public TMP_Text Label;
    public Image    Selected;
    public GameObject VisibleImg;
    public GameObject NotVisibleImg;
    public Sprite SpriteImage;
    public Sprite SpriteText;
    public Sprite SpriteQuizz;
    public Sprite SpriteVideo;
    public Sprite SpriteAudio;
    public Sprite SpriteError;
    public Button VisibleBtn;
    public Button DeleteBtn;
    public Button UpLayer;
    public Button DownLayer;

    public UIListHotspot ListHotspot { get; set; }
    public DataSql.Hotspot Hotspot      { get; set; }

    public DataSql.eActionHotspot Type  { get; set; }

    void Start()
    {
    }

    public void Lock_Click()
    {
        Debug.Log("Lock");
    }

    public void Visible_Click()
    {
        // Flips the flag on the data object itself, then redraws the button and this hotspot in
        // the space view.
        Hotspot.Visible = !Hotspot.Visible;
        SwitchStateVisibleBtn(Hotspot.Visible);
        ListHotspot.SpacePanel.Refresh(Hotspot);
    }

    public void Delete_Click()
    {
        // The callback is registered before the popup opens, so confirming calls Delete_Callback;
        // null means nothing runs on cancel.
        PopupCanvas.Get.YesNo.SetYesNoAction(Delete_Callback, null);
        PopupCanvas.Get.ShowYesNo("[CONFIRM_DELETE_HOTSPOT]");
    }


    public void Delete_Callback()
    {
        // The list and the space panel drop the hotspot before this row's GameObject is destroyed.
        ListHotspot.DeleteHotspot(this, Hotspot);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Moving up lowers Layer. ListHotspot.UpdateLayer then moves the row one sibling up and gives
    /// the neighbour +1, so the two swap. For example, a row at layer 2 goes to 1 and the neighbour
    /// at 1 goes to 2.
    /// </summary>
    public void UpLayer_Click()
    {
        Hotspot.Layer--;
        SetupLayerBtn(Hotspot.Layer);
        ListHotspot.UpdateLayer(this, -1);
    }

    public void DownLayer_Click()
    {
        Hotspot.Layer++;
        SetupLayerBtn(Hotspot.Layer);
        ListHotspot.UpdateLayer(this, 1);
    }

    public void Setup(DataSql.Hotspot hotspot)
    {
        Hotspot = hotspot;
        Label.text = Hotspot.Name;
        SetupIcon(hotspot);
        Selected.enabled = false;
        SwitchStateVisibleBtn(Hotspot.Visible);
        SetupLayerBtn(hotspot.Layer);
    }

    /// <summary>
    /// The Unity object check skips notifying the list when ListHotspot is unassigned or destroyed.
    /// Otherwise the list selects this row and the space view selects its hotspot.
    /// </summary>
    public void OnSelected_Click() 
    { 
        Selected.enabled = true;
        if (ListHotspot)
        {
            ListHotspot.ShowProperties(this);
            ListHotspot.SpacePanel.SetObjectSelected(Hotspot);
        }
    }

    public void OnDeseleted_Click()
    {
        Selected.enabled = false;
    }

    /// <summary>
    /// Unlocking goes through SetupLayerBtn instead of enabling both layer buttons, so the first
    /// and last rows keep their edge button disabled.
    /// </summary>
    public void LockControl(bool value)
    {
        VisibleBtn.interactable = !value;
        DeleteBtn.interactable = !value;
        if (value)
        {
            UpLayer.interactable = false;
            DownLayer.interactable = false;
        }
        else
        {
            SetupLayerBtn(Hotspot.Layer);
        }
    }

    /// <summary>
    /// UIListHotspot calls this on the neighbouring row during a swap, with the opposite direction
    /// to the moved row.
    /// </summary>
    public void UpdateLayer(int dir)
    {
        Hotspot.Layer += dir;
        SetupLayerBtn(Hotspot.Layer);
        ListHotspot.SpacePanel.Refresh(Hotspot);
    }


    /// <summary>
    /// Both buttons are enabled, then disabled at the ends. For example, with 3 hotspots, layer 0
    /// loses Up and layer 2 loses Down. With a single hotspot, both are disabled.
    /// </summary>
    private void SetupLayerBtn(int layer)
    {
        UpLayer.interactable = true;
        DownLayer.interactable = true;
        if (layer == 0)
        {
            UpLayer.interactable = false;
        }
        if (layer == ListHotspot.SpacePanel.Hotspots.Count -1)
        {
            DownLayer.interactable = false;
        }
    }

    private void SetupIcon(DataSql.Hotspot hotspot)
    {
        // text
        if (hotspot.IsText)
        {
            // Text hotspots get the text sprite whatever their IdMedia holds, and skip the media
            // lookup.
            Icon.sprite = SpriteText;
            return;
        }

        // media
        DataSql.Media media = DataManager.Get.GetMedia(hotspot.IdMedia);
        // Unknown media gives the error sprite. A known media whose type has no case here leaves
        // the previous sprite.
        if (media != null)
        {
            DataSql.eMediaType type = DataManager.Get.GetMediaType(media.IdMediaType).Name;
            switch (type)
            {
                case DataSql.eMediaType.IMAGE:
                case DataSql.eMediaType.IMAGE360:
                    Icon.sprite = SpriteImage;
                    break;
                case DataSql.eMediaType.VIDEO:
                case DataSql.eMediaType.VIDEO360:
                    Icon.sprite = SpriteVideo;
                    break;
                case DataSql.eMediaType.AUDIO:
                    Icon.sprite = SpriteAudio;
                    break;
            }
        }else
        {
            Icon.sprite = SpriteError;
        }
    }

    private void SwitchStateVisibleBtn(bool value)
    {
        VisibleImg.SetActive(value);
        NotVisibleImg.SetActive(!value);
        if (value)
        {
            // The button's targetGraphic follows the image that is currently active, so its colour
            // transitions tint the graphic actually on screen.
            VisibleBtn.targetGraphic = VisibleImg.GetComponent<Graphic>();
        }else
        {
            VisibleBtn.targetGraphic = NotVisibleImg.GetComponent<Graphic>();
        }
    }
}

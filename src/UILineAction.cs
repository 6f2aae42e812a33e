/*
 * Shows one of a hotspot's actions as a row with a label, an icon, a valid/error marker and update
 * and delete buttons. Setup stores the action and builds the label by looking up the action's
 * target through DataManager. It then picks the icon by the action's event. The buttons pass the
 * stored action back to the owning UIListActions, so ListAction must be assigned before either is
 * clicked.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILineAction : MonoBehaviour
{
    public Image                   Icon;
    public TMP_Text                Label;
    public GameObject              Error;
    public GameObject              Valid;
    /// <summary>
    /// SetupIcon takes the first entry whose Type equals the action's Event. If no entry matches,
    /// Icon keeps whatever sprite it already had.
    /// </summary>
    public List<IconEvent>         IconEvent;
    public Button                  UpdateBtn;
    public Button                  DeleteBtn;

    public UIListActions ListAction    { get; set; }
    public UILineHotspot LineHotspot    { get; set; }
    public DataSql.Action Action         { get; set; }

    /// <summary>
    /// Error and Valid are reset before GenerateText because GenerateText may flip them through
    /// DisplayError. Calling Setup again on the same row therefore starts from the valid state.
    /// </summary>
    public void Setup(DataSql.Action action)
    {
        Action = action;
        Error.SetActive(false);
        Valid.SetActive(true);
        GenerateText();
        SetupIcon();
    }

    public void DeleteAction_Click()
    {
        ListAction.RemoveAction(Action);
    }

    public void ModifyAction_Click()
    {
        ListAction.DisplayAction(Action);
    }

    /// <summary>
    /// Passing true locks the row, making both buttons non-interactable. Passing false unlocks
    /// them.
    /// </summary>
    public void LockControl(bool value)
    {
        UpdateBtn.interactable = !value;
        DeleteBtn.interactable = !value;
    }

    private void GenerateText()
    {
        DataSql.Hotspot hotspot;
        // The colour is reset to white on every call because DisplayError turns it red.
        Label.color = Color.white;
        // Each type that points at a space, hotspot or media looks up Action.getId. A null result
        // shows the error state instead of a name. OPEN_URL does no lookup, and any other type
        // just shows its enum name.
        switch (Action.Type)
        {
            case DataSql.eActionHotspot.GO_TO_SPACE:
                DataSql.Space space = DataManager.Get.GetSpace(Action.getId);
                if (space == null)
                {
                    DisplayError();
                }
                else
                {
                    Label.text = "Transition : " + space.Name;
                }
                break;
            case DataSql.eActionHotspot.SHOW_HIDE_HOTSPOT:
                hotspot = DataManager.Get.GetHotspot(Action.getId);
                if (hotspot == null)
                {
                    DisplayError();
                }
                else
                {
                    Label.text = "Afficher/Cacher : " + hotspot.Name;
                }
                break;
            case DataSql.eActionHotspot.SHOW_HOTSPOT:
                hotspot = DataManager.Get.GetHotspot(Action.getId);
                if (hotspot == null)
                {
                    DisplayError();
                }
                else
                {
                    Label.text = "Afficher : " + hotspot.Name;
                }
                break;
            case DataSql.eActionHotspot.HIDE_HOTSPOT:
                hotspot = DataManager.Get.GetHotspot(Action.getId);
                if (hotspot == null)
                {
                    DisplayError();
                }
                else
                {
                    Label.text = "Cacher : " + hotspot.Name;
                }
                break;
            case DataSql.eActionHotspot.PLAY_SOUND:
                DataSql.Media media = DataManager.Get.GetMedia(Action.getId);
                if (media == null)
                {
                    DisplayError();
                }
                else
                {
                    Label.text = "Jouer : " + media.Name;
                }
                break;
            case DataSql.eActionHotspot.OPEN_URL:
                Label.text = "Ouvrir url";
                break;
            default :
                Label.text = Action.Type.ToString();
                break;
        }
    }

    /// <summary>
    /// Overwrites whatever label was set with the not-found text, turns it red, and swaps the Valid
    /// marker for the Error marker.
    /// </summary>
    private void DisplayError()
    {
        Label.color = Color.red;
        Error.SetActive(true);
        Valid.SetActive(false);
        Label.text = "L'élément cible introuvable";
    }
    private void SetupIcon()
    {
        // The return on the first match means an earlier entry in IconEvent wins over a later one
        // with the same Type.
        foreach (IconEvent obj in IconEvent)
        {
            if (obj.Type == Action.Event)
            {
                Icon.sprite = obj.Sprite;
                return;
            }
        }
    }

}

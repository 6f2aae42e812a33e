/*
 * A row in the media list. Init shows a media's name, URL and type icon, and locks its controls
 * for some entries. Delete and update are forwarded to the owning UIMediaPanel, and hovering shows
 * or hides a preview for non-audio media. MediaPanel must be set before the buttons or hover are
 * used, since each of them dereferences it.
 */
using DataSql;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

/// <summary>
/// Pairs a media type with the sprite shown for it. It is serializable so the list can be filled in
/// the Inspector through MediaItem.IconMedias.
/// </summary>
[Serializable]
public class IconMedia
{
    public DataSql.eMediaType Type;
    public Sprite Icon;
}

public class MediaItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TMP_Text Name;
    public TMP_Text FileName;
    public Image MediaIcone;
    public Toggle CheckBox;
    public Button DeleteBtn;
    public Button UpdateBtn;
    public List<IconMedia> IconMedias;
    
    public UIMediaPanel MediaPanel { get; set; }
    public DataSql.Media Media { get; set; }

    public void Init(DataSql.Media media, int idIcon)
    {
        Name.text = media.Name;
        FileName.text = media.Url;
        Media = media;
        MediaIcone.sprite = GetIcon(idIcon);

        // Media in library 1 are read-only for any user whose id is not 0, which disables delete,
        // update and the checkbox. Example: IdLibrary 1 with user id 5 locks all three, while user
        // id 0 keeps them enabled.
        if(Media.IdLibrary == 1 && DataManager.Get.CurrentUser.Data.Id != 0)
        {
            DeleteBtn.interactable = false;
            UpdateBtn.interactable = false;
            CheckBox.interactable = false;
        }
        else
        {
            DeleteBtn.interactable = true;
            UpdateBtn.interactable = true;
            CheckBox.interactable = true;
        }
    }

    public void DeleteMedia()
    {
        MediaPanel.Delete(this);
    }

    public void UpdateMedia()
    {
        MediaPanel.ShowUpdateMedia(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Audio gets no hover preview; enter and exit share this test so a preview is never left
        // open.
        if(Media.IdMediaType != (int)DataSql.eMediaType.AUDIO)
            MediaPanel.ShowPreview(Media);
    }

    public bool Is360Files()
    {
        // IMAGE360 and VIDEO360 are the ones treated as 360 media.
        if (Media.IdMediaType == (int)DataSql.eMediaType.IMAGE360 || Media.IdMediaType == (int)DataSql.eMediaType.VIDEO360)
            return true;
        return false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(Media.IdMediaType != (int)DataSql.eMediaType.AUDIO)
            MediaPanel.HidePreview();
    }

    /// <summary>
    /// Returns the first entry whose type matches the id. If none matches, null is returned and the
    /// image gets no sprite.
    /// </summary>
    private Sprite GetIcon(int idType)
    {
        foreach (IconMedia item in IconMedias)
        {
            if((int)item.Type == idType)
            {
                return item.Icon;
            }
        }
        return null;
    }
}

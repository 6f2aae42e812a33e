/*
 * Holds one tab of a media panel: a button, a panel and a list of media items that can be filtered
 * by flat or 360 type and by category. Display opens the tab, resets the type filter to ALL and
 * clears every checkbox. EnableForClick closes the tab and makes its button clickable again.
 * DisplayFiles applies the stored type filter and then the category filter; the two-argument
 * overload changes the stored type before filtering.
 */
using DataSql;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PanelMedia
{
    public List<DataSql.eMediaType> Types;
    public GameObject Panel;
    public Transform Content;
    public Button Btn;

    public List<MediaItem> Medias = new List<MediaItem>();

    public UIMediaPanel UIMedia { get; set; }

    public enum eTypeFile { ALL = 0, FLAT = 1, FILE360 = 2 }

    private eTypeFile mTypeFile;

    public void Display()
    {
        Btn.interactable = false;
        Panel.SetActive(true);

        // Display only resets the filter and does not change visibility; the next DisplayFiles
        // call filters with ALL.
        mTypeFile = eTypeFile.ALL;

        if (Medias.Count == 0)
        {
            return;
        }

        foreach (var item in Medias)
        {
            item.CheckBox.isOn = false;
        }
    }

    public void EnableForClick()
    {
        Btn.interactable = true;
        Panel.SetActive(false);
    }

    public bool IsOneFileSelected()
    {
        foreach (var item in Medias)
        {
            if (item.CheckBox.isOn)
            {
                return true;
            }
        }

        return false;
    }

    public void DisplayFiles(int idCategory)
    {
        foreach (var tmpMedia in Medias)
        {
            switch (mTypeFile)
            {
                case eTypeFile.FLAT:
                    tmpMedia.gameObject.SetActive(!tmpMedia.Is360Files());
                    break;
                case eTypeFile.FILE360:
                    tmpMedia.gameObject.SetActive(tmpMedia.Is360Files());
                    break;
                default:
                    tmpMedia.gameObject.SetActive(true);
                    break;
            }

            // The category test runs after the type switch, so it can only hide items, and an id
            // of 0 turns it off. Example: with FLAT and idCategory 3, a flat item in category 5 is
            // shown by the switch and then hidden here.
            if (idCategory != 0 && tmpMedia.Media.IdCategory != idCategory)
            {
                tmpMedia.gameObject.SetActive(false);
            }

            // Every refilter clears the checks, so IsOneFileSelected returns false until the user
            // ticks an item again.
            tmpMedia.CheckBox.isOn = false;
        }
    }

    public void DisplayFiles(eTypeFile type, int idCategory)
    {
        mTypeFile = type;
        DisplayFiles(idCategory);
    }
}

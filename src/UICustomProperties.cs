/*
 * Edits the properties of one hotspot line. Setup first detaches every control's listeners, then
 * stores the line and shows either the media panel (for OBJECT hotspots) or the navigation panel.
 * Each panel setup fills its dropdowns from DataManager and keeps a parallel list of ids, so that
 * dropdown option i maps to id i. Listeners are attached only after the dropdowns are filled and
 * preset. Most listeners then ask the space panel to refresh the hotspot, or flag it as needing a
 * save.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UICustomProperties : MonoBehaviour
{
    public UIProperties Properties;

    public GameObject PanelNav;
    public GameObject PanelMedia;
    public GameObject PanelText;
    public GameObject PanelQuizz;

    [Header("Nav")]
    public Toggle ShowName;
    public Toggle AnimScale;
    public Toggle ChangeView;
    public GameObject ChangeViewValue;
    public TMP_InputField ChangeViewRotX;
    public TMP_InputField ChangeViewRotY;
    public TMP_InputField ChangeViewRotZ;
    public TMP_Dropdown ListSpaces;
    public TMP_Dropdown ListIconName;

    [Header("Media")]
    public TMP_Dropdown ListMedia;
    public Toggle HideMediaToggle;
    public GameObject ListShowOptionValue;
    public GameObject ListShowIconNameValue;
    public TMP_Dropdown ListShowOption;
    public TMP_Dropdown ListShowIconName;

    [Header("Text")]
    public TMP_InputField ValueText;

    [Header("Quizz")]
    public TMP_Dropdown ListQuizz;

    /// <summary>
    /// Line being edited; listeners return early while it is null.
    /// </summary>
    private UILineHotspot mCurrentLine = null;
    /// <summary>
    /// Ids parallel to the icon dropdown's options; entry 0 is always id 0 for the default option.
    /// </summary>
    private List<int> mIdIconNames = null;
    private List<int> mIdSpaces = new List<int>();
    /// <summary>
    /// Shared by the media and quiz lists, so it holds the ids of whichever of the two was filled
    /// last.
    /// </summary>
    private List<int> mIdObjects = null;
    /// <summary>
    /// Rotation typed into the three change-view inputs, updated one axis at a time by their
    /// listeners.
    /// </summary>
    private Vector3 mCurrentChangeViewRotation;

    public void Setup(UILineHotspot lineHotspot)
    {
        // Listeners are cleared before the panel is rebuilt, so filling and presetting dropdowns
        // cannot fire handlers left from the previous line.
        RemoveAllListener();
        mCurrentLine = lineHotspot;
        DisplayPanel(lineHotspot.Type);
    }

    private void DisplayPanel(DataSql.eActionHotspot type)
    {
        PanelNav.SetActive(false);
        PanelMedia.SetActive(false);
        PanelQuizz.SetActive(false);
        PanelText.SetActive(false);

        if (type == DataSql.eActionHotspot.OBJECT)
        {
            PanelMedia.SetActive(true);
            SetupMedia();
        }
        else
        {
            PanelNav.SetActive(true);
            SetupNav();
        }
    }

    private void RemoveAllListener()
    {
        ListSpaces.onValueChanged.RemoveAllListeners();
        ListIconName.onValueChanged.RemoveAllListeners();
        ShowName.onValueChanged.RemoveAllListeners();
        AnimScale.onValueChanged.RemoveAllListeners();
        ChangeView.onValueChanged.RemoveAllListeners();
        ChangeViewRotX.onValueChanged.RemoveAllListeners();
        ChangeViewRotY.onValueChanged.RemoveAllListeners();
        ChangeViewRotZ.onValueChanged.RemoveAllListeners();
        ListMedia.onValueChanged.RemoveAllListeners();
        HideMediaToggle.onValueChanged.RemoveAllListeners();
        ListShowOption.onValueChanged.RemoveAllListeners();
        ListShowIconName.onValueChanged.RemoveAllListeners();
        ValueText.onValueChanged.RemoveAllListeners();
        ListQuizz.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Rebuilds the given dropdown with a default entry followed by every image media. For example,
    /// with two images and one video in Medias, the options are the default plus both image names,
    /// and the ids are [0, image1, image2].
    /// </summary>
    private void GenerateListIconName(TMP_Dropdown listIcon)
    {
        listIcon.ClearOptions();
        if (mIdIconNames == null)
            mIdIconNames = new List<int>();
        else
            mIdIconNames.Clear();
        List<string> listString = new List<string>();
        mIdIconNames.Add(0);
        listString.Add("Par défaut");
        foreach (var kvpMedia in DataManager.Get.Medias)
        {
            // The image type id is looked up again for each media rather than once before the
            // loop.
            if (kvpMedia.Value.IdMediaType == DataManager.Get.GetIdMediaType(DataSql.eMediaType.IMAGE))
            {
                mIdIconNames.Add(kvpMedia.Value.Id);
                listString.Add(kvpMedia.Value.Name);
            }
        }
        listIcon.AddOptions(listString);
    }

    private void SetupNav()
    {
        // Options and ids are rebuilt together so that a dropdown index matches the space at the
        // same position in mIdSpaces.
        ListSpaces.ClearOptions();
        mIdSpaces.Clear();
        List<string> listString = new List<string>();
        foreach (var kvpSpace in DataManager.Get.Spaces)
        {
            mIdSpaces.Add(kvpSpace.Value.Id);
            listString.Add(kvpSpace.Value.Name);

        }
        ListSpaces.AddOptions(listString);

        GenerateListIconName(ListIconName);

        AddListenerNav();
    }

    private void AddListenerNav()
    {
        ShowName.onValueChanged.AddListener(ShowName_Listener);
        AnimScale.onValueChanged.AddListener(AnimScale_Listener);
        ChangeView.onValueChanged.AddListener(ChangeView_Listener);
        ChangeViewRotX.onValueChanged.AddListener(ChangeViewRotX_Listener);
        ChangeViewRotY.onValueChanged.AddListener(ChangeViewRotY_Listener);
        ChangeViewRotZ.onValueChanged.AddListener(ChangeViewRotZ_Listener);
        ListSpaces.onValueChanged.AddListener(ListSpaces_Listener);
        ListIconName.onValueChanged.AddListener(IconName_Listener);
    }

    private void IconName_Listener(int value)
    {
        if (mCurrentLine == null)
            return;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void ListSpaces_Listener(int value)
    {
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void ShowName_Listener(bool value)
    {
        if (mCurrentLine == null)
            return;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void AnimScale_Listener(bool value)
    {
        if (mCurrentLine == null)
            return;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void ChangeView_Listener(bool value)
    {
        if (mCurrentLine == null)
            return;
        // Turning the view change on resets the rotation to zero and writes "0" into each axis
        // input. Those writes reach the axis listeners, which parse "0" back into the same zero.
        if(value)
        {
            mCurrentChangeViewRotation = Vector3.zero;
            ChangeViewRotX.text = mCurrentChangeViewRotation.x.ToString();
            ChangeViewRotY.text = mCurrentChangeViewRotation.y.ToString();
            ChangeViewRotZ.text = mCurrentChangeViewRotation.z.ToString();
        }
        ChangeViewValue.SetActive(value);
        // Only marks the panel dirty; no refresh is asked here.
        Properties.SpacePanel.NeedSave = true;
    }

    private void ChangeViewRotX_Listener(string value)
    {
        if (mCurrentLine == null)
            return;
        // An emptied field is rewritten as "0", which fires this listener again with "0" and so
        // stores 0 on the axis.
        if (string.IsNullOrEmpty(value))
        {
            ChangeViewRotX.text = "0";
            return;
        }
        // Text that does not parse keeps the previous axis value and does not flag a save.
        if (!DataSql.Convert.StringToFloat(value, out float result))
            return;
        mCurrentChangeViewRotation.x = result;
        Properties.SpacePanel.NeedSave = true;
    }

    private void ChangeViewRotY_Listener(string value)
    {
        if (mCurrentLine == null)
            return;
        if (string.IsNullOrEmpty(value))
        {
            ChangeViewRotY.text = "0";
            return;
        }
        if (!DataSql.Convert.StringToFloat(value, out float result))
            return;
        mCurrentChangeViewRotation.y = result;
        Properties.SpacePanel.NeedSave = true;
    }

    private void ChangeViewRotZ_Listener(string value)
    {
        if (mCurrentLine == null)
            return;
        if (string.IsNullOrEmpty(value))
        {
            ChangeViewRotZ.text = "0";
            return;
        }
        if (!DataSql.Convert.StringToFloat(value, out float result))
            return;
        mCurrentChangeViewRotation.z = result;
        Properties.SpacePanel.NeedSave = true;
    }

    private void SetupText()
    {
        // Loads the hotspot's text before the listener is attached, so this assignment does not
        // write straight back to the hotspot.
        ValueText.text = mCurrentLine.Hotspot.Text;
        AddListenerText();
    }

    private void Text_Listener(string value)
    {
        if (mCurrentLine == null)
            return;
        mCurrentLine.Hotspot.Text = value;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void AddListenerText()
    {
        ValueText.onValueChanged.AddListener(Text_Listener);
    }

    private void SetupMedia()
    {
        ListMedia.ClearOptions();
        if (mIdObjects == null)
            mIdObjects = new List<int>();
        else
            mIdObjects.Clear();
        List<string> listString = new List<string>();
        foreach(var kvpMedia in DataManager.Get.Medias)
        {
            // Keeps only image, video and audio media; every other type is skipped and gets no
            // dropdown entry.
            if (kvpMedia.Value.IdMediaType != DataManager.Get.GetIdMediaType(DataSql.eMediaType.IMAGE) &&
                kvpMedia.Value.IdMediaType != DataManager.Get.GetIdMediaType(DataSql.eMediaType.VIDEO) &&
                kvpMedia.Value.IdMediaType != DataManager.Get.GetIdMediaType(DataSql.eMediaType.AUDIO))
                continue;
            mIdObjects.Add(kvpMedia.Value.Id);
            listString.Add(kvpMedia.Value.Name);
        }
        ListMedia.AddOptions(listString);

        // FindIndex yields -1 when the hotspot's media is not among the listed ones.
        int index = mIdObjects.FindIndex(x => x == mCurrentLine.Hotspot.IdMedia);
        // Set before AddListernerMedia, so presetting the selection does not run Media_Listener.
        ListMedia.value = index;

        GenerateListIconName(ListShowIconName);

        AddListernerMedia();
    }

    private void Media_Listener(int value)
    {
        if (mCurrentLine == null)
            return;
        // Maps the chosen option back to a media id through mIdObjects, which only matches
        // ListMedia while SetupMedia was the last method to fill it.
        mCurrentLine.Hotspot.IdMedia = mIdObjects[value];
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void ListShowOption_Listener(int value)
    {
        if (mCurrentLine == null)
            return;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void HideMediaToggle_Listener(bool value)
    {
        if (mCurrentLine == null)
            return;
        // The option and icon dropdowns are shown only while the toggle is on.
        ListShowOptionValue.SetActive(value);
        ListShowIconNameValue.SetActive(value);
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void ListShowIconName_Listener(int value)
    {
        if (mCurrentLine == null)
            return;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, true);
    }

    private void AddListernerMedia()
    {
        ListMedia.onValueChanged.AddListener(Media_Listener);
        HideMediaToggle.onValueChanged.AddListener(HideMediaToggle_Listener);
        ListShowOption.onValueChanged.AddListener(ListShowOption_Listener);
        ListShowIconName.onValueChanged.AddListener(ListShowIconName_Listener);
    }

    private void SetupQuizz()
    {
        ListQuizz.ClearOptions();
        if (mIdObjects == null)
            mIdObjects = new List<int>();
        else
            mIdObjects.Clear();
        List<string> listString = new List<string>();
        foreach (var kvp in DataManager.Get.Quizzs)
        {
            mIdObjects.Add(kvp.Value.Id);
            listString.Add(kvp.Value.Title);
        }
        ListQuizz.AddOptions(listString);

        AddListenerQuizz();
    }

    private void Quizz_Listener(int value)
    {
        if (mCurrentLine == null)
            return;
        // Uses OldRefresh with no hotspot, unlike the other listeners.
        Properties.SpacePanel.OldRefresh(true);
    }

    private void AddListenerQuizz()
    {
        ListQuizz.onValueChanged.AddListener(Quizz_Listener);
    }
}

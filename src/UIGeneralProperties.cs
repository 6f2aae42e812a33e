/*
 * Edits one hotspot through input fields, toggles, alignment buttons and a font dropdown, writing
 * each change into the hotspot of the selected UILineHotspot and then passing it to
 * Properties.SpacePanel.Refresh. Setup loads a hotspot: it builds the font list on first use and
 * clears mCurrentLine while it fills the fields, so the listeners ignore those writes. It then
 * stores the line and shows either the text controls or the media and AR controls. The listeners
 * attached in Start parse and normalise each input, and the transform fields refresh only on a
 * real change. Media picks go through MediaPanel, which calls back into SetMediaSelected or
 * SetArMediaSelected.
 */
using DataSql;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.UI.Dropdown;

public class UIGeneralProperties : MonoBehaviour {
	public UIProperties Properties;

    [Header("Général")]
	public TMP_InputField Name;
	public TMP_InputField PosX;
    public TMP_InputField PosY;
    public TMP_InputField PosZ;
    public TMP_InputField RotX;
    public TMP_InputField RotY;
    public TMP_InputField RotZ;
    public TMP_InputField Width;
    public TMP_InputField Height;
    public TMP_InputField ScaleX;
    public TMP_InputField ScaleY;

    public List<GameObject> FontGroup;
    [Header("Texte")]
	public TMP_InputField Text;
	public Button ColorFont;
	public TMP_InputField FontSize;
	public TMP_Dropdown FontListDropdown;
    public Button AlignLeft;
    public Button AlignCenter;
    public Button AlignRight;

    public List<GameObject> RaGroup;
    [Header("RA")]
    public Toggle IsRa;
    public GameObject RaMediaGroup;
    public TMP_Text RaName;
    public Button MediaRaBtn;
    
    public List<GameObject> MediaGroup;
    [Header("Media")]
    public TMP_Text MediaName;
    public UIMediaDetail MediaPanel;
    public Button MediaBtn;

    [Header("Video")]
    public Toggle Autoplay;
    public Toggle Loop;

    /// <summary>
    /// Hotspot line being edited. Every listener added in SetupListener returns early while this is
    /// null, which Setup relies on while it fills the fields.
    /// </summary>
    private UILineHotspot mCurrentLine;
    /// <summary>
    /// Media type of the current hotspot's media, taken in Setup from its media type record;
    /// UpdateImage_btn uses it to choose which picker to open.
    /// </summary>
    private eMediaType mTypeMedia;

    /// <summary>
    /// Set once InitListFont has run, so the dropdown options are built only on the first Setup.
    /// </summary>
    private bool mIsFontListInit = false;

    #region MONOBEHAVIOUR METHODS
    // Start is called before the first frame update
    void Start() {
        // Handlers are attached once here and detached in OnDestroy.
        SetupListener();
    }

    // Update is called once per frame
    void Update() {
    }

    private void OnDestroy() {
        Name.onValueChanged.RemoveListener(Name_Listener);
        Text.onValueChanged.RemoveListener(Text_Listener);
        FontSize.onValueChanged.RemoveListener(FontSize_Listener);
        PosX.onValueChanged.RemoveListener(PosX_Listener);
        PosY.onValueChanged.RemoveListener(PosY_Listener);
        PosZ.onValueChanged.RemoveListener(PosZ_Listener);
        RotX.onValueChanged.RemoveListener(RotX_Listener);
        RotY.onValueChanged.RemoveListener(RotY_Listener);
        RotZ.onValueChanged.RemoveListener(RotZ_Listener);
        Width.onValueChanged.RemoveListener(Width_Listener);
        Height.onValueChanged.RemoveListener(Height_Listener);
        ScaleX.onValueChanged.RemoveListener(ScaleX_Listener);
        ScaleY.onValueChanged.RemoveListener(ScaleY_Listener);
    }

    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// Loads linehotspot into the panel. It must run before IsRa_OnValueChanged, the Autoplay and
    /// Loop handlers or the media callbacks, because those read mCurrentLine without a null check.
    /// </summary>
    public void Setup(UILineHotspot linehotspot)
    {
        if (mIsFontListInit == false)
        {
            mIsFontListInit = InitListFont();
        }

        // Assigning an input field's text raises its onValueChanged. With mCurrentLine null, the
        // events from the assignments below are ignored, so loading writes nothing back and
        // triggers no refresh.
        mCurrentLine = null;
        Name.text = linehotspot.Hotspot.Name;
        // Position and scale are formatted with the invariant culture, so 1.5 shows as "1.5"
        // whatever the system locale.
        PosX.text = linehotspot.Hotspot.PosX.ToString(CultureInfo.InvariantCulture);
        PosY.text = linehotspot.Hotspot.PosY.ToString(CultureInfo.InvariantCulture);
        PosZ.text = linehotspot.Hotspot.PosZ.ToString(CultureInfo.InvariantCulture);
        RotX.text = linehotspot.Hotspot.RotX.ToString();
        RotY.text = linehotspot.Hotspot.RotY.ToString();
        RotZ.text = linehotspot.Hotspot.RotZ.ToString();
        Width.text = linehotspot.Hotspot.Width.ToString();
        Height.text = linehotspot.Hotspot.Height.ToString();
        ScaleX.text = linehotspot.Hotspot.ScaleX.ToString(CultureInfo.InvariantCulture);
        ScaleY.text = linehotspot.Hotspot.ScaleY.ToString(CultureInfo.InvariantCulture);
        // From here the listeners act again, which matters for the toggles and the dropdown set
        // below.
        mCurrentLine = linehotspot;
        Color color;

        // Text hotspots show the font controls and hide the media controls, the AR toggle and the
        // AR group. Other hotspots show the media controls instead.
        if (linehotspot.Hotspot.IsText) {
            Text.text = linehotspot.Hotspot.Text;
            FontSize.text = linehotspot.Hotspot.FontSize.ToString();
            color = Color.black;

            ColorUtility .TryParseHtmlString(linehotspot.Hotspot.GetFontColorHex(), out color);
            ColorFont.image.color = color;
            // Passing false stores the alignment and updates the buttons without a refresh, since
            // the value was just loaded.
            SetAlignement(linehotspot.Hotspot.FontAlignement, false);
            DisplayFontGroup(true);
            // An empty, "default" or unlisted font name falls back to the first dropdown entry,
            // and that entry is written back to the hotspot with a refresh.
            SetFont(linehotspot.Hotspot.FontName);

            DisplayMediaGroup(false);
            IsRa.transform.parent.gameObject.SetActive(false);
            
            DisplayRaGroup(false);
        } else {
            DisplayFontGroup(false);

            DisplayMediaGroup(true);
            Media media = DataManager.Get.GetMedia(linehotspot.Hotspot.IdMedia);            
            // A media id that DataManager cannot find shows "Error" and hides both video toggles.
            if (media == null) {
                MediaName.text = "Error";
                Autoplay.transform.parent.gameObject.SetActive(false);
                Loop.transform.parent.gameObject.SetActive(false);
            } else {
                MediaName.text = media.Name;
                MediaType mediaType = DataManager.Get.GetMediaType(media.IdMediaType);
                // The type record's Name holds the eMediaType value used by the switch below and
                // later by UpdateImage_btn.
                mTypeMedia = mediaType.Name;
                // Autoplay and Loop are offered only for VIDEO and VIDEO360, and both take their
                // state from the hotspot.
                switch (mTypeMedia) {
                    case eMediaType.VIDEO:
                    case eMediaType.VIDEO360:
                        Autoplay.transform.parent.gameObject.SetActive(true);
                        Autoplay.isOn = mCurrentLine.Hotspot.Autoplay;

                        Loop.transform.parent.gameObject.SetActive(true);
                        Loop.isOn = mCurrentLine.Hotspot.Loop;
                        break;

                    default:
                        Autoplay.transform.parent.gameObject.SetActive(false);
                        Loop.transform.parent.gameObject.SetActive(false);
                        break;
                }
            }

            // AR controls appear only in AR projects. The toggle starts on when the hotspot
            // already has a nonzero marker media id.
            if (DataManager.Get.CurrentUser.CurrentProject.IsAr == true) {                
                IsRa.transform.parent.gameObject.SetActive(true);
                if (linehotspot.Hotspot.IdMediaAr != 0) {
                    // Assigning isOn raises onValueChanged only when the value changes. When the
                    // toggle already holds the target state, the handler is called directly so the
                    // AR group and the marker label still match this hotspot.
                    if (IsRa.isOn == true) IsRa_OnValueChanged(true); // Call because necessary on start
                    IsRa.isOn = true;
                }
                else {
                    if (IsRa.isOn == false) IsRa_OnValueChanged(false); // Call because necessary on start
                    IsRa.isOn = false;                
                }
            }
            else {
                // Outside AR projects, both the toggle's parent and the AR group are hidden.
                IsRa.transform.parent.gameObject.SetActive(false);
                DisplayRaGroup(false);
            }
        }
    }

    /// <summary>
    /// Points MediaPanel's callback at the main media and then opens the picker for the current
    /// type. IMAGE and IMAGE360 open images, VIDEO and VIDEO360 open videos, and any other type
    /// opens audio.
    /// </summary>
    public void UpdateImage_btn() {
        MediaPanel.Click_event = SetMediaSelected;
        if (mTypeMedia == eMediaType.IMAGE || mTypeMedia == eMediaType.IMAGE360) {
            MediaPanel.ShowImage();
        }
        else if (mTypeMedia == eMediaType.VIDEO || mTypeMedia == eMediaType.VIDEO360) {            
            MediaPanel.ShowVideo();
        }
        else
        {
            MediaPanel.ShowAudio();
        }
    }

    /// <summary>
    /// Same panel, but the chosen media becomes the AR marker through SetArMediaSelected, and the
    /// panel is opened with ShowArImage.
    /// </summary>
    public void UpdateImageRa_btn() {
        MediaPanel.Click_event = SetArMediaSelected;
        MediaPanel.ShowArImage();
    }

    /// <summary>
    /// Disables every editing control when value is true and re-enables them when it is false. On
    /// unlock, UpdateStateAlignementBtn keeps the current alignment's button disabled, and that
    /// step needs mCurrentLine to be set.
    /// </summary>
    public void LockControl(bool value) {
        Name.interactable = !value;
        Text.interactable = !value;
        FontSize.interactable = !value;
        ColorFont.interactable = !value;
        FontListDropdown.interactable = !value;

        if (value == true) {
            AlignLeft.interactable = false;
            AlignCenter.interactable = false;
            AlignRight.interactable = false;
        }
        else {
            UpdateStateAlignementBtn(mCurrentLine.Hotspot.FontAlignement);
        }

        PosX.interactable = !value;
        PosY.interactable = !value;
        PosZ.interactable = !value;
        RotX.interactable = !value;
        RotY.interactable = !value;
        RotZ.interactable = !value;
        ScaleX.interactable = !value;
        ScaleY.interactable = !value;
        Width.interactable = !value;
        Height.interactable = !value;

        MediaBtn.interactable = !value;

        IsRa.interactable = !value;
        MediaRaBtn.interactable = !value;
    }

    /// <summary>
    /// Shows or hides the AR group and sets the marker label. It shows the marker media's name when
    /// the toggle is on and a marker id is set, and the marker-selection prompt otherwise.
    /// </summary>
    public void IsRa_OnValueChanged(bool value) {
        DisplayRaGroup(value);
        if (value == true && mCurrentLine.Hotspot.IdMediaAr != 0) {
            // A marker media gone from the library shows "Error", as a missing main media does.
            Media mediaRa = DataManager.Get.GetMedia(mCurrentLine.Hotspot.IdMediaAr);
            RaName.text = mediaRa == null ? "Error" : mediaRa.Name;
        }
        else {
            RaName.text = "Veuillez sélectionner un marqueur";
        }

        // Only dropping a marker marks the space unsaved; loading a hotspot changes nothing.
        bool dropped = value == false && mCurrentLine.Hotspot.IdMediaAr != 0;
        // dropped is read before this clear, so the order matters. With IdMediaAr 7, switching off
        // gives dropped true and then sets the id to 0; switching off again gives false.
        if (value == false) {
            mCurrentLine.Hotspot.IdMediaAr = 0;            
        }

        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot, dropped);
    }

    /// <summary>
    /// Autoplay and Loop write straight to the hotspot and refresh on every change.
    /// </summary>
    public void Autoplay_OnValueChanged(bool value) {
        mCurrentLine.Hotspot.Autoplay = value;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    public void Loop_OnValueChanged(bool value) {
        mCurrentLine.Hotspot.Loop = value;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    /// <summary>
    /// ToHtmlStringRGB gives six hex digits with no '#' and no alpha; for example, pure red is
    /// stored as "FF0000". The call is ignored before any hotspot is loaded.
    /// </summary>
    public void UpdateFontColor(Color newColor) {
        if (mCurrentLine == null) {
            return;
        }
        mCurrentLine.Hotspot.FontColor = ColorUtility.ToHtmlStringRGB(newColor);
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    /// <summary>
    /// Each alignment button stores its alignment, refreshes the space and disables the chosen
    /// button.
    /// </summary>
    public void SetLeftAlignement() {
        SetAlignement(eFontAlignement.LEFT);
    }

    public void SetCenterAlignement() {
        SetAlignement(eFontAlignement.CENTER);
    }

    public void SetRightAlignement() {
        SetAlignement(eFontAlignement.RIGHT);
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Each handler attached here starts by ignoring events while mCurrentLine is null.
    /// </summary>
    private void SetupListener() {
        Name.onValueChanged.AddListener(Name_Listener);
        Text.onValueChanged.AddListener(Text_Listener);
        FontSize.onValueChanged.AddListener(FontSize_Listener);
        PosX.onValueChanged.AddListener(PosX_Listener);
        PosY.onValueChanged.AddListener(PosY_Listener);
        PosZ.onValueChanged.AddListener(PosZ_Listener);
        RotX.onValueChanged.AddListener(RotX_Listener);
        RotY.onValueChanged.AddListener(RotY_Listener);
        RotZ.onValueChanged.AddListener(RotZ_Listener);
        Width.onValueChanged.AddListener(Width_Listener);
        Height.onValueChanged.AddListener(Height_Listener);
        ScaleX.onValueChanged.AddListener(ScaleX_Listener);
        ScaleY.onValueChanged.AddListener(ScaleY_Listener);
        FontListDropdown.onValueChanged.AddListener(UpdateFontList_Listener);
    }

    /// <summary>
    /// The line's label is updated along with the hotspot, so the two names stay the same.
    /// </summary>
    private void Name_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        mCurrentLine.Label.text = value;
        mCurrentLine.Hotspot.Name = value;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    private void Text_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        mCurrentLine.Hotspot.Text = value;

        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    /// <summary>
    /// Font size has no empty-text default and refreshes on every edit, even when the parsed value
    /// is unchanged.
    /// </summary>
    private void FontSize_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        Convert.StringToInt(value, out int newValue);
        mCurrentLine.Hotspot.FontSize = newValue;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    private void PosX_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        // Emptying the field writes "0" back instead of storing anything. That assignment raises
        // this listener again with "0", which is then parsed and stored, so clearing PosX sets it
        // to 0.
        if (string.IsNullOrEmpty(value)) {
            PosX.text = "0";
            return;
        } else {
            Convert.StringToFloat(value, out float newvalue);
            // Refresh runs only when the parsed value differs from the stored one, so re-entering
            // the same number does nothing.
            if (newvalue != mCurrentLine.Hotspot.PosX)
            {
                mCurrentLine.Hotspot.PosX = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same flow as PosX_Listener, for the Y axis.
    /// </summary>
    private void PosY_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            PosY.text = "0";
            return;
        } else {
            Convert.StringToFloat(value, out float newvalue);
            if (newvalue != mCurrentLine.Hotspot.PosY)
            {
                mCurrentLine.Hotspot.PosY = newvalue; 
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same flow as PosX_Listener, for the Z axis.
    /// </summary>
    private void PosZ_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            PosZ.text = "0";
            return;
        }
        else {
            Convert.StringToFloat(value, out float newvalue);
            if (newvalue != mCurrentLine.Hotspot.PosZ)
            {
                mCurrentLine.Hotspot.PosZ = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Rotations are integers; an empty field resets to "0" and re-enters this listener, as the
    /// position fields do.
    /// </summary>
    private void RotX_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            RotX.text = "0";
            return;
        } else {
            Convert.StringToInt(value, out int newvalue);
            // One shift of 360 maps any value in -540..540 into -180..180: 270 becomes -90, -200
            // becomes 160, and 180 stays as it is.
            if (newvalue > 180)
            {
                newvalue -= 360;
            }
            if (newvalue < -180)
            {
                newvalue += 360;
            }
            // The comparison uses the wrapped value, so typing 270 while RotX is already -90
            // stores nothing and triggers no refresh, though the field still reads 270.
            if (newvalue != mCurrentLine.Hotspot.RotX)
            {
                mCurrentLine.Hotspot.RotX = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same wrap and compare as RotX_Listener, for the Y axis.
    /// </summary>
    private void RotY_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            RotY.text = "0";
            return;
        } else {
            Convert.StringToInt(value, out int newvalue);
            if (newvalue > 180)
            {
                newvalue -= 360;
            }
            if (newvalue < -180)
            {
                newvalue += 360;
            }
            if (newvalue != mCurrentLine.Hotspot.RotY)
            {
                mCurrentLine.Hotspot.RotY = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same wrap and compare as RotX_Listener, for the Z axis.
    /// </summary>
    private void RotZ_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            RotZ.text = "0";
            return;
        }
        else {
            Convert.StringToInt(value, out int newvalue);
            if (newvalue > 180)
            {
                newvalue -= 360;
            }
            if (newvalue < -180)
            {
                newvalue += 360;
            }
            if (newvalue != mCurrentLine.Hotspot.RotZ)
            {
                mCurrentLine.Hotspot.RotZ = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Width is an integer. An empty field resets to "1" rather than 0, and that rewrite re-enters
    /// this listener to store 1.
    /// </summary>
    private void Width_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            Width.text = "1";
            return;
        } else {
            Convert.StringToInt(value, out int newvalue);
            if (newvalue != mCurrentLine.Hotspot.Width)
            {
                mCurrentLine.Hotspot.Width = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same as Width_Listener: an empty height resets to "1" and is stored on re-entry.
    /// </summary>
    private void Height_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            Height.text = "1";
            return;
        } else {
            Convert.StringToInt(value, out int newvalue);
            if (newvalue != mCurrentLine.Hotspot.Height)
            {
                mCurrentLine.Hotspot.Height = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Scale is a float. An empty field resets to "1", so clearing it restores a scale of 1 through
    /// the re-entered listener.
    /// </summary>
    private void ScaleX_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            ScaleX.text = "1";
            return;
        } else {
            Convert.StringToFloat(value, out float newvalue);
            if (newvalue != mCurrentLine.Hotspot.ScaleX)
            {
                mCurrentLine.Hotspot.ScaleX = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// Same as ScaleX_Listener, for the Y scale.
    /// </summary>
    private void ScaleY_Listener(string value) {
        if (mCurrentLine == null) {
            return;
        }
        if (string.IsNullOrEmpty(value)) {
            ScaleY.text = "1";
            return;
        } else {
            Convert.StringToFloat(value, out float newvalue);
            if (newvalue != mCurrentLine.Hotspot.ScaleY)
            {
                mCurrentLine.Hotspot.ScaleY = newvalue;
                Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            }
        }
    }

    /// <summary>
    /// The chosen option's text becomes the font name, and an unchanged name returns without a
    /// refresh. SetFont selects entries without notifying, so loading a hotspot never passes
    /// through here.
    /// </summary>
    private void UpdateFontList_Listener(int value) {
        if (mCurrentLine == null) {
            return;
        }
        if (mCurrentLine.Hotspot.FontName == FontListDropdown.options[value].text) {
            return;
        }
        mCurrentLine.Hotspot.FontName = FontListDropdown.options[value].text;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    /// <summary>
    /// Callback given to MediaPanel by UpdateImage_btn. It stores the chosen id as the main media,
    /// shows that media's name and refreshes.
    /// </summary>
    private void SetMediaSelected(string title, int idMedia) {
        Media media = DataManager.Get.GetMedia(idMedia);
        mCurrentLine.Hotspot.IdMedia = idMedia;
        MediaName.text = media.Name;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    /// <summary>
    /// Callback given by UpdateImageRa_btn. The chosen id becomes IdMediaAr, and its name replaces
    /// the marker prompt.
    /// </summary>
    private void SetArMediaSelected(string title, int idMedia) {
        Media media = DataManager.Get.GetMedia(idMedia);
        mCurrentLine.Hotspot.IdMediaAr = idMedia;
        RaName.text = media.Name;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
    }

    private void DisplayFontGroup(bool value) {
        DisplayGroup(FontGroup, value);
    }

    private void DisplayRaGroup(bool value) {
        DisplayGroup(RaGroup, value);
    }

    private void DisplayMediaGroup(bool value) {
        DisplayGroup(MediaGroup, value);
    }

    /// <summary>
    /// A null or empty group is skipped.
    /// </summary>
    private void DisplayGroup(List<GameObject> list, bool value) {
        if (list == null || list.Count == 0) {
            return;
        }
        foreach (GameObject go in list) {
            go.SetActive(value);
        }
    }


    /// <summary>
    /// All three buttons are enabled, and then the one matching the alignment is disabled so the
    /// current choice cannot be clicked again. Any other alignment value leaves all three enabled.
    /// </summary>
    private void UpdateStateAlignementBtn(eFontAlignement alignement) {
        AlignCenter.interactable = true;
        AlignLeft.interactable = true;
        AlignRight.interactable = true;
        switch (alignement) {
            case eFontAlignement.CENTER:
                AlignCenter.interactable = false;
                break;

            case eFontAlignement.LEFT:
                AlignLeft.interactable = false;
                break;

            case eFontAlignement.RIGHT:
                AlignRight.interactable = false;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns without a change while no line is loaded. Setup passes refresh false to apply the
    /// stored alignment; the buttons are updated either way.
    /// </summary>
    private void SetAlignement(eFontAlignement value, bool refresh = true) {
        if (mCurrentLine == null) {
            return;
        }
        mCurrentLine.Hotspot.FontAlignement = value;

        if (refresh == true) {
            Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
        }

        UpdateStateAlignementBtn(value);
    }

    /// <summary>
    /// SetValueWithoutNotify moves the selection without raising UpdateFontList_Listener, and
    /// RefreshShownValue then updates the caption. Names are matched by exact option text, so a
    /// hotspot whose font name is not listed is switched to option 0 and saved with that name.
    /// </summary>
    private void SetFont(string fontName) {
        if (string.IsNullOrEmpty(fontName) || fontName == "default") {
            FontListDropdown.SetValueWithoutNotify(0);
            mCurrentLine.Hotspot.FontName = FontListDropdown.options[0].text;
            Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
            FontListDropdown.RefreshShownValue();
            return;
        }

        int i;
        for (i = 0; i < FontListDropdown.options.Count; ++i) {
            if (FontListDropdown.options[i].text == fontName) {
                FontListDropdown.SetValueWithoutNotify(i);
                FontListDropdown.RefreshShownValue();
                return;
            }
        }
        FontListDropdown.SetValueWithoutNotify(0);
        mCurrentLine.Hotspot.FontName = FontListDropdown.options[0].text;
        Properties.SpacePanel.Refresh(mCurrentLine.Hotspot);
        FontListDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Replaces the dropdown options with the names from MainManager's FontList, in list order, so
    /// option 0 is the first font and the fallback used by SetFont. It always returns true, so
    /// Setup builds the list once.
    /// </summary>
    private bool InitListFont() {
        FontListDropdown.ClearOptions();
        List<string> items = new List<string>();

        foreach (var item in MainManager.Get.FontList) {
            items.Add(item.name);
        }

        FontListDropdown.AddOptions(items);

        return true;
    }
    #endregion
}

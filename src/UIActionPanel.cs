/*
 * Runs a Unity panel for creating or editing an Action on a hotspot. Show resets the panel and
 * fills the space, hotspot and audio dropdowns from DataManager. Each dropdown's first option is a
 * localized "[NONE]" entry, paired with id 0 in a parallel id list. Choosing a target other than
 * none shows the event toggles, and a TIMER event reveals the timer input for the visible list.
 * Update enables the validate button, and Validate_click copies the choices into mCurrentAction
 * and hands it to ListAction.SaveNewAction. ShowAction calls Show itself and then restores an
 * existing action's toggles, target and timer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

using DataSql;

public class UIActionPanel : MonoBehaviour
{
    [SerializeField]
    public ToggleGroup ActionToggleGroup;

    [SerializeField]
    public ToggleGroup EventToggleGroup;

    public UIListActions ListAction { get; set; }

    public GameObject ListSpace;
    public GameObject ListHotspot;
    public GameObject ListAudio;
    public GameObject ListEvent;
    public GameObject ListUrl;

    public TMP_InputField UrlText;

    public TMP_Dropdown Spaces;
    public TMP_Dropdown Hotspots;
    public TMP_Dropdown Audios;

    public GameObject SpaceTimer;
    public TMP_InputField SpaceTimerInput;

    public GameObject HotspotTimer;
    public TMP_InputField HotspotTimerInput;

    public GameObject AudioTimer;
    public TMP_InputField AudioTimerInput;

    public GameObject UrlTimer;
    public TMP_InputField UrlTimerInput;

    public Button ValidateBtn;

    public List<ActionToggle> ActionToggles;
    public List<EventToggle> EventToggles;

    public UINewSpace NewSpace;

    /// <summary>
    /// Parallel to the dropdown options: entry i is the database id behind option i, so index 0
    /// holds 0 for "[NONE]". Each Load method rebuilds its list together with its options, which
    /// keeps the two in step.
    /// </summary>
    private List<int> mListIdSpace;
    private List<int> mListIdHotspot;
    private List<int> mListIdAudio;

    /// <summary>
    /// The action being edited. Show sets it to null and ShowAction sets it last, so null means
    /// Validate_click builds a new Action.
    /// </summary>
    private Action mCurrentAction;

    // Use this for initialization
    void Start()
    {
        // Each listener hides the event list when its target goes back to empty or index 0;
        // otherwise it shows the events and the matching timer.
        Spaces.onValueChanged.AddListener(CheckValueSpace_event);
        Hotspots.onValueChanged.AddListener(CheckValueHotspot_event);
        Audios.onValueChanged.AddListener(CheckValueAudio_event);
        UrlText.onValueChanged.AddListener(CheckValueUrl_event);
    }

    void Update()
    {
        // Checked every frame. Any dropdown away from index 0, or any URL text, counts, whichever
        // list is visible. For example, with both groups on, all dropdowns at 0 and an empty URL,
        // the button stays disabled.
        if(ActionToggleGroup.AnyTogglesOn() && EventToggleGroup.AnyTogglesOn())
        {
            if(Spaces.value != 0 || Hotspots.value != 0 || Audios.value != 0 || !string.IsNullOrEmpty(UrlText.text))
            {
                ValidateBtn.interactable = true;
                return;
            }
        }
        ValidateBtn.interactable = false;
    }

    /// <summary>
    /// Hides every list and timer, clears both toggle groups and reloads all three dropdowns, each
    /// ending at index 0. Hotspots are limited to those in the given hotspot's space.
    /// </summary>
    public void Show(Hotspot hotspot)
    {
        gameObject.SetActive(true);
        ListHotspot.SetActive(false);
        HotspotTimer.SetActive(false);
        ListSpace.SetActive(false);
        SpaceTimer.SetActive(false);
        ListAudio.SetActive(false);
        AudioTimer.SetActive(false);
        ListUrl.SetActive(false);
        UrlTimer.SetActive(false);
        ListEvent.SetActive(false);
        NewSpace.Hide();

        ActionToggleGroup.SetAllTogglesOff();
        EventToggleGroup.SetAllTogglesOff();

        LoadAllSpaces();
        LoadAllHotspots(hotspot);
        LoadAllAudios();

        mCurrentAction = null;
    }

    public void ShowAction(Hotspot hotspot, Action action)
    {
        // SetItemSelected only picks a value when a target list is active, and Show has just
        // hidden them all. If no list has been shown by this point it returns false, and the event
        // and timer are not restored.
        Show(hotspot);
        SetActionToggle(action.Type);
        if(SetItemSelected(action.getId, action.Id))
        {
            SetEventToggle(action.Event);

            if(action.Event == eEventAction.TIMER)
            {
                // A stored TimerAfer of 0 or less is shown as 1. For example, TimerAfer 5 shows
                // "5" and TimerAfer 0 shows "1". Any action type not listed falls through to the
                // hotspot timer field.
                var timer = 1;
                if(action.TimerAfer > 0)
                {
                    timer = action.TimerAfer;
                }

                if (action.Type == eActionHotspot.GO_TO_SPACE)
                {
                    SpaceTimerInput.text = timer.ToString();
                }
                else if (action.Type == eActionHotspot.OPEN_URL)
                {
                    UrlTimerInput.text = timer.ToString();
                }
                else if (action.Type == eActionHotspot.PLAY_SOUND)
                {
                    AudioTimerInput.text = timer.ToString();
                }
                else
                {
                    HotspotTimerInput.text = timer.ToString();
                }
            }
        }

        // Assigned after Show, which nulls it, so Validate_click updates this same object instead
        // of creating a new one.
        mCurrentAction = action;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void DisplayListHotspot(bool value)
    {
        ListHotspot.SetActive(value);
        // Resetting to "[NONE]" fires onValueChanged when the value actually changes, and that
        // listener hides the event list.
        Hotspots.value = 0;
    }

    public void DisplayListSpace(bool value)
    {
        ListSpace.SetActive(value);
        Spaces.value = 0;
    }

    public void DisplayListAudio(bool value)
    {
        ListAudio.SetActive(value);
        Audios.value = 0;
    }

    public void DisplayUrlPanel(bool value)
    {
        ListUrl.SetActive(value);
        // Clearing non-empty text fires CheckValueUrl_event with an empty string, which hides
        // events and clears the event toggles.
        UrlText.text = "";
    }

    public void Validate_click()
    {
        if (mCurrentAction == null)
        {
            mCurrentAction = new Action();
        }

        var tAction = ActionToggleGroup.ActiveToggles().FirstOrDefault();
        var tEvent = EventToggleGroup.ActiveToggles().FirstOrDefault();

        // Both groups need an active toggle; otherwise nothing is saved and the panel stays open.
        if (tAction == null || tEvent == null)
        {
            return;
        }

        var typeAction = tAction.GetComponent<ActionToggle>().Type;
        var typeEvent = tEvent.GetComponent<EventToggle>().Type;

        mCurrentAction.Type = typeAction;
        mCurrentAction.Event = typeEvent;
        // Only the first active list is read, checked in the order space, hotspot, audio, URL. If
        // none is active the method returns without saving.
        if (ListSpace.activeSelf)
        {
            if(typeEvent == eEventAction.TIMER)
            {
                // An empty timer becomes "1" before int.Parse, and other non-numeric text makes
                // int.Parse throw. TimerAfer is written only for TIMER events, so an edited action
                // keeps its old value for any other event.
                if (string.IsNullOrEmpty(SpaceTimerInput.text))
                {
                    SpaceTimerInput.text = "1";
                }

                mCurrentAction.TimerAfer = int.Parse(SpaceTimerInput.text);
            }

            // Maps the dropdown index to the stored id. For example, Spaces.value 2 gives
            // mListIdSpace[2], the second space by ascending id, while index 0 gives "0".
            mCurrentAction.Id = mListIdSpace[Spaces.value].ToString();
        }
        else if(ListHotspot.activeSelf)
        {
            if (typeEvent == eEventAction.TIMER)
            {
                if (string.IsNullOrEmpty(HotspotTimerInput.text))
                {
                    HotspotTimerInput.text = "1";
                }

                mCurrentAction.TimerAfer = int.Parse(HotspotTimerInput.text);
            }

            mCurrentAction.Id = mListIdHotspot[Hotspots.value].ToString();
        }
        else if(ListAudio.activeSelf)
        {
            if (typeEvent == eEventAction.TIMER)
            {
                if (string.IsNullOrEmpty(AudioTimerInput.text))
                {
                    AudioTimerInput.text = "1";
                }

                mCurrentAction.TimerAfer = int.Parse(AudioTimerInput.text);
            }

            mCurrentAction.Id = mListIdAudio[Audios.value].ToString();
        }
        else if(ListUrl.activeSelf)
        {
            if (typeEvent == eEventAction.TIMER)
            {
                if (string.IsNullOrEmpty(UrlTimerInput.text))
                {
                    UrlTimerInput.text = "1";
                }

                mCurrentAction.TimerAfer = int.Parse(UrlTimerInput.text);
            }

            if(!UrlText.text.StartsWith("http", System.StringComparison.OrdinalIgnoreCase))
            {
                UrlText.text = "http://" + UrlText.text;
            }

            mCurrentAction.Id = UrlText.text;
        }
        else
        {
            return;
        }

        // Saving goes through ListAction, after which the panel closes; ListAction must be set
        // before this runs.
        ListAction.SaveNewAction(mCurrentAction);

        Close();
    }

    // Event callback
    public void CheckValueSpace_event(int value)
    {
        // Index 0 is the "[NONE]" entry.
        if(value == 0)
        {
            ListEvent.SetActive(false);
            return;
        }

        // DisplayEvent hides all timers first, then DisplayTimerInput shows the right one if the
        // active event is TIMER.
        DisplayEvent();
        DisplayTimerInput();
    }

    public void CheckValueHotspot_event(int value)
    {
        if (value == 0)
        {
            ListEvent.SetActive(false);
            EventToggleGroup.SetAllTogglesOff();
            return;
        }

        DisplayEvent();
        DisplayTimerInput();
    }

    public void CheckValueAudio_event(int value)
    {
        if (value == 0)
        {
            ListEvent.SetActive(false);
            EventToggleGroup.SetAllTogglesOff();
            return;
        }

        DisplayEvent();
        DisplayTimerInput();
    }

    public void CheckValueUrl_event(string value)
    {
        if(string.IsNullOrEmpty(value))
        {
            ListEvent.SetActive(false);
            EventToggleGroup.SetAllTogglesOff();
            return;
        }

        DisplayEvent();
        DisplayTimerInput();
    }

    /// <summary>
    /// Hides all four timers, then shows only the one for the first active list when value is true.
    /// It fills that input with mCurrentAction's TimerAfer when positive, otherwise 1, which
    /// replaces any text already typed there.
    /// </summary>
    public void DisplayTimerInput(bool value)
    {
        SpaceTimer.SetActive(false);
        HotspotTimer.SetActive(false);
        AudioTimer.SetActive(false);
        UrlTimer.SetActive(false);

        if (value)
        {
            if(ListSpace.activeSelf)
            {
                var timer = 1;
                if (mCurrentAction != null && mCurrentAction.TimerAfer > 0)
                {
                    timer = mCurrentAction.TimerAfer;
                }

                SpaceTimerInput.text = timer.ToString();
                SpaceTimer.SetActive(true);
            }
            else if(ListHotspot.activeSelf)
            {
                var timer = 1;
                if (mCurrentAction != null && mCurrentAction.TimerAfer > 0)
                {
                    timer = mCurrentAction.TimerAfer;
                }

                HotspotTimerInput.text = timer.ToString();
                HotspotTimer.SetActive(true);
            }
            else if (ListAudio.activeSelf)
            {
                var timer = 1;
                if (mCurrentAction != null && mCurrentAction.TimerAfer > 0)
                {
                    timer = mCurrentAction.TimerAfer;
                }

                AudioTimerInput.text = timer.ToString();
                AudioTimer.SetActive(true);
            }
            else if(ListUrl.activeSelf)
            {
                var timer = 1;
                if (mCurrentAction != null && mCurrentAction.TimerAfer > 0)
                {
                    timer = mCurrentAction.TimerAfer;
                }

                UrlTimerInput.text = timer.ToString();
                UrlTimer.SetActive(true);
            }
        }
    }

    public void AddNewSpace()
    {
        NewSpace.Show();
        // Registered each time the new-space form opens; SaveNewSpaceCallback clears it again
        // after use.
        NewSpace.SaveAction_Callback = SaveNewSpaceCallback;
    }

    private void SaveNewSpaceCallback()
    {
        // reload list

        LoadAllSpaces();
        // LoadAllSpaces sorts by ascending id, so the last option is the space with the highest
        // id. Selecting it fires the space listener, which shows the events.
        Spaces.value = Spaces.options.Count-1;

        NewSpace.Hide();
        NewSpace.SaveAction_Callback = null;
    }

    private void DisplayTimerInput()
    {
        var tEvent = EventToggleGroup.ActiveToggles().FirstOrDefault();
        // With no event toggle on, the type falls back to ON_CLICK, so no timer is shown.
        var type = eEventAction.ON_CLICK;
        if(tEvent != null)
        {
            type = tEvent.GetComponent<EventToggle>().Type;
        }

        DisplayTimerInput(type == eEventAction.TIMER);
    }

    private void LoadAllSpaces()
    {
        Spaces.ClearOptions();

        // Spaces come from DataManager entries read through x.Value and are sorted by id, so
        // option order follows id order.
        var orderedSpaces = (from x in DataManager.Get.Spaces orderby x.Value.Id ascending select x).ToList();

        var listname = new List<string>();

        mListIdSpace = new List<int>();

        mListIdSpace.Add(0);
        listname.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));

        foreach(var item in orderedSpaces)
        {
            mListIdSpace.Add(item.Value.Id);
            listname.Add(item.Value.Name);
        }

        Spaces.AddOptions(listname);
        Spaces.value = 0;
    }

    private void LoadAllHotspots(Hotspot currentHotspot)
    {
        Hotspots.ClearOptions();
        Hotspots.value = 0;

        // Only hotspots in the current hotspot's space are listed, kept in the order DataManager
        // returns them.
        var hotspots = DataManager.Get.GetHotSpotInSpace(currentHotspot.IdSpace);

        var listname = new List<string>();

        mListIdHotspot = new List<int>();

        mListIdHotspot.Add(0);
        listname.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));

        foreach (var item in hotspots)
        {
            mListIdHotspot.Add(item.Id);
            listname.Add(item.Name);
        }

        Hotspots.AddOptions(listname);
        Hotspots.value = 0;
    }

    private void LoadAllAudios()
    {
        Audios.ClearOptions();

        var medias = DataManager.Get.GetMedias(eMediaType.AUDIO);

        // Audio media are listed alphabetically by name.
        var orderedMedias = (from x in medias orderby x.Name ascending select x).ToList();

        var listname = new List<string>();

        mListIdAudio = new List<int>();

        mListIdAudio.Add(0);
        listname.Add(Localization.LocalizationManager.Get.GetValue("[NONE]"));

        foreach (var item in orderedMedias)
        {
            mListIdAudio.Add(item.Id);
            listname.Add(item.Name);
        }

        Audios.AddOptions(listname);
        Audios.value = 0;
    }

    private void SetActionToggle(eActionHotspot type)
    {
        // Stops at the first ActionToggle with a matching type, even if it has no Toggle
        // component. If nothing matches, no toggle is turned on.
        foreach(var action in ActionToggles)
        {
            if(action.Type == type)
            {
                var toggle = action.GetComponent<Toggle>();
                if(toggle)
                {
                    toggle.isOn = true;
                }
                return;
            }
        }
    }

    private void SetEventToggle(eEventAction type)
    {
        foreach (var e in EventToggles)
        {
            if (e.Type == type)
            {
                var toggle = e.GetComponent<Toggle>();
                if (toggle)
                {
                    toggle.isOn = true;
                }

                // The timer visibility is set before the event list is made visible. It uses the
                // passed type, not the toggle group, so it works even if the Toggle component is
                // missing.
                DisplayTimerInput(type == eEventAction.TIMER);

                ListEvent.SetActive(true);
                return;
            }
        }
    }

    /// <summary>
    /// Looks up id in the active list's id table and selects its index. On a miss it resets to
    /// "[NONE]" and returns false. In the URL case it puts value into the text field and always
    /// returns true.
    /// </summary>
    private bool SetItemSelected(int id, string value)
    {
        if (ListHotspot.activeSelf)
        {
            if (mListIdHotspot.Contains(id))
            {
                var index = mListIdHotspot.IndexOf(id);
                Hotspots.value = index;
                return true;
            }
            Hotspots.value = 0;
            return false;
        }
        else if (ListSpace.activeSelf)
        {
            if (mListIdSpace.Contains(id))
            {
                var index = mListIdSpace.IndexOf(id);
                Spaces.value = index;
                return true;
            }
            Spaces.value = 0;
            return false;
        }
        else if (ListAudio.activeSelf)
        {
            if (mListIdAudio.Contains(id))
            {
                var index = mListIdAudio.IndexOf(id);
                Audios.value = index;
                return true;
            }
            Audios.value = 0;
            return false;
        }
        else if(ListUrl.activeSelf)
        {
            UrlText.text = value;
            return true;
        }
        return false;
    }

    private void DisplayEvent()
    {
        ListEvent.SetActive(true);
        SpaceTimer.SetActive(false);
        HotspotTimer.SetActive(false);
        AudioTimer.SetActive(false);
        UrlTimer.SetActive(false);

        var tAction = ActionToggleGroup.ActiveToggles().FirstOrDefault();

        // With no action toggle on, the type defaults to SHOW_HIDE_HOTSPOT, so every event toggle
        // is shown. Only GO_TO_SPACE hides the ON_START event.
        var typeAction = eActionHotspot.SHOW_HIDE_HOTSPOT;
        if (tAction != null)
        {
            typeAction = tAction.GetComponent<ActionToggle>().Type;
        }

        foreach (var e in EventToggles)
        {
            if(typeAction == eActionHotspot.GO_TO_SPACE && e.Type == eEventAction.ON_START)
            {
                e.gameObject.SetActive(false);
            }
            else
            {
                e.gameObject.SetActive(true);
            }
        }
    }
}

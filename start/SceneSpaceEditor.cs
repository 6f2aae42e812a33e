/*
 * Builds the space editor's UI at runtime under scene.Canvas, creating every node through the Ui
 * helpers and wiring buttons, toggles and inputs to methods of the components it creates. Build
 * makes the UISpacePanel, hands it shared scene objects, then calls the private builders in a
 * fixed order: gizmo tools, the right bar (hotspot list, properties, actions), then the popups.
 * Each builder returns its component, and Build stores it on the panel or links it to another. The
 * colour picker depends on the general-properties panel from BuildProperties, and the transition
 * list and action editor share one new-space form. Hotspot and action row templates are built
 * under scene.Prefabs rather than inside the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DataSql;

/// <summary>
/// The space editor (UISpacePanel) under the main canvas: top bar, start view, gizmo tools, the
/// right bar (hotspot list, properties, actions), and its popups (transition target, action
/// editor, colour picker, space settings, new space). Needs scene.Canvas, scene.MediaPicker,
/// scene.Sphere, scene.SphereCamera and scene.PreviewVR (SceneSphere).
///
/// Hierarchy (what a person types):
/// SpacePanel
///   SpaceName, SaveBtn, SettingBtn, PreviewBtn, WebPreviewBtn, CallBtn, FullscreenBtn
///   StartView: RotX, RotY, RotZ, Fov, SetCurrentViewBtn
///   RTGManager: MoveToolBtn, RotateToolBtn, ScaleToolBtn
///   RightBar
///     ListHotspot: AddAssetBtn, NewHotspotPanel (ImageBtn, TransitionBtn, VideoBtn, AudioBtn, TextBtn), Content (rows)
///     Properties: HidePanel, GeneralPanel (Name, PosX.., RotX.., Width, Height, ScaleX, ScaleY,
///       TextRow/Text, FontRow (FontSize, FontListDropdown, ColorFont), AlignRow (AlignLeft..),
///       MediaRow (MediaName, MediaBtn), VideoRow (Autoplay, Loop), RaRow/IsRa, RaMediaGroup)
///     ListActions: PanelNoAction, PanelListActions (AddActionBtn, Content (rows))
///   SpaceNameBottom
///   SpaceGoTo, ActionPanel, ColorPicker (Picker/Hex), NewSpaceSettings, NewSpacePanel (popups)
/// </summary>
public static class SceneSpaceEditor
{
    public static void Build(Scene scene)
    {
        UISpacePanel panel = Ui.Panel<UISpacePanel>(scene.Canvas, "SpacePanel");
        Transform t = panel.transform;

        panel.Sphere = scene.Sphere;
        panel.SphereCamera = scene.SphereCamera;
        // GetComponent returns null when the sphere camera has no ZoomInOutFOV, so Zoom is only
        // set if that component is already on the camera.
        panel.Zoom = scene.SphereCamera.GetComponent<ZoomInOutFOV>();
        // The shared media picker from the scene serves as the panel's HotspotDetail; the general
        // properties and the new-space forms hold the same picker.
        panel.HotspotDetail = scene.MediaPicker;

        // Top bar
        panel.SpaceName = Ui.Label(t, "SpaceName");
        panel.SaveBtn = Ui.Button(t, "SaveBtn", "[SAVE]", panel.Save_Click);
        // UIAnimScale is added to the save button's own object, so any scale animation acts on the
        // button itself.
        panel.AnimSaveBtn = panel.SaveBtn.gameObject.AddComponent<UIAnimScale>();
        panel.SettingBtn = Ui.Button(t, "SettingBtn", "[SETTINGS]", panel.SettingSpace_Click);
        // The preview and fullscreen buttons are only wired, not stored, since the panel never
        // needs to reach them again.
        Ui.Button(t, "PreviewBtn", "[VR_PREVIEW]", panel.DisplayPreviewBtn_Click);
        Ui.Button(t, "WebPreviewBtn", "[WEB_PREVIEW]", panel.DisplayPreviewWebVrBtn_Click);
        panel.CallBtn = Ui.Button(t, "CallBtn", "[VIDEO_CALL]", panel.OpenCall_Click);
        Ui.Button(t, "FullscreenBtn", "[FULLSCREEN]", panel.Fullscreen_Click);

        // Start view of the space (the fields apply on deselect: UISpacePanel.Start)
        Transform view = Ui.Node(t, "StartView").transform;
        Ui.Label(view, "Title", "[START_VIEW]");
        // The false flag makes these integer fields, so the start rotations and FOV accept only
        // whole numbers (for example 90, not 90.5).
        panel.RotX = NumberInput(view, "RotX", "X", false);
        panel.RotY = NumberInput(view, "RotY", "Y", false);
        panel.RotZ = NumberInput(view, "RotZ", "Z", false);
        panel.Fov = NumberInput(view, "Fov", "FOV", false);
        panel.SetCurrentViewBtn = Ui.Button(view, "SetCurrentViewBtn", "[CURRENT_VIEW]", panel.SaveCurrentView);

        // The gizmo tools are built before the right bar, and the popups come last. Later siblings
        // under a Unity canvas draw above earlier ones.
        panel.RTGManager = BuildRTGManager(t, panel);

        // Right bar (Fullscreen_Click hides it)
        GameObject rightBar = Ui.Node(t, "RightBar");
        panel.RightBar = rightBar;
        // BuildListHotspot also sets panel.AddAssetBtn and panel.VideoBtn, which is why it takes
        // the panel.
        UIListHotspot listHotspot = BuildListHotspot(scene, rightBar.transform, panel);
        panel.ListHotspot = listHotspot;
        UIGeneralProperties general;
        // The general-properties panel comes back through the out parameter because
        // BuildColorPicker needs it below.
        panel.Properties = BuildProperties(rightBar.transform, scene, out general);
        UIListActions listActions = BuildListActions(scene, rightBar.transform, panel);
        panel.ListActions = listActions;

        panel.SpaceNameBottom = Ui.Label(t, "SpaceNameBottom");

        // Popups, drawn over the rest
        UIListSpaceGoTo goTo = BuildSpaceGoTo(t);
        // The hotspot list keeps the target-space popup, and that popup is created here rather
        // than in BuildListHotspot so it sits among the popups at the end of the hierarchy.
        listHotspot.SpaceGoTo = goTo;
        UIActionPanel actionPanel = BuildActionPanel(t);
        listActions.ActionPanel = actionPanel;
        // This must run after BuildProperties: the picker takes general.ColorFont as its button
        // and wires that button to open itself.
        panel.Picker = BuildColorPicker(t, general);

        // The editor's space settings (SettingSpace_Click): saving edits the open space.
        UINewSpace settings = SceneSpaces.BuildNewSpace(scene, t, "NewSpaceSettings", "[SPACE_SETTINGS]");
        // BuildNewSpace leaves SaveBtn unwired, so each caller picks the handler. Here it is
        // Update_Click, and at the second form below it is Save_Click.
        Ui.Wire(settings.SaveBtn, settings.Update_Click);
        panel.NewSpace = settings;

        // A new space made from the transition target list or the action editor: both set
        // SaveAction_Callback before showing it.
        UINewSpace newSpace = SceneSpaces.BuildNewSpace(scene, t, "NewSpacePanel", "[NEW_SPACE]");
        // One UINewSpace instance is given to both the transition-target popup and the action
        // editor, so whichever shows it last owns its callback.
        Ui.Wire(newSpace.SaveBtn, newSpace.Save_Click);
        goTo.NewSpacePanel = newSpace;
        actionPanel.NewSpace = newSpace;

        // Links back to the panel
        scene.PreviewVR.SpacePanel = panel;
        scene.SpacePanel = panel;
    }

    #region Gizmos
    /// <summary>
    /// The Move/Rotate/Scale tools; RTGManager adds the button listeners itself (Start).
    /// </summary>
    private static RTGManager BuildRTGManager(Transform parent, UISpacePanel panel)
    {
        // The three tool buttons get no listener here, unlike the other buttons in this class.
        RTGManager rtg = Ui.Add<RTGManager>(parent, "RTGManager");
        rtg.MoveToolBtn = Ui.Button(rtg.transform, "MoveToolBtn", "[MOVE]");
        rtg.RotateToolBtn = Ui.Button(rtg.transform, "RotateToolBtn", "[ROTATE]");
        rtg.ScaleToolBtn = Ui.Button(rtg.transform, "ScaleToolBtn", "[SCALE]");
        // The gizmo manager keeps a reference back to the editor panel.
        rtg.SpacePanel = panel;
        return rtg;
    }
    #endregion

    #region Hotspot list
    private static UIListHotspot BuildListHotspot(Scene scene, Transform parent, UISpacePanel panel)
    {
        UIListHotspot list = Ui.Add<UIListHotspot>(parent, "ListHotspot");
        Transform t = list.transform;
        Ui.Label(t, "Title", "[HOTSPOTS]");
        // The add button is stored on the editor panel, not on the list, but its click goes to the
        // list's ShowNewtHotspotPanel.
        panel.AddAssetBtn = Ui.Button(t, "AddAssetBtn", "[ADD]", list.ShowNewtHotspotPanel);

        // The menu of hotspot kinds starts hidden (the false argument).
        GameObject newHotspot = Ui.Node(t, "NewHotspotPanel", false);
        Ui.Button(newHotspot.transform, "ImageBtn", "[IMAGE]", list.AddNewImageHotspot_Click);
        Ui.Button(newHotspot.transform, "TransitionBtn", "[TRANSITION]", list.AddNewGoToHotspot_Click);
        // Shown only when the role allows video (UISpacePanel.SetVideoBtnState).
        panel.VideoBtn = Ui.Button(newHotspot.transform, "VideoBtn", "[VIDEO]", list.AddNewVideoHotspot_Click);
        Ui.Button(newHotspot.transform, "AudioBtn", "[SOUND]", list.AddNewAudioHotspot_Click);
        Ui.Button(newHotspot.transform, "TextBtn", "[TEXT]", list.AddNewText_Click);
        list.NewHotspotPanel = newHotspot;

        list.Content = Ui.Node(t, "Content");
        // The row template is built once, and list.PrefabHotspot holds it as the GameObject from
        // which rows are made.
        list.PrefabHotspot = BuildLineHotspotPrefab(scene);
        return list;
    }

    /// <summary>
    /// A row of the hotspot list: SelectBtn (its label is the hotspot name) selects it.
    /// </summary>
    private static GameObject BuildLineHotspotPrefab(Scene scene)
    {
        // The row is created under scene.Prefabs, away from the list's Content node.
        UILineHotspot line = Ui.Add<UILineHotspot>(scene.Prefabs, "LineHotspot");
        Transform t = line.transform;
        line.Selected = Ui.Image(t, "Selected");
        // The selection image starts disabled, so a fresh row reads as unselected.
        line.Selected.enabled = false;
        line.Icon = Ui.Image(t, "Icon");

        // No label text is passed to the button; the Label created inside it is kept on the row
        // instead.
        Button select = Ui.Button(t, "SelectBtn", null, line.OnSelected_Click);
        line.Label = Ui.Label(select.transform, "Label");

        // The button's label is that of the image shown: "Visible" or "Caché".
        line.VisibleBtn = Ui.Button(t, "VisibleBtn", null, line.Visible_Click);
        line.VisibleImg = Ui.Image(line.VisibleBtn.transform, "VisibleImg").gameObject;
        Ui.Label(line.VisibleImg.transform, "Text", "[VISIBLE]");
        line.NotVisibleImg = Ui.Image(line.VisibleBtn.transform, "NotVisibleImg").gameObject;
        Ui.Label(line.NotVisibleImg.transform, "Text", "[HIDDEN]");
        // Both state images sit inside VisibleBtn. Switching NotVisibleImg off makes a new row
        // start in the visible state.
        line.NotVisibleImg.SetActive(false);
        line.DeleteBtn = Ui.Button(t, "DeleteBtn", "[DELETE]", line.Delete_Click);
        line.UpLayer = Ui.Button(t, "UpLayer", "[MOVE_UP]", line.UpLayer_Click);
        line.DownLayer = Ui.Button(t, "DownLayer", "[MOVE_DOWN]", line.DownLayer_Click);

        // Each hotspot kind gets its own named icon sprite from Ui.BlankSprite, plus one for
        // errors.
        line.SpriteImage = Ui.BlankSprite("IconImage");
        line.SpriteText = Ui.BlankSprite("IconText");
        line.SpriteQuizz = Ui.BlankSprite("IconQuizz");
        line.SpriteVideo = Ui.BlankSprite("IconVideo");
        line.SpriteAudio = Ui.BlankSprite("IconAudio");
        line.SpriteError = Ui.BlankSprite("IconError");
        return line.gameObject;
    }

    /// <summary>
    /// The target space of a new transition hotspot.
    /// </summary>
    private static UIListSpaceGoTo BuildSpaceGoTo(Transform parent)
    {
        UIListSpaceGoTo goTo = Ui.Panel<UIListSpaceGoTo>(parent, "SpaceGoTo");
        Transform t = goTo.transform;
        Ui.Label(t, "Title", "[TARGET_SPACE]");
        goTo.Spaces = Ui.Dropdown(t, "Spaces");
        // Validate takes the chosen space; NewSpaceBtn below opens the shared new-space form wired
        // in Build.
        goTo.ValidateBtn = Ui.Button(t, "ValidateBtn", "[VALIDATE]", goTo.Validate);
        Ui.Button(t, "NewSpaceBtn", "[NEW_SPACE]", goTo.NewSpaceBtn);
        Button close = Ui.Button(t, "CloseBtn", "[CANCEL]");
        // Ui.Wire passes false to SetActive, so cancelling only hides the popup object and calls
        // no UIListSpaceGoTo method.
        Ui.Wire(close, goTo.gameObject.SetActive, false);
        return goTo;
    }
    #endregion

    #region Properties
    private static UIProperties BuildProperties(Transform parent, Scene scene, out UIGeneralProperties general)
    {
        UIProperties properties = Ui.Add<UIProperties>(parent, "Properties");
        Transform t = properties.transform;

        // HidePanel is created without the false flag, so the "no hotspot selected" message shows
        // from the start.
        GameObject hide = Ui.Node(t, "HidePanel");
        Ui.Label(hide.transform, "Title", "[NO_HOTSPOT_SELECTED]");
        properties.HidePanel = hide;

        general = BuildGeneralProperties(t, scene);
        // The two panels reference each other: properties holds general as GeneralPanel and
        // general holds properties back.
        general.Properties = properties;
        properties.GeneralPanel = general;
        return properties;
    }

    private static UIGeneralProperties BuildGeneralProperties(Transform parent, Scene scene)
    {
        // Hidden until a hotspot is selected (UIProperties.Clear/Show).
        UIGeneralProperties general = Ui.Panel<UIGeneralProperties>(parent, "GeneralPanel");
        Transform t = general.transform;
        // The same scene.MediaPicker instance is used by the panel and the new-space forms.
        general.MediaPanel = scene.MediaPicker;

        // General (the listeners are added in Start)
        general.Name = Ui.Input(t, "Name", "[NAME]");
        // Position and scale pass true and take decimals (for example 1.25), while rotation, width
        // and height pass false and take whole numbers only.
        general.PosX = NumberInput(t, "PosX", "Pos X", true);
        general.PosY = NumberInput(t, "PosY", "Pos Y", true);
        general.PosZ = NumberInput(t, "PosZ", "Pos Z", true);
        general.RotX = NumberInput(t, "RotX", "Rot X", false);
        general.RotY = NumberInput(t, "RotY", "Rot Y", false);
        general.RotZ = NumberInput(t, "RotZ", "Rot Z", false);
        general.Width = NumberInput(t, "Width", "[WIDTH]", false);
        general.Height = NumberInput(t, "Height", "[HEIGHT]", false);
        general.ScaleX = NumberInput(t, "ScaleX", "[SCALE_X]", true);
        general.ScaleY = NumberInput(t, "ScaleY", "[SCALE_Y]", true);

        // Text hotspots
        GameObject textRow = Ui.Node(t, "TextRow");
        general.Text = Ui.Input(textRow.transform, "Text", "[TEXT]");
        GameObject fontRow = Ui.Node(t, "FontRow");
        // Font size is an integer field.
        general.FontSize = NumberInput(fontRow.transform, "FontSize", "[SIZE]", false);
        // Options: MainManager.FontList (filled on the first Setup).
        general.FontListDropdown = Ui.Dropdown(fontRow.transform, "FontListDropdown");
        // ColorFont gets no listener here; BuildColorPicker wires it to open the colour picker.
        general.ColorFont = Ui.Button(fontRow.transform, "ColorFont", "[COLOR]");
        GameObject alignRow = Ui.Node(t, "AlignRow");
        general.AlignLeft = Ui.Button(alignRow.transform, "AlignLeft", "[LEFT]", general.SetLeftAlignement);
        general.AlignCenter = Ui.Button(alignRow.transform, "AlignCenter", "[CENTER]", general.SetCenterAlignement);
        general.AlignRight = Ui.Button(alignRow.transform, "AlignRight", "[RIGHT]", general.SetRightAlignement);
        // The text, font and alignment rows are grouped so they can be toggled together for text
        // hotspots.
        general.FontGroup = new List<GameObject> { textRow, fontRow, alignRow };

        // Media hotspots; the video rows are inside the group so that they hide with it.
        GameObject mediaRow = Ui.Node(t, "MediaRow");
        general.MediaName = Ui.Label(mediaRow.transform, "MediaName");
        general.MediaBtn = Ui.Button(mediaRow.transform, "MediaBtn", "[CHANGE]", general.UpdateImage_btn);
        GameObject videoRow = Ui.Node(t, "VideoRow");
        GameObject autoplayRow = Ui.Node(videoRow.transform, "AutoplayRow");
        // The toggles pass a null ToggleGroup, so Autoplay and Loop can both be on at once.
        general.Autoplay = Ui.Toggle(autoplayRow.transform, "Autoplay", "[AUTOPLAY]", null, general.Autoplay_OnValueChanged);
        GameObject loopRow = Ui.Node(videoRow.transform, "LoopRow");
        general.Loop = Ui.Toggle(loopRow.transform, "Loop", "[LOOP]", null, general.Loop_OnValueChanged);
        general.MediaGroup = new List<GameObject> { mediaRow, videoRow };

        // AR (only for an AR project)
        GameObject raRow = Ui.Node(t, "RaRow");
        general.IsRa = Ui.Toggle(raRow.transform, "IsRa", "[AUGMENTED_REALITY]", null, general.IsRa_OnValueChanged);
        GameObject raMedia = Ui.Node(t, "RaMediaGroup");
        general.RaName = Ui.Label(raMedia.transform, "RaName");
        general.MediaRaBtn = Ui.Button(raMedia.transform, "MediaRaBtn", "[MARKER]", general.UpdateImageRa_btn);
        general.RaMediaGroup = raMedia;
        // RaGroup holds only the marker rows; raRow with the IsRa toggle stays outside it.
        general.RaGroup = new List<GameObject> { raMedia };
        return general;
    }

    /// <summary>
    /// The font colour picker. Its Panel is its own object, which UISpacePanel.Clear hides.
    /// </summary>
    private static ColorPicker BuildColorPicker(Transform parent, UIGeneralProperties general)
    {
        ColorPicker picker = Ui.Panel<ColorPicker>(parent, "ColorPicker");
        // Panel points at the picker's own object, so hiding Panel hides the whole picker.
        picker.Panel = picker.gameObject;
        Ui.Label(picker.transform, "Title", "[TEXT_COLOR]");
        picker.ColorBtn = general.ColorFont;
        picker.Properties = general;
        // The HSV picker component sits on a child node named Picker, and DefaultPicker keeps it.
        picker.DefaultPicker = Ui.Add<HSVPicker.ColorPicker>(picker.transform, "Picker");
        // The picker's hex field, as HSVPicker's own panel has: the colour typed (RRGGBB) is
        // picked when the field is left.
        TMP_InputField hex = Ui.Input(picker.DefaultPicker.transform, "Hex", "RRGGBB");
        // The HSV picker is copied into a local so the lambda below captures it directly.
        HSVPicker.ColorPicker hsv = picker.DefaultPicker;
        // onDeselect passes the field's text. A "#" is prefixed and Unity's parser is tried:
        // "FF8000" becomes "#FF8000" and sets an orange CurrentColor. Empty or invalid text such
        // as "GG0000", or text already starting with "#", fails to parse and leaves the colour
        // unchanged. The parser also accepts 3-, 4- and 8-digit forms.
        hex.onDeselect.AddListener(text =>
        {
            Color color;
            if (ColorUtility.TryParseHtmlString("#" + text, out color))
            {
                hsv.CurrentColor = color;
            }
        });
        Button close = Ui.Button(picker.transform, "CloseBtn", "[CLOSE]");
        // Closing only hides the picker object; no ColorPicker method runs.
        Ui.Wire(close, picker.gameObject.SetActive, false);
        Ui.Wire(general.ColorFont, picker.ShowPicker);
        return picker;
    }
    #endregion

    #region Actions
    private static UIListActions BuildListActions(Scene scene, Transform parent, UISpacePanel panel)
    {
        UIListActions list = Ui.Add<UIListActions>(parent, "ListActions");
        Transform t = list.transform;
        list.SpacePanel = panel;

        // Both action panels start hidden.
        GameObject none = Ui.Node(t, "PanelNoAction", false);
        Ui.Label(none.transform, "Title", "[NO_ACTION]");
        list.PanelNoAction = none;

        GameObject actions = Ui.Node(t, "PanelListActions", false);
        Ui.Label(actions.transform, "Title", "[ACTIONS]");
        list.AddActionBtn = Ui.Button(actions.transform, "AddActionBtn", "[ADD_ACTION]", list.AddNewAction_Click);
        list.Content = Ui.Node(actions.transform, "Content");
        list.PanelListActions = actions;

        // Unlike the hotspot row, this template is kept as its UILineAction component rather than
        // as a GameObject.
        list.PrefabLineAction = BuildLineActionPrefab(scene);
        return list;
    }

    private static UILineAction BuildLineActionPrefab(Scene scene)
    {
        UILineAction line = Ui.Add<UILineAction>(scene.Prefabs, "LineAction");
        Transform t = line.transform;
        line.Icon = Ui.Image(t, "Icon");
        line.Label = Ui.Label(t, "Label");
        line.Valid = Ui.Image(t, "Valid").gameObject;
        line.Error = Ui.Image(t, "Error").gameObject;
        // Error starts off and Valid on, so a new action row shows the valid state.
        line.Error.SetActive(false);
        line.UpdateBtn = Ui.Button(t, "UpdateBtn", "[EDIT]", line.ModifyAction_Click);
        line.DeleteBtn = Ui.Button(t, "DeleteBtn", "[DELETE]", line.DeleteAction_Click);
        // One icon for each eEventAction used by the event toggles below (ON_CLICK, ON_START,
        // TIMER).
        line.IconEvent = new List<IconEvent>
        {
            new IconEvent { Type = eEventAction.ON_CLICK, Sprite = Ui.BlankSprite("IconOnClick") },
            new IconEvent { Type = eEventAction.ON_START, Sprite = Ui.BlankSprite("IconOnStart") },
            new IconEvent { Type = eEventAction.TIMER, Sprite = Ui.BlankSprite("IconTimer") },
        };
        return line;
    }

    /// <summary>
    /// The action editor: one action toggle (what), its target list, one event toggle (when),
    /// and the delay for a TIMER event.
    /// </summary>
    private static UIActionPanel BuildActionPanel(Transform parent)
    {
        UIActionPanel action = Ui.Panel<UIActionPanel>(parent, "ActionPanel");
        Transform t = action.transform;
        Ui.Label(t, "Title", "[HOTSPOT_ACTION]");

        // What: each toggle shows its target list (the others' lists hide as they switch off).
        ToggleGroup actionGroup = Ui.Add<ToggleGroup>(t, "ActionToggles");
        // With allowSwitchOff on, every toggle in the group can be off, so the editor can open
        // with no action chosen. Switching one on still switches the others off.
        actionGroup.allowSwitchOff = true;
        action.ActionToggleGroup = actionGroup;
        // Each entry stores its eActionHotspot. The three hotspot actions share
        // DisplayListHotspot, and the other three have their own display method.
        action.ActionToggles = new List<ActionToggle>
        {
            ActionToggle(actionGroup, "ShowHideToggle", "[SHOW_HIDE]", eActionHotspot.SHOW_HIDE_HOTSPOT, action.DisplayListHotspot),
            ActionToggle(actionGroup, "ShowToggle", "[SHOW]", eActionHotspot.SHOW_HOTSPOT, action.DisplayListHotspot),
            ActionToggle(actionGroup, "HideToggle", "[HIDE]", eActionHotspot.HIDE_HOTSPOT, action.DisplayListHotspot),
            ActionToggle(actionGroup, "GoToSpaceToggle", "[TRANSITION]", eActionHotspot.GO_TO_SPACE, action.DisplayListSpace),
            ActionToggle(actionGroup, "PlaySoundToggle", "[PLAY_SOUND]", eActionHotspot.PLAY_SOUND, action.DisplayListAudio),
            ActionToggle(actionGroup, "OpenUrlToggle", "[OPEN_URL]", eActionHotspot.OPEN_URL, action.DisplayUrlPanel),
        };

        // Targets (the dropdown and URL listeners are added in Start)
        GameObject listHotspot = Ui.Node(t, "ListHotspot", false);
        Ui.Label(listHotspot.transform, "Title", "[HOTSPOT]");
        action.Hotspots = Ui.Dropdown(listHotspot.transform, "Hotspots");
        action.ListHotspot = listHotspot;

        GameObject listSpace = Ui.Node(t, "ListSpace", false);
        Ui.Label(listSpace.transform, "Title", "[SPACE]");
        action.Spaces = Ui.Dropdown(listSpace.transform, "Spaces");
        Ui.Button(listSpace.transform, "NewSpaceBtn", "[NEW_SPACE]", action.AddNewSpace);
        action.ListSpace = listSpace;

        GameObject listAudio = Ui.Node(t, "ListAudio", false);
        Ui.Label(listAudio.transform, "Title", "[SOUND]");
        action.Audios = Ui.Dropdown(listAudio.transform, "Audios");
        action.ListAudio = listAudio;

        GameObject listUrl = Ui.Node(t, "ListUrl", false);
        action.UrlText = Ui.Input(listUrl.transform, "UrlText", "http://");
        action.ListUrl = listUrl;

        // When
        GameObject listEvent = Ui.Node(t, "ListEvent", false);
        Ui.Label(listEvent.transform, "Title", "[TRIGGER]");
        ToggleGroup eventGroup = Ui.Add<ToggleGroup>(listEvent.transform, "EventToggles");
        // As with the actions, no trigger needs to be on when the editor opens.
        eventGroup.allowSwitchOff = true;
        action.EventToggleGroup = eventGroup;
        // Only the timer toggle has a listener, the one that shows the delay field; ON_CLICK and
        // ON_START pass null.
        action.EventToggles = new List<EventToggle>
        {
            EventToggle(eventGroup, "OnClickToggle", "[ON_CLICK]", eEventAction.ON_CLICK, null),
            EventToggle(eventGroup, "OnStartToggle", "[ON_START]", eEventAction.ON_START, null),
            EventToggle(eventGroup, "TimerToggle", "[AFTER_DELAY]", eEventAction.TIMER, action.DisplayTimerInput),
        };
        // There are four delay rows, one per target kind (space, hotspot, audio, URL). Each
        // returns its node, and its input comes through the out parameter.
        action.SpaceTimer = Timer(listEvent.transform, "SpaceTimer", "SpaceTimerInput", out action.SpaceTimerInput);
        action.HotspotTimer = Timer(listEvent.transform, "HotspotTimer", "HotspotTimerInput", out action.HotspotTimerInput);
        action.AudioTimer = Timer(listEvent.transform, "AudioTimer", "AudioTimerInput", out action.AudioTimerInput);
        action.UrlTimer = Timer(listEvent.transform, "UrlTimer", "UrlTimerInput", out action.UrlTimerInput);
        action.ListEvent = listEvent;

        action.ValidateBtn = Ui.Button(t, "ValidateBtn", "[VALIDATE]", action.Validate_click);
        Ui.Button(t, "CloseBtn", "[CANCEL]", action.Close);
        return action;
    }

    private static ActionToggle ActionToggle(ToggleGroup group, string name, string label, eActionHotspot type, UnityEngine.Events.UnityAction<bool> onChange)
    {
        // Ui.Toggle adds the toggle to the group and wires onChange. The ActionToggle added to the
        // same object carries the action type.
        Toggle toggle = Ui.Toggle(group.transform, name, label, group, onChange);
        ActionToggle holder = toggle.gameObject.AddComponent<ActionToggle>();
        holder.Type = type;
        return holder;
    }

    private static EventToggle EventToggle(ToggleGroup group, string name, string label, eEventAction type, UnityEngine.Events.UnityAction<bool> onChange)
    {
        Toggle toggle = Ui.Toggle(group.transform, name, label, group, onChange);
        // Same shape as ActionToggle: the EventToggle on the toggle's object holds its
        // eEventAction.
        EventToggle holder = toggle.gameObject.AddComponent<EventToggle>();
        holder.Type = type;
        return holder;
    }

    /// <summary>
    /// The delay of a TIMER event, in whole seconds.
    /// </summary>
    private static GameObject Timer(Transform parent, string name, string inputName, out TMP_InputField input)
    {
        // Each delay row starts hidden.
        GameObject timer = Ui.Node(parent, name, false);
        Ui.Label(timer.transform, "TimerLabel", "[DELAY_S]");
        // The false flag makes the delay an integer field, and "1" is only its placeholder.
        input = NumberInput(timer.transform, inputName, "1", false);
        return timer;
    }
    #endregion

    #region Space form
    #endregion

    #region Widgets
    private static TMP_InputField NumberInput(Transform parent, string name, string placeholder, bool decimals)
    {
        TMP_InputField input = Ui.Input(parent, name, placeholder);
        // The content type limits typed characters. With decimals false, IntegerNumber rejects "."
        // so "2.5" cannot be typed, while DecimalNumber accepts it.
        input.contentType = decimals ? TMP_InputField.ContentType.DecimalNumber : TMP_InputField.ContentType.IntegerNumber;
        return input;
    }
    #endregion
}

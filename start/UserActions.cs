/*
 * Runs typed command lines against the live editor and advances its frames. Do splits a line into
 * a verb and up to two more parts; verbs that need no widget are handled first, and the rest look
 * up a visible widget and go to Type, Click, Tick, Pick or a pointer event. Frame advances the
 * engine by FRAME; Until loops it with a real-time limit, Wait with a limit in editor time. Every
 * handler returns an empty string on success, or a message to print.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What a person does to the running editor, one typed line at a time, and the frame loop that
/// lets the editor answer.
/// </summary>
public static class UserActions
{
    /// <summary>
    /// Seconds of editor time passed to Engine.Frame per frame, 50 frames per editor second.
    /// </summary>
    public const float FRAME = 0.02f;

    public const string HELP =
        "actions:\n" +
        "  show                      what the screen shows\n" +
        "  type <widget> <text>      type into a field (then leave it)\n" +
        "  click <widget>            click a button, a row, a marker\n" +
        "  tick <widget> on|off      tick or untick a toggle\n" +
        "  pick <widget> <option>    pick a dropdown option by its text (or #index from 0)\n" +
        "  hover <widget> / leave <widget>\n" +
        "  key <KeyCode>             press a key (Return, Escape, ...)\n" +
        "  files <path>...           answer the open file dialog (no path: cancel)\n" +
        "  move|rotate|scale <x> <y> <z>   drag the gizmo of the selected hotspot\n" +
        "  wait <seconds>            let the editor run\n" +
        "  quit";

    #region Frames
    public static void Frame()
    {
        Engine.Frame(FRAME);
    }

    /// <summary>
    /// Runs frames until the condition holds or the real time runs out; network answers come in
    /// real time, so each frame also sleeps a little.
    /// </summary>
    public static bool Until(Func<bool> condition, float realSeconds = 30f)
    {
        // Timed with a Stopwatch, so the limit is in real seconds however much editor time passes.
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            // The condition is checked before each frame, so if it already holds no frame runs and
            // the result is true.
            if (watch.Elapsed.TotalSeconds > realSeconds)
            {
                return false;
            }
            Frame();
            Thread.Sleep(1);
        }
        return true;
    }

    /// <summary>
    /// When true (the start), frames keep to the clock; tests run them as fast as they can.
    /// </summary>
    public static bool RealTime;

    /// <summary>
    /// Runs the editor for that much of its own time.
    /// </summary>
    public static void Wait(float seconds)
    {
        // Zero or negative seconds run no frame.
        float end = Time.time + seconds;
        while (Time.time < end)
        {
            Frame();
            // In real time each frame sleeps 20 ms, the length of FRAME; otherwise it sleeps 1 ms.
            Thread.Sleep(RealTime ? (int)(FRAME * 1000) : 1);
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Does one typed action and returns what to print (empty when nothing).
    /// </summary>
    public static string Do(string line)
    {
        line = line.Trim();
        if (line.Length == 0)
        {
            return "";
        }
        // At most three parts, so "type name hello" gives the verb, the widget name and the text
        // to type.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string verb = words[0].ToLowerInvariant();
        // The rest keeps everything after the verb, for verbs that read several values such as
        // file paths or three numbers.
        string rest = line.Substring(words[0].Length).Trim();
        switch (verb)
        {
            case "help":
                return HELP;
            case "show":
                return ScreenReport.Text();
            case "wait":
                // Read in invariant culture, so the decimal separator is a point: "wait 0.5".
                Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                return "";
            case "key":
                // Key names are matched ignoring case, so "escape" is read as Escape.
                InputFeed.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                return "";
            case "files":
                return AnswerFiles(rest);
            case "move":
            case "rotate":
            case "scale":
                return Drag(verb, rest);
        }
        // Every verb from here on needs a widget name as its second word.
        if (words.Length < 2)
        {
            return "what? (type help)";
        }
        GameObject target = Widgets.Find(words[1]);
        if (target == null)
        {
            return "no visible widget '" + words[1] + "'";
        }
        // An absent argument is empty, which Tick reads as "on".
        string argument = words.Length > 2 ? words[2] : "";
        switch (verb)
        {
            case "type":
                return Type(target, argument);
            case "click":
                return Click(target);
            case "tick":
                return Tick(target, argument);
            case "pick":
                return Pick(target, argument);
            case "hover":
                EventSystem.current.PointerEnter(target);
                return "";
            case "leave":
                EventSystem.current.PointerExit(target);
                return "";
        }
        return "what? (type help)";
    }

    private static string Type(GameObject target, string text)
    {
        // The cast lets ?? pick whichever field type the object has, TMP or legacy.
        Selectable field = (Selectable)target.GetComponent<TMP_InputField>() ?? target.GetComponent<InputField>();
        if (field == null)
        {
            return "'" + target.name + "' is not a field";
        }
        if (!field.IsInteractable() || !EventSystem.current.Type(target, text))
        {
            return "'" + target.name + "' cannot be typed into";
        }
        // The person leaves the field, which ends the edit.
        EventSystem.current.Deselect();
        return "";
    }

    private static string Click(GameObject target)
    {
        // Objects that are not Selectables skip this check and go straight to the click.
        Selectable selectable = target.GetComponent<Selectable>();
        if (selectable != null && !selectable.IsInteractable())
        {
            return "'" + target.name + "' cannot be clicked";
        }
        if (EventSystem.current.Click(target))
        {
            return "";
        }
        // A marker on the sphere. While its canvas takes clicks (the VR preview), the click lands on
        // the button drawn over its media (ClickBtn); otherwise the mouse goes where the camera sees
        // it, then clicks.
        Camera camera = Camera.main;
        if (camera == null || target.GetComponent<Collider>() == null)
        {
            return "nothing happens: '" + target.name + "' holds nothing that takes a click";
        }
        // In the marker prefab ClickBtn is created after the video's buttons, so it is the last
        // Button found under the marker.
        Button over = EventSystem.IsReachable(target, out _) ? target.GetComponentsInChildren<Button>().LastOrDefault() : null;
        if (over != null)
        {
            return EventSystem.current.Click(over.gameObject) ? "" : "'" + over.name + "' cannot be clicked";
        }
        // The mouse clicks with button 0 at the screen point of the marker's centre, and one frame
        // lets the editor handle the click.
        InputFeed.ClickMouse(0, camera.WorldToScreenPoint(target.transform.position));
        Frame();
        return "";
    }

    private static string Tick(GameObject target, string value)
    {
        Toggle toggle = target.GetComponent<Toggle>();
        if (toggle == null)
        {
            return "'" + target.name + "' is not a toggle";
        }
        if (!toggle.IsInteractable())
        {
            return "'" + target.name + "' cannot be ticked";
        }
        // Any value except "off", including an empty one, means on.
        bool on = value.Trim().ToLowerInvariant() != "off";
        // A click happens only when the state differs, so ticking an already-on toggle "on" does
        // nothing.
        if (toggle.isOn != on)
        {
            EventSystem.current.Click(target);
        }
        return "";
    }

    private static string Pick(GameObject target, string option)
    {
        TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
        if (dropdown == null)
        {
            return "'" + target.name + "' is not a dropdown";
        }
        // "#2" picks index 2; any other text, including a "#" not followed by a number, picks by
        // option text.
        bool picked = option.StartsWith("#") && int.TryParse(option.Substring(1), out int index)
            ? EventSystem.current.Pick(target, index)
            : EventSystem.current.Pick(target, option);
        return picked ? "" : "cannot pick '" + option + "' in '" + target.name + "'";
    }

    private static string AnswerFiles(string paths)
    {
        if (StandaloneFileBrowser.Pending == null)
        {
            return "no file dialog is open";
        }
        // Paths are separated by spaces; no paths gives an empty array, which the help describes
        // as cancelling the dialog.
        string[] answer = paths.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return StandaloneFileBrowser.Answer(answer) ? "" : "the dialog does not take " + paths;
    }

    private static string Drag(string verb, string values)
    {
        // Each value is parsed in invariant culture: "1 0 -2.5" becomes (1, 0, -2.5).
        float[] v = values.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        if (v.Length != 3)
        {
            return "three numbers, please";
        }
        RTGManager rtg = UnityEngine.Object.FindObjectOfType<RTGManager>();
        if (rtg == null)
        {
            return "no gizmo here";
        }
        // The first RTGManager found does the drag for the verb given.
        return GizmoDrag.Drag(rtg, verb, new Vector3(v[0], v[1], v[2]));
    }
    #endregion
}

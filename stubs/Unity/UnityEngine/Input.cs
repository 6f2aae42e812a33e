// Stand-in for Unity's input (UnityEngine.InputLegacyModule: Input, KeyCode) plus InputFeed, through which the
// start program, standing in for the user, presses keys, moves and clicks the mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Delete = 127,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        RightApple = 309,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
    }

    /// <summary>
    /// Input as Unity reads it, within one frame of the player loop. The state comes from InputFeed; the
    /// engine's frame calls EndFrame() when the frame is over, which clears the "down"/"up" edges and
    /// the fed axes.
    /// </summary>
    public static class Input
    {
        internal static readonly object sLock = new object();

        // Keys (mouse buttons are KeyCode.Mouse0..Mouse6) held, pressed this frame, released this frame.
        internal static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> sUp = new HashSet<KeyCode>();
        // Keys pressed by a tap: released when the frame in which they went down is over.
        internal static readonly HashSet<KeyCode> sReleaseAtEndOfFrame = new HashSet<KeyCode>();
        // Edges fed for the next frame; a tap's release edge is seen in the frame after.
        internal static readonly HashSet<KeyCode> sPendingUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
        internal static Vector3 sMousePosition;
        internal static Vector3 sMousePositionAtFrameStart;
        internal static Vector2 sScrollDelta;
        internal static string sInputString = "";

        // Sensitivity of Unity's default "Mouse X"/"Mouse Y" axes: 0.1 per pixel of movement.
        private const float kMouseSensitivity = 0.1f;

        private static readonly HashSet<string> sKnownAxes = new HashSet<string>
        {
            "Horizontal", "Vertical", "Fire1", "Fire2", "Fire3", "Jump",
            "Mouse X", "Mouse Y", "Mouse ScrollWheel", "Submit", "Cancel",
        };

        public static bool GetKeyDown(KeyCode key)
        {
            lock (sLock)
            {
                return sDown.Contains(key);
            }
        }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }

        /// <summary>Pixels from the bottom-left corner of the screen; z is 0.</summary>
        public static Vector3 mousePosition
        {
            get
            {
                lock (sLock)
                {
                    return sMousePosition;
                }
            }
        }

        public static Vector2 mouseScrollDelta
        {
            get
            {
                lock (sLock)
                {
                    return sScrollDelta;
                }
            }
        }

        /// <summary>
        /// "Mouse X"/"Mouse Y": the mouse movement during this frame times 0.1, unless InputFeed.SetAxis gave
        /// a value. "Mouse ScrollWheel": the scroll fed this frame. "Horizontal"/"Vertical": arrows and WASD.
        /// Other axes: the fed value, or 0. An axis Unity's default input settings lack throws, as in Unity.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            lock (sLock)
            {
                if (sAxes.TryGetValue(axisName, out float fed))
                {
                    return fed;
                }
                switch (axisName)
                {
                    case "Mouse X":
                        return (sMousePosition.x - sMousePositionAtFrameStart.x) * kMouseSensitivity;
                    case "Mouse Y":
                        return (sMousePosition.y - sMousePositionAtFrameStart.y) * kMouseSensitivity;
                    case "Mouse ScrollWheel":
                        return sScrollDelta.y * kMouseSensitivity;
                    case "Horizontal":
                        return Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A);
                    case "Vertical":
                        return Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S);
                    case "Fire1":
                        return Pair(KeyCode.LeftControl, KeyCode.Mouse0);
                    case "Fire2":
                        return Pair(KeyCode.LeftAlt, KeyCode.Mouse1);
                    case "Fire3":
                        return Pair(KeyCode.LeftShift, KeyCode.Mouse2);
                    case "Jump":
                        return Pair(KeyCode.Space, KeyCode.None);
                    case "Submit":
                        return Pair(KeyCode.Return, KeyCode.KeypadEnter);
                    case "Cancel":
                        return Pair(KeyCode.Escape, KeyCode.None);
                }
                if (!sKnownAxes.Contains(axisName))
                {
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
                }
                return 0f;
            }
        }

        private static float Pair(KeyCode a, KeyCode b)
        {
            return sHeld.Contains(a) || sHeld.Contains(b) ? 1f : 0f;
        }

        internal static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6)
            {
                throw new ArgumentException("Invalid mouse button index.");
            }
            return KeyCode.Mouse0 + button;
        }

        /// <summary>Called by the engine's frame at its end: this frame's edges, typed text, scroll and fed axes are over.</summary>
        internal static void EndFrame()
        {
            lock (sLock)
            {
                sDown.Clear();
                sUp.Clear();
                foreach (KeyCode key in sReleaseAtEndOfFrame)
                {
                    sHeld.Remove(key);
                    sPendingUp.Add(key);
                }
                sReleaseAtEndOfFrame.Clear();
                // Release edges fed during the frame that just ended, or left by a tap, show next frame.
                foreach (KeyCode key in sPendingUp)
                {
                    sUp.Add(key);
                }
                sPendingUp.Clear();
                sAxes.Clear();
                sScrollDelta = Vector2.zero;
                sInputString = "";
                sMousePositionAtFrameStart = sMousePosition;
            }
        }
    }

    /// <summary>
    /// Not Unity API: what the user does, fed by the start program between frames. Each effect is seen
    /// by the scripts in the next frame (Input.GetKeyDown etc.), then the engine's end of frame clears it.
    /// </summary>
    public static class InputFeed
    {
        /// <summary>A tap: down (and held) during the next frame, released at its end (GetKeyUp the frame after).</summary>
        public static void PressKey(KeyCode key)
        {
            lock (Input.sLock)
            {
                if (!Input.sHeld.Contains(key))
                {
                    Input.sDown.Add(key);
                }
                Input.sHeld.Add(key);
                Input.sReleaseAtEndOfFrame.Add(key);
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
                {
                    Input.sInputString += "\n";
                }
                else if (key == KeyCode.Backspace)
                {
                    Input.sInputString += "\b";
                }
            }
        }

        /// <summary>Moves the mouse to a screen point in pixels (origin bottom-left). The move shows in "Mouse X"/"Mouse Y" next frame.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            lock (Input.sLock)
            {
                Input.sMousePosition = new Vector3(position.x, position.y, 0f);
            }
        }

        /// <summary>A click of a mouse button (0 left, 1 right, 2 middle) at the current mouse position: down next frame, up the frame after.</summary>
        public static void ClickMouse(int button)
        {
            PressKey(Input.MouseKey(button));
        }

        /// <summary>Moves the mouse, then clicks there.</summary>
        public static void ClickMouse(int button, Vector3 position)
        {
            SetMousePosition(position);
            ClickMouse(button);
        }

        /// <summary>Gives an axis a value for the next frame (e.g. "Mouse X", "Mouse Y", "Mouse ScrollWheel", or a custom name).</summary>
        public static void SetAxis(string axisName, float value)
        {
            lock (Input.sLock)
            {
                Input.sAxes[axisName] = value;
            }
        }

        /// <summary>Releases every key and button and clears the fed values.</summary>
        public static void Reset()
        {
            lock (Input.sLock)
            {
                Input.sHeld.Clear();
                Input.sDown.Clear();
                Input.sUp.Clear();
                Input.sReleaseAtEndOfFrame.Clear();
                Input.sPendingUp.Clear();
                Input.sAxes.Clear();
                Input.sScrollDelta = Vector2.zero;
                Input.sInputString = "";
                Input.sMousePositionAtFrameStart = Input.sMousePosition;
            }
        }
    }
}

// Stand-in for Unity's input (UnityEngine.InputLegacyModule: Input, KeyCode) plus InputFeed, through which the
// start program, standing in for the user, presses keys, moves and clicks the mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Mouse0 = 323,
    }

    /// <summary>
    /// Input as Unity reads it, within one frame of the player loop. The state comes from InputFeed; the
    /// engine's frame calls EndFrame() when the frame is over, which clears the "down" edges and
    /// the fed axes.
    /// </summary>
    public static class Input
    {
        internal static readonly object sLock = new object();

        // Keys (mouse buttons are KeyCode.Mouse0 and up) held, pressed this frame.
        internal static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
        // Keys pressed by a tap: released when the frame in which they went down is over.
        internal static readonly HashSet<KeyCode> sReleaseAtEndOfFrame = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
        internal static Vector3 sMousePosition;
        internal static Vector3 sMousePositionAtFrameStart;
        internal static Vector2 sScrollDelta;

        // Sensitivity of Unity's default "Mouse X"/"Mouse Y" axes: 0.1 per pixel of movement.
        private const float kMouseSensitivity = 0.1f;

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
        /// a value. Other axes: the fed value, or 0.
        /// </summary>
        public static float GetAxis(string axisName)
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
                }
                return 0f;
            }
        }

        internal static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6)
            {
                throw new ArgumentException("Invalid mouse button index.");
            }
            return KeyCode.Mouse0 + button;
        }

        /// <summary>Called by the engine's frame at its end: this frame's edges, scroll and fed axes are over.</summary>
        internal static void EndFrame()
        {
            lock (sLock)
            {
                sDown.Clear();
                foreach (KeyCode key in sReleaseAtEndOfFrame)
                {
                    sHeld.Remove(key);
                }
                sReleaseAtEndOfFrame.Clear();
                sAxes.Clear();
                sScrollDelta = Vector2.zero;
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
        /// <summary>A tap: down (and held) during the next frame, released at its end.</summary>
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

        /// <summary>Moves the mouse, then clicks a mouse button (0 left, 1 right, 2 middle) there: down next frame.</summary>
        public static void ClickMouse(int button, Vector3 position)
        {
            SetMousePosition(position);
            PressKey(Input.MouseKey(button));
        }

        /// <summary>Gives an axis a value for the next frame (e.g. "Mouse X", "Mouse Y").</summary>
        public static void SetAxis(string axisName, float value)
        {
            lock (Input.sLock)
            {
                Input.sAxes[axisName] = value;
            }
        }
    }
}

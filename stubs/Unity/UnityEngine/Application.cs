// Stand-in for Unity's Application and Screen (UnityEngine.CoreModule). OpenURL prints and records the URL,
// Quit raises a flag the start program's loop reads; the paths point at this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        private static string sPersistentDataPath;
        private static readonly List<string> sOpenedUrls = new List<string>();

        /// <summary>
        /// Where the program keeps its files. Unity's setter does not exist; here the start program may set it.
        /// Default: &lt;temp&gt;/VrEditor/persistent. The folder is created when read, as Unity does.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (sPersistentDataPath == null)
                {
                    sPersistentDataPath = Path.Combine(Path.GetTempPath(), "VrEditor", "persistent").Replace('\\', '/');
                }
                Directory.CreateDirectory(sPersistentDataPath);
                return sPersistentDataPath;
            }
            set
            {
                sPersistentDataPath = value == null ? null : Path.GetFullPath(value).Replace('\\', '/').TrimEnd('/');
            }
        }

        /// <summary>The folder of the running program (Unity: the game's data folder).</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "VrEditor", "cache").Replace('\\', '/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Not Unity API: every URL passed to OpenURL, in order, for the start program and the tests.</summary>
        public static List<string> OpenedUrls
        {
            get { return sOpenedUrls; }
        }

        /// <summary>Not Unity API: set by Quit(); the start program stops its loop when it is true.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Not Unity API: the exit code passed to Quit.</summary>
        public static int QuitExitCode { get; private set; }

        /// <summary>Prints "OpenURL: url" on the console and records the URL in OpenedUrls; no browser is started.</summary>
        public static void OpenURL(string url)
        {
            if (url == null)
            {
                throw new NullReferenceException();
            }
            lock (sOpenedUrls)
            {
                sOpenedUrls.Add(url);
            }
            Console.WriteLine("OpenURL: " + url);
        }

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            QuitExitCode = exitCode;
            QuitRequested = true;
            Console.WriteLine("Application.Quit");
            quitting?.Invoke();
        }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return RuntimePlatform.OSXPlayer;
                }
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "VrEditor";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.VrEditor";
        public static string unityVersion { get { return "2020.3.0f1"; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    /// <summary>The window the program draws in: 1920x1080 unless the start program says otherwise.</summary>
    public static class Screen
    {
        private static int sWidth = 1920;
        private static int sHeight = 1080;

        /// <summary>Pixels. Settable here (Unity: SetResolution) so the start program can choose the size.</summary>
        public static int width
        {
            get { return sWidth; }
            set { sWidth = Math.Max(1, value); }
        }

        public static int height
        {
            get { return sHeight; }
            set { sHeight = Math.Max(1, value); }
        }

        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }
}

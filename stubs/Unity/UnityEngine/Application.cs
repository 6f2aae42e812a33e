// Stand-in for Unity's Application and Screen (UnityEngine.CoreModule). OpenURL prints and records the URL,
// Quit raises a flag the start program's loop reads; the paths point at this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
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

        /// <summary>Not Unity API: every URL passed to OpenURL, in order, for the start program and the tests.</summary>
        public static List<string> OpenedUrls
        {
            get { return sOpenedUrls; }
        }

        /// <summary>Not Unity API: set by Quit(); the start program stops its loop when it is true.</summary>
        public static bool QuitRequested { get; set; }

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

        public static void Quit()
        {
            QuitRequested = true;
            Console.WriteLine("Application.Quit");
        }
    }

    /// <summary>The window the program draws in: 1920x1080.</summary>
    public static class Screen
    {
        private static int sWidth = 1920;
        private static int sHeight = 1080;

        /// <summary>Pixels.</summary>
        public static int width
        {
            get { return sWidth; }
        }

        public static int height
        {
            get { return sHeight; }
        }
    }
}

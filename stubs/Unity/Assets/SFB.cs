// Stand-in for the StandaloneFileBrowser asset (namespace SFB): native file/folder dialogs, answered by the start (StandaloneFileBrowser.Answer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>An open dialog waiting for the user's answer.</summary>
    public class FileDialogRequest
    {
        public bool IsFolder;
        public string Title;
        public ExtensionFilter[] Filters;
        public bool Multiselect;
        public Action<string[]> Callback;

        /// <summary>The filters as the native dialog lists them, e.g. "Image (jpg, png)".</summary>
        public string FilterText;

        public override string ToString()
        {
            return (IsFolder ? "folder dialog" : "file dialog") + " \"" + Title + "\"" + (string.IsNullOrEmpty(FilterText) ? "" : " [" + FilterText + "]")
                + (Multiselect ? " (several)" : "");
        }
    }

    /// <summary>
    /// The native dialogs. Opening one records it in Pending (the screen shows a modal dialog); the
    /// user's choice comes through Answer(paths): chosen paths, or none to cancel (the callback then
    /// gets an empty array, as SFB gives on cancel).
    /// </summary>
    public class StandaloneFileBrowser
    {
        /// <summary>The open dialog, or null.</summary>
        public static FileDialogRequest Pending { get; private set; }

        private static string BuildFilterText(ExtensionFilter[] extensions)
        {
            // As SFB's native back ends, which read every filter's extension list.
            if (extensions == null)
            {
                return "";
            }
            List<string> parts = new List<string>();
            foreach (ExtensionFilter filter in extensions)
            {
                List<string> exts = new List<string>();
                foreach (string ext in filter.Extensions)
                {
                    exts.Add(ext);
                }
                parts.Add(filter.Name + " (" + string.Join(", ", exts) + ")");
            }
            return string.Join("; ", parts);
        }

        private static void Open(FileDialogRequest request)
        {
            if (Pending != null)
            {
                Debug.LogWarning("StandaloneFileBrowser: a " + request + " opens while the " + Pending + " is still open; the earlier one is dropped");
            }
            Pending = request;
            Debug.Log("StandaloneFileBrowser: " + request + " opened");
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string filterText = BuildFilterText(extensions);
            Open(new FileDialogRequest
            {
                IsFolder = false,
                Title = title,
                Filters = extensions,
                Multiselect = multiselect,
                Callback = cb,
                FilterText = filterText,
            });
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            Open(new FileDialogRequest
            {
                IsFolder = true,
                Title = title,
                Multiselect = multiselect,
                Callback = cb,
                FilterText = "",
            });
        }

        private static bool Matches(ExtensionFilter[] filters, string path)
        {
            if (filters == null || filters.Length == 0)
            {
                return true;
            }
            string ext = Path.GetExtension(path).TrimStart('.');
            return filters.Any(f => f.Extensions != null && f.Extensions.Any(e => e == "*" || string.Equals(e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The user answers the open dialog: the chosen paths (existing files or folders, matching the
        /// filters, one unless multiselect), or nothing to cancel. Returns false (the dialog stays open)
        /// when there is no dialog or the dialog could not return those paths.
        /// </summary>
        public static bool Answer(params string[] paths)
        {
            FileDialogRequest request = Pending;
            if (request == null)
            {
                Debug.LogWarning("StandaloneFileBrowser.Answer: no dialog is open");
                return false;
            }
            paths = paths ?? new string[0];
            if (paths.Length > 1 && !request.Multiselect)
            {
                Debug.LogWarning("StandaloneFileBrowser.Answer: the " + request + " takes a single choice");
                return false;
            }
            List<string> chosen = new List<string>();
            foreach (string p in paths)
            {
                string full = Path.GetFullPath(p);
                bool exists = request.IsFolder ? System.IO.Directory.Exists(full) : File.Exists(full);
                if (!exists)
                {
                    Debug.LogWarning("StandaloneFileBrowser.Answer: '" + full + "' does not exist");
                    return false;
                }
                if (!request.IsFolder && !Matches(request.Filters, full))
                {
                    Debug.LogWarning("StandaloneFileBrowser.Answer: '" + full + "' is not listed by the filters " + request.FilterText);
                    return false;
                }
                chosen.Add(full);
            }
            Pending = null;
            if (request.Callback != null)
            {
                request.Callback(chosen.ToArray());
            }
            return true;
        }

        /// <summary>Forgets the open dialog (for a new scene).</summary>
        public static void Reset()
        {
            Pending = null;
        }
    }
}

// Part of the stand-in for the PHP server (see Program.cs): the web folder of media files
// (GET) and uploadFile.php. The same folder is the FTP server's root.

using System;
using System.Collections.Generic;
using System.IO;

namespace VrEditor.Server
{
    public class FileStore
    {
        #region Fields

        private readonly string mRoot;

        private static readonly Dictionary<string, string> mContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".mp4", "video/mp4" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".ogg", "audio/ogg" },
            { ".json", "application/json" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "text/javascript" },
            { ".css", "text/css" },
        };

        #endregion

        #region Construction

        public FileStore(string root)
        {
            mRoot = Path.GetFullPath(root);
            Directory.CreateDirectory(mRoot);
        }

        public string Root
        {
            get { return mRoot; }
        }

        #endregion

        #region Serving

        /// <summary>
        /// GET of a file under the root. Empty segments and "." are skipped, ".." goes up but never
        /// above the root (403), a missing file or a folder is 404.
        /// </summary>
        public Reply Serve(string rawPath)
        {
            List<string> segments = new List<string>();
            foreach (string raw in rawPath.Split('/'))
            {
                string segment = Uri.UnescapeDataString(raw);
                if (segment.Length == 0 || segment == ".")
                {
                    continue;
                }
                if (segment == "..")
                {
                    if (segments.Count == 0)
                    {
                        return Reply.Text(403, "forbidden");
                    }
                    segments.RemoveAt(segments.Count - 1);
                    continue;
                }
                if (segment.Contains('/') || segment.Contains('\\') || segment.Contains('\0'))
                {
                    return Reply.Text(403, "forbidden");
                }
                segments.Add(segment);
            }

            if (segments.Count == 0)
            {
                return Reply.Text(404, "not found");
            }

            string path = Path.Combine(mRoot, Path.Combine(segments.ToArray()));
            if (!IsInsideRoot(path) || !File.Exists(path))
            {
                return Reply.Text(404, "not found");
            }
            return Reply.File(path, GetContentType(path));
        }

        private static string GetContentType(string path)
        {
            string type;
            if (mContentTypes.TryGetValue(Path.GetExtension(path), out type))
            {
                return type;
            }
            return "application/octet-stream";
        }

        #endregion

        #region Upload

        /// <summary>
        /// uploadFile.php: field userFolder and one file section, stored as
        /// &lt;root&gt;/&lt;userFolder&gt;/&lt;file name&gt;. Folder and file name are single path segments.
        /// </summary>
        public Reply HandleUpload(FormData form, out string detail)
        {
            detail = "upload";
            string folder = GetSegment(form.Get("userFolder"));
            if (folder == null)
            {
                return Reply.Text(400, "missing or invalid userFolder");
            }
            if (form.Files.Count == 0)
            {
                return Reply.Text(400, "no file");
            }

            FormFile file = form.Files[0];
            string name = GetSegment(file.FileName) ?? GetSegment(file.Name);
            if (name == null)
            {
                return Reply.Text(400, "invalid file name");
            }

            string directory = Path.Combine(mRoot, folder);
            Directory.CreateDirectory(directory);
            string path = Path.Combine(directory, name);
            File.WriteAllBytes(path, file.Data);
            detail = "upload " + folder + "/" + name + " " + file.Data.Length + "b";
            return Reply.Text(200, folder + "/" + name);
        }

        /// <summary>
        /// The last segment of a client path, or null when nothing usable is left.
        /// </summary>
        private static string GetSegment(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            string segment = Path.GetFileName(value.Replace('\\', '/').TrimEnd('/'));
            if (segment.Length == 0 || segment == "." || segment == ".." || segment.Contains('\0'))
            {
                return null;
            }
            return segment;
        }

        private bool IsInsideRoot(string path)
        {
            string full = Path.GetFullPath(path);
            return full.StartsWith(mRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        #endregion
    }
}

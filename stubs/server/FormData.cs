// Part of the stand-in for the PHP server (see Program.cs): reads a POST body the way PHP fills
// $_POST and $_FILES, from application/x-www-form-urlencoded or multipart/form-data.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace VrEditor.Server
{
    /// <summary>
    /// One file section of a multipart body.
    /// </summary>
    public class FormFile
    {
        /// <summary>
        /// Unlike PHP's $_FILES entry, which also holds the part's type, a temporary file path, a
        /// size and an error code, this stub keeps only the field name, the client's file name and
        /// the bytes in memory, and it ignores the part's Content-Type header.
        /// </summary>
        public string Name;
        public string FileName;
        public byte[] Data;
    }

    /// <summary>
    /// The fields and files of a form. A field sent twice keeps its last value, as in PHP.
    /// </summary>
    public class FormData
    {
        #region Fields

        private readonly Dictionary<string, string> mFields = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<FormFile> mFiles = new List<FormFile>();

        #endregion

        #region Access

        public List<FormFile> Files
        {
            get { return mFiles; }
        }

        /// <summary>
        /// The field's value, or null when it was not sent.
        /// </summary>
        public string Get(string name)
        {
            string value;
            if (mFields.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        public bool Has(string name)
        {
            return mFields.ContainsKey(name);
        }

        #endregion

        #region Reading

        public static FormData Read(HttpListenerRequest request)
        {
            byte[] body;
            using (MemoryStream memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            FormData form = new FormData();
            string contentType = request.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                form.ReadMultipart(body, GetBoundary(contentType));
            }
            else
            {
                form.ReadUrlEncoded(Encoding.UTF8.GetString(body));
            }
            return form;
        }

        private void ReadUrlEncoded(string text)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equal = pair.IndexOf('=');
                string name = equal < 0 ? pair : pair.Substring(0, equal);
                string value = equal < 0 ? "" : pair.Substring(equal + 1);
                // Names such as "a[]" or "a[b]" stay plain keys here, and dots and spaces in names
                // are kept. PHP would build arrays from bracketed names and turn dots and spaces
                // into underscores.
                mFields[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
        }

        private static string GetBoundary(string contentType)
        {
            foreach (string part in contentType.Split(';'))
            {
                string item = part.Trim();
                if (item.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    return item.Substring("boundary=".Length).Trim('"');
                }
            }
            throw new InvalidDataException("multipart body without boundary");
        }

        /// <summary>
        /// Splits the body on "--boundary" lines; each part is headers, a blank line, content.
        /// </summary>
        private void ReadMultipart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length;
                // "--boundary--" closes the body
                if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(body, delimiter, partStart);
                if (next < 0)
                {
                    break;
                }
                int headersEnd = IndexOf(body, headerEnd, partStart);
                if (headersEnd >= 0 && headersEnd < next)
                {
                    string headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
                    int contentStart = headersEnd + headerEnd.Length;
                    // the content ends before the CRLF that precedes the next delimiter
                    int contentEnd = next;
                    if (contentEnd >= 2 && body[contentEnd - 2] == '\r' && body[contentEnd - 1] == '\n')
                    {
                        contentEnd -= 2;
                    }
                    byte[] content = new byte[Math.Max(0, contentEnd - contentStart)];
                    Array.Copy(body, contentStart, content, 0, content.Length);
                    AddPart(headers, content);
                }
                start = next;
            }
        }

        private void AddPart(string headers, byte[] content)
        {
            string name = null;
            string fileName = null;
            foreach (string line in headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string item in line.Substring("Content-Disposition:".Length).Split(';'))
                {
                    string trimmed = item.Trim();
                    if (trimmed.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
                    {
                        name = trimmed.Substring("name=".Length).Trim('"');
                    }
                    else if (trimmed.StartsWith("filename=", StringComparison.OrdinalIgnoreCase))
                    {
                        fileName = trimmed.Substring("filename=".Length).Trim('"');
                    }
                }
            }

            // A part sent with filename="" still becomes a file here, with an empty FileName and
            // its content. PHP records such a part in $_FILES with its no-file upload error.
            if (fileName != null)
            {
                FormFile file = new FormFile();
                file.Name = name;
                file.FileName = fileName;
                file.Data = content;
                mFiles.Add(file);
            }
            else if (name != null)
            {
                // Multipart field names are stored as sent, with the same PHP differences as the
                // url-encoded ones: no arrays from brackets and no underscore replacement.
                mFields[name] = Encoding.UTF8.GetString(content);
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion
    }
}

// Stand-in for Unity's multipart form sections (IMultipartFormSection, MultipartFormDataSection,
// MultipartFormFileSection) used by UnityWebRequest.Post(url, List<IMultipartFormSection>).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string mName;
        private readonly byte[] mData;
        private readonly string mContentType;

        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("Cannot create a multipart form data section without body data");
            }
            mName = name;
            mData = encoding.GetBytes(data);
            if (contentType != null && !contentType.Contains("encoding="))
            {
                contentType = contentType.Trim() + "; encoding=" + encoding.WebName;
            }
            mContentType = contentType;
        }

        public MultipartFormDataSection(string name, string data, string contentType)
            : this(name, data, Encoding.UTF8, contentType)
        {
        }

        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain")
        {
        }

        public string sectionName { get { return mName; } }
        public byte[] sectionData { get { return mData; } }
        public string fileName { get { return null; } }
        public string contentType { get { return mContentType; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        /// <summary>
        /// The form field name given to an anonymous file section, so that a server (PHP's
        /// $_FILES) can find the part.
        /// </summary>
        public const string ANONYMOUS_NAME = "file";

        private readonly string mName;
        private readonly byte[] mData;
        private readonly string mFileName;
        private readonly string mContentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1)
            {
                throw new ArgumentException("Cannot create a multipart form file section without body data");
            }
            // A null or empty name becomes "file" here, so the part's Content-Disposition always
            // carries name=, while Unity's MultipartFormFileSection keeps the name as given and a
            // nameless part goes out without it.
            mName = string.IsNullOrEmpty(name) ? ANONYMOUS_NAME : name;
            mData = data;
            mFileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            mContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }

        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null)
        {
        }

        public string sectionName { get { return mName; } }
        public byte[] sectionData { get { return mData; } }
        public string fileName { get { return mFileName; } }
        public string contentType { get { return mContentType; } }
    }
}

// Stand-in for Unity's download and upload handlers: DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerFile (writes the body to a file), DownloadHandlerAudioClip (builds an AudioClip
// from the body), UploadHandler and UploadHandlerRaw.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        #region Fields
        // Written by the transfer thread; read on the main thread only once the request is done.
        private string mContentType;
        private bool mDone;
        private readonly MemoryStream mStaging = new MemoryStream();
        // The body received, published on the main thread.
        protected byte[] mData;
        #endregion

        internal DownloadHandler()
        {
        }

        public bool isDone { get { return mDone; } }

        public string text { get { return GetText(); } }

        public virtual void Dispose()
        {
        }

        protected virtual byte[] GetData()
        {
            return mData;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            if (bytes == null || bytes.Length == 0)
            {
                return "";
            }
            return GetTextEncoder().GetString(bytes);
        }

        /// <summary>
        /// The charset of the response's Content-Type, UTF-8 when there is none, as Unity does.
        /// </summary>
        private Encoding GetTextEncoder()
        {
            if (!string.IsNullOrEmpty(mContentType))
            {
                int at = mContentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase);
                if (at > -1)
                {
                    int eq = mContentType.IndexOf('=', at);
                    if (eq > -1)
                    {
                        string name = mContentType.Substring(eq + 1).Trim().Trim('\'', '"').Trim();
                        int semi = name.IndexOf(';');
                        if (semi > -1)
                        {
                            name = name.Substring(0, semi);
                        }
                        try
                        {
                            return Encoding.GetEncoding(name);
                        }
                        catch (ArgumentException e)
                        {
                            Debug.LogWarning("Unsupported encoding '" + name + "': " + e.Message);
                        }
                    }
                }
            }
            return Encoding.UTF8;
        }

        protected static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null)
            {
                throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            }
            if (!www.isDone)
            {
                throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            }
            if (www.result == UnityWebRequest.Result.ProtocolError)
            {
                throw new InvalidOperationException(www.error);
            }
            return (T)www.downloadHandler;
        }

        #region Transfer (called by UnityWebRequest)
        /// <summary>Transfer thread: the response starts.</summary>
        internal virtual void BeginReceive(string contentType, long contentLength)
        {
            mContentType = contentType;
        }

        /// <summary>Transfer thread: a piece of the body, kept in memory.</summary>
        internal virtual void Receive(byte[] buffer, int count)
        {
            mStaging.Write(buffer, 0, count);
        }

        /// <summary>Transfer thread: the body is complete (or the transfer stopped).</summary>
        internal virtual void EndReceive()
        {
        }

        /// <summary>Main thread: the request is seen done; what was received becomes visible.</summary>
        internal virtual void Publish()
        {
            mData = mStaging.ToArray();
            mDone = true;
        }
        #endregion
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }

        public override void Dispose()
        {
            mData = null;
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string mPath;
        private FileStream mFile;

        public DownloadHandlerFile(string path)
        {
            mPath = path;
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        protected override byte[] GetData()
        {
            throw new NotSupportedException("Raw data access is not supported");
        }

        protected override string GetText()
        {
            throw new NotSupportedException("String access is not supported");
        }

        internal override void BeginReceive(string contentType, long contentLength)
        {
            base.BeginReceive(contentType, contentLength);
            mFile = new FileStream(mPath, FileMode.Create, FileAccess.Write);
        }

        internal override void Receive(byte[] buffer, int count)
        {
            mFile.Write(buffer, 0, count);
        }

        internal override void EndReceive()
        {
            if (mFile != null)
            {
                mFile.Dispose();
                mFile = null;
            }
        }

        public override void Dispose()
        {
            EndReceive();
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string mUrl;
        private readonly AudioType mAudioType;
        private AudioClip mClip;
        private bool mClipMade;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            mUrl = url;
            mAudioType = audioType;
        }

        /// <summary>
        /// The clip decoded from the body (its header gives length, channels and frequency), or
        /// null when the body is not audio of a known format.
        /// </summary>
        public AudioClip audioClip
        {
            get
            {
                if (!mClipMade && isDone)
                {
                    mClipMade = true;
                    mClip = AudioClip.FromBytes(ClipName(), mData, mAudioType);
                }
                return mClip;
            }
        }

        private string ClipName()
        {
            try
            {
                string path = new Uri(mUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri
                    ? Uri.UnescapeDataString(new Uri(mUrl).AbsolutePath)
                    : mUrl;
                return Path.GetFileName(path);
            }
            catch (UriFormatException)
            {
                return Path.GetFileName(mUrl);
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return GetCheckedDownloader<DownloadHandlerAudioClip>(www).audioClip;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] mData;
        private string mContentType;

        internal UploadHandler()
        {
        }

        public byte[] data { get { return mData; } }

        public string contentType
        {
            get { return mContentType; }
            set { mContentType = value; }
        }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            // An empty array is kept here as no body at all, while Unity's UploadHandlerRaw throws
            // an ArgumentException for an empty array and accepts only null or at least one byte.
            if (data != null && data.Length == 0)
            {
                data = null;
            }
            mData = data;
        }
    }
}

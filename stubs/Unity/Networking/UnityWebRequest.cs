// Stand-in for Unity's UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP through one
// shared System.Net.Http.HttpClient (file:// and local paths read the file), started by
// SendWebRequest on the thread pool; the results become visible on the main thread the first time
// the request is seen done (isDone, result, the yielded operation), so callbacks see one state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        public override bool isDone
        {
            get { return webRequest != null && webRequest.isDone; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        #region Fields
        private string mUrl = "";
        private string mMethod = kHttpVerbGET;
        private DownloadHandler mDownloadHandler;
        private UploadHandler mUploadHandler;
        private readonly List<KeyValuePair<string, string>> mRequestHeaders = new List<KeyValuePair<string, string>>();
        private int mTimeout;

        private bool mSent;
        private bool mFinal;
        private Task<Outcome> mTask;
        private CancellationTokenSource mAbort;
        private UnityWebRequestAsyncOperation mOperation;

        private Result mResult = Result.InProgress;
        private long mResponseCode;
        private string mError;

        private static readonly Regex sDomain = new Regex(@"^\s*\w+(?:\.\w+)+(\/.*)?$");
        private static readonly System.Random sRandom = new System.Random();
        #endregion

        #region Construction
        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this()
        {
            this.uri = uri;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method) : this(uri)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Get(Uri uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST);
            SetupPost(request, formData);
            return request;
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST);
            SetupPost(request, multipartFormSections, GenerateBoundary());
            return request;
        }

        private static void SetupPost(UnityWebRequest request, WWWForm formData)
        {
            byte[] payload = null;
            if (formData != null)
            {
                payload = formData.data;
                if (payload.Length == 0)
                {
                    payload = null;
                }
            }
            request.uploadHandler = new UploadHandlerRaw(payload);
            request.downloadHandler = new DownloadHandlerBuffer();
            if (formData != null)
            {
                foreach (KeyValuePair<string, string> header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
        }

        private static void SetupPost(UnityWebRequest request, List<IMultipartFormSection> sections, byte[] boundary)
        {
            byte[] payload = null;
            if (sections != null && sections.Count != 0)
            {
                payload = SerializeFormSections(sections, boundary);
            }
            UploadHandler upload = new UploadHandlerRaw(payload);
            upload.contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);
            request.uploadHandler = upload;
            request.downloadHandler = new DownloadHandlerBuffer();
        }

        /// <summary>
        /// The multipart body of Unity's Post(url, sections), closed by the final boundary.
        /// </summary>
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
            byte[] dDash = Encoding.ASCII.GetBytes("--");
            List<byte> body = new List<byte>();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                string header = "Content-Disposition: form-data";
                if (!string.IsNullOrEmpty(section.sectionName))
                {
                    header += "; name=\"" + section.sectionName + "\"";
                }
                if (!string.IsNullOrEmpty(section.fileName))
                {
                    header += "; filename=\"" + section.fileName + "\"";
                }
                header += "\r\n";
                if (!string.IsNullOrEmpty(section.contentType))
                {
                    header += "Content-Type: " + section.contentType + "\r\n";
                }
                body.AddRange(crlf);
                body.AddRange(dDash);
                body.AddRange(boundary);
                body.AddRange(crlf);
                body.AddRange(Encoding.UTF8.GetBytes(header));
                body.AddRange(crlf);
                body.AddRange(section.sectionData);
            }
            body.AddRange(crlf);
            body.AddRange(dDash);
            body.AddRange(boundary);
            body.AddRange(dDash);
            body.AddRange(crlf);
            return body.ToArray();
        }

        /// <summary>
        /// 40 random letters and digits, as Unity's boundaries are.
        /// </summary>
        public static byte[] GenerateBoundary()
        {
            byte[] boundary = new byte[40];
            lock (sRandom)
            {
                for (int i = 0; i < boundary.Length; i++)
                {
                    int c = sRandom.Next(48, 110);
                    if (c > 57)
                    {
                        c += 7;
                    }
                    if (c > 90)
                    {
                        c += 6;
                    }
                    boundary[i] = (byte)c;
                }
            }
            return boundary;
        }
        #endregion

        #region Properties
        public string url
        {
            get { return mUrl; }
            set
            {
                CheckModifiable("its URL cannot be altered");
                mUrl = MakeInitialUrl(value);
            }
        }

        public Uri uri
        {
            get { return new Uri(mUrl); }
            set
            {
                CheckModifiable("its URL cannot be altered");
                if (!value.IsAbsoluteUri)
                {
                    throw new ArgumentException("URI must be absolute");
                }
                mUrl = MakeUriString(value);
            }
        }

        public string method
        {
            get { return mMethod; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                }
                CheckModifiable("its request method can no longer be altered");
                mMethod = value.ToUpperInvariant();
            }
        }

        public DownloadHandler downloadHandler
        {
            get { return mDownloadHandler; }
            set
            {
                CheckModifiable("cannot modify the download handler");
                mDownloadHandler = value;
            }
        }

        public UploadHandler uploadHandler
        {
            get { return mUploadHandler; }
            set
            {
                CheckModifiable("cannot modify the upload handler");
                mUploadHandler = value;
            }
        }

        /// <summary>Seconds before the request is aborted with "Request timeout"; 0 = none.</summary>
        public int timeout
        {
            get { return mTimeout; }
            set
            {
                CheckModifiable("cannot modify the timeout");
                mTimeout = Math.Max(value, 0);
            }
        }

        public bool isDone
        {
            get
            {
                Poll();
                return mFinal;
            }
        }

        public Result result
        {
            get
            {
                Poll();
                return mResult;
            }
        }

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.", false)]
        public bool isNetworkError { get { return result == Result.ConnectionError; } }

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.", false)]
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public string error
        {
            get
            {
                switch (result)
                {
                    case Result.InProgress:
                    case Result.Success:
                        return null;
                    case Result.ProtocolError:
                        return "HTTP/1.1 " + mResponseCode + " " + StatusText(mResponseCode);
                    default:
                        return mError;
                }
            }
        }
        #endregion

        #region Headers
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null");
            }
            CheckModifiable("its request headers cannot be altered");
            mRequestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            mRequestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }
        #endregion

        #region Sending
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (mSent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            mSent = true;
            mOperation = new UnityWebRequestAsyncOperation { webRequest = this };
            mAbort = new CancellationTokenSource();

            Transfer transfer = new Transfer
            {
                Url = mUrl,
                Method = mMethod,
                Body = mUploadHandler != null ? mUploadHandler.data : null,
                ContentType = mUploadHandler != null ? mUploadHandler.contentType : null,
                Headers = new List<KeyValuePair<string, string>>(mRequestHeaders),
                Handler = mDownloadHandler,
                Timeout = mTimeout,
                Abort = mAbort.Token,
            };
            mTask = Task.Run(() => transfer.Run());
            return mOperation;
        }

        public void Abort()
        {
            if (mSent && !mFinal && mAbort != null)
            {
                mAbort.Cancel();
            }
        }

        public void Dispose()
        {
            if (mSent && !mFinal)
            {
                Abort();
            }
            if (mDownloadHandler != null)
            {
                mDownloadHandler.Dispose();
            }
            if (mUploadHandler != null)
            {
                mUploadHandler.Dispose();
            }
        }

        /// <summary>
        /// Main thread: once the transfer has ended, its outcome becomes the request's state.
        /// </summary>
        private void Poll()
        {
            if (!mSent || mFinal || mTask == null || !mTask.IsCompleted)
            {
                return;
            }
            mFinal = true;
            Outcome outcome = mTask.Result;
            mResult = outcome.Result;
            mResponseCode = outcome.ResponseCode;
            mError = outcome.Error;
            if (mDownloadHandler != null)
            {
                mDownloadHandler.Publish();
            }
        }

        private void CheckModifiable(string what)
        {
            if (mSent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; " + what);
            }
        }
        #endregion

        #region URLs
        /// <summary>
        /// Unity's URL clean-up: "host.tld/path" gets a scheme, and a path relative to the site
        /// resolves against http://localhost/. A rooted local path (C:\... or /home/...) is read
        /// as a file, as Unity does on Windows where the code ran.
        /// </summary>
        private static string MakeInitialUrl(string target)
        {
            if (string.IsNullOrEmpty(target))
            {
                return "";
            }
            if (!target.Contains("://") && IsLocalPath(target))
            {
                return MakeUriString(new Uri(Path.GetFullPath(target)));
            }
            Uri local = new Uri("http://localhost/");
            if (sDomain.IsMatch(target))
            {
                return MakeUriString(new Uri(local.Scheme + "://" + target.Trim()));
            }
            if (target[0] != '.' && Uri.TryCreate(target, UriKind.Absolute, out Uri absolute))
            {
                return MakeUriString(absolute);
            }
            return MakeUriString(new Uri(local, target));
        }

        private static bool IsLocalPath(string target)
        {
            if (target.StartsWith("//"))
            {
                return false;
            }
            if (target.Length >= 3 && char.IsLetter(target[0]) && target[1] == ':' && (target[2] == '\\' || target[2] == '/'))
            {
                return true;
            }
            return target[0] == '/' || target[0] == '\\';
        }

        private static string MakeUriString(Uri uri)
        {
            if (uri.IsFile)
            {
                return "file://" + (uri.LocalPath.StartsWith("/") ? "" : "/") + uri.LocalPath.Replace('\\', '/');
            }
            if (uri.OriginalString.Contains("%"))
            {
                return uri.OriginalString;
            }
            return uri.AbsoluteUri;
        }
        #endregion

        #region Status texts
        private static string StatusText(long code)
        {
            switch (code)
            {
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 402: return "Payment Required";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 406: return "Not Acceptable";
                case 408: return "Request Timeout";
                case 409: return "Conflict";
                case 410: return "Gone";
                case 411: return "Length Required";
                case 413: return "Payload Too Large";
                case 414: return "URI Too Long";
                case 415: return "Unsupported Media Type";
                case 429: return "Too Many Requests";
                case 500: return "Internal Server Error";
                case 501: return "Not Implemented";
                case 502: return "Bad Gateway";
                case 503: return "Service Unavailable";
                case 504: return "Gateway Timeout";
                case 505: return "HTTP Version Not Supported";
                default: return "Unknown";
            }
        }
        #endregion

        #region Transfer (thread pool)
        private sealed class Outcome
        {
            public Result Result;
            public long ResponseCode;
            public string Error;
        }

        private sealed class HandlerFailure : Exception
        {
            public HandlerFailure(Exception inner) : base(inner.Message, inner)
            {
            }
        }

        private sealed class Transfer
        {
            public string Url;
            public string Method;
            public byte[] Body;
            public string ContentType;
            public List<KeyValuePair<string, string>> Headers;
            public DownloadHandler Handler;
            public int Timeout;
            public CancellationToken Abort;

            public async Task<Outcome> Run()
            {
                Outcome outcome = new Outcome();
                using (CancellationTokenSource limit = CancellationTokenSource.CreateLinkedTokenSource(Abort))
                {
                    if (Timeout > 0)
                    {
                        limit.CancelAfter(TimeSpan.FromSeconds(Timeout));
                    }
                    try
                    {
                        Uri target;
                        if (!Uri.TryCreate(Url, UriKind.Absolute, out target))
                        {
                            return Fail(outcome, "Malformed URL");
                        }
                        if (target.IsFile)
                        {
                            await ReadFile(target, outcome, limit.Token);
                        }
                        else if (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                        {
                            await Send(target, outcome, limit.Token);
                        }
                        else
                        {
                            return Fail(outcome, "Unsupported Protocol");
                        }
                    }
                    catch (HandlerFailure e)
                    {
                        outcome.Result = Result.DataProcessingError;
                        outcome.Error = "Data Processing Error, see Download Handler error";
                    }
                    catch (OperationCanceledException)
                    {
                        Fail(outcome, Abort.IsCancellationRequested ? "Request aborted" : "Request timeout");
                    }
                    catch (HttpRequestException e)
                    {
                        Fail(outcome, ConnectionErrorText(e));
                    }
                    catch (IOException)
                    {
                        Fail(outcome, outcome.ResponseCode > 0 ? "Failed to receive data" : "Cannot connect to destination host");
                    }
                    catch (SocketException)
                    {
                        Fail(outcome, "Cannot connect to destination host");
                    }
                    finally
                    {
                        if (Handler != null)
                        {
                            try
                            {
                                Handler.EndReceive();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return outcome;
            }

            private static Outcome Fail(Outcome outcome, string error)
            {
                outcome.Result = Result.ConnectionError;
                outcome.Error = error;
                return outcome;
            }

            private static string ConnectionErrorText(HttpRequestException e)
            {
                switch (e.HttpRequestError)
                {
                    case HttpRequestError.NameResolutionError:
                        return "Cannot resolve destination host";
                    case HttpRequestError.SecureConnectionError:
                        return "Unable to complete SSL connection";
                    case HttpRequestError.ConnectionError:
                        return "Cannot connect to destination host";
                    case HttpRequestError.ResponseEnded:
                        return "Failed to receive data";
                    case HttpRequestError.InvalidResponse:
                        return "Received no data in response";
                    default:
                        if (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
                        {
                            return "Cannot resolve destination host";
                        }
                        return "Unknown Error";
                }
            }

            private async Task ReadFile(Uri target, Outcome outcome, CancellationToken token)
            {
                string path = target.LocalPath;
                if (!File.Exists(path))
                {
                    Fail(outcome, "Cannot connect to destination host");
                    return;
                }
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    HandlerCall(() => Handler?.BeginReceive(null, stream.Length));
                    await Pump(stream, token);
                }
                outcome.Result = Result.Success;
            }

            private async Task Send(Uri target, Outcome outcome, CancellationToken token)
            {
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(Method), target))
                {
                    if (Body != null)
                    {
                        message.Content = new ByteArrayContent(Body);
                    }
                    bool contentTypeSet = false;
                    foreach (KeyValuePair<string, string> header in Headers)
                    {
                        if (IsContentHeader(header.Key))
                        {
                            if (message.Content != null)
                            {
                                message.Content.Headers.Remove(header.Key);
                                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                                contentTypeSet |= string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        else
                        {
                            message.Headers.Remove(header.Key);
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    if (message.Content != null && !contentTypeSet)
                    {
                        message.Content.Headers.TryAddWithoutValidation("Content-Type",
                            string.IsNullOrEmpty(ContentType) ? "application/octet-stream" : ContentType);
                    }

                    using (HttpResponseMessage response = await WebTransport.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        outcome.ResponseCode = (long)response.StatusCode;
                        long length = response.Content.Headers.ContentLength ?? -1;
                        string contentType = response.Content.Headers.ContentType != null
                            ? response.Content.Headers.ContentType.ToString()
                            : null;
                        HandlerCall(() => Handler?.BeginReceive(contentType, length));
                        using (Stream body = await response.Content.ReadAsStreamAsync(token))
                        {
                            await Pump(body, token);
                        }
                        outcome.Result = outcome.ResponseCode >= 400 ? Result.ProtocolError : Result.Success;
                    }
                }
            }

            private async Task Pump(Stream source, CancellationToken token)
            {
                byte[] buffer = new byte[81920];
                while (true)
                {
                    int read = await source.ReadAsync(buffer, 0, buffer.Length, token);
                    if (read <= 0)
                    {
                        break;
                    }
                    if (Handler != null)
                    {
                        HandlerCall(() => Handler.Receive(buffer, read));
                    }
                }
                HandlerCall(() => Handler?.EndReceive());
            }

            private static void HandlerCall(Action call)
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    throw new HandlerFailure(e);
                }
            }

            private static bool IsContentHeader(string name)
            {
                switch (name.ToLowerInvariant())
                {
                    case "content-type":
                    case "content-encoding":
                    case "content-language":
                    case "content-disposition":
                    case "content-md5":
                    case "content-range":
                    case "content-location":
                    case "content-length":
                    case "expires":
                    case "last-modified":
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// The one HttpClient every request (and the VideoPlayer's download of an http URL) goes
    /// through; it follows redirects and keeps cookies as Unity's does.
    /// </summary>
    internal static class WebTransport
    {
        internal static readonly HttpClient Client = CreateClient();

        private static HttpClient CreateClient()
        {
            SocketsHttpHandler handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = true,
                MaxAutomaticRedirections = 32,
                AutomaticDecompression = DecompressionMethods.All,
                UseCookies = true,
                CookieContainer = new CookieContainer(),
                ConnectTimeout = TimeSpan.FromSeconds(30),
            };
            HttpClient client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            // The User-Agent is fixed here, while Unity's player sends one that also names the
            // engine and libcurl versions.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "UnityPlayer (UnityWebRequest/1.0)");
            return client;
        }
    }
}

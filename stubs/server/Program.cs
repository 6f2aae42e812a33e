// Stand-in for the PHP server of the VR editor. The real server is a PHP gateway in front of
// MySQL plus a web folder of media files; this program plays the same parts on 127.0.0.1:
//   POST .../Index.php                 the SQL gateway (SqlGateway.cs), run on MariaDB
//   POST .../CheckAuthentification.php sign-in check (SqlGateway.cs)
//   POST .../uploadFile.php            multipart upload into <files root>/<userFolder>/ (FileStore.cs)
//   any path containing user_list_role the licence service: always answers "error"
//   GET  /<path>                       the file <files root>/<path> (FileStore.cs)
// Usage: Server <port> <files root> <MySQL connection string>

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VrEditor.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Server <port> <files root> <MySQL connection string>");
                return 2;
            }

            StubServer server = new StubServer(port, args[1], args[2]);
            server.Run();
            return 0;
        }
    }

    /// <summary>
    /// One answer to a request: status, content type and body.
    /// </summary>
    public class Reply
    {
        public int Status;
        public string ContentType;
        public byte[] Body;
        public string FilePath;

        public static Reply Text(int status, string text)
        {
            Reply reply = new Reply();
            reply.Status = status;
            reply.ContentType = "text/plain; charset=utf-8";
            reply.Body = Encoding.UTF8.GetBytes(text ?? "");
            return reply;
        }

        public static Reply File(string path, string contentType)
        {
            Reply reply = new Reply();
            reply.Status = 200;
            reply.ContentType = contentType;
            reply.FilePath = path;
            return reply;
        }
    }

    /// <summary>
    /// The HTTP listener: dispatches each request on its last path segment and logs one line.
    /// </summary>
    public class StubServer
    {
        #region Fields

        private readonly int mPort;
        private readonly SqlGateway mGateway;
        private readonly FileStore mFiles;
        private HttpListener mListener;

        #endregion

        #region Construction

        public StubServer(int port, string filesRoot, string connectionString)
        {
            mPort = port;
            mGateway = new SqlGateway(connectionString);
            mFiles = new FileStore(filesRoot);
        }

        #endregion

        #region Listening

        /// <summary>
        /// Listens until the process is stopped; each request is handled on the thread pool.
        /// </summary>
        public void Run()
        {
            mListener = new HttpListener();
            mListener.Prefixes.Add("http://127.0.0.1:" + mPort + "/");
            mListener.Prefixes.Add("http://localhost:" + mPort + "/");
            mListener.Start();
            Console.WriteLine("Server stand-in listening on http://127.0.0.1:" + mPort + "/, files in " + mFiles.Root);

            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (HttpListenerException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                Task.Run(() => Handle(context));
            }
        }

        #endregion

        #region Dispatch

        private void Handle(HttpListenerContext context)
        {
            Stopwatch watch = Stopwatch.StartNew();
            HttpListenerRequest request = context.Request;
            string method = request.HttpMethod.ToUpperInvariant();
            string path = GetPath(request.RawUrl);
            string detail = "";
            Reply reply;

            try
            {
                if (path.Contains("user_list_role"))
                {
                    detail = "licence";
                    reply = Reply.Text(200, "error");
                }
                else if (method == "POST")
                {
                    FormData form = FormData.Read(request);
                    string last = GetLastSegment(path);
                    if (last.Equals("Index.php", StringComparison.OrdinalIgnoreCase))
                    {
                        reply = mGateway.HandleIndex(form, out detail);
                    }
                    else if (last.Equals("CheckAuthentification.php", StringComparison.OrdinalIgnoreCase))
                    {
                        reply = mGateway.HandleAuthentification(form, out detail);
                    }
                    else if (last.Equals("uploadFile.php", StringComparison.OrdinalIgnoreCase))
                    {
                        reply = mFiles.HandleUpload(form, out detail);
                    }
                    else
                    {
                        reply = Reply.Text(404, "not found");
                    }
                }
                else if (method == "GET" || method == "HEAD")
                {
                    reply = mFiles.Serve(path);
                }
                else
                {
                    reply = Reply.Text(405, "method not allowed");
                }
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.Message);
                detail += " " + e.GetType().Name + ": " + e.Message;
            }

            long length = Write(context, reply, method == "HEAD");
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3} {4}b {5}ms {6}",
                DateTime.Now, method, request.RawUrl, reply.Status, length, watch.ElapsedMilliseconds, detail.Trim()));
        }

        /// <summary>
        /// Sends the reply and returns the body length.
        /// </summary>
        private static long Write(HttpListenerContext context, Reply reply, bool headOnly)
        {
            HttpListenerResponse response = context.Response;
            long length = 0;
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                if (reply.FilePath != null)
                {
                    using (FileStream stream = System.IO.File.OpenRead(reply.FilePath))
                    {
                        length = stream.Length;
                        response.ContentLength64 = length;
                        if (!headOnly)
                        {
                            stream.CopyTo(response.OutputStream);
                        }
                    }
                }
                else
                {
                    length = reply.Body.Length;
                    response.ContentLength64 = length;
                    if (!headOnly)
                    {
                        response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                    }
                }
                response.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("write failed: " + e.Message);
                try
                {
                    response.Abort();
                }
                catch (Exception)
                {
                }
            }
            return length;
        }

        #endregion

        #region Paths

        /// <summary>
        /// The raw path without its query, still escaped.
        /// </summary>
        private static string GetPath(string rawUrl)
        {
            string path = rawUrl ?? "/";
            int query = path.IndexOfAny(new char[] { '?', '#' });
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            return path;
        }

        private static string GetLastSegment(string path)
        {
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
            {
                return "";
            }
            return Uri.UnescapeDataString(segments[segments.Length - 1]);
        }

        #endregion
    }
}

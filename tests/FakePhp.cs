/*
 * Serves HTTP on a free loopback port from a background thread, handling one request at a time.
 * Each request's url-encoded body is decoded into a new Form, and the reply carries the current
 * Status and Body. Tests set those two fields before a call and read Form after its callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// A test's own PHP endpoint: records the form of the last request and answers what the test set.
/// </summary>
public sealed class FakePhp : IDisposable
{
    private readonly HttpListener mListener = new HttpListener();
    private readonly Thread mThread;

    public string Url { get; }
    public int Status = 200;
    public string Body = "";
    public Dictionary<string, string> Form = new Dictionary<string, string>();

    public FakePhp()
    {
        // Binding port 0 lets the system pick a free port, which is read and then released for the
        // listener to take.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        mListener.Prefixes.Add(Url);
        mListener.Start();
        mThread = new Thread(Serve) { IsBackground = true };
        mThread.Start();
    }

    private void Serve()
    {
        while (mListener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Blocks until the next request arrives; Stop in Dispose makes it throw, which
                // ends the loop and the thread.
                context = mListener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, string> form = new Dictionary<string, string>();
            var parsed = HttpUtility.ParseQueryString(body);
            foreach (string key in parsed.AllKeys)
            {
                form[key] = parsed[key];
            }
            // Replaced as a whole, so Form only ever shows the last request's fields.
            Form = form;
            byte[] answer = Encoding.UTF8.GetBytes(Body);
            context.Response.StatusCode = Status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        mListener.Stop();
    }
}

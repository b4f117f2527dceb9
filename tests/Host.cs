// Starts the real host for the tests through start.sh (Director stand-in, fastcgi-mono-server4
// and nginx) on a copy of tests/site, beside a local HTTP back end and a TLS back end with a
// self-signed certificate, and stops them all afterwards.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Every test class in the host collection shares one Host, built before the first of them runs and
/// disposed after the last.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<Host> { }

public sealed class Host : IDisposable
{
    /// <summary>
    /// Root is the checkout holding start.sh, Temp a fresh directory for this run, Pipe a name made
    /// unique by the process id, and Url the address start.sh serves on.
    /// </summary>
    public readonly string Root, Temp, Pipe, Url;
    readonly Process m_server, m_tls;
    readonly HttpListener m_backend = new HttpListener();

    public Host()
    {
        Root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test binaries until start.sh is found; trimming the trailing slash
        // makes GetDirectoryName return the parent rather than the same directory.
        while (!File.Exists(Path.Combine(Root, "start.sh")))
            Root = Path.GetDirectoryName(Root.TrimEnd('/'));
        Temp = Path.Combine(Path.GetTempPath(), "elvoza-" + Guid.NewGuid().ToString("N"));
        string site = Path.Combine(Temp, "site");
        Directory.CreateDirectory(site);
        Pipe = "elvoza-test-" + Process.GetCurrentProcess().Id;
        int backend = FreePort(), tls = FreePort(), port = FreePort(), fcgi = FreePort();
        // The placeholders in each site file are replaced with this run's ports and pipe name.
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "tests", "site")))
            File.WriteAllText(Path.Combine(site, Path.GetFileName(file)), File.ReadAllText(file)
                .Replace("BACKEND_PORT", backend.ToString()).Replace("TLS_PORT", tls.ToString()).Replace("PIPE_NAME", Pipe));

        m_backend.Prefixes.Add("http://127.0.0.1:" + backend + "/");
        m_backend.Start();
        new Thread(ServeBackend) { IsBackground = true }.Start();
        // WaitForExit ensures key.pem and cert.pem exist in Temp, the working directory Run sets,
        // before s_server loads them; the certificate is valid for one day.
        Run("bash", "-c 'openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout key.pem -out cert.pem 2>/dev/null'").WaitForExit();
        m_tls = Run("openssl", "s_server -quiet -www -accept " + tls + " -cert cert.pem -key key.pem");

        m_server = Run("bash", String.Format("\"{0}/start.sh\" {1} \"{2}\" {3}", Root, port, site, fcgi));
        string line;
        // Blocks until start.sh reports that it is serving; a null line means its output ended
        // first.
        while (null != (line = m_server.StandardOutput.ReadLine()) && !line.StartsWith("ELVOZA serving")) { }
        if (null == line)
            throw new Exception("start.sh stopped before serving");
        Url = "http://127.0.0.1:" + port;
    }

    public Process Run(string file, string arguments)
    {
        // Standard output is redirected so callers can read it, and TMPDIR points into Temp, which
        // Dispose deletes.
        ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Temp };
        info.EnvironmentVariables["TMPDIR"] = Temp;
        return Process.Start(info);
    }

    public void StartDirector()
    {
        // Waits for the first line the Director prints, so it has started before the method
        // returns.
        Run("mono", String.Format("\"{0}/stubs/Director/bin/Debug/net48/Director.exe\" {1}", Root, Pipe)).StandardOutput.ReadLine();
    }

    public void StopDirector()
    {
        // waits until the Director is gone, so no request reaches it on its way out
        Run("bash", String.Format("-c 'pkill -f \"Director.exe {0}\"; while pgrep -f \"Director.exe {0}\"; do sleep 0.1; done'", Pipe)).WaitForExit();
    }

    static int FreePort()
    {
        // Binding to port 0 lets the system choose a free loopback port, which is read back and
        // released for a child process to use.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // The back end answers with the request's headers, a "--" line and the request's body;
    // /missing answers 404 and /slow waits past the proxy timeout.
    void ServeBackend()
    {
        while (m_backend.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Dispose closes the listener, which ends this thread.
            try { context = m_backend.GetContext(); } catch (Exception) { return; }
            // Each request is answered on a pool thread, so a /slow request does not hold up the
            // others.
            ThreadPool.QueueUserWorkItem(delegate
            {
                if ("/slow" == context.Request.Url.AbsolutePath)
                    Thread.Sleep(4000);
                MemoryStream output = new MemoryStream();
                byte[] head = Encoding.UTF8.GetBytes(context.Request.HttpMethod + "\n" + context.Request.Headers + "--\n");
                output.Write(head, 0, head.Length);
                context.Request.InputStream.CopyTo(output);
                context.Response.StatusCode = ("/missing" == context.Request.Url.AbsolutePath) ? 404 : 200;
                context.Response.AddHeader("X-Backend", "yes");
                try
                {
                    context.Response.OutputStream.Write(output.ToArray(), 0, (int)output.Length);
                    context.Response.Close();
                }
                catch (IOException) { } // the proxy gave up on /slow
            });
        }
    }

    public Reply Send(string path, string method = "GET", byte[] body = null, string contentType = null, params string[] headers)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
        request.Method = method;
        request.AllowAutoRedirect = false;
        // With KeepAlive off, each Send uses its own connection.
        request.KeepAlive = false;
        request.Timeout = 60000;
        foreach (string header in headers)
            if ("Transfer-Encoding: chunked" == header)
                request.SendChunked = true;
            else
                request.Headers.Add(header);
        if (null != body)
        {
            request.ContentType = contentType;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
        }
        HttpWebResponse response;
        // Error statuses throw WebException; when it carries a response, that response is read as
        // usual so tests can check codes such as 404 or 500.
        try { response = (HttpWebResponse)request.GetResponse(); }
        catch (WebException e) when (null != e.Response) { response = (HttpWebResponse)e.Response; }
        using (response)
        {
            MemoryStream data = new MemoryStream();
            response.GetResponseStream().CopyTo(data);
            return new Reply { Status = (int)response.StatusCode, Headers = response.Headers, Body = data.ToArray() };
        }
    }

    public void Dispose()
    {
        // start.sh gets SIGTERM and up to 20 seconds to exit before the Director, the TLS server
        // and the back end are stopped and Temp is removed.
        Run("kill", "-TERM " + m_server.Id).WaitForExit();
        m_server.WaitForExit(20000);
        StopDirector();
        m_tls.Kill();
        m_backend.Close();
        Directory.Delete(Temp, true);
    }
}

public class Reply
{
    public int Status;
    public WebHeaderCollection Headers;
    public byte[] Body;
    /// <summary>
    /// Decodes the whole body as UTF-8 on each access.
    /// </summary>
    public string Text { get { return Encoding.UTF8.GetString(Body); } }
}

/*
 * Runs an HttpListener on a loopback port found by briefly binding a TcpListener to port 0, and
 * serves requests on a background loop by mapping each URL path onto Folder. Requests are handled
 * one at a time; Dispose closes the listener, so the pending GetContextAsync throws and the loop
 * returns.
 */
using System.Net;
using System.Net.Sockets;

namespace Libraries.Tests;

/// <summary>Serves the files of a folder on 127.0.0.1 with Content-Length and Last-Modified; 404 for others.</summary>
public sealed class WebFolderServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Folder { get; }
    public string Url { get; }

    public WebFolderServer(string folder)
    {
        Folder = folder;
        Url = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            // The leading slash is trimmed because Path.Combine would drop Folder for a rooted
            // path; "/a.txt" becomes Folder plus "a.txt".
            var file = Path.Combine(Folder, ctx.Request.Url!.AbsolutePath.TrimStart('/'));
            if (File.Exists(file))
            {
                var bytes = File.ReadAllBytes(file);
                ctx.Response.ContentLength64 = bytes.Length;
                // The "R" format gives the RFC 1123 date form HTTP expects.
                ctx.Response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
                ctx.Response.OutputStream.Write(bytes);
            }
            else ctx.Response.StatusCode = 404;
            // Closing sends the response, for the 404 case as well.
            ctx.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

// Stand-in for the web servers the add-ins download from (the catalog web service and the
// municipal data folder): serves the files of one folder over http on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WebStub
{
    /// <summary>
    /// GET /a/b answers with the file folder/a/b; when a/b is a folder, with its file "index".
    /// Anything else is 404.
    /// </summary>
    public class DataServer : IDisposable
    {
        public const string IndexFile = "index";

        private HttpListener _listener;
        private string _root;

        /// <summary>Starts serving <paramref name="folder"/>; returns the base URL, e.g. http://127.0.0.1:5123/.</summary>
        public string Start(string folder)
        {
            _root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Serve);
            return url;
        }

        public void Dispose() => Stop();

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private async Task Serve()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Answer(ctx);
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            using (var resp = ctx.Response)
            {
                string path = FilePath(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath));
                if (ctx.Request.HttpMethod != "GET" || path == null)
                {
                    resp.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(path);
                resp.ContentLength64 = data.Length;
                resp.OutputStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>The file a URL path names inside the served folder, or null.</summary>
        private string FilePath(string urlPath)
        {
            string path = Path.GetFullPath(Path.Combine(_root, urlPath.TrimStart('/')));
            if (!path.StartsWith(_root, StringComparison.Ordinal)) return null;
            if (Directory.Exists(path)) path = Path.Combine(path, IndexFile);
            return File.Exists(path) ? path : null;
        }
    }
}

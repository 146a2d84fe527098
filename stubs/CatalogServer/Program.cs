// Stands in for the catalog manager's web service (WebServiceSrv): serves the files of a folder on
// 127.0.0.1, the URL path /a/b being the file "a.b" (so /catalog is the encrypted catalog and
// /catalog/info its metadata, a catalog json of which only CatalogInfo is read).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace CatalogServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public Server(string folder, int port)
        {
            _folder = folder;
            Uri = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Uri { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string file = Path.Combine(_folder, context.Request.Url.AbsolutePath.Trim('/').Replace('/', '.'));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: CatalogServer <folder> <port>");
                return;
            }
            using var server = new Server(args[0], int.Parse(args[1]));
            Console.WriteLine($"Serving {args[0]} at {server.Uri}; Enter stops.");
            Console.ReadLine();
        }
    }
}

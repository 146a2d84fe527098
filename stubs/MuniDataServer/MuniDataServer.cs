// Stand-in for the server the area add-in downloads its municipal data from (metadata.aarea, the
// rule files of each municipality, the DXF blocks the export inserts): serves the files of a folder
// over HTTP on 127.0.0.1. Run: MuniDataServer [folder] [port]; the add-in finds it through the
// AUTOAREA_DATA_URL environment variable (e.g. http://127.0.0.1:8765/).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MuniDataServer
{
    public sealed class MuniDataServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _folder;

        /// <summary>The data files shipped beside this program.</summary>
        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>Folder URL the file names are appended to, ending with '/'.</summary>
        public string Url { get; }

        /// <summary>Starts serving <paramref name="folder"/>; port 0 takes a free one.</summary>
        public MuniDataServer(string folder, int port = 0)
        {
            _folder = Path.GetFullPath(folder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var path = Path.GetFullPath(Path.Combine(_folder, Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/'))));
                using var response = context.Response;
                if (path.StartsWith(_folder + Path.DirectorySeparatorChar) && File.Exists(path))
                {
                    var bytes = await File.ReadAllBytesAsync(path);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        public void Dispose() => _listener.Close();

        public static int Main(string[] args)
        {
            using var server = new MuniDataServer(args.Length > 0 ? args[0] : DataFolder, args.Length > 1 ? int.Parse(args[1]) : 8765);
            Console.WriteLine($"Serving {(args.Length > 0 ? args[0] : DataFolder)} at {server.Url}; press Enter to stop.");
            Console.ReadLine();
            return 0;
        }
    }
}

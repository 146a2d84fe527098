// Stand-in for the web servers the add-ins download from: serves a folder on 127.0.0.1 until Enter.
using System;

namespace WebStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DataServer <folder>");
                return 2;
            }
            var server = new DataServer();
            Console.WriteLine(server.Start(args[0]));
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}

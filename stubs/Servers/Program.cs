// The server stand-ins run by themselves: "--ads <campaigns file> [--port N]" serves the ad service.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string ads = null;
            var port = 0;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--ads") ads = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            if (ads == null)
            {
                Console.Error.WriteLine("usage: --ads <campaigns file> [--port N]");
                Environment.Exit(2);
            }
            var server = new AdServer();
            server.Load(ads);
            server.Start(port);
            Console.WriteLine("ad service: " + server.BaseUrl + "/campaigns");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

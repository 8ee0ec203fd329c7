// The server stand-ins run by themselves: "--disk <folder> --token <token>" serves the disk,
// "--ads <campaigns file>" the ad service; "--port N" (disk) and "--ads-port N" pick their ports.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            string value;
            if (!options.ContainsKey("--disk") && !options.ContainsKey("--ads"))
            {
                Console.Error.WriteLine("usage: [--disk <folder> --token <token> [--port N]] [--ads <campaigns file> [--ads-port N]]");
                Environment.Exit(2);
            }
            if (options.TryGetValue("--disk", out value))
            {
                var disk = new DiskServer(value, options.ContainsKey("--token") ? options["--token"] : "token");
                disk.Start(options.ContainsKey("--port") ? int.Parse(options["--port"]) : 0);
                Console.WriteLine("disk: " + disk.BaseUrl);
            }
            if (options.TryGetValue("--ads", out value))
            {
                var ads = new AdServer();
                ads.Load(value);
                ads.Start(options.ContainsKey("--ads-port") ? int.Parse(options["--ads-port"]) : 0);
                Console.WriteLine("ad service: " + ads.BaseUrl + "/campaigns");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// The start, standing in for the phone: it does the phone's part and no more. With a data folder, the
// disk server's address and a token, it writes what the app's UI would have saved (the signed-in user,
// autoupload switched on), registers the app's background tasks as the app does (BGAgent.RegisterAll),
// then runs each registered task once by its entry point, waits for it and prints how it ended.
// Without --token the user is signed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using WebDav;
using Yandex.Disk.WP.Utils;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (!options.ContainsKey("--data") || !options.ContainsKey("--server"))
            {
                Console.Error.WriteLine("usage: --data <phone data folder> --server <disk server URL> [--token <token>] [--timeout <seconds>]");
                return 2;
            }
            Environment.SetEnvironmentVariable("PHONE_DATA", Path.GetFullPath(options["--data"]));
            var timeout = TimeSpan.FromSeconds(options.ContainsKey("--timeout") ? int.Parse(options["--timeout"]) : 120);

            var settings = ApplicationData.Current.LocalSettings.Values;
            settings["Server"] = options["--server"];
            // What the app writes at launch and at sign-in.
            settings["AppVersion"] = SysHelpers.Version;
            settings["DeviceId"] = SysHelpers.GetDeviceId();
            if (options.ContainsKey("--token"))
            {
                settings["atoken"] = options["--token"];
                settings["username"] = "user";
            }
            else
                settings.Remove("atoken");
            // The user's choice on the settings page: autoupload on, over Wi-Fi.
            AutoUploader.SaveSettings(true, false);
            BGAgent.RegisterAll();

            Console.WriteLine("camera roll: " + KnownFolders.CameraRoll.Path);
            foreach (var task in BackgroundTaskRegistration.AllTasks.Values.Cast<BackgroundTaskRegistration>())
            {
                var done = BackgroundTaskHost.RunAsync(task, timeout).GetAwaiter().GetResult();
                Console.WriteLine(task.Name + " (" + task.TaskEntryPoint + "): " + (done ? "completed" : "did not complete in time, cancelled"));
            }
            return 0;
        }
    }
}

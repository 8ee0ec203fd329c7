// Stand-in for the Flurry analytics SDK for Windows Phone (not served): the session and its events are
// written as lines to "flurry.log" in the phone's data folder; nothing is sent.
using System;
using System.IO;

namespace FlurryWP8SDK
{
    public static class Api
    {
        static void Log(string line)
        {
            var log = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "..", "flurry.log");
            lock (typeof(Api))
                File.AppendAllText(log, DateTime.UtcNow.ToString("o") + " " + line + Environment.NewLine);
        }

        public static void StartSession(string apiKey)
        {
            Log("session " + apiKey);
        }

        public static void EndSession()
        {
            Log("end");
        }

        public static void SetVersion(string version)
        {
            Log("version " + version);
        }

        public static void LogEvent(string eventName)
        {
            Log("event " + eventName);
        }
    }
}

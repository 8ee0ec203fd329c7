// Stand-in for the phone's launchers (Microsoft.Phone.Tasks) that share a text: the composer the phone
// would open is written as a line to "shares.log" in the phone's data folder.
using System;
using System.IO;

namespace Microsoft.Phone.Tasks
{
    static class Composer
    {
        internal static void Open(string kind, string text)
        {
            var log = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "..", "shares.log");
            lock (typeof(Composer))
                File.AppendAllText(log, kind + ": " + text + Environment.NewLine);
        }
    }

    public sealed class SmsComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            Composer.Open("sms", Body);
        }
    }

    public sealed class EmailComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            Composer.Open("email", Body);
        }
    }

    public sealed class ShareLinkTask
    {
        public Uri LinkUri { get; set; }

        public void Show()
        {
            Composer.Open("link", LinkUri.ToString());
        }
    }
}

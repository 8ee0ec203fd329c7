// Stand-in for WinRT Windows.Networking.PushNotifications: the app's push channel. The phone (the host
// or a test) delivers a raw notification to the open channel with Deliver.
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Networking.PushNotifications
{
    public sealed class RawNotification
    {
        internal RawNotification(string content)
        {
            Content = content;
        }

        public string Content { get; private set; }
    }

    public sealed class PushNotificationReceivedEventArgs
    {
        internal PushNotificationReceivedEventArgs(RawNotification raw)
        {
            RawNotification = raw;
        }

        public RawNotification RawNotification { get; private set; }
    }

    public sealed class PushNotificationChannel
    {
        internal PushNotificationChannel()
        {
            Uri = "https://push.phone.invalid/channel/" + Guid.NewGuid().ToString("N");
        }

        /// <summary>The channel the app opened last, while it is open.</summary>
        public static PushNotificationChannel Current { get; private set; }

        public string Uri { get; private set; }

        public event TypedEventHandler<PushNotificationChannel, PushNotificationReceivedEventArgs> PushNotificationReceived;

        internal static PushNotificationChannel Open()
        {
            return Current = new PushNotificationChannel();
        }

        public void Close()
        {
            if (Current == this) Current = null;
        }

        /// <summary>Delivers a raw notification to the app, as the push service does.</summary>
        public void Deliver(string content)
        {
            var handler = PushNotificationReceived;
            if (handler != null) handler(this, new PushNotificationReceivedEventArgs(new RawNotification(content)));
        }
    }

    public static class PushNotificationChannelManager
    {
        public static IAsyncOperation<PushNotificationChannel> CreatePushNotificationChannelForApplicationAsync()
        {
            return Op.Run(PushNotificationChannel.Open);
        }
    }
}

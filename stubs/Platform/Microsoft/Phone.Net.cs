// Stand-in for Microsoft.Phone.Net.NetworkInformation and Windows.Networking.Connectivity: the phone's
// network. It starts on Wi-Fi; the phone (the host or a test) changes it with
// DeviceNetworkInformation.Connect and Disconnect, which raise NetworkAvailabilityChanged.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }

    public enum NetworkInterfaceSubType
    {
        Unknown,
        Cellular_GPRS,
        Cellular_3G,
        WiFi,
        Desktop_PassThru
    }

    public enum NetworkNotificationType
    {
        InterfaceConnected,
        InterfaceDisconnected,
        CharacteristicUpdate
    }

    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(NetworkInterfaceSubType subtype)
        {
            InterfaceSubtype = subtype;
        }

        public NetworkInterfaceSubType InterfaceSubtype { get; private set; }
    }

    public class NetworkNotificationEventArgs : EventArgs
    {
        internal NetworkNotificationEventArgs(NetworkNotificationType type, NetworkInterfaceSubType subtype)
        {
            NotificationType = type;
            NetworkInterface = new NetworkInterfaceInfo(subtype);
        }

        public NetworkNotificationType NotificationType { get; private set; }
        public NetworkInterfaceInfo NetworkInterface { get; private set; }
    }

    public static class DeviceNetworkInformation
    {
        internal static NetworkInterfaceSubType? Connected = NetworkInterfaceSubType.WiFi;
        internal static event Action Changed;

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        /// <summary>The phone joins a network: WiFi, or a cellular one.</summary>
        public static void Connect(NetworkInterfaceSubType subtype)
        {
            Connected = subtype;
            Raise(NetworkNotificationType.InterfaceConnected, subtype);
        }

        public static void Disconnect()
        {
            var was = Connected ?? NetworkInterfaceSubType.Unknown;
            Connected = null;
            Raise(NetworkNotificationType.InterfaceDisconnected, was);
        }

        static void Raise(NetworkNotificationType type, NetworkInterfaceSubType subtype)
        {
            var changed = Changed;
            if (changed != null) changed();
            var handler = NetworkAvailabilityChanged;
            if (handler != null) handler(null, new NetworkNotificationEventArgs(type, subtype));
        }
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var connected = DeviceNetworkInformation.Connected;
                if (!connected.HasValue) return NetworkInterfaceType.None;
                // Every subtype other than WiFi reads as MobileBroadbandGsm here.
                // MobileBroadbandCdma therefore never comes back, unlike on the phone, which gives
                // it on a CDMA network, and Ethernet is never reported either.
                return connected.Value == NetworkInterfaceSubType.WiFi ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.MobileBroadbandGsm;
            }
        }
    }
}

namespace Windows.Networking.Connectivity
{
    using Microsoft.Phone.Net.NetworkInformation;

    public sealed class ConnectionProfile
    {
        internal ConnectionProfile(bool isWlan)
        {
            IsWlanConnectionProfile = isWlan;
        }

        public bool IsWlanConnectionProfile { get; private set; }
    }

    public static class NetworkInformation
    {
        /// <summary>Null while the phone has no network.</summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var connected = DeviceNetworkInformation.Connected;
            return connected.HasValue ? new ConnectionProfile(connected.Value == NetworkInterfaceSubType.WiFi) : null;
        }
    }
}

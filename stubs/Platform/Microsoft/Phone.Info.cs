// Stand-in for Microsoft.Phone.Info: the device's properties. This machine is the device: its id is
// made once and kept in the app's data folder; maker, model and screen are those of a plain phone.
using System;
using System.IO;
using Windows.Storage;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceManufacturer": return "Linux";
                case "DeviceName": return Environment.MachineName;
                case "PhysicalScreenResolution": return new System.Windows.Size(768, 1280);
                case "DeviceUniqueId":
                    var file = Path.Combine(ApplicationData.Current.LocalFolder.Path, "..", "device.id");
                    if (!File.Exists(file))
                    {
                        var id = new byte[20];
                        new Random().NextBytes(id);
                        File.WriteAllBytes(file, id);
                    }
                    return File.ReadAllBytes(file);
            }
            throw new ArgumentOutOfRangeException("propertyName");
        }
    }
}

namespace Microsoft.Phone.Info
{
    public enum PowerSource
    {
        Battery,
        External
    }

    /// <summary>This machine is plugged in.</summary>
    public static class DeviceStatus
    {
        public static PowerSource PowerSource { get { return PowerSource.External; } }
    }
}

namespace Windows.Phone.Devices.Power
{
    /// <summary>This machine runs on external power: its battery is full.</summary>
    public sealed class Battery
    {
        public static Battery GetDefault()
        {
            return new Battery();
        }

        public int RemainingChargePercent { get { return 100; } }
    }
}

namespace Windows.Phone.System.Power
{
    public enum PowerSavingMode
    {
        Off,
        On
    }

    public static class PowerManager
    {
        public static PowerSavingMode PowerSavingMode { get { return PowerSavingMode.Off; } }
    }
}

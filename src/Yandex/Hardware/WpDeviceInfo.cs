using System;
using System.Windows;
using Microsoft.Phone.Info;

namespace Yandex.Hardware
{
    /// <summary>
    /// The phone's own values, read from the device properties.
    /// </summary>
    public class WpDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// The logical screen width of the phone; the scale factor is the physical width against it.
        /// </summary>
        private const int LogicalScreenWidth = 480;

        public string GetDeviceManufacturer()
        {
            return (string)DeviceExtendedProperties.GetValue("DeviceManufacturer");
        }

        public string GetDeviceName()
        {
            return (string)DeviceExtendedProperties.GetValue("DeviceName");
        }

        public string OSVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public int ScreenPixelWidth
        {
            get { return (int)((Size)DeviceExtendedProperties.GetValue("PhysicalScreenResolution")).Width; }
        }

        public int ScreenPixelHeight
        {
            get { return (int)((Size)DeviceExtendedProperties.GetValue("PhysicalScreenResolution")).Height; }
        }

        public int ScaleFactor
        {
            get { return ScreenPixelWidth * 100 / LogicalScreenWidth; }
        }
    }
}

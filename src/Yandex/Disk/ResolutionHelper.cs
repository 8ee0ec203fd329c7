using Microsoft.Phone.Info;

namespace Yandex.Disk
{
    /// <summary>
    /// The screen the app lays out for, from the width of the phone's screen: 480 is WVGA, 768 is
    /// WXGA, and the wider or 720 screens take the HD720p layout.
    /// </summary>
    public static class ResolutionHelper
    {
        public static Resolutions CurrentResolution
        {
            get
            {
                var size = (System.Windows.Size)DeviceExtendedProperties.GetValue("PhysicalScreenResolution");
                switch ((int)size.Width)
                {
                    case 480:
                        return Resolutions.WVGA;
                    case 768:
                        return Resolutions.WXGA;
                    default:
                        return Resolutions.HD720p;
                }
            }
        }
    }
}

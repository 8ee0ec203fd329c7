/*
 * Reports whether the phone's power saving mode is switched on.
 */
using System.Windows;
using Windows.Phone.System.Power;

namespace Yandex.Disk.Utils
{
    public static class Battery
    {
        public static bool IsPowerSavingMode
        {
            get { return PowerManager.PowerSavingMode == PowerSavingMode.On; }
        }
    }
}

/*
 * Supplies constant values with no state: every read gives the same display name and an offline
 * progress of 30, and neither has a setter.
 */
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.SampleData;

namespace Yandex.Disk.WP.SampleData
{
    public class OfflineItemSampleData 
	{
        public string DisplayName
        {
            get
            {
                return "SomeFileName";
            }
        }
        public double OfflineProgress
        {
            get
            {
                return 30;
            }
        }
        
    }
}

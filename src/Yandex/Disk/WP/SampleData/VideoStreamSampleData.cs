/*
 * Design-time state for a video view: neither playing nor failed.
 */
using System.Resources;
using System.Windows;

namespace Yandex.Disk.WP.SampleData
{
    public class VideoStreamSampleData
    {
        public bool IsPlaying { get { return false; } }
        public bool IsFailed { get { return false; } }
    }

}

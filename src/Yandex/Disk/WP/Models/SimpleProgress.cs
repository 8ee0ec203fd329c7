/*
 * Holds a progress value against a total size.
 */
namespace Yandex.Disk.WP.Models
{
    using Yandex.Disk.WP.Portable.Elements;

    public class SimpleProgress : Notify
    {
        public SimpleProgress(double size, double value)
        {
            Value = value;
            Size = size;
        }

        public double Value { get; set; }
        public double Size { get; set; }

        /// <summary>
        /// Only Value raises a change notification; setting Value or Size directly raises none.
        /// </summary>
        public void Report(double value)
        {
            Value = value;
            NotifyPropertyChanged("Value");
        }
    }
}

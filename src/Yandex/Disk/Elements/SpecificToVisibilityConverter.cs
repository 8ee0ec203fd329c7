/*
 * Binding converter that shows an element for a true bool and collapses it for false, null or
 * non-bool values, and always collapses it while the current folder is offline; converting back
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Yandex.Disk.Elements
{
    public sealed class SpecificToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            if (NetCollection.Folder != null && NetCollection.Folder.IsOffline) return Visibility.Collapsed;
            return (value is bool) && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

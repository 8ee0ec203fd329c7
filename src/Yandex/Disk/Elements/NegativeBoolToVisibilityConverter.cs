/*
 * Maps false to Visible and everything else, including true, null or a non-bool value, to
 * Collapsed. ConvertBack throws, so the converter works only in one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Yandex.Disk.Elements
{
    public class NegativeBoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool && !(bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

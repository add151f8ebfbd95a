using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OMSettings
{
    /// <summary>
    /// Shows a setup screen only for its own output type: the value is the selected output's type
    /// letter, the parameter the letter(s) the screen serves. No selection, or another type, gives
    /// Collapsed.
    /// </summary>
    public sealed class OutputTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = value as string;
            var types = parameter as string;
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(types))
                return Visibility.Collapsed;
            return types.Contains(type) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Data;

namespace Evvidor.Editors
{
    /// <summary>
    /// Turns a bool, or a string checked for being non-empty, into Visible or Hidden.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value is string) value = !string.IsNullOrEmpty((string)value);
            // Hidden keeps the layout space, unlike Collapsed; null counts as an empty string, and
            // any other value that is not a bool or a string throws on this cast.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

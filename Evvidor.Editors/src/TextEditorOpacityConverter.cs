using System;
using System.Windows.Data;

namespace Evvidor.Editors
{
    /// <summary>
    /// Dims to 0.3 opacity when both bound values are the same reference or the same boxed value;
    /// otherwise fully opaque.
    /// </summary>
    public class TextEditorOpacityConverter :
            IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equals compares values, so two separately boxed equal ints or two equal strings
            // count as the same.
            if (Equals(values[0], values[1]))
                return 0.3d;

            return 1d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

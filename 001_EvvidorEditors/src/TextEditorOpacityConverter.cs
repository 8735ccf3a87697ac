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
            // == on object compares references, so equal boxed values such as two separately boxed
            // ints count as different.
            if (values[0] == values[1])
                return 0.3d;

            return 1d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Converts between expression objects and their text for WPF bindings: Convert renders an
 * expression with ToString, and ConvertBack parses the edited text with the QExp parser.
 * ProvideValue returns a new instance, so the converter can be used directly as a markup extension
 * in XAML.
 */
namespace ObraRen.Editors
{
    using System;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Evvidor.Onion.Validation;
    using QExp;
    using QExp.Parser;

    public class ExpressionConverter : MarkupExtension, IValueConverter
    {
        public ExpressionConverter() { }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value that is not an expression throws an invalid cast here; null becomes
            // an empty string.
            if (value != null)
                return ((Expression)value).ToString();

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                var parser = new QExpParser();

                try
                {
                    var expression = parser.Parse(value.ToString(), string.Empty, new SimpleErrorReporter()).Model;

                    // When parsing yields no model, the raw text is wrapped as a term expression
                    // with that text as its identifier.
                    if (expression != null)
                        return expression;
                    else
                        return new TermExpression { Identifier = value.ToString() };
                }
                catch { }
            }

            // Reached for null input or when parsing throws.
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new ExpressionConverter();
        }
    }
}

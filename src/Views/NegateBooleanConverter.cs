/*
 * A WPF binding converter that inverts a boolean in both directions, so a bound flag can drive a
 * property that needs the opposite value.
 */
namespace EmbeddedUI.Views
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;

    [ExcludeFromCodeCoverage]
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is bool valueAsBool)
            {
                return !valueAsBool;
            }

            // A value that is not a boolean, including null, fails the conversion with an
            // exception instead of passing through.
            throw new InvalidOperationException(
                "The target must be a boolean");
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Negation undoes itself, so true becomes false and converts back to true.
            return Convert(value, targetType, parameter, culture);
        }
    }
}

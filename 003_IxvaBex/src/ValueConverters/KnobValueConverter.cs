using System;
using System.Linq;
using System.Windows.Data;
using IxvaBex.Utilities;

namespace IxvaBex.ValueConverters
{
    /// <summary>
    /// One-way converter for showing knob positions; values cannot be edited back through it.
    /// </summary>
    public class KnobValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts the given value (expected to be from 0 - 127) to the range 0 - 10 as text
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so the value must be a boxed int. A null or any other type
            // throws instead of being clamped.
            int nVal = (int) value;

            // Clamps the value to 0..127 before scaling, e.g. 200 is shown as if it were 127.
            if (nVal > 127)
                nVal = 127;
            else if (nVal < 0)
                nVal = 0;

            return TaldatecConverters.Value_0to10(nVal, 127, 1).ToString();
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}

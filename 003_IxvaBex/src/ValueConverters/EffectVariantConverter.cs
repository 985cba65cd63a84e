/*
 * Turns a bound integer into the GetDescription text of the matching Patch.EffectVariants value,
 * for one-way display only, since converting back always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using FenvaVo.Utilities;
using IxvaBex.Utilities;
using FenvaVo;

namespace IxvaBex.ValueConverters
{
    public class EffectVariantConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unbox needs a boxed int; a null value or any other boxed type throws here before
            // clamping.
            int intValue = (int)value;
            // Out-of-range input is clamped before the enum cast: 60 becomes 51, -3 becomes 0,
            // while 51 and 0 pass unchanged.
            if (intValue >= 52)
                intValue = 51;
            else if (intValue < 0)
                intValue = 0;

            Patch.EffectVariants convertedValue = (Patch.EffectVariants)intValue;

            return convertedValue.GetDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

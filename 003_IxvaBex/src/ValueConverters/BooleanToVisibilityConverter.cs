/*
 * One-way binding converter that maps a bool to Visible or Collapsed, inverted when Reversed is
 * set.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;


namespace IxvaBex.ValueConverters {
    public class BooleanToVisibilityConverter : IValueConverter {

        public bool Reversed { get; set; }

        /// <summary>
        /// Converts bool to visibility.
        /// 
        /// Displays "True" values and hides "False" values.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A null value throws on unboxing and a non-bool throws an invalid cast.
            bool bValue = ((bool)value);

            // With Reversed set, true becomes Collapsed and false becomes Visible.
            bValue = Reversed ? !bValue : bValue;

            return bValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Unsupported, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}

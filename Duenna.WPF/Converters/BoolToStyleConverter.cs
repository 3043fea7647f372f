using System;
using System.Windows;
using System.Windows.Data;

namespace Duenna.WPF.Converters
{
    /// <summary>
    /// Converts a boolean yes/no value to a style resouce of valid / invalid text
    /// </summary>
    internal class BoolToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Convert the value to style reference
        /// </summary>
        /// <param name="value">Expects a boolean value</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Styles resource reference</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-bool value, including null, throws, so the binding source must always supply
            // a bool.
            if (!(value is bool))
            {
                throw new ArgumentException("Value is not a boolean");
            }

            bool toggle = (bool)value;

            // True means the value is in error, so it selects InvalidText; false selects
            // ValidText.
            if (toggle)
            {
                // FindResource throws if the key is missing, so InvalidText and ValidText must
                // exist in application resources.
                return Application.Current.FindResource("InvalidText") as Style;

            }

            return Application.Current.FindResource("ValidText") as Style;
        }

        /// <summary>
        /// One-way conversion only; two-way bindings on this converter throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

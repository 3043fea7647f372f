using System;
using System.Windows;
using System.Windows.Data;
using EW.Duenna.Enums;

namespace Duenna.WPF.Converters
{
    /// <summary>
    /// Converts a Flightstatus enum value to a style resource
    /// </summary>
    public class StatusToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Converts a Flightstatus enum value to a style resource
        /// </summary>
        /// <param name="value">FlightStatus enum</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Valid, Caution or Invalid style resource</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any other type throws, so the bound property must be a FlightStatus.
            if (!(value is FlightStatus))
            {
                throw new ArgumentException("Value is not a flightstatus");
            }

            // Only WithinBatonCriteria and PossibleViolation get their own styles; any other or
            // newly added status shows InvalidStatus.
            switch ((FlightStatus)value)
            {
                case FlightStatus.WithinBatonCriteria:
                    // The style keys must be defined in application resources or FindResource
                    // throws.
                    return Application.Current.FindResource("ValidStatus") as Style;
                case FlightStatus.PossibleViolation:
                    return Application.Current.FindResource("CautionStatus") as Style;
                default:
                    return Application.Current.FindResource("InvalidStatus") as Style;
            }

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

/*
 * Turns an int binding value into true or false by comparing it with the converter parameter, and
 * turns true back into the parameter as an int. A null value or parameter, a failed int
 * conversion, or false on the way back all return the incoming value unchanged.
 */
using System;
using System.Windows.Data;

namespace ChooseFontDialog
{
    [ValueConversion(typeof(int), typeof(Boolean))]
    class IntValueToParamEqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) { return value; }

            try
            {
                var param = (int)System.Convert.ChangeType(parameter, typeof(int));
                var valueInt= (int)System.Convert.ChangeType(value, typeof(int));
                return valueInt == param;
            }
            catch { }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Boolean) || parameter == null) { return value; }

            try
            {
                var param = (int)System.Convert.ChangeType(parameter, typeof(int));
                // Example: with parameter "3", true becomes 3 and false comes back as false
                // itself, not as an int.
                return (bool)value ? param : value;
            }
            catch { }

            return value;
        }
    }
}

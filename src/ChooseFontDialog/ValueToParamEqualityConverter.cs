/*
 * Compares the bound value with the converter parameter using object Equals, so the parameter must
 * have the value's own type, since an int never equals the string "3". True converts back to the
 * parameter itself; null, false or a non-bool value passes through unchanged.
 */
using System;
using System.Windows.Data;

namespace ChooseFontDialog
{
    [ValueConversion(typeof(Object), typeof(Boolean))]
    class ValueToParamEqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) { return value; }

            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Boolean) || parameter == null) { return value; }

            if (!(bool)value) { return value; }

            return parameter;
        }
    }
}

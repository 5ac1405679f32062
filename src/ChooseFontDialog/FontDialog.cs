/*
 * Provides WPF binding converters for a font chooser: colour to solid brush, colour to and from a
 * named brush entry, typeface to its name, and a two-way boolean inversion. Each passes null, or a
 * value of any other type, back unchanged instead of failing. The one-way converters throw
 * NotSupportedException if a binding tries to convert back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace ChooseFontDialog
{
    [ValueConversion(typeof(Color),typeof(SolidColorBrush))]
    class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Color))
            {
                return value;
            }
            // A new brush is created on every call.
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(Color), typeof(FontInfo.NamedBrush))]
    class ColorToNamedBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Color))
            {
                return value;
            }
            Color c = (Color)value;
            // Returns the first entry of FontInfo.NamedBrushes whose solid colour equals c on
            // every channel, so a colour that differs only in alpha finds no match.
            foreach (FontInfo.NamedBrush brush in FontInfo.NamedBrushes)
            {
                if ((brush.Brush as SolidColorBrush).Color == c)
                {
                    return brush;
                }
            }
            // Null when no named brush has exactly this colour.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(FontInfo.NamedBrush))
            {
                return value;
            }
            // Unwraps the entry back to its plain colour, the inverse of Convert for any colour in
            // the list.
            return (((FontInfo.NamedBrush)value).Brush as SolidColorBrush).Color;
        }
    }

    [ValueConversion(typeof(Typeface), typeof(string))]
    class TypefaceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(Typeface))
            {
                return value;
            }
            Typeface face = value as Typeface;
            string name = face.Name();
            // When the name lookup gives null, the typeface object itself is returned.
            if (name == null)
            {
                return value;
            }
            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(bool))]
    class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(bool))
            {
                return value;
            }
            // The same negation serves both directions, so true becomes false and back again.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value == null || value.GetType() != typeof(bool))
            {
                return value;
            }
            return !(bool)value;
        }
    }
}

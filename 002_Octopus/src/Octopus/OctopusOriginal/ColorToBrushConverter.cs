/*
 * Converts a bound Color value into a new SolidColorBrush for WPF data binding; converting back is
 * not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Octopus.OctopusOriginal
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-Color value makes this cast throw; each call creates a fresh brush.
            return new SolidColorBrush((Color)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Converts a boxed int level into a double by multiplying it by the converter parameter;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Soltemex.DroidBuilder.Controls
{
    public class LevelToIndentConverter : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            double length = 0;
            if (parameter != null)
            {
                Double.TryParse(parameter.ToString(), out length);
            }
            // A missing or unparsable parameter leaves length at 0, so every level maps to 0.
            return (int)value * length;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Maps a boolean binding value to a WPF opacity: true gives full opacity 1.0, false dims to 0.3,
 * and null or any non-bool value gives 0.0, which makes the element invisible.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Moto_DR_Player
{
    /// <summary>
    /// convert bool to Opacity variable
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? bValue = null;
            if (value is bool?)
            {
                bValue = (bool?)value;
            }
            else if (value is bool)
            {
                bValue = (bool)value;
            }

            if (bValue.HasValue)
            {
                return bValue.Value == true ? 1.0 : 0.3;
            }

            return 0.0;
        }

        /// <summary>
        /// Works one way only; converting an opacity back to a bool throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

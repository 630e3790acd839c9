/*
 * Maps a bound bool to one of two image paths set on the converter, usually in XAML, for one-way
 * bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace De.Lantavo.Client.RichClient.Converters
{
    /// <summary>
    /// Represents a value converter that converts a boolean value into a path to an image.
    /// </summary>
    public class LantavoBooleanToImagePathConverter : IValueConverter
    {
        public string ImagePathForTrue { get; set; }

        public string ImagePathForFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value, such as the string "true", gives null, not either path.
            if (value != null && value is bool)
            {
                if ((bool)value)
                {
                    return ImagePathForTrue;
                }

                return ImagePathForFalse;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any back-conversion throws, so a TwoWay binding with this converter fails when the
            // target pushes a value back.
            throw new NotImplementedException();
        }
    }
}

using RalroRex.Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace RalroRex.Views
{
    /// <summary>
    /// Turns a path state into its description, and anything else into an empty text.
    /// </summary>
    public class PathStateDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PathState state)
            {
                return new PathStateChecker().GetPathStateDescription(state);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

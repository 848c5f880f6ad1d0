/*
 * Shows only the last path segment of a group id, so C:\photos\trip becomes "trip". A null or
 * empty id becomes an empty string.
 */
using System;

using System.Windows;
using System.Windows.Data;

namespace CalroVik.Converters
{
    public class ThumbnailItemGroupIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
			var id = value?.ToString();
			if (!string.IsNullOrEmpty(id))
			{
				return System.IO.Path.GetFileName(id);
			}
			else
			{
				return string.Empty;
			}
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

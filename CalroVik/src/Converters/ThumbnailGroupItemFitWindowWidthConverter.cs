/*
 * Narrows a bound width so an item fits beside the vertical scroll bar. The result is the width
 * minus the system scroll bar width minus 2, so 800 with a 17-pixel bar gives 781.
 */
using System;

using System.Windows.Data;

using WinForm = System.Windows.Forms;

namespace CalroVik.Converters
{
    public class ThumbnailGroupItemFitWindowWidthConverter : IValueConverter
    {
		/// <summary>
		/// Read once, when the type is first used, so a later change to the system setting is not
		/// seen.
		/// </summary>
		private static double verticalScrollBarWidth = 0d;

		static ThumbnailGroupItemFitWindowWidthConverter()
		{
			verticalScrollBarWidth = WinForm.SystemInformation.VerticalScrollBarWidth;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var width = (double)value;

            return width - verticalScrollBarWidth - 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

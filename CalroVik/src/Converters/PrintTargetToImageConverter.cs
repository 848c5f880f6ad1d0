/*
 * Maps a PrintTargetEnum value to the relative URI of its preview image for a binding.
 */
using System;
using System.Windows.Data;

using static CalroVik.Models.PicSetting;

namespace CalroVik.Converters
{
	public class PrintTargetToImageConverter : IValueConverter
	{
		/// <summary>
		/// The cast throws on null or on a value of an unrelated type. Eleven targets share nine
		/// images: Standard shares one with the color printer setting, and CAD black shares another
		/// with the black printer setting. Any other enum value returns null.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch ((PrintTargetEnum)value)
			{
				case PrintTargetEnum.Standard:
				case PrintTargetEnum.PrinterSettings_Color:
					return new Uri($"../Resources/Images/target_standard.png", UriKind.Relative);
				case PrintTargetEnum.CAD_Black:
				case PrintTargetEnum.PrinterSettings_Black:
					return new Uri($"../Resources/Images/target_cad_black.png", UriKind.Relative);
				case PrintTargetEnum.CAD_Color:
					return new Uri($"../Resources/Images/target_cad_color.png", UriKind.Relative);
				case PrintTargetEnum.CAD_Bi:
					return new Uri($"../Resources/Images/target_cad_bi.png", UriKind.Relative);
				case PrintTargetEnum.GIS_Black:
					return new Uri($"../Resources/Images/target_gis_black.png", UriKind.Relative);
				case PrintTargetEnum.GIS_Color:
					return new Uri($"../Resources/Images/target_gis_color.png", UriKind.Relative);
				case PrintTargetEnum.Poster_Color:
					return new Uri($"../Resources/Images/target_poster_color.png", UriKind.Relative);
				case PrintTargetEnum.Poster_Black:
					return new Uri($"../Resources/Images/target_poster_black.png", UriKind.Relative);
				case PrintTargetEnum.Poster_Perspective:
					return new Uri($"../Resources/Images/target_poster_perspective.png", UriKind.Relative);
				default:
					return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

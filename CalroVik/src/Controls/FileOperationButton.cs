/*
 * Adds two size properties to the focus-styled base button; nothing in this class reads them, and
 * all focus styling comes from the base constructor, which runs before this one.
 */
using System.Windows;
using System.Windows.Controls;


namespace CalroVik.Controls
{
	/// <summary>
	/// CommonButton plus PathWidth and PathHeight dependency properties, both 48 unless set.
	/// </summary>
	class FileOperationButton : CommonButton
	{
		public double PathWidth
		{
			get { return (double)GetValue(PathWidthProperty); }
			set { SetValue(PathWidthProperty, value); }
		}
		/// <summary>
		/// The default is written as a double literal because registration requires the metadata
		/// default to match typeof(double); a plain int 48 would throw.
		/// </summary>
		public static readonly DependencyProperty PathWidthProperty =
			DependencyProperty.Register("PathWidth" , typeof(double), typeof(FileOperationButton),
			new FrameworkPropertyMetadata(48.0d));

		public double PathHeight
		{
			get { return (double)GetValue(PathHeightProperty); }
			set { SetValue(PathHeightProperty, value); }
		}
		public static readonly DependencyProperty PathHeightProperty =
			DependencyProperty.Register("PathHeight" , typeof(double), typeof(FileOperationButton),
			new FrameworkPropertyMetadata(48.0d));

		public FileOperationButton()
		{
			// The base constructor has already subscribed its own Loaded handler, so both run, the
			// base handler first.
			Loaded += new RoutedEventHandler(FileOperationButton_Loaded);
		}

		private void FileOperationButton_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}

/*
 * Code-behind for the zoomed thumbnail window; its behavior comes from WindowBase.
 */
using System.Windows;

namespace CalroVik.Views {
	/// <summary>
	/// ZoomThumbnailWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ZoomThumbnailWindow : WindowBase {
		public ZoomThumbnailWindow() {
			InitializeComponent();
		}
	}
}

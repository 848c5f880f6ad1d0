/*
 * Code-behind for the main window. Its handler swallows Up and Down on the preset combo box while
 * the list is closed, so those keys cannot change the preset.
 */
using CalroVik.Models;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalroVik.Views {
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : WindowBase {
		public MainWindow() {
			InitializeComponent();
		}

		/// <summary>
		/// プリセット選択コンボボックスの上下キー操作を殺す
		/// </summary>
		private void PresetComboBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			var comboBox = sender as ComboBox;
			if (!comboBox.IsDropDownOpen) {
				if (e.Key == Key.Up || e.Key == Key.Down) {
					e.Handled = true;
				}
			}
		}
	}
}

/*
 * Code-behind for the preferences window, which does nothing beyond loading its XAML.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// PreferencesWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PreferencesWindow : WindowBase
    {
        public PreferencesWindow()
        {
            InitializeComponent();
        }
    }
}

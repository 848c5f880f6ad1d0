/*
 * Code-behind for the about window; its constructor only loads the XAML markup.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : WindowBase
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}

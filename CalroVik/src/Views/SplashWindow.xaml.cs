/*
 * Code-behind for the splash window; construction only loads the XAML markup.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : WindowBase
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}

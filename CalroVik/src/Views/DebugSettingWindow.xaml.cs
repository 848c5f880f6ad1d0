/*
 * Code-behind for the debug settings window, whose constructor just loads its XAML markup.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// DebugSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DebugSettingWindow : WindowBase
    {
        public DebugSettingWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for OpenFileMessageWindow; its constructor only loads the layout declared in XAML.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// OpenFileMessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class OpenFileMessageWindow : WindowBase
    {
        public OpenFileMessageWindow()
        {
            InitializeComponent();
        }
    }
}

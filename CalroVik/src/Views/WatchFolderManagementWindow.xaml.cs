/*
 * Code-behind for WatchFolderManagementWindow; its constructor does nothing but load the XAML
 * layout.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// WatchFolderManagementWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WatchFolderManagementWindow : WindowBase
    {
        public WatchFolderManagementWindow()
        {
            InitializeComponent();
        }
    }
}

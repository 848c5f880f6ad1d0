/*
 * Code-behind for TaskTrayNotificationWindow, whose constructor only loads the markup declared in
 * XAML.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// TaskTrayNotificationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskTrayNotificationWindow : WindowBase
    {
        public TaskTrayNotificationWindow()
        {
            InitializeComponent();
        }
    }
}

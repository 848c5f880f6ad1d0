/*
 * Code-behind for MakeShortcutWindow, whose constructor runs the base constructor, then loads its
 * XAML.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// MakeShortcutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MakeShortcutWindow : WindowBase
    {
        public MakeShortcutWindow() : base()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the software licenses window; the constructor just loads its XAML content.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// SoftwareLicensesWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SoftwareLicensesWindow : WindowBase
    {
        public SoftwareLicensesWindow()
        {
            InitializeComponent();
        }
    }
}

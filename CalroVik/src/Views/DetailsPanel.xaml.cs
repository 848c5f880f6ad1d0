/*
 * Code-behind for the details user control; the constructor only builds the XAML content.
 */
using System.Windows.Controls;

namespace CalroVik.Views
{
    /// <summary>
    /// DetailsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailsPanel : UserControl
    {
        public DetailsPanel()
        {
            InitializeComponent();
        }
    }
}

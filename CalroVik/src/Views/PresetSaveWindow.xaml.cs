/*
 * Code-behind for PresetSaveWindow; the constructor only loads the window's XAML markup.
 */
namespace CalroVik.Views
{
    /// <summary>
    /// PresetSaveWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PresetSaveWindow : WindowBase
    {
        public PresetSaveWindow()
        {
            InitializeComponent();
        }
    }
}

namespace CalroVik.Views
{
    /// <summary>
    /// PresetManagementWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PresetManagementWindow : WindowBase
    {
        public PresetManagementWindow()
        {
            // Builds the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

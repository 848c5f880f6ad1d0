using CalroVik.Models;
using System.Windows.Controls;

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

        /// <summary>
        /// A renamed preset keeps editing until its name is neither empty nor another preset's.
        /// The flag makes the manager rebuild the preset list's copies when it saves the name.
        /// </summary>
        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var preset = e.Row.Item as PresetSetting;
            var name = (e.EditingElement as TextBox).Text;
            if (e.EditAction != DataGridEditAction.Commit || name == preset.PresetName)
            {
                return;
            }

            var index = PresetSettingManager.Instance.PresetSettings.IndexOf(preset);
            if (!PresetSettingManager.IsPresetNameValid(name) || PresetSettingManager.IsPresetNameDuplicated(name, index))
            {
                e.Cancel = true;
                return;
            }

            AppStatus.Current.IsPresetRenamed = true;
        }
    }
}

/*
 * Turns edits made in the panel's combo boxes, numeric and decimal up-downs and check boxes into a
 * PrintSettingEditEventArgs message published on the shared Prism event aggregator. Each handler
 * sends only the sender control's Name as EditPropertyName, so subscribers learn which setting
 * changed by that name, not by its new value.
 */
using CalroVik.Controls;
using CalroVik.Utils;
using System.Windows;
using System.Windows.Controls;

namespace CalroVik.Views
{
    /// <summary>
    /// SettingsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingsPanel : UserControl
    {
        public SettingsPanel()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Name given to the control in XAML is what subscribers receive, so renaming a
            // control changes the reported property name.
            var editedItemName = (sender as ComboBox).Name;

            // Prism's GetEvent returns one instance per event type, so every handler here
            // publishes on the same channel.
            EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PrintSettingEditEventArgs>>()
                .Publish(new PrintSettingEditEventArgs()
            {
                EditPropertyName = editedItemName
            });

        }

        /// <summary>
        /// The newValue argument is not put into the published message; only the control's name is.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, int newValue)
        {
            var editedItemName = (sender as NumericUpDown).Name;

            EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PrintSettingEditEventArgs>>()
                .Publish(new PrintSettingEditEventArgs()
                {
                    EditPropertyName = editedItemName
                });
        }

        private void DecimalUpDown_ValueChanged(object sender, decimal newValue)
        {
            var editedItemName = (sender as DecimalUpDown).Name;

            EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PrintSettingEditEventArgs>>()
                .Publish(new PrintSettingEditEventArgs()
                {
                    EditPropertyName = editedItemName
                });
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var editedItemName = (sender as CheckBox).Name;

            EventAggregatorUtil.EventAggregator.GetEvent<Prism.Events.PubSubEvent<PrintSettingEditEventArgs>>()
                .Publish(new PrintSettingEditEventArgs()
                {
                    EditPropertyName = editedItemName
                });
        }
    }
}

/*
 * Toggle button that opens a context menu below itself when checked and closes it when unchecked,
 * and unchecks itself when that menu closes by other means, such as a click outside it. The two
 * plain delegate fields are invoked before the menu is touched, so listeners hear of each state
 * change even when no menu is set. The Closed handler is attached on each check and detached on
 * each uncheck, so one handler is held per open cycle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CalroVik.Controls
{
    public sealed class MainMenuButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownContextMenuProperty = DependencyProperty.Register("DropDownContextMenu",
                                                                typeof(ContextMenu),
                                                                typeof(MainMenuButton),
                                                                new UIPropertyMetadata(null));
        public ContextMenu DropDownContextMenu
        {
            get { return GetValue(DropDownContextMenuProperty) as ContextMenu; }
            set { SetValue(DropDownContextMenuProperty, value); }
        }

        public System.EventHandler Checked;
        public System.EventHandler Unchecked;

        /// <summary>
        /// IsChecked = false　に連動してサブメニューが閉じた状態になります。
        /// </summary>
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (Unchecked != null)
            {
                Unchecked(this, new System.EventArgs());
            }

            if (DropDownContextMenu == null)
            {
                return;
            }

            // If closing raises Closed while the handler is still attached, that handler only sets
            // IsChecked to false again, which changes nothing.
            DropDownContextMenu.IsOpen = false;
            DropDownContextMenu.Closed -= DropDownContextMenu_Closed;
        }

        /// <summary>
        /// IsChecked = true　に連動してサブメニューが開いた状態になります。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnChecked(RoutedEventArgs e)
        {
            if (Checked != null)
            {
                Checked(this, new System.EventArgs());
            }

            if (DropDownContextMenu == null)
            {
                return;
            }

            DropDownContextMenu.PlacementTarget = this;
            DropDownContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // Toggles rather than forcing true, so a menu that is already open is closed by
            // checking.
            DropDownContextMenu.IsOpen = !DropDownContextMenu.IsOpen;
            DropDownContextMenu.Closed += DropDownContextMenu_Closed;
        }

        /// <summary>
        /// サブメニューが閉じた時に連動してIsChecked = falseにします。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DropDownContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.IsChecked = false;
        }
    }
}

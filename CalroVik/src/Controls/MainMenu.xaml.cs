/*
 * Hosts the main menu toggle button and turns its checked and unchecked notifications into this
 * control's own Opened and Closed callbacks, passing this control rather than the button as
 * sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalroVik.Controls
{
    public partial class MainMenu : UserControl
    {
        /// <summary>
        /// Routed commands declared for menu items to bind to; no command handler is bound in this
        /// class.
        /// </summary>
        public static RoutedCommand ShowPreferencesCommand = new RoutedCommand();
        public static RoutedCommand ShowAboutCommand = new RoutedCommand();
        public static RoutedCommand HowToCommand = new RoutedCommand();

        public EventHandler Opened;
        public EventHandler Closed;


        public MainMenu()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, because the named button exists only once the
            // markup has been loaded.
            this.MainMenuButton.Checked += MainMenuButton_Checked;
            this.MainMenuButton.Unchecked += MainMenuButton_Unchecked;
        }

        private void MainMenuButton_Checked(object sender, EventArgs e)
        {
            if(Opened != null)
            {
                Opened(this, new EventArgs());
            }
        }

        private void MainMenuButton_Unchecked(object sender, EventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }
    }
}

/*
 * Holds one NotifyIcon from construction to Dispose. The constructor builds the icon's two-item
 * menu and shows it at once. The open item does not touch a window itself: it publishes an event
 * through the application's event aggregator.
 */
namespace CalroVik.Views
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using CalroVik.Models;
    using CalroVik.Utils;
    using Prism.Events;

    /// <summary>
    /// The task tray icon, shown while folder watching is on. Its menu opens the main window the
    /// way a launch does, or ends the application.
    /// </summary>
    internal class TaskTrayNotification : IDisposable
    {
        private readonly NotifyIcon notifyIcon = new NotifyIcon();

        public TaskTrayNotification()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(Properties.Resources.IDS_TaskTray_AppRun, null, (sender, e) => this.OpenMainWindow());
            menu.Items.Add(Properties.Resources.IDS_TaskTray_Exit, null, (sender, e) => (System.Windows.Application.Current as App).ApplicationShutdown());
            // The tray shows the same icon as the running executable.
            this.notifyIcon.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            this.notifyIcon.ContextMenuStrip = menu;
            this.notifyIcon.Visible = true;
        }

        public void Dispose()
        {
            // The icon is hidden first so it leaves the tray before its menu and the icon itself
            // are disposed.
            this.notifyIcon.Visible = false;
            this.notifyIcon.ContextMenuStrip.Dispose();
            this.notifyIcon.Dispose();
        }

        private void OpenMainWindow()
        {
            var app = System.Windows.Application.Current as App;
            // The startup parameter is built from an empty argument array, so the request carries
            // no command-line arguments.
            app.eventAggregator.GetEvent<PubSubEvent<MainWindowOpenEventArgs>>().Publish(new MainWindowOpenEventArgs { StartupParam = new StartupParam(new string[0]) });
        }
    }
}

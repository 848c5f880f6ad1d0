/*
 * Keeps the tray icon and folder watcher in step with settings and events, and hooks the main
 * window's message loop so messages sent to it are answered. The constructor subscribes to
 * tray-icon status events and, when folder watching is on, creates the icon and starts the
 * watcher. Loaded adds the WndProc hook, and Closing stops the watcher and disposes the icon.
 * WM_COPYDATA payloads become StartupParam entries queued on App, and a wait message reports
 * whether the main window has finished loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalroVik.Models;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Interactivity.InteractionRequest;
using CalroVik.Utils;
using CalroVik.Views;
using System.Windows;
using Prism;
using CalroVik.Notifications;
using CalroVik.Commons;
using System.Reactive;
using System.Windows.Interop;
using CalroVik.Controls;

namespace CalroVik.ViewModels
{
    internal class TaskTrayNotificationWindowViewModel : ViewModelBase
    {
        public StartupParam StartupParam { get; private set; }

        public MainWindow mainWindow;

        /// <summary>
        /// Null while no icon is shown. The constructor and OnTaskTrayIconStatusChanged create it,
        /// and OnTaskTrayIconStatusChanged and Closing dispose it.
        /// </summary>
        private TaskTrayNotification notifyIcon;

        public TaskTrayNotificationWindowViewModel()
            : base()
        {
            var app = Application.Current as App;
            app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<TaskTrayIconStatusChangeEventArgs>>().Subscribe(OnTaskTrayIconStatusChanged);

            if (AppSettings.Current.Data.IsWatchFolder)
            {
                notifyIcon = new TaskTrayNotification();    // startup
                TaskTrayNotificationManager.Instance.StartFolderWatcher();
            }
        }

        public override bool Closing()
        {
            // The watcher is stopped even when IsWatchFolder was off at construction, because this
            // call has no guard.
            TaskTrayNotificationManager.Instance.StopFolderWatcher();
            if(notifyIcon != null)
            {
                notifyIcon.Dispose();
            }
            return false;
        }

        public override async void Loaded()
        {
            base.Loaded();

            // The hook is attached to Application.Current.MainWindow's handle, so messages sent to
            // the main window reach WndProc. It runs in Loaded because that window's handle must
            // already exist.
            var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            hwndSource.AddHook(WndProc);

            await Task.Delay(1);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == WindowMessageUtil.WM_COPYDATA)
            {
                App app = Application.Current as App;
                List<string> args = new List<string>();
                try
                {
                    IntPtr type;
                    string commandLine;
                    if (WindowMessageUtil.GetCopyData(lParam, out type, out commandLine))
                    {
                        // Only a CommandArgs payload is parsed as a command line; any other type, or a
                        // failed read, queues an empty argument list.
                        if ((int)type == (int)App.CopyDataType.CommandArgs)
                        {
                            args = StartupParam.CommandLineToArgs(commandLine);
                        }

                    }
                }catch(Exception)
                {
                }
                // A parse exception is swallowed and args stays empty, so every WM_COPYDATA still
                // queues exactly one StartupParam, possibly with no arguments.
                app.AddStartupParamQueue(new StartupParam(args.ToArray()));
            }
            else if(msg == WindowMessageUtil.WM_WAITMAINWINDOWSTARTED)
            {
                // Returns 0 once the main window reports Loaded and -1 before that, so the sender
                // can tell whether to wait and retry. Handled keeps default processing from
                // answering instead.
                handled = true;
                return (IntPtr)((Application.Current as App).GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Loaded ? 0 : -1);
            }
            // Any other message returns zero and leaves handled false, so WPF's default processing
            // still runs.
            return IntPtr.Zero;
        }

        private void OnTaskTrayIconStatusChanged(TaskTrayIconStatusChangeEventArgs e)
        {
            // Each branch also checks the current icon, so a repeated show event creates no second
            // icon and a repeated hide event disposes nothing twice.
            if(e.IsShowIcon && notifyIcon == null)
            {
                notifyIcon = new TaskTrayNotification();
            }else if(!e.IsShowIcon && notifyIcon != null)
            {
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }
    }
}

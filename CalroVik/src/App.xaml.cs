/*
 * Keeps one instance of the application running through a named mutex. A second launch finds the
 * first instance's tray notification window by its title, sends that instance its command-line
 * arguments as a copy-data message, and shuts down. In the first instance, startup shows the tray
 * window and then either opens the main window or, on autorun, checks the printer driver and the
 * watch-folder setting and selects a preset. Events on the Prism event aggregator drive opening
 * and closing the main window, the open-file message dialog and bringing the window forward on a
 * drop. A background task gathers startup parameters from AddStartupParamQueue in one-second
 * batches, merges them and republishes them as a main-window-open event.
 */
namespace CalroVik
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using CalroVik.Commons;
    using CalroVik.Models;
    using CalroVik.Notifications;
    using CalroVik.Utils;
    using CalroVik.ViewModels;
    using CalroVik.Views;
    using Prism.Events;

    /// <summary>
    /// Apprication class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Single instancing mutex.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// Used in the constructor as the thread pool's minimum worker thread count, so up to eight
        /// pool threads can start at once without the pool's gradual thread injection delay.
        /// </summary>
        public static readonly int WorkerThreadNum = 8;

        /// <summary>
        /// Main window.
        /// </summary>
        public MainWindow mainWindow;

        /// <summary>
        /// Instance-level aggregator that OnStartup subscribes the window and drop events on, and
        /// that the batching task publishes MainWindowOpenEventArgs to. It is a different object
        /// from EventAggregatorUtil.EventAggregator, which carries StartupParamsChangedEventArgs
        /// and is reset on main-window close.
        /// </summary>
        public EventAggregator eventAggregator = new EventAggregator();

        /// <summary>
        /// File Open window lock object.
        /// </summary>
        private readonly object _isOpenFileMessageWindowClosedLock = new object();

        /// <summary>
        /// Main window lock object.
        /// </summary>
        private readonly object _isMainWindowLoadedLock = new object();

        /// <summary>
        /// Makes AddStartupParamQueue's Add and the consumer's TryTake run one at a time.
        /// </summary>
        private readonly object _applyStartupParamQueueLock = new object();
        /// <summary>
        /// Consumer task returned by ApplyStartupParamTask; StopApplyStartupParamQueue waits on it
        /// and disposes it during exit.
        /// </summary>
        private Task _applyStartupParamTask;
        /// <summary>
        /// Created in StartApplyStartupParamQueue, so AddStartupParamQueue needs OnStartup to have
        /// reached that call first.
        /// </summary>
        private BlockingCollection<StartupParam> _applyStartupParamQueue;

        /// <summary>
        /// Cancellation token source.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        /// <summary>
        /// Win32 ShowWindow command passed to ShowWindowAsync to restore a minimized or maximized
        /// window to its normal size and position.
        /// </summary>
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Copy data message type.
        /// </summary>
        public enum CopyDataType : int
        {
            None = 0,
            /// <summary>
            /// Value a second instance passes as IntPtr to SendCopyDataMessage along with its
            /// command-line text.
            /// </summary>
            CommandArgs = 1,
        }

        /// <summary>
        /// Gets startup parameter.
        /// </summary>
        /// <value>Startup paameter.</value>
        public StartupParam StartupParam { get; private set; }

        /// <summary>
        /// Used with ShowWindowAsync in ShowForegroundWindow to bring a process's main window to
        /// the front.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The asynchronous form posts the show request to the target window's thread instead of
        /// waiting for it, which suits windows owned by another process.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            // Logged first so every run's log begins with a visible marker.
            Log.Current.Info("***** Startup ********************");
            // Catches exceptions on any thread, not just the dispatcher, and reports them through
            // App_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += this.App_UnhandledException;
            // The I/O completion thread minimum is read back and passed through unchanged, so only
            // the worker minimum is raised.
            ThreadPool.GetMinThreads(out var _, out var iocpThreads);
            ThreadPool.SetMinThreads(App.WorkerThreadNum, iocpThreads);
        }

        /// <summary>
        /// Runs as async void: WPF continues as soon as the first await is reached, so the later
        /// steps run as dispatcher continuations.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            Log.Current.Info("Version=" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            Log.Current.Debug("AppSettings.Version=" + AppSettings.Current.Data.Version);

            // Starting at Closed makes OnMainWindowOpen open the window on the first request and
            // makes OnMainWindowClose skip its reset until a window has been loaded.
            SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus.Closed);

            // Set language.
            ResourceService.Current.ChangeCulture(System.Globalization.CultureInfo.CurrentCulture);

            StartupParam = new StartupParam(e.Args);

            // Started before the single-instance check, so a second instance also runs the
            // consumer task until its shutdown reaches OnExit.
            StartApplyStartupParamQueue();    

            // Check multiple startup.
            if (!this.CheckMultipleStartup())
            {
                // Second-instance path: polls every 100 ms with no time limit until a window with
                // this resource title exists.
                var notificationWindowName = this.FindResource("TaskTrayNotificationWindow_Title") as string;
                var notificationWindowHandle = IntPtr.Zero;
                while (notificationWindowHandle == IntPtr.Zero)
                {
                    notificationWindowHandle = WindowMessageUtil.FindWindow(null, notificationWindowName);
                    if (notificationWindowHandle == IntPtr.Zero)
                    {
                        await Task.Delay(100);
                    }
                }

                // Extra 100 ms pause after the window is found, before the arguments are sent.
                await Task.Delay(100);

                // The arguments are rebuilt into one command-line string so the first instance can
                // parse them again.
                WindowMessageUtil.SendCopyDataMessage(notificationWindowHandle, (IntPtr)CopyDataType.CommandArgs, StartupParam.ArgsToCommandLine(e.Args));
                // The mutex field is already null here, so OnExit skips the release for this
                // instance.
                ApplicationShutdown();
                return;
            }

            // Only the instance that holds the mutex gets this far, so only it subscribes to the
            // window events below.
            AppTemp.Current.RemovePrev();

            // Register event.
            this.eventAggregator.GetEvent<PubSubEvent<MainWindowOpenEventArgs>>().Subscribe(this.OnMainWindowOpen);
            this.eventAggregator.GetEvent<PubSubEvent<MainWindowCloseEventArgs>>().Subscribe(this.OnMainWindowClose);
            this.eventAggregator.GetEvent<PubSubEvent<AppendFileMessageWindowOpenEventArgs>>().Subscribe(this.OnAppendFileMessageWindowOpen);
            this.eventAggregator.GetEvent<PubSubEvent<DropFilesMainWindowEventArgs>>().Subscribe(this.OnDropFilesMainWindow);

            // Show TaskTray.
            await this.Dispatcher.InvokeAsync(
                new Action(() =>
                {
                    // The tray window becomes Application.MainWindow, which is separate from the
                    // mainWindow field that holds the main window.
                    MainWindow = new TaskTrayNotificationWindow();
                    MainWindow.Show();
                }));

            Log.Current.Info("Show folder watcher window");
            // A manual start opens the main window at once; autorun stays in the tray and shuts
            // down if the driver check fails or folder watching is off.
            if (!StartupParam.IsAutoRun)
            {
                OpenMainWindow(StartupParam.IsShowSplashWindow);
            }
            else
            {
                if (!await IsExistsPrinter())
                {
                    Log.Current.Info("Check Driver -> NG -> shutdown");
                    ApplicationShutdown();
                    return;
                }

                if (!AppSettings.Current.Data.IsWatchFolder)
                {
                     this.ApplicationShutdown();
                    return;
                }


                // Autorun picks the current preset without a main window, using the stored id or
                // the first preset.
                InitializeSelectedPreset(); 
            }
            

            await Task.Delay(1);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Teardown order: tray manager, then the consumer task, then temporary files, then the
            // mutex.
            AppStatus.Current.IsTaskTrayNotificationClosing = true;
            TaskTrayNotificationManager.Instance.Dispose();
            StopApplyStartupParamQueue();
            AppTemp.Current.Remove();
            // ReleaseMutex must run on the owning thread; the mutex was taken synchronously in
            // OnStartup on the UI thread, which is also where OnExit runs.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }

            Log.Current.Info("Exit.");
        }

        /// <summary>
        /// Reading each member makes its getter run on the worker thread used by OpenMainWindow,
        /// before the main window is built; the one-millisecond delay makes the method actually
        /// asynchronous.
        /// </summary>
        private async Task<bool> PrepareStartup()
        {
            _ = AppTemp.Current.ThumbnailDir;
            _ = PresetSettingManager.Instance;
            _ = ShortcutManager.Instance;
            await Task.Delay(1);
            return true;
        }

        private async Task<bool> IsExistsPrinter()
        {
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
            _ = PicSetting.Current;
            var isExists = PicSetting.Current.IsPrinterDriverInstalled;
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
            await Task.Delay(1);
            return isExists;
        }

        /// <summary>
        /// WaitOne with a zero timeout returns at once; false means another process owns the named
        /// mutex, so that process's window is brought forward, the handle is closed and the field
        /// is nulled so OnExit skips the release.
        /// </summary>
        private bool CheckMultipleStartup()
        {
            mutex = new Mutex(false, "CalroVik");
            if (!mutex.WaitOne(0, false))
            {
                this.ShowForegroundWindow(false);
                mutex.Close();
                mutex = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// With true it restores and focuses this process's main window; with false it picks the
        /// first other process with the same name. It stops at the first match, and does nothing if
        /// there is none.
        /// </summary>
        private void ShowForegroundWindow(bool showOwnProcess)
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            foreach (Process process in processes)
            {
                if (showOwnProcess)
                {
                    if (process.Id == currentProcess.Id && process.ProcessName == currentProcess.ProcessName)
                    {
                        ShowWindowAsync(process.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(process.MainWindowHandle);
                        return;
                    }
                }
                else
                {
                    if (process.Id != currentProcess.Id && process.ProcessName == currentProcess.ProcessName)
                    {
                        ShowWindowAsync(process.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(process.MainWindowHandle);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks that each listed file exists in the folder of the running assembly and stops at
        /// the first missing one, logging its name; OpenMainWindow then shows E05 and shuts down.
        /// </summary>
        private bool CheckRequiredFileExists()
        {
            var filenames = new[]
            {
                "Mivolix.APDFLCLR.dll",
                "PdfSharp.dll",
                "PICLib32V40.dll",
                "PICSDK.ini",
                "GongSolutions.WPF.DragDrop.dll",
                "log4net.dll",
                "Microsoft.Expression.Interactions.dll",
                "Newtonsoft.Json.dll",
                "Prism.dll",
                "Prism.Wpf.dll",
                "ReactiveProperty.dll",
                "ReactiveProperty.Core.dll",
                "System.Reactive.dll",
                "System.Windows.Interactivity.dll",
            };

            // Location is the assembly's file path, so its directory is the folder the files are
            // looked up in.
            var dir = Assembly.GetExecutingAssembly().Location;
            dir = Path.GetDirectoryName(dir);
            foreach (var filename in filenames)
            {
                if (!File.Exists(Path.Combine(dir, filename)))
                {
                    Log.Current.Error($"Not exist [{filename}]");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Logs at Fatal level and then the full exception at Debug. OutOfMemoryException gets
        /// message E06 and any other exception gets E07; either is shown with
        /// Application.MainWindow, which is the tray window after startup, as owner.
        /// </summary>
        private void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            Log.Current.Fatal("Unexpected exception occurred.");
            Log.Current.Debug(ex);
            if (ex is OutOfMemoryException)
            {
                ShowMessage.Show(MainWindow, MessageIds.E06);
            }
            else
            {
                ShowMessage.Show(MainWindow, MessageIds.E07, new[] { (-1).ToString() });
            }
        }

        /// <summary>
        /// Handles both the first open request and merged batches from the consumer task, and
        /// always takes the event's StartupParam as the current one. If the window is already
        /// loading or loaded, this process's window is brought forward first.
        /// </summary>
        private void OnMainWindowOpen(MainWindowOpenEventArgs e)
        {
            this.StartupParam = e.StartupParam;
            if (this.GetAppStatusMainWindowLoadStatus() != MainWindowLoadStatus.Closed)
            {
                this.ShowForegroundWindow(true);
            }                

            // The async lambda becomes an async void Action, so Invoke returns as soon as the
            // lambda first awaits, and the waiting loop below continues later on the dispatcher.
            this.Dispatcher.Invoke(
                new Action(async () => 
                {
                    // Three cases: a single start with the window closed opens it; a batch with
                    // the window closed opens it; otherwise, after any Loading state ends,
                    // StartupParamsChanged is published so the open window can pick up the new
                    // StartupParam.
                    if (e.IsMultipleStartup == false && this.GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Closed)
                    {
                        // A request whose parameters mark autorun opens nothing.
                        if (StartupParam.IsAutoRun == false)
                        {
                            // The splash shows only when both the event and the parameters ask for
                            // it.
                            OpenMainWindow(e.IsShowSplashWindow && StartupParam.IsShowSplashWindow);
                        }
                    }
                    else
                    {
                        if (e.IsMultipleStartup)
                        {
                            if (this.GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Closed)
                            {
                                OpenMainWindow(e.IsShowSplashWindow && StartupParam.IsShowSplashWindow);
                                return;
                            }

                            // A batch that arrives while the window is loading polls every 100 ms
                            // until loading ends, so the change event reaches a fully built
                            // window.
                            while (this.GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Loading)
                            {
                                await Task.Delay(100);
                            }
                        }

                        try
                        {
                            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<StartupParamsChangedEventArgs>>().Publish(new StartupParamsChangedEventArgs());
                        }
                        catch (Exception ex)
                        {
                            Log.Current.Error(ex);
                        }
                    }
                }));
        }

        /// <summary>
        /// Sets Loading first so that open requests arriving meanwhile wait or are skipped instead
        /// of opening a second window.
        /// </summary>
        private async void OpenMainWindow(bool isShowSplashWindow)
        {
            this.SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus.Loading);

            if (!CheckRequiredFileExists())
            {
                ShowMessage.Show(null, MessageIds.E05);
                Log.Current.Info("Check DLL -> NG -> shutdown");
                this.ApplicationShutdown();
                return;
            }

            SplashWindow splashWindow = null;
            if (isShowSplashWindow)
            {
                splashWindow = new SplashWindow();
                splashWindow.Show();
            }

            // The await lets the dispatcher handle pending work, such as drawing the splash,
            // before the UI thread blocks on the event below.
            await Task.Delay(1);

            var isPrinterNotExists = false;

            // The driver check and PrepareStartup run on a pool thread while the UI thread waits.
            // The finally block sets the event on success, on an early return and on exceptions,
            // so WaitOne returns in every case; isPrinterNotExists is captured and read after the
            // wait.
            var prepareCompleted = new ManualResetEvent(false);
            Task.Run(async () =>
            {
                try
                {
                    if (await IsExistsPrinter() == false)
                    {
                        isPrinterNotExists = true;
                        // Resetting to Closed before the event is set keeps later open requests
                        // from waiting on a Loading state that will never end.
                        SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus.Closed);
                        return;
                    }

                    await PrepareStartup();
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                }
                finally
                {
                    prepareCompleted.Set();
                }
            });

            prepareCompleted.WaitOne();
            prepareCompleted.Dispose();
            if (isPrinterNotExists)
            {
                ShowMessage.Show(null, MessageIds.E02);
                Log.Current.Info("Check Driver -> NG -> shutdown");
                this.ApplicationShutdown();
                return;
            }

            Log.Current.Info("Check Driver -> OK");
            // When CheckPrinterExists fails, message C12 is shown unless IsFirstTime is set, and
            // the presets are reset through SetDefaultWhenPrinterNotExists.
            if (!PresetSettingManager.Instance.CheckPrinterExists())
            {
                if (!PresetSettingManager.Instance.IsFirstTime)
                {
                    ShowMessage.Show(null, MessageIds.C12);
                }

                PresetSettingManager.Instance.SetDefaultWhenPrinterNotExists(false);
            }

            this.mainWindow = new MainWindow();
            // With a splash, the main window is shown 2000 ms after it is created; without one,
            // after 1 ms.
            await Task.Delay(splashWindow != null ? 2000 : 1);
            this.mainWindow.Show();
            splashWindow?.Close();
        }

        /// <summary>
        /// Runs the reset only if a window was loading or loaded, so a repeated close event does
        /// nothing here. Each shared object is set to null and then read once, so its getter runs
        /// right after the reset instead of on the next use elsewhere.
        /// </summary>
        private void OnMainWindowClose(MainWindowCloseEventArgs e)
        {
            if (this.GetAppStatusMainWindowLoadStatus() != MainWindowLoadStatus.Closed)
            {
                this.SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus.Closed);
                PageItemManager.Instance = null;
                var pageItemManager = PageItemManager.Instance;
                // Temporary files are removed before the AppTemp reference is cleared.
                AppTemp.Current.Remove();
                AppTemp.Current = null;
                var appTemp = AppTemp.Current;
                EventAggregatorUtil.EventAggregator = null;
                var eventAggregator = EventAggregatorUtil.EventAggregator;
                PresetSettingManager.Instance = null;
                var presetSettingManager = PresetSettingManager.Instance;

                // Picks the preset against the PresetSettingManager that was just obtained again.
                this.InitializeSelectedPreset();

                this.mainWindow = null;
            }

            // With folder watching off, closing the main window ends the application; with it on,
            // the tray instance keeps running.
            if (!AppSettings.Current.Data.IsWatchFolder)
            {
                TaskTrayNotificationManager.Instance.StopShowMessageQueue();
                ApplicationShutdown();
            }
        }

        /// <summary>
        /// Runs synchronously on the dispatcher and does nothing if the file no longer exists.
        /// </summary>
        private void OnAppendFileMessageWindowOpen(AppendFileMessageWindowOpenEventArgs e)
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    if (!File.Exists(e.FileInfo.FileName))
                    {
                        return;
                    }

                    // When the message setting is off, or the dialog throws, the open-file window
                    // is marked closed right away.
                    if (AppSettings.Current.Data.IsShowWatchFolderMessage)
                    {
                        try
                        {
                            var openFileMessageWindow = new OpenFileMessageWindow();
                            // Owner may be null here, in which case the dialog is centered on the
                            // screen instead.
                            openFileMessageWindow.Owner = this.mainWindow;
                            if (this.mainWindow != null)
                            {
                                openFileMessageWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                                // A minimized main window is restored first, so its position and
                                // size can be used for centering.
                                if (this.mainWindow.WindowState == WindowState.Minimized)
                                {
                                    this.mainWindow.WindowState = WindowState.Normal;
                                }

                                // The dialog is centered on the main window using its MaxWidth and
                                // MaxHeight. For example, Left 100 and ActualWidth 800 give a
                                // center X of 500, and a MaxWidth of 400 gives a dialog Left of
                                // 300. A maximized window uses the center of the work area
                                // instead.
                                Point center = default(Point);
                                if (this.mainWindow.WindowState == WindowState.Maximized)
                                {
                                    center.X = SystemParameters.WorkArea.Width * 0.5;
                                    center.Y = SystemParameters.WorkArea.Height * 0.5;
                                }
                                else
                                {
                                    center.X = this.mainWindow.Left + this.mainWindow.ActualWidth * 0.5;
                                    center.Y = this.mainWindow.Top + this.mainWindow.ActualHeight * 0.5;
                                }

                                openFileMessageWindow.Left = center.X - openFileMessageWindow.MaxWidth * 0.5;
                                openFileMessageWindow.Top = center.Y - openFileMessageWindow.MaxHeight * 0.5;
                            }
                            else
                            {
                                openFileMessageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            (openFileMessageWindow.DataContext as OpenFileMessageWindowViewModel).FirstPageInfo.Value = e.FileInfo;
                            // ShowDialog blocks until the dialog closes.
                            openFileMessageWindow.ShowDialog();
                            openFileMessageWindow.Activate();
                        }
                        catch
                        {
                            // Main window has already been closed.
                            this.SetAppStatusIsOpenFileMessageWindowClosed(true);
                        }
                    }
                    else
                    {
                        // Message hide.
                        this.SetAppStatusIsOpenFileMessageWindowClosed(true);
                    }
                }));
        }

        /// <summary>
        /// Dropping files onto the main window brings this process's window to the front.
        /// </summary>
        private void OnDropFilesMainWindow(DropFilesMainWindowEventArgs obj)
        {
            this.ShowForegroundWindow(true);
        }

        /// <summary>
        /// Producer side of the batching queue; the consumer picks the item up within its next
        /// one-second collection window.
        /// </summary>
        public void AddStartupParamQueue(StartupParam startupParam)
        {
            lock (_applyStartupParamQueueLock)
            {
                _applyStartupParamQueue.Add(startupParam);
            }
        }

        /// <summary>
        /// The token source must exist before ApplyStartupParamTask starts, because the task reads
        /// it right away.
        /// </summary>
        private void StartApplyStartupParamQueue()
        { 
            _cancellationToken = new CancellationTokenSource();
            _applyStartupParamQueue = new BlockingCollection<StartupParam>();
            _applyStartupParamTask = ApplyStartupParamTask();
        }

        /// <summary>
        /// Cancelling makes the consumer leave its loops at the next check; Wait then blocks OnExit
        /// until the task has finished.
        /// </summary>
        private void StopApplyStartupParamQueue()
        {
            if (_cancellationToken != null)
            {
                _cancellationToken.Cancel();
                _applyStartupParamTask.Wait();
                _applyStartupParamTask.Dispose();
                _applyStartupParamTask = null;
            }
        }

        /// <summary>
        /// Consumer loop. Each round collects every parameter added within about one second, merges
        /// them into one argument list, waits until printing ends and publishes a single
        /// main-window-open event. An empty round just starts the next one-second window.
        /// </summary>
        private Task ApplyStartupParamTask()
        {
            return Task.Run(async () =>
            {
                while (!_cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        var startupParams = new List<StartupParam>();                        

                        StartupParam startupParam = null;
                        var result = false;
                        var startTime = DateTime.Now;
                        while (true)
                        {
                            try
                            {
                                lock (_applyStartupParamQueueLock)
                                {
                                    // A zero timeout makes TryTake return at once; if the token
                                    // has been cancelled, it throws OperationCanceledException,
                                    // which ends collection, and the outer loop then exits.
                                    result = _applyStartupParamQueue.TryTake(out startupParam, 0, _cancellationToken.Token);
                                    if (result)
                                    {
                                        startupParams.Add(startupParam);
                                    }
                                }

                                if (!result)
                                {
                                    // When nothing was taken, the loop polls every 100 ms until
                                    // one second has passed since the round began.
                                    await Task.Delay(100);
                                }

                                var waitTime = DateTime.Now - startTime;
                                if (waitTime.TotalMilliseconds >= 1000)
                                {
                                    break;
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                break;
                            }
                            catch
                            {
                                // Any other error during collection ends the consumer task for
                                // good.
                                Log.Current.Error("startupParamQueue error.");
                                return;
                            }
                        }

                        if (_cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // Merge rule: the last preset and the last copy count win, and input files
                        // are joined in arrival order. For example, {preset P1, file a}, {copies
                        // 3, file b} and {preset P2} give preset P2, copies 3, a, b.
                        if (startupParams.Count > 0)
                        {
                            var args = new List<string>();

                            var lastStartupParamForPreset = startupParams.LastOrDefault(x => x.IsPresetSpecified);
                            if (lastStartupParamForPreset != null)
                            {
                                args.Add(StartupParam.PRESET_PARAMETER_STRING);
                                args.Add(lastStartupParamForPreset.PresetName);
                            }

                            var lastStartupParamForCopies = startupParams.LastOrDefault(x => x.IsCopiesSpecified);
                            if (lastStartupParamForCopies != null)
                            {
                                args.Add(StartupParam.COPIES_PARAMETER_STRING);
                                args.Add(lastStartupParamForCopies.Copies);
                            }

                            foreach (var tempStartupParam in startupParams)
                            {
                                if (tempStartupParam.IsInputFilesSpecified)
                                {
                                    args.AddRange(tempStartupParam.InputFiles);
                                }
                            }

                            // The merged batch is held back while a print job is running, so it is
                            // not applied in the middle of printing.
                            while (!_cancellationToken.IsCancellationRequested && AppStatus.Current.IsPrinting)
                            {
                                await Task.Delay(100);
                            }

                            if (!_cancellationToken.IsCancellationRequested)
                            {
                                // Published from this background thread; OnMainWindowOpen moves
                                // its work onto the dispatcher.
                                var app = Application.Current as App;
                                app.eventAggregator.GetEvent<PubSubEvent<MainWindowOpenEventArgs>>().Publish(
                                    new MainWindowOpenEventArgs
                                    {
                                        StartupParam = new StartupParam(args.ToArray()),
                                        IsShowSplashWindow = false,
                                        IsMultipleStartup = true,
                                    });

                                // Wait until the main window has finished loading before taking
                                // the next batch. Without this, a second batch could publish while
                                // the window is still in the Loading state. Cancellation ends the wait, so
                                // a shutdown while loading does not keep OnExit waiting for this task.
                                while (!_cancellationToken.IsCancellationRequested && app.GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Loading)
                                {
                                    await Task.Delay(100);
                                }

                                await Task.Delay(10);
                            }

                            Console.WriteLine("startupParamQueue loop!!!");
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        break;
                    }
                    catch
                    {
                        Log.Current.Error("startupParamQueue error.");
                        break;
                    }
                }
            }, _cancellationToken.Token);
        }

        /// <summary>
        /// Set is OpenFileWindow closed?
        /// </summary>
        /// <param name="isClosed">Is OpenFileWindow closed?</param>
        public void SetAppStatusIsOpenFileMessageWindowClosed(bool isClosed)
        {
            // The flag is written under its own lock, separate from the load-status lock.
            lock (this._isOpenFileMessageWindowClosedLock)
            {
                AppStatus.Current.IsOpenFileMessageWindowClosed = isClosed;
            }
        }

        /// <summary>
        /// Get is OpenFileWindow closed?
        /// </summary>
        /// <returns>Is OpenFileWindow closed?</returns>
        public bool GetAppStatusIsOpenFileMessageWindowClosed()
        {
            var result = false;
            // Copied into a local inside the lock so the value returned is the one read while the
            // lock was held.
            lock (this._isOpenFileMessageWindowClosedLock)
            {
                result = AppStatus.Current.IsOpenFileMessageWindowClosed;
            }
            return result;
        }

        /// <summary>
        /// Set MainWindow load status.
        /// </summary>
        /// <param name="loadStatus">MainWindow load status.</param>
        public void SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus loadStatus)
        {
            // Written from the UI thread, the OpenMainWindow worker and the dispatcher, so all
            // access goes through this lock.
            lock (this._isMainWindowLoadedLock)
            {
                AppStatus.Current.CurrentMainWindowLoadStatus = loadStatus;
            }
        }

        /// <summary>
        /// Get MainWindow load status.
        /// </summary>
        /// <returns>MainWindow load status.</returns>
        public MainWindowLoadStatus GetAppStatusMainWindowLoadStatus()
        {
            MainWindowLoadStatus result;
            lock (this._isMainWindowLoadedLock)
            {
                result = AppStatus.Current.CurrentMainWindowLoadStatus;
            }
            return result;
        }

        /// <summary>
        /// Resets presets through SetDefaultWhenPrinterNotExists if the printer check fails. It
        /// then selects the preset whose id matches the stored SelectedPresetId, or the first
        /// preset if none matches; an empty preset list makes ElementAt(0) throw.
        /// </summary>
        public void InitializeSelectedPreset()
        {
            if (!PresetSettingManager.Instance.CheckPrinterExists())
            {
                PresetSettingManager.Instance.SetDefaultWhenPrinterNotExists(false);
            }

            var item = PresetSettingManager.Instance.PresetSettings.FirstOrDefault(x => x.PresetId == AppSettings.Current.Data.SelectedPresetId);
            if(item == null)
            {
                item = PresetSettingManager.Instance.PresetSettings.ElementAt(0);
            }

            PresetSettingManager.Instance.SelectedPreset.Value = item;
            // The selected value is set first and then applied as the current preset setting.
            PresetSettingManager.Instance.SetCurrentPresetSetting(PresetSettingManager.Instance.SelectedPreset.Value);
        }

        /// <summary>
        /// Any exception from Shutdown is swallowed, so every shutdown path above can call this
        /// without its own error handling.
        /// </summary>
        public void ApplicationShutdown()
        {
            try
            {
                Shutdown();
            }
            catch
            {
                // Nothing.
            }
        }
    }
}

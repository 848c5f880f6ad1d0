/*
 * Watches configured folders for PDF, JPEG and TIFF files and passes each new file through two
 * background loops on its way to the main window. Watcher events start one task per file, which
 * waits until the file can be opened, builds its pages and puts a record on selectFileQueue.
 * SelectFileTask takes these one at a time, holds back while the page total is too high, makes a
 * thumbnail, asks for the message window and moves the file to addFileQueue. AddFileTask collects
 * files in one-second batches and opens the main window with them. The queues and token must exist
 * before any watcher fires.
 */
using CalroVik.Commons;
using CalroVik.Properties;
using CalroVik.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace CalroVik.Models
{
	internal class TaskTrayNotificationManager : IDisposable
	{
        /// <summary>
        /// Created lazily on the first read of Instance; the constructor is private, so Instance is
        /// the only way to get a manager.
        /// </summary>
        private static TaskTrayNotificationManager instance;
        public static TaskTrayNotificationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TaskTrayNotificationManager();

                }
                return instance;
            }
        }

        /// <summary>
        /// Handles of the two consumer loops, kept so StopShowMessageQueue can wait for both to end
        /// before the queues are disposed.
        /// </summary>
        private Task selectFileTask = null;
        private Task addFileTask = null;
        /// <summary>
        /// Owns the folder that thumbnails are written to (ThumbnailDir); Dispose removes it.
        /// </summary>
        private AppTemp appTemp = new AppTemp();

        //
        // TaskTrayNotificationManager用情報
        //

        private readonly object addFileQueueLock = new object();
        /// <summary>
        /// Pages that AddFileTask has taken off addFileQueue but not yet handed to the main window.
        /// It is guarded by addFileQueueLock and read by GetTotalPageCount, so throttling still
        /// counts a batch after it has left the queue. It is set back to 0 once the batch's window
        /// load ends.
        /// </summary>
        private int addingPageCount = 0;

        /// <summary>
        /// Unbounded; filled by the per-file tasks of AddSelectFileQueue and drained only by
        /// SelectFileTask, or emptied by StopFolderWatcher.
        /// </summary>
        private BlockingCollection<PageItemFileInfo> selectFileQueue;
        private BlockingCollection<PageItemFileInfo> addFileQueue;
        /// <summary>
        /// One source shared by both loops and by every file-open task; a new one is created on
        /// each start.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        /// <summary>
        /// Prevents a second start from creating another pair of loops over the same queues.
        /// </summary>
        private bool IsShowMessageQueueStarted;
        /// <summary>
        /// Holds one watcher for each distinct folder and file-type filter.
        /// </summary>
        private List<FileSystemWatcher> fileSystemWatchers = new List<FileSystemWatcher>();

        private TaskTrayNotificationManager()
		{
            IsShowMessageQueueStarted = false;
        }

        /// <summary>
        /// Order matters: the queues and token must exist before the loops start, because both
        /// loops read cancellationToken as soon as they run.
        /// </summary>
        public void StartShowMessageQueue()
        {
            if (IsShowMessageQueueStarted)
            {
                return;
            }
            IsShowMessageQueueStarted = true;

            InitializeShowMessageQueue();

            selectFileTask = SelectFileTask();
            addFileTask = AddFileTask();

        }

        /// <summary>
        /// Cancels the token, waits for each loop to return and only then disposes the queues and
        /// token, so no loop touches a disposed collection.
        /// </summary>
        public void StopShowMessageQueue()
        {
            // The token is null only if the queues were never started, and then there are no tasks
            // to wait for.
            if (cancellationToken != null)
            {
                cancellationToken.Cancel();
                // Blocks the caller until the loop exits; both loops check the token inside their
                // delay loops, so cancellation ends them within about 100 ms of a check.
                selectFileTask.Wait();
                selectFileTask.Dispose();
                selectFileTask = null;

                addFileTask.Wait();
                addFileTask.Dispose();
                addFileTask = null;
            }

            FinalizeFileShowMessageQueue();

            IsShowMessageQueueStarted = false;
        }

        /// <summary>
        /// Stops the watchers, then the queues only if they were started, then removes the
        /// temporary folder owned by appTemp.
        /// </summary>
        public void Dispose()
        {
            FinalizeFileSystemWatcher();
            if (IsShowMessageQueueStarted)
            {
                StopShowMessageQueue();
            }

            appTemp.Remove();
        }

        /// <summary>
        /// Starts the queues before the watchers so that a file event arriving at once finds a live
        /// queue and token.
        /// </summary>
        public void StartFolderWatcher()
        {
            StartShowMessageQueue();
            InitializeFileSystemWatcher();
        }

        /// <summary>
        /// Stops new events, throws away files still waiting in selectFileQueue and tells the
        /// message window to close. Exceptions are swallowed, for example when selectFileQueue was
        /// never created.
        /// </summary>
        public void StopFolderWatcher()
        {
            FinalizeFileSystemWatcher();
            try
            {
                PageItemFileInfo fileInfo = null;
                // A zero timeout makes TryTake return false as soon as the queue is empty, so this
                // drains without blocking; a file that SelectFileTask has already taken is not
                // affected.
                while (selectFileQueue.TryTake(out fileInfo, 0))
                {
                }

                ((App)Application.Current).eventAggregator.GetEvent<Prism.Events.PubSubEvent<AppendFileMessageWindowCloseEventArgs>>().Publish(new AppendFileMessageWindowCloseEventArgs());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds all watchers from the current settings. It clears the old ones first, so
        /// calling it twice does not double every event. If no file type is enabled, filters is
        /// empty and no watcher is created.
        /// </summary>
        private void InitializeFileSystemWatcher()
        {
            FinalizeFileSystemWatcher();

            if (AppSettings.Current.Data.WatchFolderSettings == null)
            {
                return;
            }

            List<string> watchFolders = AppSettings.Current.Data.WatchFolderSettings;

            List<string> filters = new List<string>();
            if (AppSettings.Current.Data.IsFileTypePdf)
            {
                filters.Add("*.PDF");
            }
            if (AppSettings.Current.Data.IsFileTypeJpeg)
            {
                filters.AddRange(new[] { "*.JPG", "*.JPEG" });
            }
            if (AppSettings.Current.Data.IsFileTypeTiff)
            {
                filters.AddRange(new[] { "*.TIF", "*.TIFF" });
            }

            // Folders that differ only in case, such as "C:\In" and "c:\in", get one set of
            // watchers.
            foreach (var watchFolder in watchFolders.Distinct(StringComparer.InvariantCultureIgnoreCase))
            {
                foreach (var filter in filters)
                {
                    try
                    {
                        // A folder that does not exist is skipped. An exception on one folder and
                        // filter pair is swallowed, so the remaining pairs are still set up.
                        if (Directory.Exists(watchFolder))
                        {
                            FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
                            fileSystemWatcher.Path = watchFolder;
                            fileSystemWatcher.Filter = filter;
                            fileSystemWatcher.IncludeSubdirectories = false;
                            // Changed events only log (see OnFileChanged); new files arrive
                            // through Created or Renamed.
                            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                            fileSystemWatcher.Created += OnFileCreated;
                            fileSystemWatcher.Changed += OnFileChanged;
                            fileSystemWatcher.Renamed += OnFileRenamed;
                            fileSystemWatcher.EnableRaisingEvents = true;
                            fileSystemWatchers.Add(fileSystemWatcher);
                            Log.Current.Debug($"fileSystemWatcher : Path = {fileSystemWatcher.Path}, Filter ={fileSystemWatcher.Filter}");
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Events are switched off before Dispose so no handler starts mid-teardown; the list is
        /// then cleared so a rebuild starts empty.
        /// </summary>
        private void FinalizeFileSystemWatcher()
        {
            foreach(FileSystemWatcher watcher in fileSystemWatchers)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }

            fileSystemWatchers.Clear();
        }

        /// <summary>
        /// Disposes any queues and token left from an earlier run, then creates fresh ones; the
        /// loops must not be running while this happens.
        /// </summary>
        private void InitializeShowMessageQueue()
        {
            FinalizeFileShowMessageQueue();

            cancellationToken = new CancellationTokenSource();
            selectFileQueue = new BlockingCollection<PageItemFileInfo>();
            // When message window is displayed, it is output to pdf file of thumbnail.
            // In order to wait for thumbnail output, the maximum number of messages is limited.
            addFileQueue = new BlockingCollection<PageItemFileInfo>(100);
        }

        /// <summary>
        /// Lets finalization run before anything was created, when the queues and token are still
        /// null.
        /// </summary>
        private void SafeDispose(IDisposable obj)
        {
            if (obj != null)
            {
                obj.Dispose();
                obj = null;
            }
        }

        private void FinalizeFileShowMessageQueue()
        {
            SafeDispose(selectFileQueue);
            SafeDispose(addFileQueue);
            SafeDispose(cancellationToken);
        }

        /// <summary>
        /// Runs on a pool thread because the open check below can sleep for several seconds, which
        /// would otherwise hold up the watcher's event thread.
        /// </summary>
        private void AddSelectFileQueue(FileSystemWatcher watcher, string filename)
        {
            Task.Run(() =>
            {
                try
                {
                    // After the file is monitored, it may not be written.
                    // Ten failed attempts to open the file
                    int retryCount = 0;
                    // Opening with FileShare.None fails while another process still holds the
                    // file, for example during a copy. There are up to 10 attempts with 1 s sleeps
                    // between failures. retryCount reaches 10 on the tenth failure and the loop
                    // breaks without sleeping, so the worst wait is about 9 s. After that the file
                    // is processed anyway, and if GeneratePageItems then throws, the outer catch
                    // only logs.
                    var loopCount = 10;

                    while (!cancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            Stream fs = null;
                            using (fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                fs.Close();
                                // Success opening file
                                break;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            return;
                        }
                        catch
                        {
                            // do nothing
                        }
                        retryCount++;
                        if (retryCount >= loopCount)
                        {
                            // Failed to open the file
                            break;
                        }
                        System.Threading.Thread.Sleep(1000);
                    }

                    // The write time is read after the open check, so it reflects the finished
                    // file.
                    var fileLastWriteTime = File.GetLastWriteTime(filename);
                    List<PageItem> pageItems = PageItemManager.GeneratePageItems(filename);

                    if (pageItems != null)
                    {
                        PageItem firstPageItem = pageItems.FirstOrDefault();
                        if (firstPageItem != null)
                        {
                            // Non-PDF files always pass. A PDF passes when the A3-only setting is
                            // off or when its first page is A3 or larger; only the first page is
                            // checked.
                            if (firstPageItem.Type.Value != FileType.Pdf
                                || !AppSettings.Current.Data.IsFileTypePdfUpperA3Only || IsUpperA3PdfFile(firstPageItem))
                            {
                                // The record keeps the page count so SelectFileTask can throttle
                                // on it before loading anything.
                                selectFileQueue.Add(new PageItemFileInfo(filename, firstPageItem.ImageSource.Value, pageItems.Count, fileLastWriteTime));

                                Log.Current.Debug($"selectFileQueue Enqueue : File Path = {filename}, lastWriteTime = {fileLastWriteTime}, ImageSource = {firstPageItem.ImageSource.Value}");
                            }
                        }
                    }
                }
                catch
                {
                    Log.Current.Debug("file Open failed!!");
                }
            });
        }

        /// <summary>
        /// Compares the page's short side with A3's Width and its long side with A3's Height. The
        /// test is an OR, so a long, narrow page can pass on length alone.
        /// </summary>
        private bool IsUpperA3PdfFile(PageItem item)
        {
            if (item.Type.Value != FileType.Pdf)
            {
                return false;
            }

            Size  a3mediaSize = MediaIdEnumExtention.GetMediaSize(MediaId.A3);

            // A known MediaId supplies a standard size. An Unknown id is matched from the measured
            // size, and if that also fails, the raw measured size is used.
            MediaId targetMediaId = (item.MediaId.Value == MediaId.Unknown) ? MediaIdEnumExtention.GetMatchedMediaId(item.MediaSizeMM.Value) : item.MediaId.Value;
            Size targetMediaSize = (targetMediaId != MediaId.Unknown) ? MediaIdEnumExtention.GetMediaSize(targetMediaId) : item.MediaSizeMM.Value;
            // Swapping to short and long sides makes portrait and landscape versions of the same
            // page compare alike.
            double adjustMediaWidth = Math.Min(targetMediaSize.Width, targetMediaSize.Height);
            double adjustMediaHeight = Math.Max(targetMediaSize.Width, targetMediaSize.Height);
            
            if (a3mediaSize.Width <= adjustMediaWidth || a3mediaSize.Height <= adjustMediaHeight)
            {
                return true;
            }

            return false;
        }

        private Task SelectFileTask()
        {
            // Limit on loaded, queued, in-flight and incoming pages that SelectFileTask waits on.
            const int THRESHOLD_ADD_PAGE_COUNT = 100;
            return Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested && !AppStatus.Current.IsTaskTrayNotificationClosing)
                {
                    try
                    {
                        PageItemFileInfo fileInfo = null;

                        var isTake = false;
                        try
                        {
                            // A timeout of -1 blocks until a file arrives; cancellation throws
                            // OperationCanceledException, which ends the loop.
                            isTake = selectFileQueue.TryTake(out fileInfo, -1, cancellationToken.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch
                        {
                            Log.Current.Error("selectFileQueue error.");
                            break;
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // The file may have been deleted since it was queued; such files are only
                        // logged.
                        if (isTake && File.Exists(fileInfo.FileName))
                        {
                            Log.Current.Debug($"=== Download FileName = {fileInfo.FileName}");

                            // MessageWindowの最大数を超えないように追加ページ数分をチェックする
                            while (GetTotalPageCount(fileInfo.PageCount) > THRESHOLD_ADD_PAGE_COUNT && !cancellationToken.IsCancellationRequested)
                            {
                                await Task.Delay(100);
                            }
                            
                            if (cancellationToken.IsCancellationRequested || AppStatus.Current.IsTaskTrayNotificationClosing)
                            {
                                break;
                            }

                            #region サムネイル生成のためのダミー処理

                            //
                            // MessageWindowに表示するサムネイル用ファイル作成を行う
                            //
                            PageItem pageItem = null;
                            // The queued record has no PageItem, so the pages are built again to
                            // get one for the thumbnail.
                            var tempPageItems = PageItemManager.GeneratePageItems(fileInfo.FileName);
                            if (tempPageItems != null)
                            {
                                pageItem = tempPageItems.FirstOrDefault();
                                if (pageItem != null)
                                {
                                    PageThumbnailMaker.MakeThumbnail(appTemp.ThumbnailDir, pageItem);

                                    // Continues only if both the source file and the new thumbnail
                                    // exist; otherwise the file is dropped without going to
                                    // addFileQueue.
                                    if (File.Exists(pageItem.FilePath.Value) && File.Exists(pageItem.ImageSource.Value))
                                    {
                                        var downloadFileInfo = new PageItemFileInfo(pageItem.FilePath.Value, pageItem.ImageSource.Value, tempPageItems.Count);

                                        var app = Application.Current as App;
                                        app.SetAppStatusIsOpenFileMessageWindowClosed(false);

                                        // Set true before the open event and read again at the
                                        // enqueue step below, so the file goes on to addFileQueue
                                        // unless the flag is cleared in between.
                                        AppStatus.Current.IsShowFileSelected = true;

                                        app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<AppendFileMessageWindowOpenEventArgs>>().Publish(new AppendFileMessageWindowOpenEventArgs { FileInfo = downloadFileInfo });

                                        // Yields so the open event can be handled before the
                                        // reopen flag is read.
                                        await Task.Delay(1);
                                        // ファイル開く時だけメッセージを消えているダミーMessageWindowを再表示する
                                        if (AppStatus.Current.IsOpenFileMessageWindowCloseToReOpen)
                                        {
                                            AppStatus.Current.IsOpenFileMessageWindowCloseToReOpen = false;

                                            // DummyWindowの再表示するため
                                            while ((!AppStatus.Current.IsSettingsPanelInitialized || GetTotalPageCount(fileInfo.PageCount) >= THRESHOLD_ADD_PAGE_COUNT) && !cancellationToken.IsCancellationRequested)
                                            {
                                                await Task.Delay(100);
                                            }

                                            // The stop waits for this task on the UI thread, which
                                            // the window would need.
                                            if (cancellationToken.IsCancellationRequested)
                                            {
                                                break;
                                            }

                                            app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<AppendFileMessageWindowOpenEventArgs>>().Publish(new AppendFileMessageWindowOpenEventArgs { FileInfo = downloadFileInfo });
                                        }

                                        try
                                        {
                                            // The thumbnail is only needed while the window shows
                                            // it; a failed delete is ignored.
                                            File.Delete(downloadFileInfo.ImageSource);
                                        }
                                        catch
                                        {
                                        }

                                        if (AppStatus.Current.IsShowFileSelected)
                                        {
                                            // The lock keeps GetTotalPageCount from enumerating
                                            // the queue while an item is added.
                                            lock (addFileQueueLock)
                                            {
                                                addFileQueue.Add(downloadFileInfo);
                                            }
                                        }
                                    }
                                }
                            }

                            #endregion
                        }
                        else
                        {
                            Log.Current.Debug($"=== Download File or Thumbnail File is not exist. Download FileName = {fileInfo.FileName}");
                        }

                        Console.WriteLine($"selectFileQueue loop!!!");
                        fileInfo = null;
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch
                    {
                        Log.Current.Error("selectFileQueue error.");
                        break;
                    }

                    // Checked after each file: this turns folder watching off in the settings,
                    // saves it through WatchFolderSettingManager and clears the flag, so it runs
                    // once per request.
                    if (AppStatus.Current.IsCheckedNotFileOpenAutomatically)
                    {
                        Log.Current.Debug("Save AppSettings - IsWatchFolder = false");
                        AppSettings.Current.Data.IsWatchFolder = false;
                        WatchFolderSettingManager.Instance.UpdateIsWatchFolder(AppSettings.Current.Data.IsWatchFolder);
                        AppStatus.Current.IsCheckedNotFileOpenAutomatically = false;
                    }

                } // while (!cancellationToken.IsCancellationRequested)
            }, cancellationToken.Token);
        }

        /// <summary>
        /// Each outer pass collects files for about 1 s, then opens the main window once with the
        /// whole batch. Example: files taken at 0.2 s and 0.7 s into a pass open together in one
        /// event.
        /// </summary>
        private Task AddFileTask()
        {
            return Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested && !AppStatus.Current.IsTaskTrayNotificationClosing)
                {
                    try
                    {
                        var fileInfos = new List<PageItemFileInfo>();

                        PageItemFileInfo fileInfo = null;
                        var isTake = false;
                        // The 1 s window is timed from the start of each pass, not from the first
                        // file taken.
                        var startTime = DateTime.Now;

                        while (true)
                        {
                            try
                            {
                                lock (addFileQueueLock)
                                {
                                    // A zero timeout means the lock is never held while waiting;
                                    // when nothing is taken, the 100 ms delay below paces the
                                    // polling.
                                    isTake = addFileQueue.TryTake(out fileInfo, 0, cancellationToken.Token);
                                    if (isTake && File.Exists(fileInfo.FileName))
                                    {
                                        fileInfos.Add(fileInfo);
                                        // Counts the pages as in flight as soon as they leave the
                                        // queue, so the throttle in SelectFileTask still sees
                                        // them.
                                        addingPageCount += fileInfo.PageCount;
                                    }
                                }


                                if (!isTake)
                                {
                                    await Task.Delay(100);
                                }

                                var elapsedTime = DateTime.Now - startTime;
                                if (elapsedTime.TotalMilliseconds >= 1000)
                                {
                                    break;
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                            catch
                            {
                                Log.Current.Error("addFileQueue error.");
                                // return ends the whole task, not only this batch.
                                return;
                            }
                        }

                        if (fileInfos.Count > 0)
                        {

                            // メッセージウィンドウ表示処理を 印刷中は行わないようにし無限ループにならにようにしている
                            while (!cancellationToken.IsCancellationRequested && AppStatus.Current.IsPrinting)
                            {
                                await Task.Delay(100);
                            }

                            if (!cancellationToken.IsCancellationRequested)
                            {
                                //
                                // 処理終わったらメインウィンドを開く
                                //
                                var filenames = new List<string>();
                                foreach (var item in fileInfos)
                                {
                                    Log.Current.Debug($"=== Append FileName = {item.FileName}");
                                    filenames.Add(item.FileName);
                                }

                                var app = Application.Current as App;
                                // One event carries all file names of the batch and suppresses the
                                // splash window.
                                app.eventAggregator.GetEvent<Prism.Events.PubSubEvent<MainWindowOpenEventArgs>>().Publish(new MainWindowOpenEventArgs { StartupParam = new StartupParam(filenames.ToArray()), IsShowSplashWindow = false });

                                // Waits for the window to finish loading, so its pages show up in
                                // PageItemCollection before addingPageCount is reset. Cancellation ends
                                // the wait, so a shutdown while loading does not hang the stop.
                                while (!cancellationToken.IsCancellationRequested && app.GetAppStatusMainWindowLoadStatus() == MainWindowLoadStatus.Loading)
                                {
                                    await Task.Delay(100);
                                }

                                await Task.Delay(10);
                            }

                            lock (addFileQueueLock)
                            {
                                // Reset even after cancellation, so pages of a batch that was
                                // never opened are not counted later.
                                addingPageCount = 0;
                            }

                            Console.WriteLine($"addFileQueue loop!!!");

                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch
                    {
                        Log.Current.Error("addFileQueue error.");
                        break;
                    }
                }
            }, cancellationToken.Token);
        }

        /// <summary>
        /// Created and Renamed both queue the file under its current path, so a file renamed to a
        /// watched extension is picked up.
        /// </summary>
        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            Log.Current.Debug("Created : File Path = " + e.FullPath);
            AddSelectFileQueue(sender as FileSystemWatcher, e.FullPath);
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            Log.Current.Debug("Changed : File Path = " + e.FullPath);
        }
        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            Log.Current.Debug("Renamed : File Path = " + e.OldFullPath + " ->  File Path = " + e.FullPath);
            AddSelectFileQueue(sender as FileSystemWatcher, e.FullPath);
        }

        /// <summary>
        /// Sums pages already in the main window, pages waiting in addFileQueue, pages of the batch
        /// in flight and the candidate's pages. Example: 40 + 25 + 10 + 20 = 95.
        /// </summary>
        private int GetTotalPageCount(int addPageCount)
        {
            int totalPageCount = 0;

            totalPageCount = PageItemManager.Instance.PageItemCollection.Count;
            // The lock keeps this count consistent with AddFileTask, which takes an item and adds
            // its pages to addingPageCount under the same lock.
            lock (addFileQueueLock)
            {
                foreach (var message in addFileQueue)
                {
                    totalPageCount += message.PageCount;
                }
                totalPageCount += addingPageCount;
            }
            totalPageCount += addPageCount;

            return totalPageCount;
        }
    }
}

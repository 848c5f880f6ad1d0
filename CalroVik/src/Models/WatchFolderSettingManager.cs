/*
 * Keeps the list of watched folders in a lazily created single instance and mirrors it into
 * AppSettings.Current.Data. The constructor loads the list from stored settings, or falls back to
 * the Downloads folder, capped at WATCH_FOLDER_SETTINGS_MAX_LIMIT entries. Only after loading does
 * it subscribe, so later adds, removes, clears and renames rewrite the stored list of names. A
 * selection change is stored as the selected folder's name. The public methods add, update, remove
 * and restore entries, keeping each entry's Index equal to its position. UpdateIsWatchFolder
 * switches monitoring through TaskTrayNotificationManager and a tray-icon event.
 */
using CalroVik.Commons;
using CalroVik.Utils;
using Prism.Events;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace CalroVik.Models
{
    internal class WatchFolderSettingManager
    {
        /// <summary>
        /// Upper bound on entries taken from stored settings at startup; CreateWatchFolderSettings
        /// stops adding once the collection reaches this count.
        /// </summary>
        public static readonly int WATCH_FOLDER_SETTINGS_MAX_LIMIT = 10;

        private static WatchFolderSettingManager instance;

        /// <summary>
        /// Folders that IsSpecialFolder matches by prefix; entries can be null or empty, e.g. when
        /// ProgramW6432 is not defined, and are then skipped.
        /// </summary>
        private static readonly string[] specialFolders = new string[]
        {
            Environment.GetEnvironmentVariable("ProgramW6432"),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Environment.GetFolderPath(Environment.SpecialFolder.Windows)
        };

        /// <summary>
        /// Known-folder id and flag passed to SHGetKnownFolderPath by GetDefaultDownloadsPath.
        /// </summary>
        private static readonly string SHGETKNOWNFOLDERPATH_KNOWNFOLDER_DOWNLOADS = "{374DE290-123F-4565-9164-39C4925E467B}";
        private static readonly UInt32 SHGETKNOWNFOLDERPATH_KNOWNFOLDERFLAG_PATH = 0x00000400;

        #region getter

        /// <summary>
        /// Created on first access, which runs the constructor and so loads the stored settings.
        /// </summary>
        public static WatchFolderSettingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WatchFolderSettingManager();
                }
                return instance;
            }
        }


        /// <summary>
        /// Observable list of entries; the constructor's subscriptions write every change back to
        /// AppSettings.
        /// </summary>
        public ReactiveCollection<WatchFolderSetting> WatchFolderSettings { get; private set; } = new ReactiveCollection<WatchFolderSetting>();

        /// <summary>
        /// Current selection; a null value is ignored by the constructor's subscription, so the
        /// stored selected name keeps its last value.
        /// </summary>
        public ReactiveProperty<WatchFolderSetting> SelectedWatchFolder { get; set; } = new ReactiveProperty<WatchFolderSetting>();

        #endregion getter

        private WatchFolderSettingManager()
        {
            // Loading runs before the subscriptions are made, so filling the collection here is
            // not caught by the CollectionChanged save.
            CreateWatchFolderSettings();

            WatchFolderSettings.CollectionChangedAsObservable().Subscribe(_ =>
            {
                Log.Current.Debug("Save AppSettings - WatchFolderSettings/CollectionChanged");
                // The stored list is replaced by the names in collection order; Index values are
                // not stored.
                AppSettings.Current.Data.WatchFolderSettings = ToAppSettingsFromWatchFolderSettings(WatchFolderSettings.ToList());
            });

            // With the push-at-first flag set, this also fires once per existing element at
            // subscription. The stored list is therefore rewritten right after loading, and again
            // whenever any entry's WatchFolderName changes.
            WatchFolderSettings.ObserveElementProperty(x => x.WatchFolderName, true).Subscribe(_ =>
            {
                Log.Current.Debug("Save AppSettings - WatchFolderSettings/WatchFolderName");
                AppSettings.Current.Data.WatchFolderSettings = ToAppSettingsFromWatchFolderSettings(WatchFolderSettings.ToList());
            });

            SelectedWatchFolder.Subscribe(p =>
            {
                if (p == null)
                {
                    return;
                }

                // Only the folder name is stored, not the index.
                AppSettings.Current.Data.SelectedWatchFolder = SelectedWatchFolder.Value.WatchFolderName;
                Log.Current.Debug($"SelectedWatchFolder=[{AppSettings.Current.Data.SelectedWatchFolder}]");
            });
        }

        public string GetCurrentWatchFolder(int index)
        {
            string path = string.Empty;
            try
            {
                // An index outside the list makes ElementAt throw; the error is logged and an
                // empty string is returned, e.g. index 3 on a two-entry list gives "".
                path = WatchFolderSettings.ElementAt(index).WatchFolderName;
            }
            catch (Exception e)
            {
                Log.Current.Error(e.ToString());
                Log.Current.Warn($"Unknown Current Watch Folder.");
            }

            return path;
        }

        /// <summary>
        /// WatchFolderSettingList
        /// </summary>
        /// <param name="watchFolderName"></param>
        public void AddWatchFolderSetting(string watchFolderName)
        {
            Log.Current.Debug($"AddWatchFolderSetting.S name=[{watchFolderName}]");

            if (string.IsNullOrEmpty(watchFolderName))
            {
                return;
            }

            // Index is the count before the add, which is the new entry's position, e.g. the
            // fourth entry gets Index 3; a null or empty name has already returned without adding.
            var setting = new WatchFolderSetting
            {
                WatchFolderName = watchFolderName,
                Index = WatchFolderSettings.Count
            };

            WatchFolderSettings.Add(setting);

            Log.Current.Debug($"AddWatchFolderSetting.E");
        }

        /// <summary>
        /// WatchFolderSettingList
        /// </summary>
        /// <param name="index"></param>
        /// <param name="watchFolderName"></param>
        public void UpdateWatchFolderSetting(int index, string watchFolderName)
        {
            Log.Current.Debug($"UpdateWatchFolderSetting.S name=[{watchFolderName}]");

            try
            {
                // Only the name changes and Index stays. An invalid index throws, is logged, and
                // leaves the list untouched; otherwise the WatchFolderName observer in the
                // constructor saves the new name.
                WatchFolderSettings[index].WatchFolderName = watchFolderName;
            }
            catch (Exception e)
            {
                Log.Current.Error(e.ToString());
                Log.Current.Warn($"Update settings failed.");
            }

            Log.Current.Debug($"UpdateWatchFolderSetting.E");
        }

        /// <summary>
        /// WatchFolderSettingList
        /// </summary>
        /// <param name="watchFolderSettings"></param>
        public void RemoveWatchFolderSettings(List<WatchFolderSetting> watchFolderSettings)
        {
            Log.Current.Debug("RemoveWatchFolderSettings.S");

            foreach (var wf in watchFolderSettings)
            {
                Log.Current.Debug($" name=[{wf.WatchFolderName}]");
                // Entries not in the collection are skipped by Remove; each actual removal raises
                // CollectionChanged and rewrites the stored list.
                _ = WatchFolderSettings.Remove(wf);
            }

            int i = 0;
            // Renumbering keeps Index equal to position, e.g. removing the Index 1 entry from
            // three entries leaves Index 0 and 1.
            foreach (var wf in WatchFolderSettings)
            {
                wf.Index = i++;
            }

            Log.Current.Debug($"RemoveWatchFolderSettings.E");
        }


        /// <summary>
        /// IsWatchFolder
        /// </summary>
        /// <param name="isWatchFolder"></param>
        public void UpdateIsWatchFolder(bool isWatchFolder)
        {
            var app = Application.Current as App;
            // The stored flag is set first. On enable the tray icon is shown before the watcher
            // starts, and on disable the watcher stops before the icon is hidden.
            AppSettings.Current.Data.IsWatchFolder = isWatchFolder;
            if (isWatchFolder)
            {
                app.eventAggregator.GetEvent<PubSubEvent<TaskTrayIconStatusChangeEventArgs>>().Publish(
                    new TaskTrayIconStatusChangeEventArgs { IsShowIcon = true });
                TaskTrayNotificationManager.Instance.StartFolderWatcher();
            }
            else
            {
                TaskTrayNotificationManager.Instance.StopFolderWatcher();
                app.eventAggregator.GetEvent<PubSubEvent<TaskTrayIconStatusChangeEventArgs>>().Publish(
                    new TaskTrayIconStatusChangeEventArgs { IsShowIcon = false });
            }
        }

        private void CreateWatchFolderSettings()
        {
            // 初回起動時、かつ設定ファイルが存在しないときはデフォルト値を取得Downloadsフォルダ(目的フォルダ)をセット
            if (AppSettings.Current.Data.WatchFolderSettings == null || AppSettings.Current.Data.WatchFolderSettings.Count == 0)
            {
                var watchFolderList = CreateDefaultWatchFolderSettingsData();
                WatchFolderSettings.AddRange(ToWatchFolderSettingsFromAppSettings(watchFolderList));
                AppSettings.Current.Data.WatchFolderSettings = watchFolderList;
                return;
            }

            // 設定ファイルの取得
            List<WatchFolderSetting> watchFolderSettings = null;
            try
            {
                // A conversion failure is logged and leaves the list null, which falls through to
                // the default list below.
                watchFolderSettings = ToWatchFolderSettingsFromAppSettings(AppSettings.Current.Data.WatchFolderSettings);
            }
            catch (Exception e)
            {
                Log.Current.Error(e.Message);
                Log.Current.Warn("Read WatchFolderSettings Failed!");
            }

            if (watchFolderSettings == null || watchFolderSettings.Count <= 0)
            {
                var watchFolderList = CreateDefaultWatchFolderSettingsData();
                WatchFolderSettings.AddRange(ToWatchFolderSettingsFromAppSettings(watchFolderList));
                AppSettings.Current.Data.WatchFolderSettings = watchFolderList;
            }
            else
            {
                foreach (var setting in watchFolderSettings)
                {
                    WatchFolderSettings.Add(setting);

                    // The check follows each add, so at most WATCH_FOLDER_SETTINGS_MAX_LIMIT
                    // entries are loaded, e.g. 12 stored names load the first 10.
                    if (WatchFolderSettings.Count >= WATCH_FOLDER_SETTINGS_MAX_LIMIT)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a one-item list with the Downloads path, or an empty list when
        /// GetDefaultDownloadsPath gives an empty string.
        /// </summary>
        public static List<string> CreateDefaultWatchFolderSettingsData()
        {
            Log.Current.Debug("Create Default WatchFolder Settings.");

            List<string> list = new List<string>();
            var downloadPath = GetDefaultDownloadsPath();

            if (!string.IsNullOrEmpty(downloadPath))
            {
                list.Add(downloadPath);
            }

            return list;
        }

        private List<WatchFolderSetting> ToWatchFolderSettingsFromAppSettings(List<string> watchFolders)
        {
            List<WatchFolderSetting> list = new List<WatchFolderSetting>();

            // Index comes from list position, so entries are numbered from 0 in stored order.
            for (int i = 0; i < watchFolders.Count; i++)
            {
                var setting = new WatchFolderSetting
                {
                    Index = i,
                    WatchFolderName = watchFolders[i],
                };

                list.Add(setting);
            }
            return list;
        }

        private List<string> ToAppSettingsFromWatchFolderSettings(List<WatchFolderSetting> watchFolderSettings)
        {
            List<string> list = new List<string>();

            foreach (var setting in watchFolderSettings)
            {
                list.Add(setting.WatchFolderName);
            }

            return list;
        }

        /// <summary>
        /// OSAPI
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultDownloadsPath()
        {
            var result = string.Empty;

            IntPtr pPath; // an LPWStr
            // A non-negative HRESULT means success; the native string is copied into a managed
            // string and then freed with FreeCoTaskMem, as the shell allocates it with the COM
            // task allocator. On failure the empty string is returned.
            var hresult = SHGetKnownFolderPath(new Guid(SHGETKNOWNFOLDERPATH_KNOWNFOLDER_DOWNLOADS), SHGETKNOWNFOLDERPATH_KNOWNFOLDERFLAG_PATH, new IntPtr(0), out pPath);
            if (hresult >= 0)
            {
                result = Marshal.PtrToStringUni(pPath);
                Marshal.FreeCoTaskMem(pPath);
            }

            return result;
        }

        /// <summary>
        /// フォルダ名が特定のフォルダと一致するかどうか
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public bool IsSpecialFolder(string folderName)
        {
            bool result = false;

            // Adding a trailing backslash makes prefixes match whole folder names, e.g.
            // C:\Windows\Temp matches C:\Windows\ but C:\Windows2 does not. folderName must not be
            // null.
            var fullPathtargetFolder = folderName.EndsWith(@"\") ? folderName : folderName + @"\";

            // ルートだった場合は特定フォルダ扱い(パス文字数3が該当)
            if (fullPathtargetFolder.Length <= 3)
            {
                result = true;
                return result;
            }

            foreach (var sf in specialFolders)
            {
                if (!string.IsNullOrEmpty(sf))
                {
                    var f = sf.EndsWith(@"\") ? sf : sf + @"\";
                    if (fullPathtargetFolder.Length >= f.Length)
                    {
                        // Prefix match against each special folder, ignoring case under the
                        // current culture; the first match ends the loop.
                        if (f.Equals(fullPathtargetFolder.Substring(0, f.Length), StringComparison.CurrentCultureIgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Clears the selection before the list, so no removed entry stays selected. Clearing
        /// empties the stored list, and adding the defaults rewrites it with those names. The watch
        /// options are then reset to AppSettings defaults. IsWatchFolder is only stored here; the
        /// watcher is not started or stopped as in UpdateIsWatchFolder.
        /// </summary>
        public void RestoreDefaultWatchFolderSettings()
        {
            // 選択中の監視フォルダを解除
            SelectedWatchFolder.Value = null;

            // 監視フォルダ一覧をクリア
            WatchFolderSettings.Clear();

            // デフォルト値で監視フォルダ一覧を作成
            var defaultWatchFolders = CreateDefaultWatchFolderSettingsData();
            WatchFolderSettings.AddRange(ToWatchFolderSettingsFromAppSettings(defaultWatchFolders));

            // 監視に関する設定はデフォルト値を適用
            AppSettings.Current.Data.IsWatchFolder = AppSettings.Current.IsWatchFolderDefaultValue;
            AppSettings.Current.Data.IsShowWatchFolderMessage = AppSettings.Current.IsShowWatchFolderMessageDefaultValue;
            AppSettings.Current.Data.IsFileTypePdf = AppSettings.Current.IsFileTypePdfDefaultValue;
            AppSettings.Current.Data.IsFileTypePdfUpperA3Only = AppSettings.Current.IsFileTypePdfUpperA3OnlyDefaultValue;
            AppSettings.Current.Data.IsFileTypeJpeg = AppSettings.Current.IsFileTypeJpegDefaultValue;
            AppSettings.Current.Data.IsFileTypeTiff = AppSettings.Current.IsFileTypeTiffDefaultValue;
        }

        /// <summary>
        /// The Guid is marshalled as a pointer to the id; the returned path buffer belongs to the
        /// caller and is released in GetDefaultDownloadsPath.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken,
            out IntPtr ppszPath);
    }
}

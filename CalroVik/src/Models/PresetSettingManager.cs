/*
 * Keeps the in-memory list of print presets, treats its first entry as the current-setting preset,
 * and saves the whole list as indented JSON into AppSettings.Current.Data.PresetSettingsJsonText
 * whenever the collection or a preset name changes. The first read of the singleton runs the
 * constructor. It builds the list from that saved JSON or from built-in defaults, fills a bindable
 * list of copies ending with a dummy entry that opens preset management, and subscribes to
 * print-count events. Adding, importing and reading files replace a same-named entry in place.
 * When the entry's printer is missing, a default printer is swapped in and options that printer
 * does not support are dropped. Selecting a preset writes its id back to AppSettings and pushes
 * its copies count to every page item in PageItemManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Events;
using CalroVik.Commons;
using CalroVik.Utils;
using Newtonsoft.Json;
using static CalroVik.Models.PicSetting;
using System.IO;
using System.Text;
using CalroVik.Properties;
using Reactive.Bindings.Helpers;
using System.Windows;

namespace CalroVik.Models
{
    /// <summary>
    /// プリセット設定管理クラス。
    /// プリセット設定ファイルの管理や、編集中の設定を管理する。
    /// </summary>
    class PresetSettingManager
    {
        /// <summary>
        /// Upper bound on non-current presets after an import. ReadPresetSettingsFile rejects a
        /// file only when the merged count would be greater than this, so exactly this many is
        /// still accepted.
        /// </summary>
        public static readonly int PRESET_SETTINGS_MAX_LIMIT = 50;


        /// <summary>
        /// Singleton Instance
        /// </summary>
        private static PresetSettingManager instance;
        /// <summary>
        /// Created lazily on the first read, so the first access to Instance runs all the loading
        /// and subscription work in the constructor. The setter replaces the shared instance for
        /// every later caller.
        /// </summary>
        public static PresetSettingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PresetSettingManager();
                }

                return instance;
            }
            set { instance = value; }
        }

        /// <summary>
        /// プリセット設定リスト
        /// </summary>
        public ReactiveCollection<PresetSetting> PresetSettings { get; private set; } = new ReactiveCollection<PresetSetting>();

        /// <summary>
        /// 現在のプリセット設定
        /// ※プリセット管理画面で選択したプリセットを表示・編集するための
        /// </summary>
        public ReactiveProperty<PresetSetting> CurrentPreset { get; set; } = new ReactiveProperty<PresetSetting>();
        /// <summary>
        /// A single shared entry flagged IsDummyForShowPresetManagement. The same instance is
        /// appended last to PresetSettingsForPresetListBind on every rebuild, and Exists skips
        /// entries carrying this flag.
        /// </summary>
        private PresetSetting dummyPresetSettingForShowPresetManagement;
        /// <summary>
        /// Bindable list built with the PresetSetting copy constructor rather than holding the
        /// PresetSettings instances, followed by the dummy entry. It is rebuilt from PresetSettings
        /// by InitDummyPresetSettings and RefreshDummyPresetSettingsWhenClosePresetManagement.
        /// </summary>
        public ReactiveCollection<PresetSetting> PresetSettingsForPresetListBind { get; private set; } = new ReactiveCollection<PresetSetting>();
        /// <summary>
        /// Setting a non-null value stores its PresetId in AppSettings and applies its CopiesCount
        /// to all page items through the constructor subscription. A null value is ignored by that
        /// subscription.
        /// </summary>
        public ReactiveProperty<PresetSetting> SelectedPreset { get; set; } = new ReactiveProperty<PresetSetting>();
        /// <summary>
        /// 初回起動となるかどうか
        /// </summary>
        public bool IsFirstTime { get; private set; }
        /// <summary>
        /// Compares PresetIds with the first entry of PresetSettings, so it relies on that entry
        /// being the current-setting preset. First throws on an empty list, and a null
        /// SelectedPreset.Value throws when its PresetId is read.
        /// </summary>
        public Boolean IsCurrentSettingSelected
        {
            get
            {
                var currentSetting = PresetSettings.First();
                return SelectedPreset.Value.PresetId.Equals(currentSetting.PresetId);
            }
        }


        /// <summary>
        /// Order matters here. The dummy must exist before CreatePresetSettings appends it to the
        /// bind list. The collection subscriptions are attached only after loading, so the initial
        /// Add and AddRange calls do not trigger them, and the loading code writes the JSON itself
        /// where needed.
        /// </summary>
        private PresetSettingManager()
        {
            InitDummyPresetSetting();
            CreatePresetSettings();
            // Print-count events published elsewhere are forwarded to every page item through
            // SetPagePrintCount.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintCountChangedEventArgs>>().Subscribe(OnPrintCountChanged);

            // Any add, remove, replace or clear re-serializes the whole list into AppSettings,
            // including the current-setting entry. A replacement through the indexer counts as one
            // change, and a multi-step edit saves once per step.
            PresetSettings.CollectionChangedAsObservable().Subscribe(_ =>
            {
                Log.Current.Debug("Save AppSettings - PresetSettings/CollectionChanged");
                // リストが変更されたらAppSettingsにシリアライズしたテキストで保存する
                AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
            });

            // ObserveElementProperty keeps tracking items added later, so renaming any preset
            // re-saves the list. The bind list is rebuilt only when
            // AppStatus.Current.IsPresetRenamed was set, and the flag is cleared afterwards so one
            // rename causes one rebuild.
            PresetSettings.ObserveElementProperty(x => x.PresetName).Subscribe(_ =>
            {
                Log.Current.Debug("Save AppSettings - PresetSettings/PresetName");

                // プリセットの名前が変更されたらAppSettingsにシリアライズしたテキストで保存する
                AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());

                //プリセット名を変更した場合、ダミープリセットを更新する
                if (AppStatus.Current.IsPresetRenamed)
                {
                    // Runs before the flag is reset. SelectedPreset is re-pointed to the fresh
                    // copy that has the same PresetId.
                    RefreshDummyPresetSettingsWhenClosePresetManagement();
                    AppStatus.Current.IsPresetRenamed = false;
                }
            });

            // 選択中のプリセットが変わったらAppSettingsを更新
            SelectedPreset.Subscribe(p =>
            {
                // ReactiveProperty replays its current value on Subscribe, so this callback runs
                // at once with the initial null. Null is also assigned by
                // RestoreDefaultPresetSettings and can come from SelectPreset when no id matches.
                // Nothing is saved in those cases.
                if (p == null)
                {
                    return;
                }
                //プリセット枚数をページアイテムに反映する
                SetPagePrintCount(p.CopiesCount);
                // Reads SelectedPreset.Value rather than p. The two hold the same instance while
                // the callback runs for the assignment.
                AppSettings.Current.Data.SelectedPresetId = SelectedPreset.Value.PresetId;
                Log.Current.Debug($"SelectedPresetId=[{AppSettings.Current.Data.SelectedPresetId}],PresetName=[{SelectedPreset.Value.PresetName}]");
            });
        }

        /// <summary>
        /// プリセット設定を追加。
        /// 既に存在する場合は、置き換える。
        /// </summary>
        /// <param name="setting">プリセット設定</param>
        /// <param name="newName">プリセット設定名</param>
        public void AddPresetSetting(PresetSetting setting, string newName)
        {
            // Copies first so the caller's object is never inserted. This copy is used only on the
            // new-name branch, while the replace branch copies setting again inside
            // UpdatePresetSetting.
            PresetSetting presetSetting = new PresetSetting(setting);

            // Presets added this way are always ordinary entries, even when the source is the
            // current-setting preset.
            presetSetting.IsCurrentSetting = false;
            //同じ名前かどうか
            if (Exists(newName))
            {
                // Exists matched a non-current, non-dummy preset with this name, so that entry
                // keeps its PresetId and only its content is replaced.
                UpdatePresetSetting(setting, newName);
            }
            else
            {
                //新規追加
                presetSetting.PresetId = Guid.NewGuid();
                // The fresh Guid assigned just above keeps the new entry distinct from the
                // source's id. For example, saving the current setting under a new name does not
                // duplicate the current setting's id.
                presetSetting.PresetName = newName;
                // Adding raises CollectionChanged, which saves the list to AppSettings.
                PresetSettings.Add(presetSetting);
            }
        }

        /// <summary>
        /// プリセット設定を更新。
        /// </summary>
        /// <param name="setting">プリセット設定</param>
        /// <param name="name">プリセット設定名</param>
        private void UpdatePresetSetting(PresetSetting setting, string name)
        {
            // Replaces, in place, the first non-current preset called name with a copy of setting
            // that keeps the old PresetId. If the copy's printer is not in
            // PicSetting.Current.PrinterList, it moves to the default printer for the copy's
            // driver and clears options that printer does not support.
            Log.Current.Debug($"UpdatePresetSetting.S name=[{name}]");

            // Relies on a match existing. The public caller reaches here only after Exists
            // returned true, and a null result would throw on the next line.
            PresetSetting updatePresetSetting = PresetSettings.FirstOrDefault(x => x.PresetName.Equals(name) && !x.IsCurrentSetting);
            PresetSetting newPresetSetting = new PresetSetting(setting);
            newPresetSetting.PresetId = updatePresetSetting.PresetId;
            newPresetSetting.PresetName = name;

            // The copy of setting can carry IsCurrentSetting true when the current setting is
            // saved under an existing name. It is cleared so the replaced entry stays an ordinary
            // preset.
            newPresetSetting.IsCurrentSetting = false;

            // "現在の設定"で使用しているプリンタが存在しない場合は、存在しているものに置き換える
            IEnumerable<string> availablePrinters = PicSetting.Current.PrinterList.Select(x => x.Name);
            // Repeats the name test of the lookup above in order to find the index needed for the
            // indexer replacement.
            for (var i = 0; i < PresetSettings.Count; i++)
            {
                if (PresetSettings[i].PresetName.Equals(name)&& !PresetSettings[i].IsCurrentSetting)
                {
                    // Only the incoming copy's printer is checked. When that printer is still
                    // listed, the copy is stored without further changes.
                    if (!availablePrinters.Contains(newPresetSetting.PrinterName))
                    {
                        Log.Current.Debug($"- Replace Old[{newPresetSetting.PrinterName}][{newPresetSetting.PrinterDriver}]");
                        // The replacement printer is looked up from the copy's old driver value.
                        // Its driver name then decides the support checks that follow.
                        PrinterType printer = PicSetting.Current.GetDefaultPrinter(newPresetSetting.PrinterDriver);
                        newPresetSetting.PrinterDriver = printer.DriverName;
                        newPresetSetting.PrinterName = printer.Name;
                        Log.Current.Debug($"- Replace New[{newPresetSetting.PrinterName}][{newPresetSetting.PrinterDriver}]");
                        //ボーダレス印刷サポート対象外の場合はボーダレス印刷を無効化
                        if (newPresetSetting.IsBorderless && !PicSetting.Current.IsBorderlessSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- IsBorderless ON->OFF");
                            newPresetSetting.IsBorderless = false;
                        }
                        //白紙節約サポート対象外の場合は白紙節約無効化
                        if (newPresetSetting.IsPSUnit && !PicSetting.Current.IsPSUnitSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- IsPSUnit ON->OFF");
                            newPresetSetting.IsPSUnit = false;
                        }

                        //印刷するロールを選択（RCL2対応）変更のチェック
                        if (newPresetSetting.PaperSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
                        {
                            // A second-roll source falls back to DISPLAYABLE_SOURCE_IDS_ROLL_PAPER
                            // only when the replacement driver lacks multi-roll support. Other
                            // paper sources are kept.
                            if (!PicSetting.Current.IsMultiRollSupportedDevice(printer.DriverName))
                            {
                                Log.Current.Debug($"- PaperSource 532->530");
                                newPresetSetting.PaperSource = PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER;
                            }
                        }

                        // ロール幅の更新
                        var newRollWidth = PicSetting.Current.GetDefaultRollWidthId(printer.DriverName);
                        // Once the printer is swapped, roll width always follows the replacement
                        // driver's default id. The comparison only avoids assigning an equal
                        // value.
                        if (newPresetSetting.RollWidthId != newRollWidth)
                        {
                            newPresetSetting.RollWidthId = newRollWidth;
                        }
                    }
                    // The indexer assignment is a Replace change, so the CollectionChanged
                    // subscription saves the list. Returning here means at most one entry is
                    // replaced, even if several share the name.
                    PresetSettings[i] = newPresetSetting;
                    Log.Current.Debug($"UpdatePresetSetting.E");
                    return;
                }
            }
            // Reached only when no non-current entry has this name. The list is then left
            // unchanged.
            Log.Current.Debug($"UpdatePresetSetting.E");
        }
        /// <summary>
        /// プリセット設定を追加。
        /// 既に存在する場合は、置き換える。
        /// </summary>
        /// <param name="setting">プリセット設定</param>
        public void AddPresetSettingForImport(PresetSetting setting)
        {
            // Unlike AddPresetSetting, the match key is the name plus the incoming
            // IsCurrentSetting flag, and the dummy flag plays no part.
            PresetSetting presetSetting = new PresetSetting(setting);
            // A newly added import is always an ordinary preset. A replacing import keeps the
            // incoming flag, because UpdatePresetSettingForImport does not clear it.
            presetSetting.IsCurrentSetting = false;
            //同じ名前かどうか
            if (PresetSettings.Any(x => x.PresetName.Equals(setting.PresetName)&&x.IsCurrentSetting==setting.IsCurrentSetting))
            {
                // Name and flag both match an existing entry, so that entry is replaced in place
                // and keeps its PresetId.
                UpdatePresetSettingForImport(setting, setting.PresetName);
            }
            else
            {
                //新規追加
                presetSetting.PresetId = Guid.NewGuid();
                // The file's name is used as is. The new Guid assigned above means ids from the
                // file are never reused for added entries.
                presetSetting.PresetName = setting.PresetName;
                PresetSettings.Add(presetSetting);
            }
        }

        /// <summary>
        /// プリセット設定を更新。
        /// </summary>
        /// <param name="setting">プリセット設定</param>
        /// <param name="name">プリセット設定名</param>
        private void UpdatePresetSettingForImport(PresetSetting setting,  string name)
        {
            // Same flow as UpdatePresetSetting, except that matching uses the incoming
            // IsCurrentSetting value instead of requiring a non-current entry, and the copy keeps
            // that flag.
            Log.Current.Debug($"UpdatePresetSetting.S name=[{name}]");

            // AddPresetSettingForImport tests this same condition before calling, so on that path
            // the lookup is not null.
            PresetSetting updatePresetSetting = PresetSettings.FirstOrDefault(x => x.PresetName.Equals(name) && x.IsCurrentSetting == setting.IsCurrentSetting);
            PresetSetting newPresetSetting = new PresetSetting(setting);
            newPresetSetting.PresetId = updatePresetSetting.PresetId;
            newPresetSetting.PresetName = name;

            // "現在の設定"で使用しているプリンタが存在しない場合は、存在しているものに置き換える
            IEnumerable<string> availablePrinters = PicSetting.Current.PrinterList.Select(x => x.Name);
            for (var i = 0; i < PresetSettings.Count; i++)
            {
                // newPresetSetting.IsCurrentSetting still equals setting.IsCurrentSetting here, so
                // this is the same test as the lookup above.
                if (PresetSettings[i].PresetName.Equals(name) && PresetSettings[i].IsCurrentSetting == newPresetSetting.IsCurrentSetting)
                {
                    if (!availablePrinters.Contains(newPresetSetting.PrinterName))
                    {
                        Log.Current.Debug($"- Replace Old[{newPresetSetting.PrinterName}][{newPresetSetting.PrinterDriver}]");
                        // As in UpdatePresetSetting, the replacement printer is chosen from the
                        // copy's old driver value. The borderless, PSUnit, roll-source and
                        // roll-width checks below then use the new driver name.
                        PrinterType printer = PicSetting.Current.GetDefaultPrinter(newPresetSetting.PrinterDriver);
                        newPresetSetting.PrinterDriver = printer.DriverName;
                        newPresetSetting.PrinterName = printer.Name;
                        Log.Current.Debug($"- Replace New[{newPresetSetting.PrinterName}][{newPresetSetting.PrinterDriver}]");
                        //ボーダレス印刷サポート対象外の場合はボーダレス印刷を無効化
                        if (newPresetSetting.IsBorderless && !PicSetting.Current.IsBorderlessSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- IsBorderless ON->OFF");
                            newPresetSetting.IsBorderless = false;
                        }
                        //白紙節約サポート対象外の場合は白紙節約無効化
                        if (newPresetSetting.IsPSUnit && !PicSetting.Current.IsPSUnitSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- IsPSUnit ON->OFF");
                            newPresetSetting.IsPSUnit = false;
                        }

                        //印刷するロールを選択（RCL2対応）変更のチェック
                        if (newPresetSetting.PaperSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
                        {
                            if (!PicSetting.Current.IsMultiRollSupportedDevice(printer.DriverName))
                            {
                                Log.Current.Debug($"- PaperSource 532->530");
                                newPresetSetting.PaperSource = PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER;
                            }
                        }

                        // ロール幅の更新
                        var newRollWidth = PicSetting.Current.GetDefaultRollWidthId(printer.DriverName);
                        if (newPresetSetting.RollWidthId != newRollWidth)
                        {
                            newPresetSetting.RollWidthId = newRollWidth;
                        }
                    }
                    // Replacing raises CollectionChanged and saves. During ReadPresetSettingsFile
                    // this happens once for each imported preset that matched.
                    PresetSettings[i] = newPresetSetting;
                    Log.Current.Debug($"UpdatePresetSetting.E");
                    return;
                }
            }
            // Reached when nothing matches the name and flag. The list is left unchanged.
            Log.Current.Debug($"UpdatePresetSetting.E");
        }

        /// <summary>
        /// プリセット設定を削除。
        /// </summary>
        /// <param name="presetSettings">プリセット設定リスト</param>
        public void RemovePresetSettings(List<PresetSetting> presetSettings)
        {
            // Remove uses the collection's default equality for each item, so the entries passed
            // in must be the instances held in PresetSettings, or equal to them under
            // PresetSetting's Equals. Items that are not found are ignored.
            foreach (PresetSetting setting in presetSettings)
            {
                // The current-setting preset is never removed, even when it is passed in.
                if (setting.IsCurrentSetting)
                {
                    continue;
                }
                // Each removal raises its own CollectionChanged event, so the list is saved once
                // per removed preset.
                PresetSettings.Remove(setting);
            }
        }

        /// <summary>
        /// プリセット設定名のプリセット設定があるかどうか
        /// </summary>
        /// <param name="name">プリセット設定名</param>
        /// <returns>　プリセット設定名のプリセット設定がある場合は True、ない場合は False</returns>
        public bool Exists(string name)
        {
            // Current-setting and dummy entries are ignored, so a preset may share the current
            // setting's name without counting as existing. string.Equals here is ordinal and
            // case-sensitive, so "Poster" and "poster" are different names.
            return PresetSettings.Any(x => x.PresetName.Equals(name)&&!x.IsCurrentSetting && !x.IsDummyForShowPresetManagement);
        }
        /// <summary>
        /// 選択しているプリセットがあるかどうか
        /// </summary>
        /// <param name="presetSettings"></param>
        /// <returns></returns>
        public bool SelectedSettingExists(List<PresetSetting> presetSettings)
        {
            // Matches by PresetId against SelectedPreset.Value, which must not be null. An empty
            // list yields false.
            foreach (var settings in presetSettings)
            {
                if (SelectedPreset.Value.PresetId.Equals(settings.PresetId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// プリセット名のバリデーションチェック
        /// </summary>
        /// <param name="presetName"></param>
        /// <returns></returns>
        public static bool IsPresetNameValid(string presetName)
        {
            // IsNullOrWhiteSpace already covers null and empty. So a name of only spaces is
            // rejected, and any name with a visible character is accepted.
            if (string.IsNullOrEmpty(presetName) || string.IsNullOrWhiteSpace(presetName))
            {
                return false;
            }else {
                return true;
            }
        }
        /// <summary>
        /// プリセット名が重複しているかチェック（該当アイテム以外にプリセット名が存在する場合は重複として扱う）
        /// </summary>
        /// <param name="presetName"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        public static bool IsPresetNameDuplicated(string presetName, int itemIndex)
        {
            // itemIndex is the position in PresetSettings of the preset being named. For example,
            // renaming index 2 to the name held at index 0 returns true, while keeping index 2's
            // own name returns false. The current-setting entry is included in the scan, and
            // presetName must not be null.
            for (var i = 0; i < Instance.PresetSettings.Count; i++)
                //同じ名前かどうか
                if ((presetName.Equals(Instance.PresetSettings[i].PresetName))&&(itemIndex!=i))
                {
                    Log.Current.Debug("Duplicate Preset Name.");
                    return true;
                }
            return false;
        }

        /// <summary>
        /// プリセット設定リストからプリセットを設定する
        /// </summary>
        /// <param name="selectedPresetId">Preset ID</param>
        public void SelectPreset(Guid selectedPresetId)
        {
            //ID一致するものを探す
            var presetSetting = PresetSettings.FirstOrDefault(x => x.PresetId.Equals(selectedPresetId));
            // FirstOrDefault yields null when no id matches. That null still reaches
            // SelectedPreset, whose subscription ignores it.
            SelectedPreset.Value = presetSetting;

            //現在の選択項目を循環参照していたり任意色か標準色かの設定が適切でないケースがあり、
            //ここでnullを設定している。回避方法が見つからなかったので強引に例外を吐かせず通過させるために追記。
            //2022.12.8起票のPic不具合修正対応で、起動時のロールが開いていない時にプリセットの設定を横取りした結果
            //PresetIdが不正になる不具合を修正するために、暫定処置としてこの条件でSelectedPresetを生成して
            //イベントを発行するようにした。
            if (SelectedPreset.Value == null)
            {
                // Entered when SelectedPreset is null after the assignment, for example when
                // selectedPresetId matches no entry. The event below hands the looked-up preset to
                // its subscribers.
                Log.Current.Info("PresetSettingManager SelectPreset() SelectedPreset.Value == null !!!");
                SelectedPreset.Value = presetSetting;
                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<NotifySelectNewPresetWorkAroundEventArgs>>().Publish
                    (new NotifySelectNewPresetWorkAroundEventArgs { NewPresetSetting = presetSetting});
            }
        }
        /// <summary>
        /// 「現在の設定」を選択する
        /// </summary>
        public void SelectCurrentSetting()
        {
            // Treats the first entry as the current-setting preset. First throws when the list is
            // empty.
            var presetSetting = PresetSettings.First<PresetSetting>();
            //別スレッドで更新しているとエラーになるので新規にインスタンスを生成して排他する
            SelectedPreset.Value = new PresetSetting(presetSetting);
            // Published on every call, after the SelectedPreset subscription has already run for
            // the new copy. The selection is a separate instance from the entry in PresetSettings.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs>>().Publish
                (new RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs());

        }

        /// <summary>
        /// プリセット設定ファイルを読込み管理クラスのListに追加する
        /// </summary>
        /// <param name="srcFilePath">読込みもとファイルパス</param>
        /// <returns>True =正常終了</returns>
        public bool ReadPresetSettingsFile(string srcFilePath)
        {
            // Succeeds only if the merged count fits: non-current entries, plus file entries,
            // minus names found in both. For example, 45 existing, 8 in the file and 3 shared
            // names give 45 + 8 - 3 = 50, which is allowed; a result of 51 returns false with
            // nothing imported.
            try
            {
                // テキスト読込み
                
                StreamReader sr = new StreamReader(srcFilePath, Encoding.GetEncoding(Encoding.UTF8.BodyName));
                // Encoding.UTF8.BodyName is "utf-8", so the text is decoded as UTF-8. StreamReader
                // still honours a byte order mark at the start of the file.
                string presetSettingsFromFile = sr.ReadToEnd();
                sr.Close();
                // 読込んだプリセット設定のオブジェクトにする
                List<PresetSetting> readFromPresetSettings = DeserializePresetSettings(presetSettingsFromFile);
                
                // 読込んだファイルのデータとNo1プリセット以外のリストに存在する重複データ数を算出する
                IEnumerable<PresetSetting> eListExcludingCurrentSettings = PresetSettings.Where(ps => ps.IsCurrentSetting == false);
                // Intersect yields each shared name once. Repeated names inside the file are still
                // counted one by one in readFromPresetSettings.Count().
                IEnumerable<string> duplicatedPresetNames = (from ps in eListExcludingCurrentSettings select ps.PresetName).Intersect(from rs in readFromPresetSettings select rs.PresetName);
                Log.Current.Debug("Duplicated Preset Settings Count = " + duplicatedPresetNames.Count());
                // The limit check runs before any import, so a rejected file leaves PresetSettings
                // untouched.
                if (eListExcludingCurrentSettings.Count() + readFromPresetSettings.Count() - duplicatedPresetNames.Count() > PRESET_SETTINGS_MAX_LIMIT)
                {// プリセット設定のMAX件数を上回る場合
                    Log.Current.Debug("Preset Settings Count Over.");
                    return false; // 失敗で返す
                }
                // 既に同じ名前のプリセット設定があったら置き換え、なければ追加
                foreach (PresetSetting presetSetting in readFromPresetSettings)
                {
                    // Each entry replaces or appends through AddPresetSettingForImport, and each
                    // change is saved. Matching uses the file entry's own IsCurrentSetting flag.
                    AddPresetSettingForImport(presetSetting);
                }
                // "現在の設定"プリンタ存在可否チェックと置き換え
                SetDefaultWhenPrinterNotExists();
            }
            catch (Exception e)
            {
                Log.Current.Error(e.Message);
                Log.Current.Warn("Preset Settings File Read Error!");
                // Errors from reading, parsing or importing are logged and passed on to the
                // caller. Imports already applied before the failure stay in the list and are
                // already saved.
                throw e; // スローしてからの処理は上位（プレゼンターかビュー）
            }
            // Also returns true when the file holds an empty array, in which case only the printer
            // check has run.
            return true; // プリセットでファイル上書きで返す
        }

        /// <summary>
        /// プリセット設定管理クラスのListをファイルに書込む（ファイルが無ければ新規作成し有れば上書きする）
        /// </summary>
        /// <param name="dstFilePath">書込み先ファイルパス</param>
        public void WritePresetSettingsFile(string dstFilePath)
        {
            // プリセット設定書込み
            List<PresetSetting> outPutPresetSettings = new List<PresetSetting>();
            // Current-setting entries are left out, so an exported file holds only ordinary
            // presets, in the order of PresetSettings.
            foreach (PresetSetting preSet in PresetSettings)
            {
                if (preSet.IsCurrentSetting)
                {// 現在の設定は含めない
                    continue;
                }
                else
                {
                    outPutPresetSettings.Add(new PresetSetting(preSet)); // オブジェクトは値渡しにしてそれをJSON化しないとファイルだけ変更してもAppSettingsのデータに反映されてしまう
                }
            }

            try
            {
                // テキストのシリアライズ
                string pSTxt = SerializePresetSettings(outPutPresetSettings);
                // Written as UTF-8 bytes without a byte order mark, which ReadPresetSettingsFile
                // reads back as UTF-8. FileMode.Create replaces any existing file content.
                byte[] outPutData = Encoding.UTF8.GetBytes(pSTxt);
                // 新規作成か上書き
                using (FileStream outStream = new FileStream(dstFilePath, FileMode.Create, FileAccess.Write))
                {
                    // テキスト出力
                    outStream.Write(outPutData, 0, outPutData.Length);
                }
            }
            catch (Exception e)
            {
                Log.Current.Error(e.Message);
                Log.Current.Warn("Preset Settings File Write Error!");
                // A bare throw passes the original exception and its stack trace to the caller
                // after logging.
                throw;
            }
        }

        /// <summary>
        /// 初期化時に使うダミープリセット設定を初期化する関数
        /// </summary>
        private void InitDummyPresetSetting()
        {
            // Created once and reused. Every bind-list rebuild appends this same instance, never a
            // copy.
            dummyPresetSettingForShowPresetManagement = new PresetSetting()
            {
                PresetName = Resources.IDS_Show_PresetManagement,
                IsDummyForShowPresetManagement = true,
            };
        }

        /// <summary>
        /// プリセット設定のセットアップを行う関数
        /// </summary>
        private void CreatePresetSettings()
        {
            //初回起動の場合
            if (string.IsNullOrEmpty(AppSettings.Current.Data.PresetSettingsJsonText) || string.IsNullOrWhiteSpace(AppSettings.Current.Data.PresetSettingsJsonText))
            {
                // No saved JSON, so the defaults are the current-setting entry at index 0 followed
                // by the two templates. The JSON is written here directly because the save
                // subscriptions do not exist yet.
                var setting = CreateDefaultPresetSettingsData();
                setting.Insert(0, GetDefaultCurrentSetting());
                PresetSettings.AddRange(setting);
                AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
                InitDummyPresetSettings();
                // IsFirstTime is also set by the branch below when saved JSON exists but yields no
                // presets.
                IsFirstTime = true;
                return;
            }

            // settings stays null when parsing throws. That case falls into the default branch
            // below instead of failing startup.
            List<PresetSetting> settings = null;
            try
            {
                settings = DeserializePresetSettings(AppSettings.Current.Data.PresetSettingsJsonText);
            }
            catch (Exception e)
            {
                Log.Current.Error(e.Message);
                Log.Current.Warn("Read PresetSettings Failed!");
            }
            // Both unparsable text and an empty array such as "[]" rebuild the defaults and
            // overwrite the saved JSON.
            if (settings == null || settings.Count <= 0)
            {
                var setting = CreateDefaultPresetSettingsData();
                setting.Insert(0, GetDefaultCurrentSetting());
                PresetSettings.AddRange(setting);
                AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
                InitDummyPresetSettings();
                IsFirstTime = true;
                return;
            }
            //現在の設定のプリセットがなければ追加する
            PresetSetting currentSettingPreset = settings.FirstOrDefault(p => p.IsCurrentSetting || p.PresetName.Equals(Resources.IDS_Preset_CurrentSetting));
            // No entry is flagged current or carries the localized current-setting name. So one is
            // built from the preset whose id matches the saved SelectedPresetId, inserted at index
            // 0, and made the saved selection.
            if (currentSettingPreset == null)
            {
                PresetSetting currentSetting = null;
                Guid selectedPresetId = AppSettings.Current.Data.SelectedPresetId;
                Guid newId = Guid.NewGuid();
                var selectedSetting = settings.FirstOrDefault(x => x.PresetId == selectedPresetId);
                currentSetting = new PresetSetting(selectedSetting);
                currentSetting.PresetId = newId;
                currentSetting.PresetName = Resources.IDS_Preset_CurrentSetting;
                // The new current-setting entry takes the default roll width id instead of the
                // source preset's.
                currentSetting.RollWidthId = PresetSetting.ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE;
                currentSetting.IsCurrentSetting = true;
                settings.Insert(0, currentSetting ?? GetDefaultCurrentSetting());

                // The new entry becomes the selection.
                AppSettings.Current.Data.SelectedPresetId = newId;     //　現在の設定を選択中にしておく
            }
            //ロール幅に0が混じっていたら1（PRESET_ROLLWIDTH_DEFAULT_VALUE）に更新
            if (settings.Any(s => s.RollWidthId <= 0))
            {
                // Any RollWidthId of zero or below is replaced before entries are added. For
                // example, ids 3, 0 and -1 become 3, ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE and
                // ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE.
                foreach (var s in settings)
                {
                    if (s.RollWidthId <= 0)
                    {
                        s.RollWidthId = PresetSetting.ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE;
                    }
                }
            }
            // Added one by one before the constructor subscribes, so these additions do not
            // re-save the JSON on their own.
            foreach (PresetSetting setting in settings)
            {
                PresetSettings.Add(setting);
            }


            //2022.12.23 起動時に現在の設定と他のプリセットの入れ替わりが発生する対策
            //「現在の設定」が存在しない場合は追加
            var currentPreset = PresetSettings.FirstOrDefault(x => x.IsCurrentSetting && x.PresetName.Equals(Resources.IDS_Preset_CurrentSetting));
            // The earlier check accepted an entry with either the flag or the name, but this one
            // needs both. If none has both, only the name of the first entry is changed, the JSON
            // is saved, and the loop body runs at most once.
            if (currentPreset == null)
            {
                foreach (var p in PresetSettings)
                {
                    //1個目のプリセットを現在の設定と上書きして起動する
                    p.PresetName = Resources.IDS_Preset_CurrentSetting;
                    AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
                    break;
                }
            }

            // プリセットリストへのダミープリセットの追加
            InitDummyPresetSettings();
        }

        /// <summary>
        /// 初回起動時の、デフォルトプリセットデータを作成
        /// </summary>
        /// <returns>デフォルトプリセットデータリスト</returns>
        private List<PresetSetting> CreateDefaultPresetSettingsData()
        {
            // Two template presets with fresh ids, neither flagged current; callers place the
            // current-setting preset before them. Printer name and driver are left at
            // PresetSetting's defaults.
            Log.Current.Debug("Create Default Preset Settings.");
            return new List<PresetSetting>
            {
                new PresetSetting()
                {
                    PresetId = Guid.NewGuid(),
                    PresetName = "Template1 (CAD)",
                    PaperSource = DISPLAYABLE_SOURCE_IDS_ROLL_PAPER,
                    RollWidthId = PresetSetting.ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE,
                    Layout = LayoutEnum.OriginalSize,
                    IsAutoRotation = true,
                    IsBorderless = false,
                    MediaType = 0,
                    SelectTarget = PrintTargetEnum.CAD_Color,
                    IsHighQuality = false,
                    AutoCut = PIC_ROLLAUTOCUT_NORMAL,
                    IsPrintPageLine = false,
                    IsPrintPreview = false,
                    IsPSUnit = true,
                    CopiesCount = 1,
                    PrintMismatch = PrintPendingConditionEnum.SizeOver
                },

                new PresetSetting()
                {
                    PresetId = Guid.NewGuid(),
                    PresetName = "Template2 (Poster)",
                    PaperSource = DISPLAYABLE_SOURCE_IDS_ROLL_PAPER,
                    RollWidthId = PresetSetting.ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE,
                    Layout = LayoutEnum.RollPaperShort,
                    IsAutoRotation = true,
                    IsBorderless = true,
                    MediaType = 0,
                    SelectTarget = PrintTargetEnum.PrinterSettings_Color,
                    IsHighQuality = false,
                    AutoCut = PIC_ROLLAUTOCUT_TWO,
                    IsPrintPageLine = false,
                    IsPrintPreview = false,
                    IsPSUnit = true,
                    CopiesCount = 1,
                    PrintMismatch = PrintPendingConditionEnum.SizeOver
                },
            };
        }

        /// <summary>
        /// 初回起動時の、現在の設定プリセットデータを作成
        /// </summary>
        /// <returns>現在の設定プリセットデータ</returns>
        private PresetSetting GetDefaultCurrentSetting()
        {
            // Flagged IsCurrentSetting and given the localized current-setting name, which is what
            // CreatePresetSettings looks for on later starts. Apart from name and flags, its
            // values match the Poster template.
            return new PresetSetting()
            {
                PresetId = Guid.NewGuid(),
                PresetName = Resources.IDS_Preset_CurrentSetting,
                PaperSource = DISPLAYABLE_SOURCE_IDS_ROLL_PAPER,
                RollWidthId = PresetSetting.ROLL_WIDTH_ID_PRESET_DEFAULT_VALUE,
                Layout = LayoutEnum.RollPaperShort,
                IsAutoRotation = true,
                IsBorderless = true,
                MediaType = 0,
                SelectTarget = PrintTargetEnum.PrinterSettings_Color,
                IsHighQuality = false,
                AutoCut = PIC_ROLLAUTOCUT_TWO,
                IsPrintPageLine = false,
                IsPrintPreview = false,
                IsPSUnit = true,
                CopiesCount = 1,
                PrintMismatch = PrintPendingConditionEnum.SizeOver,
                IsCurrentSetting = true,
                IsDummyForShowPresetManagement=false
            };
        }

        /// <summary>
        /// プリセット設定の現在の設定を上書きする
        /// </summary>
        /// <param name="srcPresetSetting"></param>
        public void SetCurrentPresetSetting(PresetSetting srcPresetSetting)
        {
            // Keeps the first entry's id, name and IsCurrentSetting flag, and takes every other
            // listed field from srcPresetSetting. Fields not listed stay at PresetSetting's
            // defaults.
            var oldCurrentSetting = PresetSettings.First();

            // CurrentPreset gets this instance, while the list receives a separate copy of it
            // below.
            CurrentPreset.Value = new PresetSetting
            {
                PresetId = oldCurrentSetting.PresetId,
                PresetName = oldCurrentSetting.PresetName,
                IsCurrentSetting = oldCurrentSetting.IsCurrentSetting,
                PrinterName = srcPresetSetting.PrinterName,
                PrinterDriver = srcPresetSetting.PrinterDriver,
                PaperSource = srcPresetSetting.PaperSource,
                RollWidthId = srcPresetSetting.RollWidthId,
                Layout = srcPresetSetting.Layout,
                LayoutOutputSize = srcPresetSetting.LayoutOutputSize,
                LayoutWidth = srcPresetSetting.LayoutWidth,
                LayoutLength = srcPresetSetting.LayoutLength,
                IsAutoRotation = srcPresetSetting.IsAutoRotation,
                IsBorderless = srcPresetSetting.IsBorderless,
                MediaType = srcPresetSetting.MediaType,
                SelectTarget = srcPresetSetting.SelectTarget,
                IsHighQuality = srcPresetSetting.IsHighQuality,
                AutoCut = srcPresetSetting.AutoCut,
                IsPrintPageLine = srcPresetSetting.IsPrintPageLine,
                IsPrintPreview = srcPresetSetting.IsPrintPreview,
                IsPSUnit = srcPresetSetting.IsPSUnit,
                CopiesCount = srcPresetSetting.CopiesCount,
                PrintMismatch = srcPresetSetting.PrintMismatch,
            };

            // 現在の設定の値でプリセットを作っておく
            PresetSetting currentPresetSetting = new PresetSetting(CurrentPreset.Value);
            // RemoveAt and Insert raise two CollectionChanged events, and each one re-saves the
            // JSON. Index 0 is taken to be the current-setting entry, and the list must not be
            // empty.
            PresetSettings.RemoveAt(0);
            PresetSettings.Insert(0, currentPresetSetting);


            // Explicit save after both events, so the stored JSON ends with the new entry in
            // place.
            AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
        }

        /// <summary>
        /// プリセット管理画面に表示するプリセット一覧を初期化する関数
        /// </summary>
        private void InitDummyPresetSettings()
        {
            // Appends without clearing, so the list must be cleared first when it already holds
            // items. The constructor path starts from an empty list, and
            // RestoreDefaultPresetSettings clears it beforehand.
            foreach (PresetSetting presetSetting in PresetSettings)
            {
                PresetSetting dummyPresetSetting = new PresetSetting(presetSetting);
                PresetSettingsForPresetListBind.Add(dummyPresetSetting);
            }
            // The dummy entry always goes last, after all the copies.
            PresetSettingsForPresetListBind.Add(dummyPresetSettingForShowPresetManagement);
        }

        public void RefreshDummyPresetSettingsWhenClosePresetManagement()
        {
            // The selection is remembered so it can be found again by id after the Clear below
            // discards the copies it may point to.
            var selectedSetting = SelectedPreset.Value;

            PresetSettingsForPresetListBind.Clear();
            foreach (PresetSetting presetSetting in PresetSettings)
            {
                PresetSetting dummyPresetSetting = new PresetSetting(presetSetting);
                PresetSettingsForPresetListBind.Add(dummyPresetSetting);
            }
            PresetSettingsForPresetListBind.Add(dummyPresetSettingForShowPresetManagement);
            // SelectedPreset must not be null here. If the id is gone, for example because that
            // preset was deleted, the selection keeps its old instance.
            var newSelected = PresetSettingsForPresetListBind.FirstOrDefault(x => x.PresetId.Equals(selectedSetting.PresetId));
            if (newSelected != null)
            {
                // When the new copy differs from the old value, ReactiveProperty raises and the
                // subscription saves the id and resets the page copy counts.
                SelectedPreset.Value = newSelected;
            }
        }

        /// <summary>
        /// デフォルトのプリセット設定に戻す
        /// </summary>
        public void RestoreDefaultPresetSettings()
        {
            SelectedPreset.Value = null;       //一旦null代入で初期化したものを代入しないと次段のInitPresetSettingsListで循環参照で固まる。
            // Clear raises a Reset event that saves an empty list, and each add below saves again.
            // The stored JSON therefore ends with the defaults.
            PresetSettings.Clear();
            PresetSettingsForPresetListBind.Clear();
            PresetSettings.Add(GetDefaultCurrentSetting());
            PresetSettings.AddRange(CreateDefaultPresetSettingsData());
            //デフォルトに戻してから、プリント可能プリンタリストを参照して
            //現在の設定になっているプリンタ名が有効かチェック
            SetDefaultWhenPrinterNotExists(true);
            // The bind list was cleared above, so this rebuild starts from empty.
            InitDummyPresetSettings();

            // The restored current-setting entry at index 0 becomes the selection, which runs the
            // SelectedPreset subscription.
            SelectedPreset.Value = PresetSettings[0];
        }

        /// <summary>
        /// JSON文字列をプリセット設定に変換する。
        /// </summary>
        /// <param name="jsonString">JSON文字列</param>
        /// <returns>プリセット設定, 変換エラーの場合は、null</returns>
        private PresetSetting DeserializePresetSetting(string jsonString)
        {
            // Deserializes a single object. Json.NET returns null for the JSON literal null and
            // throws on malformed text.
            return JsonConvert.DeserializeObject<PresetSetting>(jsonString);
        }

        /// <summary>
        /// JSON文字列をプリセット設定リストに変換する。
        /// </summary>
        /// <param name="jsonString">JSON文字列</param>
        /// <returns>プリセット設定リスト, 変換エラーの場合は、null</returns>
        private List<PresetSetting> DeserializePresetSettings(string jsonString)
        {
            List<PresetSetting> result;
            try
            {
                // Json.NET throws on malformed text, and the error is passed on to the caller.
                // CreatePresetSettings catches it and falls back to defaults;
                // ReadPresetSettingsFile logs it and rethrows.
                result = JsonConvert.DeserializeObject<List<PresetSetting>>(jsonString);
            }
            catch(Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// プリセット設定をJSON文字列に変換する。
        /// </summary>
        /// <param name="settings">プリセット設定</param>
        /// <returns>JSON文字列</returns>
        private string SerializePresetSetting(PresetSetting settings)
        {
            return JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// プリセット設定をJSON文字列に変換する。
        /// </summary>
        /// <param name="settings">プリセット設定リスト</param>
        /// <returns>JSON文字列</returns>
        private string SerializePresetSettings(List<PresetSetting> settings)
        {
            // Indented output. The same format is used for AppSettings storage and for exported
            // files.
            return JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
        }


        #region プリンタの存在チェック

        /// <summary>
        /// True when every preset's PrinterName appears in PicSetting.Current.PrinterList. Except
        /// compares distinct names, so presets on A, A and B with printers A and C give {B} and
        /// false. An empty preset list returns true.
        /// </summary>
        public bool CheckPrinterExists()
        {
            // GetAllStatus時にPrinterListから対象のプリンタが消えている可能性。
            // このチェック中にメモリ上ではPresetSettingのプリンタの値が更新されている可能性
            // あるのでエラーの可能性あり。
            IEnumerable<string> presetPrinterNames = PresetSettings.Select(x => x.PrinterName);
            IEnumerable<string> availablePrinters = PicSetting.Current.PrinterList.Select(x => x.Name);
            return presetPrinterNames.Except(availablePrinters).Count() <= 0;
        }

        /// <summary>
        /// 使用しているプリンターが存在しない場合にデフォルトで置き換える（プリセットの一覧を表示するとき）
        /// </summary>
        public void SetDefaultWhenPrinterNotExists(bool isRestoreDefaultPreset = false)
        {
            // Changes the entries of PresetSettings in place, so no CollectionChanged event fires.
            // The JSON is saved explicitly at the end, and only when at least one preset changed
            // printer.
            Log.Current.Debug($"SetDefaultWhenPrinterNotExists.S");
            bool isModified = false;

            // 使用しているプリンターが存在しない場合は、存在しているものに置き換える
            IEnumerable<string> availablePrinters = PicSetting.Current.PrinterList.Select(x => x.Name);
            foreach (PresetSetting presetSetting in PresetSettings)
            {
                // availablePrinters is a deferred query, evaluated again against PrinterList on
                // every Contains call.
                if (!availablePrinters.Contains(presetSetting.PrinterName))
                {
                    Log.Current.Debug($"- Replace Old[{presetSetting.PrinterName}][{presetSetting.PrinterDriver}]");
                    PrinterType printer = PicSetting.Current.GetDefaultPrinter(presetSetting.PrinterDriver);
                    presetSetting.PrinterDriver = printer.DriverName;
                    presetSetting.PrinterName = printer.Name;
                    isModified = true;
                    Log.Current.Debug($"- Replace New[{presetSetting.PrinterName}][{presetSetting.PrinterDriver}]");
                    //ボーダレス印刷サポート対象外の場合はボーダレス印刷を無効化
                    if (presetSetting.IsBorderless && !PicSetting.Current.IsBorderlessSupportedDevice(printer.DriverName))
                    {
                        Log.Current.Debug($"- IsBorderless ON->OFF");
                        presetSetting.IsBorderless = false;

                        //ボーダレスのオンオフに応じてカット設定を変更
                        if (presetSetting.AutoCut != PicSetting.PIC_ROLLAUTOCUT_OFF && presetSetting.AutoCut != PicSetting.PIC_ROLLAUTOCUT_NORMAL)
                        {
                            presetSetting.AutoCut = PicSetting.PIC_ROLLAUTOCUT_NORMAL;
                        }
                    }

                    // プリセット一覧の操作であれば、PSUの値を初期化する。それ以外は、サポート有無で分岐
                    if (isRestoreDefaultPreset)
                    {
                        if (presetSetting.IsPSUnit)
                        {
                            if (!PicSetting.Current.IsPSUnitDefaultSupportedDevice(printer.DriverName))
                            {
                                Log.Current.Debug($"- IsPSUnit ON->OFF");
                                presetSetting.IsPSUnit = false;
                            }
                        }
                        else
                        {
                            if (PicSetting.Current.IsPSUnitDefaultSupportedDevice(printer.DriverName))
                            {
                                Log.Current.Debug($"- IsPSUnit OFF->ON");
                                presetSetting.IsPSUnit = true;
                            }
                        }
                    }
                    else
                    {
                        //白紙節約サポート対象外の場合は白紙節約無効化
                        if (presetSetting.IsPSUnit && !PicSetting.Current.IsPSUnitSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- IsPSUnit ON->OFF");
                            presetSetting.IsPSUnit = false;
                        }
                    }


                    //印刷ソースにマルチロールが設定されている状態で
                    //サポート対象外プリンタに置き換わったら7PXとかになるので0を指定する
                    if (presetSetting.PaperSource == PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER_SECOND)
                    {
                        if (!PicSetting.Current.IsMultiRollSupportedDevice(printer.DriverName))
                        {
                            Log.Current.Debug($"- PaperSource 532->530");
                            presetSetting.PaperSource = PicSetting.DISPLAYABLE_SOURCE_IDS_ROLL_PAPER;
                        }
                    }

                    // ロール幅リストの更新
                    var newRollWidth = PicSetting.Current.GetDefaultRollWidthId(printer.DriverName);
                    // As in the update methods, roll width always takes the replacement driver's
                    // default once the printer has changed.
                    if (presetSetting.RollWidthId != newRollWidth)
                    {
                        presetSetting.RollWidthId = newRollWidth;
                    }
                }
            }
            // Only a printer replacement sets isModified. All option changes happen inside that
            // same branch, so the flag covers them too.
            if (isModified)
            {
                AppSettings.Current.Data.PresetSettingsJsonText = SerializePresetSettings(PresetSettings.ToList());
            }

            Log.Current.Debug($"SetDefaultWhenPrinterNotExists.E");
        }
        #endregion

        /// <summary>
        /// Runs for every published PrintCountChangedEventArgs. The count is written to page items
        /// but not to any preset.
        /// </summary>
        private void OnPrintCountChanged(PrintCountChangedEventArgs args)
        {
            SetPagePrintCount(args.PrintCount);
        }

        /// <summary>
        /// ページアイテムへ枚数を内部変数に設定する（ビューモデル側で後から選択するプリセットの枚数を設定できないので値を登録しなおす）
        /// </summary>
        /// <param name="printCount"></param>
        private void SetPagePrintCount(int printCount)
        {
            // ToList takes a snapshot of the page items before each item's Count.Value is set. For
            // example, selecting a preset with CopiesCount 3 sets every page's count to 3,
            // replacing any per-page values.
            var pageItems = PageItemManager.Instance.PageItemCollection.ToList();
            pageItems.ForEach(x => x.Count.Value = printCount);

        }
    }
}

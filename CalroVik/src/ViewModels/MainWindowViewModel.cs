using CalroVik.Commons;
using CalroVik.Controls;
using CalroVik.Models;
using CalroVik.Notifications;
using CalroVik.Properties;
using CalroVik.Utils;
using CalroVik.Views;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Prism.Events;
using Prism.Interactivity;
using Prism.Interactivity.InteractionRequest;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace CalroVik.ViewModels
{
    /// <summary>
    /// Implements GongSolutions IDropTarget through DragOver and Drop, so dropped files go through
    /// the same AddPages path as files chosen in the dialog.
    /// </summary>
    class MainWindowViewModel : ViewModelBase, IDropTarget
    {
        /// <summary>
        /// ShowHowTo picks one of the two how-to addresses by interface language; ShowHelp treats
        /// the help address as a prefix and completes it with a localized suffix and the manual
        /// file name.
        /// </summary>
        private static readonly string HOW_TO_URL = @"https://howto.example/playlist";
        private static readonly string HOW_TO_ZH_HANS_URL = @"https://howto-zh.example/videomanual";
        private static readonly string HELP_BASE_URL = @"https://help.example/manual/";
        /// <summary>
        /// Maps MainMenu routed commands and ApplicationCommands.Help to this view model's
        /// ReactiveCommands. It is filled near the end of the constructor, so it stays null until
        /// construction has run that far.
        /// </summary>
        public Dictionary<RoutedCommand, ICommand> AdditionalRegisterCommands { get; private set; }
        /// <summary>
        /// Pacing state of a single print run, separate from AppStatus.PrintOperationState. Standby
        /// is outside a run, Printing while pages are sent, Pause while the cancel confirmation is
        /// open, and Canceled once it is confirmed; PrintPagesAsync reads it before each page.
        /// </summary>
        private enum PrintOperationState
        {
            Standby,
            Printing,
            Pause,
            Canceled
        }

        /// <summary>
        /// The file and page counters below are rewritten as a set by UpdateStatusBarPageCount,
        /// except PrintedPagesCount, which PrintPagesAsync advances, and AllPrintingPagesCount,
        /// which UpdateAllPrintingPagesCount sets once before a run.
        /// </summary>
        public ReactiveProperty<int> AllFilesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> AllPagesCount { get; set; } = new ReactiveProperty<int>(0);
        /// <summary>
        /// Counts pages started in the current run; PrintRetryPrepare sets it back to 0 after each
        /// run.
        /// </summary>
        public ReactiveProperty<int> PrintedPagesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> AllPrintingPagesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> PrintablePagesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> PrintSkipPagesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> PrintPendingPagesCount { get; set; } = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> PrintCompletedPagesCount { get; set; } = new ReactiveProperty<int>(0);
        /// <summary>
        /// Recomputed by UpdatePrintableState. It is the canExecute source of StartPrintCommand,
        /// and the startup auto-print also checks it before printing.
        /// </summary>
        public ReactiveProperty<bool> IsPrintable { get; private set; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// These placeholder instances are replaced in the constructor by properties derived from
        /// AppStatus flags, so bindings see the derived ones.
        /// </summary>
        public ReactiveProperty<bool> IsMenuOpenable { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDetailsClosable { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsSettingsClosable { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsPresetSelectable { get; private set; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Replaced in the constructor by a mirror of AppStatus.PrintOperationState; DragOver and
        /// Drop accept files only while it equals StartPrint.
        /// </summary>
        public ReactiveProperty<PrintOperationMode> CurrentPrintOperationMode { get; private set; } =
            new ReactiveProperty<PrintOperationMode>(PrintOperationMode.StartPrint);
        /// <summary>
        /// Written by the Minimize, Restore and Maximize commands.
        /// </summary>
        public ReactiveProperty<WindowState> CurrentWindowState { get; private set; } = new ReactiveProperty<WindowState>();
        public ReactiveProperty<PageItem> SelectedItem { get; set; } = new ReactiveProperty<PageItem>();
        /// <summary>
        /// The entry chosen in the preset list, whose items come from
        /// PresetSettingsForPresetListBind. It is distinct from
        /// PresetSettingManager.Instance.SelectedPreset, and the constructor's subscription keeps
        /// the two in step.
        /// </summary>
        public ReactiveProperty<PresetSetting> SelectedPreset { get; private set; } = new ReactiveProperty<PresetSetting>();
        /// <summary>
        /// IsDetailsOpen and IsSettingsOpen exclude each other through subscriptions in the
        /// constructor, and IsPreviewAreaVisible is replaced there by their OR.
        /// </summary>
        public ReactiveProperty<bool> IsDetailsOpen { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsSettingsOpen { get; private set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsPreviewAreaVisible { get; private set; } = new ReactiveProperty<bool>();
        /// <summary>
        /// Interaction requests raised to the view; where a callback is passed, as for file
        /// selection, it runs with the notification once the view has completed it.
        /// </summary>
        public InteractionRequest<SelectFileNotification> ShowSelectFileRequest { get; private set; } = new InteractionRequest<SelectFileNotification>();
        public InteractionRequest<ListBoxScrollNotification> ListBoxScrollRequest { get; private set; } = new InteractionRequest<ListBoxScrollNotification>();
        public InteractionRequest<FileGroupCloseNotification> FileGroupCloseRequest { get; private set; } = new InteractionRequest<FileGroupCloseNotification>();
        public InteractionRequest<Notification> ShowSystemMenuRequest { get; private set; } = new InteractionRequest<Notification>();
        public InteractionRequest<ShowDialogNotification> ShowDialogRequest { get; private set; } = new InteractionRequest<ShowDialogNotification>();
        public InteractionRequest<ShowLoadingDialogNotification> ShowLoadingDialogRequest { get; private set; } = new InteractionRequest<ShowLoadingDialogNotification>();
        /// <summary>
        /// Receives each added file's page list in AddPages and is disposed in Closed.
        /// </summary>
        private PageThumbnailMaker pageThumbnailMaker = new PageThumbnailMaker();

        /// <summary>
        /// Written by CancelPrintCommand and PrintPagesAsync and polled by the print loop; it
        /// starts as Standby, the enum's first value.
        /// </summary>
        private PrintOperationState printOperationState;

        /// <summary>
        /// True while ApplyStartupParams runs with input files, so OnCurrentPresetChanged returns
        /// before refreshing printer info; the input-file path refreshes it itself.
        /// ApplyStartupParams clears it at its end.
        /// </summary>
        private bool isNotRequiredUpdatePrinterInfoByPresetSelectionChanged = false;
        /// <summary>
        /// True until ApplyToPrinterSetting first runs. OnCurrentPresetChanged applies the first
        /// preset directly and every later one inside a loading dialog.
        /// </summary>
        private bool isFirstApplyPrinterSetting = true;
        /// <summary>
        /// Id of the last real preset chosen in the list, or Guid.Empty after a null choice. It is
        /// used to restore the list selection when the entry that opens preset management is
        /// picked.
        /// </summary>
        private Guid lastSelectedPresetId = Guid.Empty;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindowViewModel()
        {
            // Handlers are registered on the shared aggregator first, so they are in place before
            // the reactive wiring below runs.
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<CurrentPresetUpdatedEventArgs>>().Subscribe(OnCurrentPresetChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintCountChangedEventArgs>>().Subscribe(OnPrintCountChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PSUnitChangedEventArgs>>().Subscribe(OnPSUnitChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintableStateChangedEventArgs>>().Subscribe(OnPrintableStateChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<RollWidthSettingUpdatedEventArgs>>().Subscribe(OnRollWidthChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<StartupParamsChangedEventArgs>>().Subscribe(OnStartupParamsChanged);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintedPageClickEventArgs>>().Subscribe(OnPrintedPageClick);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PresetSavedEventArgs>>().Subscribe(OnPresetSaved);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PresetRemovedEventArgs>>().Subscribe(OnPresetRemoved);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs>>().Subscribe(OnRollWidthChangedWhenSelectPresetAndGetPrinterRollWidth);
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<NotifySelectNewPresetWorkAroundEventArgs>>().Subscribe(OnNotifySelectNewPresetEventArgs);
            // PrintOperation
            CurrentPrintOperationMode = AppStatus.Current.ObserveProperty(x => x.PrintOperationState, isPushCurrentValueAtFirst: true)
                .ToReactiveProperty(mode: ReactivePropertyMode.Default)
                .AddTo(Disposable);

            // PageItemCollection
            PageItemManager.Instance.PageItemCollection.CollectionChangedAsObservable().Subscribe((b) =>
            {
                // Adding or removing pages changes both the counters and whether anything is left
                // to print.
                UpdateStatusBarPageCount();
                UpdatePrintableState();
            }).AddTo(Disposable);
            // A change to any element's Count property re-evaluates IsPrintable.
            PageItemManager.Instance.PageItemCollection.ObserveElementObservableProperty(x => x.Count).Subscribe((item) =>
            {
                UpdatePrintableState();
            }).AddTo(Disposable);
            // A page's IsPrintable flag moves it between the printable and skipped counters only,
            // so only the status bar is refreshed.
            PageItemManager.Instance.PageItemCollection.ObserveElementObservableProperty(x => x.IsPrintable).Subscribe((item) =>
            {
                UpdateStatusBarPageCount();
            }).AddTo(Disposable);
            // A print status change affects both the counters and the printable check, because
            // only SelectCount and PrintError pages can be printed.
            PageItemManager.Instance.PageItemCollection.ObserveElementObservableProperty(x => x.CurrentPrintStatus).Subscribe((item) =>
            {
                UpdateStatusBarPageCount();
                UpdatePrintableState();
            }).AddTo(Disposable);

            // IsPresetEditing
            AppStatus.Current.ObserveProperty(x => x.IsPresetEditing, isPushCurrentValueAtFirst: true)
                .Subscribe((b) =>
                {
                    // Each of these AppStatus observers pushes its current value on subscription,
                    // so IsPrintable is evaluated during construction and again whenever the flag
                    // changes.
                    UpdatePrintableState();
                });

            // IsCheckingMismatch
            AppStatus.Current.ObserveProperty(x => x.IsCheckingMismatch, isPushCurrentValueAtFirst: true)
                .Subscribe((b) =>
                {
                    UpdatePrintableState();
                });

            // IsDuringAcquirePrinterInfo
            AppStatus.Current.ObserveProperty(x => x.IsDuringAcquirePrinterInfo, isPushCurrentValueAtFirst: true)
                .Subscribe((b) =>
                {
                    UpdatePrintableState();
                });

            // SelectedPreset
            SelectedPreset.Subscribe((p) =>
            {
                // Set for the whole handler; IsPresetSelectable observes it, so the preset list is
                // disabled while a change is processed.
                AppStatus.Current.IsPresetChanging = true;
                Log.Current.Debug($"=== {nameof(MainWindowViewModel)}.{nameof(SelectedPreset)}.{nameof(SelectedPreset.Subscribe)} - Start. Preset = {p?.PresetName ?? "Null"} ===");
                // Picking this list entry opens the preset management window instead of selecting
                // a preset.
                if (p?.IsDummyForShowPresetManagement == true)
                {
                    Log.Current.Debug($"{nameof(MainWindowViewModel)}.{nameof(SelectedPreset)}.{nameof(SelectedPreset.Subscribe)} - {nameof(SelectedPreset)}.{nameof(SelectedPreset.Value.IsDummyForShowPresetManagement)} = {p.IsDummyForShowPresetManagement}");
                    // Assigning SelectedPreset.Value inside this handler runs the handler again,
                    // and this flag makes such nested notifications of this entry do nothing while
                    // the window is shown.
                    if (AppStatus.Current.IsShowingPresetManagement)
                    {
                        // Ignore message, while showing preset management window.
                        return;
                    }
                    else
                    {
                        AppStatus.Current.IsShowingPresetManagement = true;
                        // Moves the list back to the last real preset before the dialog opens. The
                        // nested run sees IsShowingPresetManagement set and skips the apply step.
                        // First throws when no entry has that id, which includes Guid.Empty.
                        SelectedPreset.Value = PresetSettingManager.Instance.PresetSettingsForPresetListBind.First(x => x.PresetId.Equals(lastSelectedPresetId));
                        // The dialog receives a new PresetSetting built from the manager's current
                        // preset.
                        ShowDialogRequest.Raise(new ShowDialogNotification()
                        {
                            DialogType = typeof(PresetManagementWindow),
                            CurrentPresetSetting = new PresetSetting(PresetSettingManager.Instance.CurrentPreset.Value)
                        });
                        // Cleared once Raise has returned, so list changes made after that are
                        // applied normally again.
                        AppStatus.Current.IsShowingPresetManagement = false;
                    }
                    return;
                }

                // Syncs the list choice into the manager: the manager has none and the list has
                // one, so select it by id; the manager has one and the list is cleared, so clear
                // it; both are set with different ids, so switch. When both are null nothing
                // changes.
                if (PresetSettingManager.Instance.SelectedPreset.Value == null && p != null)
                {
                    // Select 
                    PresetSettingManager.Instance.SelectPreset(p.PresetId);
                }
                else if (PresetSettingManager.Instance.SelectedPreset.Value != null && p == null)
                {
                    PresetSettingManager.Instance.SelectedPreset.Value = null;
                }
                else if (PresetSettingManager.Instance.SelectedPreset.Value != null)
                {
                    // The third branch is reached only with p non-null, since the second covers a
                    // null p; choosing the preset that is already selected does nothing.
                    if (!PresetSettingManager.Instance.SelectedPreset.Value.PresetId.Equals(p.PresetId))
                    {
                        // The current-setting entry is not selected by id. The list is set to a
                        // new PresetSetting built from the first of PresetSettings, and that
                        // assignment runs this handler again with the new object.
                        if (p.IsCurrentSetting)
                        {
                            var deviceSetting = PresetSettingManager.Instance.PresetSettings.First();
                            SelectedPreset.Value = new PresetSetting(deviceSetting);
                        }
                        else
                        {
                            PresetSettingManager.Instance.SelectPreset(p.PresetId);
                        }
                    }
                }

                // Cleared before the apply step, so IsPresetSelectable turns true again even if
                // the apply step publishes events.
                AppStatus.Current.IsPresetChanging = false;

                // Only real presets are remembered, so the management entry can always restore a
                // previous choice.
                lastSelectedPresetId = p != null && !p.IsDummyForShowPresetManagement ? p.PresetId : Guid.Empty;
                // The preset is applied only when the manager has a selection and the management
                // window is not open, so the restore assignment made before the dialog does not
                // apply anything.
                if (PresetSettingManager.Instance.SelectedPreset.Value != null)
                {
                    if (!AppStatus.Current.IsShowingPresetManagement)
                    {
                        PresetSettingManager.Instance.SetCurrentPresetSetting(PresetSettingManager.Instance.SelectedPreset.Value);
                        // While a print-setting update is in progress, the events are not
                        // published. Otherwise, CurrentPresetUpdated with RequireUpdatePrinterInfo
                        // true makes OnCurrentPresetChanged refresh the printer info.
                        if (!AppStatus.Current.IsDuringUpdatePrintSetting)
                        {
                            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<CurrentPresetUpdatedEventArgs>>()
                                .Publish(new CurrentPresetUpdatedEventArgs() { RequireUpdatePrinterInfo = true });
                            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<SelectedPresetSettingChangedEventArgs>>()
                                .Publish(new SelectedPresetSettingChangedEventArgs());
                        }
                    }
                }
                Log.Current.Debug($"=== {nameof(MainWindowViewModel)}.{nameof(SelectedPreset)}.{nameof(SelectedPreset.Subscribe)} - End.   Preset = {p?.PresetName ?? "Null"} ===");
            });

            // SelectedItems
            PageItemManager.Instance.SelectedPageItems.CollectionChangedAsObservable().Subscribe((s) =>
            {
                // The preview follows every change of the selected pages.
                ShowPreviewThumbnail();
            });

            // The preset list can be used only when no preset is being edited, nothing is
            // printing, no preset change is running and no printer info is being acquired.
            // CombineLatest emits only after every source has a value, and the push-current-value
            // option gives each one at once.
            IsPresetSelectable = Observable.CombineLatest(
                AppStatus.Current.ObserveProperty(x => x.IsPresetEditing, isPushCurrentValueAtFirst: true).Select(x => !x),
                AppStatus.Current.ObserveProperty(x => x.IsPrinting, isPushCurrentValueAtFirst: true).Select(x => !x),
                AppStatus.Current.ObserveProperty(x => x.IsPresetChanging, isPushCurrentValueAtFirst: true).Select(x => !x),
                AppStatus.Current.ObserveProperty(x => x.IsDuringAcquirePrinterInfo, isPushCurrentValueAtFirst: true).Select(x => !x),
                (isNotPresetEditingMode, isNotPrintingMode, isNotPresetChangingMode, isNotDuringAcquirePrinterInfoMode) =>
                {
                    return isNotPresetEditingMode && isNotPrintingMode && isNotPresetChangingMode && isNotDuringAcquirePrinterInfoMode;
                })
                .ToReactiveProperty(mode: ReactivePropertyMode.Default);

            // The main menu is blocked while a preset is edited or a print runs.
            IsMenuOpenable = Observable.CombineLatest(
                AppStatus.Current.ObserveProperty(x => x.IsPresetEditing, isPushCurrentValueAtFirst: true).Select(x => !x),
                AppStatus.Current.ObserveProperty(x => x.IsPrinting, isPushCurrentValueAtFirst: true).Select(x => !x),
                (isNotPresetEditingMode, isNotPrintingMode) =>
                {
                    return isNotPresetEditingMode && isNotPrintingMode;
                })
                .ToReactiveProperty(mode: ReactivePropertyMode.Default);

            // The details and settings panes cannot be closed while a preset is being edited.
            IsDetailsClosable = AppStatus.Current.ObserveProperty(x => x.IsPresetEditing, isPushCurrentValueAtFirst: true)
                .Select(x => !x)
                .ToReactiveProperty(mode: ReactivePropertyMode.Default);

            IsSettingsClosable = AppStatus.Current.ObserveProperty(x => x.IsPresetEditing, isPushCurrentValueAtFirst: true)
                .Select(x => !x)
                .ToReactiveProperty(mode: ReactivePropertyMode.Default);

            // Close can execute only while nothing prints; the true argument starts the command
            // disabled until the first value arrives, and that value comes at once.
            CloseCommand = AppStatus.Current.ObserveProperty(x => x.IsPrinting, isPushCurrentValueAtFirst: true)
                .Select(x => !x)
                .ToReactiveCommand(true)
                .AddTo(Disposable);

            CloseCommand.Subscribe(() =>
            {
                // Until Loaded has finished applying startup parameters and set the load status,
                // Close requests are ignored.
                if (((Application.Current as App).GetAppStatusMainWindowLoadStatus()) == MainWindowLoadStatus.Loaded)
                {
                    Log.Current.Debug("CloseCommand.Subscribe");
                    CloseWindowRequest.Raise(new Notification());
                }
            });

            SelectFileCommand = new ReactiveCommand().AddTo(Disposable);
            SelectFileCommand.Subscribe((obj) =>
            {
                Log.Current.Debug("SelectFileCommand.Subscribe");
                // Multi-select dialog filtered to PDF, JPEG and TIFF extensions. The callback
                // passes the chosen paths to AddPages, which enforces the file and page limits.
                ShowSelectFileRequest.Raise(new SelectFileNotification()
                {
                    Filter = $"{Resources.IDS_File_Filter_SupportedFile_Extension}|*.PDF;*.JPG;*.JPEG;*.TIF;*.TIFF",
                    IsMultiSelect = true,
                }, (n) =>
                {
                    AddPages(n.SelectedFiles.ToList());
                });
            });

            // Removing a file group is allowed only while the operation mode is StartPrint, that
            // is, outside a print run.
            RemoveFileCommand = AppStatus.Current.ObserveProperty(x => x.PrintOperationState, isPushCurrentValueAtFirst: true)
                .Select(x => x == PrintOperationMode.StartPrint)
                .ToReactiveCommand(true)
                .AddTo(Disposable);
            // The parameter must be a CollectionViewGroup, because its Name is read as the group's
            // key. Every page whose GroupId equals that text is removed, along with its thumbnail
            // files.
            RemoveFileCommand.Subscribe((g) =>
            {
                Log.Current.Debug("RemoveFileCommand.Subscribe");
                // Nothing is removed unless the C06 confirmation is answered positively.
                var result = ShowMessage(MessageIds.C06);
                if (result.IsPositiveResult)
                {
                    var group = g as CollectionViewGroup;
                    var filePath = group.Name.ToString();

                    // Copied to a list first, so removing from the collection does not change the
                    // sequence being enumerated.
                    var removeTargets = PageItemManager.Instance.PageItemCollection.Where(x => x.GroupId.Value == filePath).ToList();
                    foreach (var item in removeTargets)
                    {
                        PageItemManager.Instance.PageItemCollection.Remove(item);
                        // The page is flagged as removed after it leaves the collection.
                        item.IsRemoved = true;

                        // A thumbnail that cannot be deleted is only logged, and the removal of
                        // the remaining pages continues.
                        if (item.ImageSource.Value != null)
                        {
                            try
                            {
                                File.Delete(item.ImageSource.Value);
                            }
                            catch (Exception ex)
                            {
                                Log.Current.Warn($"Could not delete thumbnail file.[{item.ImageSource.Value}]");
                                Log.Current.Warn(ex);
                            }
                        }
                        // The full-size image file is deleted the same way, independently of
                        // whether the thumbnail deletion worked.
                        if (item.ImageSourceFull.Value != null)
                        {
                            try
                            {
                                File.Delete(item.ImageSourceFull.Value);
                            }
                            catch (Exception ex)
                            {
                                Log.Current.Warn($"Could not delete thumbnail(Full) file.[{item.ImageSourceFull.Value}]");
                                Log.Current.Warn(ex);
                            }
                        }
                    }
                }
            });

            // Enabled only while at least one page is selected. The false argument starts the
            // command disabled, because the selection stream emits nothing until the selection
            // first changes.
            RemoveFilesCommand = PageItemManager.Instance.SelectedPageItems.CollectionChangedAsObservable()
                .Select(b => PageItemManager.Instance.SelectedPageItems.Count > 0)
                .ToReactiveCommand(false)
                .AddTo(Disposable);
            // Removes whole files rather than single pages: each selected page contributes its
            // file Guid, and every page sharing that Guid goes. For example, selecting page 2 of a
            // 5-page PDF removes all five pages.
            RemoveFilesCommand.Subscribe((g) =>
            {
                Log.Current.Debug("RemoveFileCommand.Subscribe");
                var result = ShowMessage(MessageIds.C14);
                if (result.IsPositiveResult)
                {
                    // Each Guid is collected once, so a file with several selected pages is
                    // processed a single time.
                    var fileGuids = new List<Guid>();
                    foreach (var file in PageItemManager.Instance.SelectedPageItems)
                    {
                        if (!fileGuids.Contains(file.Guid.Value))
                        {
                            fileGuids.Add(file.Guid.Value);
                        }
                    }

                    foreach (var id in fileGuids)
                    {
                        // Snapshot taken before removal, for the same reason as in the group
                        // removal.
                        var removeTargets = PageItemManager.Instance.PageItemCollection.Where(x => x.Guid.Value == id).ToList();
                        foreach (var item in removeTargets)
                        {
                            PageItemManager.Instance.PageItemCollection.Remove(item);
                            item.IsRemoved = true;

                            if (item.ImageSource.Value != null)
                            {
                                try
                                {
                                    File.Delete(item.ImageSource.Value);
                                }
                                catch (Exception ex)
                                {
                                    Log.Current.Warn($"Could not delete thumbnail file.[{item.ImageSource.Value}]");
                                    Log.Current.Warn(ex);
                                }
                            }

                            if (item.ImageSourceFull.Value != null)
                            {
                                try
                                {
                                    File.Delete(item.ImageSourceFull.Value);
                                }
                                catch (Exception ex)
                                {
                                    Log.Current.Warn($"Could not delete thumbnail(Full) file.[{item.ImageSourceFull.Value}]");
                                    Log.Current.Warn(ex);
                                }
                            }
                        }
                    }
                }
            });

            MinimizeCommand = new ReactiveCommand().AddTo(Disposable);
            MinimizeCommand.Subscribe(() =>
            {
                // The window state properties are only set here; the view reacts to
                // CurrentWindowState.
                CurrentWindowState.Value = WindowState.Minimized;
            });

            RestoreCommand = new ReactiveCommand().AddTo(Disposable);
            RestoreCommand.Subscribe(() =>
            {
                CurrentWindowState.Value = WindowState.Normal;
            });

            MaximizeCommand = new ReactiveCommand().AddTo(Disposable);
            MaximizeCommand.Subscribe(() =>
            {
                CurrentWindowState.Value = WindowState.Maximized;
            });

            ShowSystemMenuCommand = new ReactiveCommand().AddTo(Disposable);
            ShowSystemMenuCommand.Subscribe(() =>
            {
                // Asks the view to show the window's system menu.
                ShowSystemMenuRequest.Raise(new Notification() { });
            });

            ShowPreferencesCommand = new ReactiveCommand().AddTo(Disposable);
            ShowPreferencesCommand.Subscribe(() =>
            {
                Log.Current.Debug("ShowPreferencesCommand.Subscribe");
                ShowPreferences();
            });

            HowToCommand = new ReactiveCommand().AddTo(Disposable);
            HowToCommand.Subscribe(() =>
            {
                ShowHowTo();
            });

            ShowAboutCommand = new ReactiveCommand().AddTo(Disposable);
            ShowAboutCommand.Subscribe(() =>
            {
                Log.Current.Debug("ShowAboutCommand.Subscribe");
                ShowAbout();
            });

            ShowHelpCommand = new ReactiveCommand().AddTo(Disposable);
            ShowHelpCommand.Subscribe(() =>
            {
                Log.Current.Debug("ShowHelpCommand.Subscribe");
                ShowHelp();
            });

            // Pairs each routed command with the ReactiveCommand created just above; it must come
            // after those assignments or the values would be null.
            AdditionalRegisterCommands = new Dictionary<RoutedCommand, ICommand>()
            {
                {   MainMenu.ShowPreferencesCommand ,ShowPreferencesCommand },
                {   MainMenu.HowToCommand ,HowToCommand },
                {   MainMenu.ShowAboutCommand ,ShowAboutCommand },
                {   ApplicationCommands.Help, ShowHelpCommand  },
            };

            // Can execute only while IsPrintable is true.
            StartPrintCommand = new ReactiveCommand(this.IsPrintable).AddTo(Disposable);
            StartPrintCommand.Subscribe(async (b) =>
            {
                Log.Current.Debug("StartPrintCommand.Subscribe");
                // Pending mismatch checks are aborted, printer info is refreshed, and then every
                // page is queued again, so the checks run against the fresh printer info.
                MismatchChecker.Current.Abort();
                await PicSetting.Current.UpdatePrinterInfoAsync();
                PageItemManager.Instance.PageItemCollection.ToList().ForEach(pi =>
                {
                    MismatchChecker.Current.AddFile(pi);
                });

                // For Hybrid SDPF.
                if (!PicSetting.Current.PrinterInfo.IsValid)
                {
                    // Invalid printer info ends the command with message A08 and no printing; the
                    // pages are still queued for checking.
                    ShowMessage(MessageIds.A08);
                    return;
                }

                // Polls every 100 ms until the mismatch checks finish, so pages put on hold by a
                // check are not picked for printing.
                while (AppStatus.Current.IsCheckingMismatch)
                {
                    await Task.Delay(100);
                }

                // The total is fixed before the run and serves as the progress denominator;
                // PrintRetryPrepare then resets the progress and the mode.
                UpdateAllPrintingPagesCount();
                await PrintPagesAsync();
                PrintRetryPrepare();
            });

            // Follows AppStatus.IsPrintCancelable, which PrintPagesAsync clears before sending the
            // last page.
            CancelPrintCommand = AppStatus.Current.ObserveProperty(x => x.IsPrintCancelable, isPushCurrentValueAtFirst: true)
                .ToReactiveCommand(true)
                .AddTo(Disposable);
            CancelPrintCommand.Subscribe((b) =>
            {
                Log.Current.Debug("CancelPrintCommand.Subscribe");
                // Pause holds the print loop at the start of its next page while C07 is open; the
                // page already being sent is not interrupted. A positive answer cancels, any other
                // answer resumes.
                printOperationState = PrintOperationState.Pause;
                var result = ShowMessage(MessageIds.C07);
                if (result.IsPositiveResult)
                {
                    printOperationState = PrintOperationState.Canceled;
                }
                else
                {
                    printOperationState = PrintOperationState.Printing;
                }
            });

            DetailsOpenCommand = new ReactiveCommand().AddTo(Disposable);
            // Opens the details pane, which closes the settings pane, and scrolls the page list to
            // the item passed as the parameter.
            DetailsOpenCommand.Subscribe((item) =>
            {
                Log.Current.Debug("DetailsOpenCommand.Subscribe");
                IsDetailsOpen.Value = true;
                ListBoxScrollRequest.Raise(new ListBoxScrollNotification()
                {
                    ScrollTo = ListBoxScrollNotification.Scroll.ToItem,
                    Item = item
                });
            });

            // Opening one pane closes the other; closing a pane never opens the other.
            IsDetailsOpen.Subscribe((isOpen) =>
            {
                if (isOpen)
                {
                    IsSettingsOpen.Value = false;
                }
            });

            IsSettingsOpen.Subscribe((isOpen) =>
            {
                if (isOpen)
                {
                    IsDetailsOpen.Value = false;
                }
            });

            // The preview area is shown while either pane is open.
            IsPreviewAreaVisible = Observable.CombineLatest(IsDetailsOpen, IsSettingsOpen, (details, setting) =>
                    {
                        return details || setting;
                    })
                    .ToReactiveProperty(mode: ReactivePropertyMode.Default);
        }

        /// <summary>  
        /// PresetSaved EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private void OnPresetSaved(PresetSavedEventArgs args)
        {
            // The list entries are rebuilt before the lookup, so the saved preset is found by id
            // among the new entries. Selecting it runs the SelectedPreset handler, and when no
            // entry matches the selection is left unchanged.
            PresetSettingManager.Instance.RefreshDummyPresetSettingsWhenClosePresetManagement();

            var selectedPreset = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(p => { return p.PresetId.Equals(args.PresetId); });
            if (selectedPreset != null)
            {
                SelectedPreset.Value = selectedPreset;
            }
        }
        /// <summary>  
        /// PresetRemoved EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private void OnPresetRemoved(PresetRemovedEventArgs args)
        {
            // Only the removal of the selected preset changes the selection: the list moves to its
            // top entry and the manager switches to its current setting.
            PresetSettingManager.Instance.RefreshDummyPresetSettingsWhenClosePresetManagement();

            if (args.IsSelectedPreset)
            {
                // Selected Top.
                SelectedPreset.Value = PresetSettingManager.Instance.PresetSettingsForPresetListBind.First();
                // Set changed in setting.
                PresetSettingManager.Instance.SelectCurrentSetting();
            }
        }
        /// <summary>
        /// When select a preset and update roll width when get printer roll width.
        /// </summary>
        /// <param name="obj"></param>
        private void OnRollWidthChangedWhenSelectPresetAndGetPrinterRollWidth(RollWidthChangedWhenSelectPresetAndGetPrinterRollWidthEventArgs obj)
        {
            // Selects the list's current-setting entry, or null when there is none.
            SelectedPreset.Value = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(x => x.IsCurrentSetting);
        }

        /// <summary>
        /// Work around for select new preset setting 
        /// </summary>
        /// <param name="args"></param>
        private void OnNotifySelectNewPresetEventArgs(NotifySelectNewPresetWorkAroundEventArgs args)
        {
            var selectedPreset = args.NewPresetSetting;
            // Selects the list entry with the new preset's id, or null when none matches;
            // args.NewPresetSetting must not be null.
            SelectedPreset.Value = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(x => x.PresetId.Equals(selectedPreset.PresetId));
        }

        /// <summary>  
        /// CurrentPresetUpdated EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private void OnCurrentPresetChanged(CurrentPresetUpdatedEventArgs args)
        {
            // Called for every CurrentPresetUpdated event, including those published by the
            // SelectedPreset handler.
            var currentPreset = PresetSettingManager.Instance.CurrentPreset.Value;

            Log.Current.Debug($"MainWindow {nameof(OnCurrentPresetChanged)} Start. Preset={(currentPreset == null ? "Null" : currentPreset.PresetName)}");

            // Mismatch checks are aborted before the printer settings change, since their results
            // would belong to the old settings.
            MismatchChecker.Current.Abort();

            // The first application happens directly. Later ones run inside a loading dialog and
            // then publish CurrentPrintSettingUpdated.
            if (isFirstApplyPrinterSetting)
            {
                ApplyToPrinterSetting(currentPreset);
            }
            else
            {
                ShowLoadingDialog(() =>
                {
                    Log.Current.Debug($"=== {nameof(ApplyToPrinterSetting)} - Start. Preset = {currentPreset.PresetName} ===");
                    ApplyToPrinterSetting(currentPreset);
                    EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<CurrentPrintSettingUpdatedEventArgs>>().Publish(new CurrentPrintSettingUpdatedEventArgs());
                    Log.Current.Debug($"=== {nameof(ApplyToPrinterSetting)} - End.   Preset = {currentPreset.PresetName} ===");
                });
            }

            // The printer-info refresh is skipped for a null preset, during printer-info
            // acquisition, during startup with input files and during preset import.
            if (currentPreset != null)
            {
                if (AppStatus.Current.IsDuringAcquirePrinterInfo)
                {
                    // Do not update while acquire printer information (in NotifyUpdateRollWidth)
                }
                else
                {
                    if (isNotRequiredUpdatePrinterInfoByPresetSelectionChanged)
                    {
                        Log.Current.Debug($"=== {nameof(isNotRequiredUpdatePrinterInfoByPresetSelectionChanged)} = True. ===");
                        return;
                    }
                    if (AppStatus.Current.IsDuringImportPreset)
                    {
                        Log.Current.Debug("=== AppStatus.Current.IsDuringImportPreset = True. ===");
                        return;
                    }
                    // Update core setting and Get Printer Info Async.
                    Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                    {
                        // Printer info is refreshed only when the event asks for it.
                        // PrinterInfoUpdated is published and every page is queued for checking
                        // again in both cases.
                        if (args.RequireUpdatePrinterInfo)
                        {
                            Log.Current.Debug($"=== {nameof(PicSetting.UpdatePrinterInfoAsync)} - Start. Preset = {currentPreset.PresetName} ===");
                            await PicSetting.Current.UpdatePrinterInfoAsync();
                            Log.Current.Debug($"=== {nameof(PicSetting.UpdatePrinterInfoAsync)} - End.   Preset = {currentPreset.PresetName} ===");
                        }
                        EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrinterInfoUpdatedEventArgs>>().Publish(new PrinterInfoUpdatedEventArgs());
                        PageItemManager.Instance.PageItemCollection.ToList().ForEach(pi =>
                        {
                            MismatchChecker.Current.AddFile(pi);
                        });

                        // For Hybrid SDPF.
                        if (args.RequireUpdatePrinterInfo)
                        {
                            // A08 is shown only after a refresh actually took place.
                            if (!PicSetting.Current.PrinterInfo.IsValid)
                            {
                                ShowMessage(MessageIds.A08);
                            }
                        }

                        // Published last, after the refresh and the re-queueing.
                        EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<ApplyPrintSettingCompletedEventArgs>>().Publish(new ApplyPrintSettingCompletedEventArgs());
                    }));
                }
            }

            Log.Current.Debug($"MainWindow {nameof(OnCurrentPresetChanged)} End.");
        }

        /// <summary>  
        /// PrintCountChanged EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private void OnPrintCountChanged(PrintCountChangedEventArgs args)
        {
            // A copies change can switch IsPrintable, because a current preset with CopiesCount 0
            // cannot print.
            UpdatePrintableState();
        }

        /// <summary>  
        /// PSUnitChanged EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private async void OnPSUnitChanged(PSUnitChangedEventArgs args)
        {
            // async void handler: it polls every 100 ms until the print settings are applied, then
            // shows A09 once, and any exception is swallowed so it cannot escape the handler.
            try
            {
                // Waits until the settings are applied, then shows the message once.
                while (!AppStatus.Current.IsApplyPrintSettingCompleted)
                {
                    await Task.Delay(100);
                }
                ShowMessage(MessageIds.A09);
            }
            catch { }
        }

        /// <summary>  
        /// PrintableStateChanged EventArgs.  
        /// </summary>  
        /// <param name="args"></param>  
        private void OnPrintableStateChanged(PrintableStateChangedEventArgs args)
        {
            // The new flag is written to every selected page, and each write also refreshes the
            // status bar through the element observer.
            var isPrintable = args.IsPrintable;
            var selectedGroup = PageItemManager.Instance.SelectedPageItems.ToList();
            selectedGroup.ForEach(p =>
            {
                p.IsPrintable.Value = isPrintable;
            });
            UpdatePrintableState();
        }

        private void OnRollWidthChanged(RollWidthSettingUpdatedEventArgs obj)
        {
            // After a roll width change, every page is queued again for a mismatch check.
            PageItemManager.Instance.PageItemCollection.ToList().ForEach(pi =>
            {
                MismatchChecker.Current.AddFile(pi);
            });
        }

        private void OnPrintedPageClick(PrintedPageClickEventArgs obj)
        {
            var item = obj.PageItem;

            // A click event without a page is ignored; otherwise only that page is re-checked.
            if (item == null)
            {
                return;
            }

            MismatchChecker.Current.AddFile(item);
        }

        /// <summary>
        /// Applies startup parameters again with isLoaded true, which skips the saved-preset
        /// fallback, the settings-panel wait and the initial printer-info refresh; exceptions are
        /// swallowed because the handler is async void.
        /// </summary>
        private async void OnStartupParamsChanged(StartupParamsChangedEventArgs args)
        {
            try
            {
                await ApplyStartupParams(isLoaded: true);
            }
            catch { }
        }

        /// <summary>  
        /// View is loaded.  
        /// </summary>  
        public async override void Loaded()
        {
            // async void override; every failure in the startup sequence is swallowed by the catch
            // below.
            base.Loaded();
            try
            {
                var app = Application.Current as App;
                // The work is started through Task.Run but immediately marshalled back to the
                // dispatcher, because ApplyStartupParams touches UI-bound state. InvokeAsync with
                // an async lambda yields a task of a task, and Unwrap gives one that completes
                // when ApplyStartupParams does.
                var taskApplyStartupParams = Task.Run(async () =>
                {
                    await app.Dispatcher.InvokeAsync(async () =>
                    {
                        await ApplyStartupParams(isLoaded: false);

                        // Published only when the open-file message window has not been closed
                        // yet.
                        if (!app.GetAppStatusIsOpenFileMessageWindowClosed())
                        {
                            app.eventAggregator.GetEvent<PubSubEvent<AppendFileMessageWindowCloseToReOpenEventArgs>>().Publish(new AppendFileMessageWindowCloseToReOpenEventArgs());
                        }
                    }).Task.Unwrap();
                });

                // Shows a loading dialog whose action blocks in 100 ms sleeps until the settings
                // panel reports it is initialized.
                await app.Dispatcher.InvokeAsync(async () =>
                {
                    ShowLoadingDialog(() => { while (!AppStatus.Current.IsSettingsPanelInitialized) System.Threading.Thread.Sleep(100); });
                    await Task.Delay(1);
                });

                // The load status is marked Loaded only after startup parameters have been
                // applied. CloseCommand does nothing until then. The wait is awaited, because
                // ApplyStartupParams runs on this thread.
                await taskApplyStartupParams;

                // Set only after startup parameters, including any startup print, have completed;
                // from then on CloseCommand closes the window.
                app.SetAppStatusMainWindowLoadStatus(MainWindowLoadStatus.Loaded);
            }
            catch { }

            // DO NOT REMOVE.
            await Task.Delay(1);
        }

        /// <summary>
        /// On close request.
        /// </summary>
        /// <returns></returns>
        public override bool Closing()
        {
            // If printing, do not close immediately.
            if (AppStatus.Current.IsPrinting)
            {
                // Reports to the base class that the close must not proceed at once while a print
                // runs; otherwise false.
                return true;
            }
            return false;
        }

        public override void Closed()
        {
            // Background workers are disposed and temporary files removed before the base cleanup,
            // and the close event for the other windows is published last.
            pageThumbnailMaker.Dispose();
            MismatchChecker.Current.Dispose();
            AppTemp.Current.Remove();
            base.Closed();

            // because this window was closing, do start closing others.
            (Application.Current as App).eventAggregator.GetEvent<PubSubEvent<MainWindowCloseEventArgs>>().Publish(new MainWindowCloseEventArgs());
        }

        /// <summary>
        /// Startup sequence: select a preset, wait for the settings panel on the first run, then
        /// add input files and optionally print. isLoaded false means the first run from Loaded;
        /// true means a re-run after startup parameters change.
        /// </summary>
        private async Task ApplyStartupParams(bool isLoaded)
        {
            var app = Application.Current as App;
            var startupParam = app.StartupParam;

            // isNotRequiredUpdatePrinterInfoByPresetSelectionChanged : When Input Files are specified, do not UpdatePrinterInfo when SetPreset. It is executed when "AddPages" called.
            isNotRequiredUpdatePrinterInfoByPresetSelectionChanged = startupParam.IsInputFilesSpecified;
            // Set only when the named preset was found or the saved or first preset was restored
            // on the first run; it gates the startup print.
            var isPresetSelectionSucceed = false;
            // Preset
            if (startupParam.IsPresetSpecified)
            {
                // Presets are matched by exact name using string.Equals, which is ordinal and
                // case-sensitive.
                var ps = PresetSettingManager.Instance.PresetSettings.FirstOrDefault(x => x.PresetName.Equals(startupParam.PresetName));
                // Imported or previous preset
                if (ps != null)
                {
                    SetPreset(ps);
                    // If SetPreset left the list without a selection, the list entry with the same
                    // id is selected directly.
                    if (SelectedPreset.Value == null)
                    {
                        var preset = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(x => x.PresetId.Equals(ps.PresetId));
                        SelectedPreset.Value = preset;
                    }
                    isPresetSelectionSucceed = true;
                }

                // When specified preset is NOT Imported or previous preset, select the first preset.
                else
                {
                    // An unknown preset name shows A07 and falls back to the first preset. The
                    // skip flag is cleared so this fallback refreshes printer info, and the
                    // startup print stays off.
                    ShowMessage(MessageIds.A07);
                    isNotRequiredUpdatePrinterInfoByPresetSelectionChanged = false;
                    SetPreset(PresetSettingManager.Instance.PresetSettings[0]);
                }

                // Applyed preset param is applied. change to current preset.
                PresetSettingManager.Instance.SetCurrentPresetSetting(PresetSettingManager.Instance.SelectedPreset.Value);
            }
            // Based Preset Ignored 
            else
            {
                // Without a preset parameter, only the first run selects anything: the preset
                // saved as SelectedPresetId, or the first one. ElementAt(0) throws when there are
                // no presets.
                if (!isLoaded)
                {
                    // previous Selected Preset
                    var preset = PresetSettingManager.Instance.PresetSettings.FirstOrDefault(
                        x => x.PresetId == Commons.AppSettings.Current.Data.SelectedPresetId);
                    //  OR First Value
                    if (preset == null)
                    {
                        preset = PresetSettingManager.Instance.PresetSettings.ElementAt(0);
                    }
                    SetPreset(preset);
                    if (SelectedPreset.Value == null)
                    {
                        var p = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(x => x.PresetId.Equals(preset.PresetId));
                        SelectedPreset.Value = p;
                    }
                    // Current preset have not been applied.
                    // because MainWindowViewModel.SelectedPreset.Subscribe's PresetSettingManager.Instance.CurrentPreset.Value is null.
                    // So set setting manually.
                    PresetSettingManager.Instance.SetCurrentPresetSetting(PresetSettingManager.Instance.SelectedPreset.Value);
                    // Restoring the saved or first preset counts as a successful selection,
                    // although the startup print still requires IsPresetSpecified.
                    isPresetSelectionSucceed = true;
                }
            }

            // Wait Init Setting end for "Curr Setting" 
            if (!isLoaded)
            {
                // Other components are told that startup parameters are applied, and the method
                // waits in 100 ms steps for the settings panel before adding files.
                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<ApplyStartupParamsCompletedEventArgs>>().Publish(new ApplyStartupParamsCompletedEventArgs());

                while (AppStatus.Current.IsSettingsPanelInitialized == false)
                {
                    await Task.Delay(100);
                }
            }

            // Added by inputFiles
            if (startupParam.IsInputFilesSpecified)
            {
                // The first run aborts pending checks and refreshes printer info itself; a re-run
                // only waits for any acquisition already in progress.
                if (!isLoaded)
                {
                    MismatchChecker.Current.Abort();
                    await PicSetting.Current.UpdatePrinterInfoAsync();
                }

                while (AppStatus.Current.IsDuringAcquirePrinterInfo)
                {
                    await Task.Delay(100);
                }
                // AddPages returns false only when the file or page limit is exceeded. Unsupported
                // files still count as success.
                var isAddFilesSucceed = AddPages(startupParam.InputFiles);
                while (AppStatus.Current.IsCheckingMismatch)
                {
                    await Task.Delay(100);
                }
                // Re-evaluated after the mismatch wait, so the printable check sees the final page
                // statuses.
                UpdatePrintableState();

                // Startup Print
                if (!startupParam.IsNoPrintSpecified &&
                    startupParam.IsPresetSpecified &&
                    isAddFilesSucceed &&
                    isPresetSelectionSucceed)
                {
                    // Ready to Print.
                    while (AppStatus.Current.IsPrinting)
                    {
                        // Waits for any running print before starting this one.
                        await Task.Delay(100);
                    }
                    // Printing starts only if the page, preset and printer checks allow it; the
                    // sequence matches StartPrintCommand after its own waits.
                    if (IsPrintable.Value)
                    {
                        UpdateAllPrintingPagesCount();
                        await PrintPagesAsync();
                        PrintRetryPrepare();
                    }
                }
            }

            // Cleared on every exit path that reaches the end, so later preset changes refresh
            // printer info again.
            isNotRequiredUpdatePrinterInfoByPresetSelectionChanged = false;
        }

        /// <summary>
        /// Set preset for init.
        /// </summary>
        /// <param name="srcPresetSetting"></param>
        private void SetPreset(PresetSetting srcPresetSetting)
        {
            // Applies a preset during startup and optionally overrides its copy count from the
            // startup parameters.
            var startupParam = (Application.Current as App).StartupParam;
            Boolean isSpecifiedCopyCount = false;
            int copyCount = 1;
            // The copies parameter is used only if it parses as an integer from 1 to 99. "0",
            // "100" or non-numeric text leaves the preset's own copy count.
            if (startupParam.IsCopiesSpecified && int.TryParse(startupParam.Copies, out copyCount))
            {
                if ((copyCount >= 1) && (copyCount <= 99))
                {
                    isSpecifiedCopyCount = true;
                }
            }

            if (isSpecifiedCopyCount == true)
            {
                // With a copy override, the source preset is first made the current setting. A new
                // PresetSetting is then built from the first entry of PresetSettings with
                // CopiesCount replaced and set as the manager's selection.
                PresetSettingManager.Instance.SetCurrentPresetSetting(srcPresetSetting);    // Apply Setting (except CopyCount)

                var preset = new PresetSetting(PresetSettingManager.Instance.PresetSettings.First());
                preset.CopiesCount = copyCount;
                PresetSettingManager.Instance.SelectedPreset.Value = preset;                // Apply CopyCount (appStatus must not be modified while apply)
            }
            else
            {
                // Without an override, the source preset itself becomes the manager's selection.
                PresetSettingManager.Instance.SelectedPreset.Value = srcPresetSetting;
            }

            // The preset list follows the selection; its subscription applies the preset to the driver, also
            // when the list already shows that entry (the current setting after /copies).
            var listedPreset = PresetSettingManager.Instance.PresetSettingsForPresetListBind.FirstOrDefault(x => x.PresetId.Equals(PresetSettingManager.Instance.SelectedPreset.Value.PresetId));
            // ReactiveProperty by default does not notify when the same value is assigned again,
            // so ForceNotify is needed to run the SelectedPreset handler when the list already
            // shows this entry.
            if (listedPreset == SelectedPreset.Value)
            {
                SelectedPreset.ForceNotify();
            }
            else
            {
                SelectedPreset.Value = listedPreset;
            }
        }

        /// <summary>
        /// Show preferences window.
        /// </summary>
        private void ShowPreferences()
        {
            // The preferences, debug and about windows open through the same dialog request, which
            // is given only the window type.
            ShowDialogRequest.Raise(new ShowDialogNotification()
            {
                DialogType = typeof(PreferencesWindow)
            });
        }

        /// <summary>
        /// Show debug window input command.
        /// </summary>
        private void ShowDebugSetting()
        {
            ShowDialogRequest.Raise(new ShowDialogNotification()
            {
                DialogType = typeof(DebugSettingWindow)
            });
        }

        /// <summary>
        /// Show how to window.
        /// </summary>
        private void ShowHowTo()
        {
            string url;
            // The "zh-Hans" interface language gets the alternative how-to address; every other
            // language gets the default one.
            if (ResourceService.Current.GetInternalLanguageId() == "zh-Hans")
            {
                url = HOW_TO_ZH_HANS_URL;
            }
            else
            {
                url = HOW_TO_URL;
            }

            // Open default browser.
            try
            {
                // Process.Start with an address hands it to the shell's default handler. Failure
                // is logged and not shown to the user.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                Log.Current.Error("Failed to show how to.");
                Log.Current.Debug(ex);
            }
        }

        /// <summary>
        /// Show about window.
        /// </summary>
        private void ShowAbout()
        {
            ShowDialogRequest.Raise(new ShowDialogNotification()
            {
                DialogType = typeof(AboutWindow)
            });
        }

        /// <summary>
        /// Show help ewindow.
        /// </summary>
        private void ShowHelp()
        {
            var helpFileSuffix = CalroVik.Properties.Resources.IDS_MainMenu_HelpFileSuffix;
            // The address is the base, then the localized suffix, then "/manual.pdf"; for a suffix
            // S it reads base + S + "/manual.pdf".
            var helpFileName = HELP_BASE_URL + helpFileSuffix + "/manual.pdf";

            // Open default browser.
            try
            {
                System.Diagnostics.Process.Start(helpFileName);
            }
            catch (Exception ex)
            {
                Log.Current.Error("Failed to show help.");
                Log.Current.Debug(ex);
            }
        }

        /// <summary>
        /// Show loading dialog.
        /// </summary>
        /// <param name="action"></param>
        private void ShowLoadingDialog(Action action)
        {
            // The action passed in runs under the loading dialog that the view shows for this
            // request.
            ShowLoadingDialogRequest.Raise(new ShowLoadingDialogNotification()
            {
                Action = action,
            });
        }

        /// <summary>
        /// DropOver EventArgs.
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Drops are refused outside StartPrint mode, which includes the whole time a print
            // runs.
            if (CurrentPrintOperationMode.Value != PrintOperationMode.StartPrint)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // The data must be a DataObject that carries a file drop list. One supported file is
            // enough to allow the drop, and unsupported ones are reported later by AddPages.
            var files = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
            dropInfo.Effects = files.Any(fname => FileTypeExtention.GetFileType(fname) != FileType.Unsupported) ? DragDropEffects.Copy : DragDropEffects.None;
        }
        /// <summary>
        /// DropEvent EventArgs.
        /// </summary>
        /// <param name="dropInfo"></param>
        public void Drop(IDropInfo dropInfo)
        {
            Log.Current.Debug("Drop");
            // Checked again on Drop, because the mode can change between DragOver and the drop.
            if (CurrentPrintOperationMode.Value != PrintOperationMode.StartPrint)
            {
                Log.Current.Debug("Drop -> Ignore(reason:PrintOperationMode!=StartPrint)");
                return;
            }

            (Application.Current as App).eventAggregator.GetEvent<PubSubEvent<DropFilesMainWindowEventArgs>>().Publish(new DropFilesMainWindowEventArgs() { });

            var files = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
            // The file drop list is passed to AddPages as it stands, in its original order.
            AddPages(files.ToList());
        }
        /// <summary>
        /// add Page.
        /// </summary>
        /// <param name="file"></param>
        public void AddPage(string file)
        {
            // Single-file entry point; the result of AddPages is discarded.
            AddPages(new List<string>() { file });
        }

        /// <summary>
        /// add Pages.
        /// </summary>
        /// <param name="files"></param>
        private bool AddPages(List<string> files)
        {
            // Adds files in two phases. Page items for every file are generated and checked
            // against the limits first; the collection, selection, thumbnails and mismatch checks
            // change only after all files passed.
            Log.Current.Debug("AddPages-S");
            var maxFileNum = AppSettings.Current.MaxFileNum;
            var maxPageNum = AppSettings.Current.MaxPageNum;
            List<string> unSupportFiles = new List<string>();
            // Check File Count.
            if (files.Count > maxFileNum)
            {
                // A04 is shown when more files are given than MaxFileNum, and nothing is added.
                ShowMessage(MessageIds.A04);
                return false;
            }

            // Generate Page Setting.
            var maybeAddedFiles = new List<List<PageItem>>();
            // Flat list of all new pages, while maybeAddedFiles keeps them grouped per file for
            // the thumbnail maker and the mismatch checker.
            var pageItems = new List<PageItem>();

            foreach (var file in files)
            {
                try
                {
                    // A file that fails to generate page items is skipped and its name collected;
                    // the remaining files are still processed.
                    var addedItems = PageItemManager.GeneratePageItems(file);

                    // Keep application state
                    maybeAddedFiles.Add(addedItems);
                    pageItems.AddRange(addedItems);

                    // Check Page Count per file.
                    if (PageItemManager.Instance.PageItemCollection.Count + pageItems.Count > maxPageNum)
                    {
                        // The page limit counts existing pages plus all pages generated so far.
                        // For example, with 95 pages loaded, a limit of 100 and two 3-page files,
                        // the second file reaches 101, so A04 is shown and neither file is added.
                        ShowMessage(MessageIds.A04);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Current.Debug($"AddPages Error -> Skip[{file}]");
                    Log.Current.Debug(ex);
                    unSupportFiles.Add(System.IO.Path.GetFileName(file));
                }
            }

            // Application State is changed from this point.
            // PageItemCollection is change, PageThumbnailMaker Work
            PageItemManager.Instance.PageItemCollection.AddRange(pageItems);

            // The first page of the last successfully generated file becomes the only selected
            // page, and the settings pane opens. If that file produced no pages, the selection is
            // not changed.
            var lastAddItems = maybeAddedFiles.LastOrDefault();
            if (lastAddItems != null)
            {
                var scrollSelectPage = lastAddItems.FirstOrDefault();
                if (scrollSelectPage != null)
                {
                    foreach (var page in PageItemManager.Instance.PageItemCollection)
                    {
                        page.IsSelected.Value = false;
                    }

                    scrollSelectPage.IsSelected.Value = true;

                    IsSettingsOpen.Value = true;
                }
            }
            // The list always scrolls to the bottom, where the new pages were appended.
            ListBoxScrollRequest.Raise(new ListBoxScrollNotification()
            {
                ScrollTo = ListBoxScrollNotification.Scroll.ToBottom,
            });

            foreach (var file in maybeAddedFiles)
            {
                // Thumbnails and mismatch checks are queued per file, after the pages are in the
                // collection.
                pageThumbnailMaker.AddFile(file);
            }

            foreach (var file in maybeAddedFiles)
            {
                MismatchChecker.Current.AddFile(file);
            }

            if (unSupportFiles.Count > 0)
            {
                // A02 lists the names of skipped files, and the method still returns true, even if
                // every file was skipped.
                ShowMessage(MessageIds.A02, unSupportFiles.ToArray());
            }
            Log.Current.Debug("AddPages-E");
            return true;
        }

        /// <summary>
        /// Print.
        /// </summary>
        private async Task<bool> PrintPagesAsync()
        {
            // Marks the run as started before the page list is built.
            // AppStatus.PrintOperationState Cancel switches the UI from the start button to
            // cancelling.
            AppStatus.Current.IsPrinting = true;
            AppStatus.Current.IsPrintCancelable = true;
            AppStatus.Current.PrintOperationState = PrintOperationMode.Cancel;
            printOperationState = PrintOperationState.Printing;
            // Pages eligible for printing have status SelectCount or PrintError and IsPrintable
            // set. The snapshot fixes the run, so pages added later are not printed in it.
            var printPages = PageItemManager.Instance.PageItemCollection.Where(p => (p.CurrentPrintStatus.Value == PrintStatus.SelectCount || p.CurrentPrintStatus.Value == PrintStatus.PrintError) && p.IsPrintable.Value).ToList();
            // ("Print Pending" or "Print Error") and "Currently Printing"
            if (printPages.Count <= 0)
            {
                // With nothing to print, the mode is reset and false returned without any message.
                AppStatus.Current.PrintOperationState = PrintOperationMode.StartPrint;
                AppStatus.Current.IsPrinting = false;
                return false;
            }

            var pageCount = 0;

            // Printing & Printed Process
            {
                foreach (var page in printPages)
                {
                    Log.Current.Debug($"Printing Page : {page.FileName.Value} - page {page.Page.Value}");

                    // Polls every 100 ms while the cancel confirmation is open, so a page is never
                    // started during it.
                    while (printOperationState == PrintOperationState.Pause)
                    {
                        await Task.Delay(100);
                    }
                    // On cancel, the flags are reset and C10 offers a checkbox to delete completed
                    // files. AppStatus.PrintOperationState stays Cancel here; both callers call
                    // PrintRetryPrepare afterwards, which restores StartPrint.
                    if (printOperationState == PrintOperationState.Canceled)
                    {
                        printOperationState = PrintOperationState.Standby;
                        AppStatus.Current.IsPrinting = false;
                        AppStatus.Current.IsPrintCancelable = true;

                        if (ShowMessage(MessageIds.C10, false, CalroVik.Properties.Resources.IDS_Delete_Printed_File).IsChecked)
                        {
                            RemovePrintCompletedFile();
                        }
                        return false;
                    }
                    // Advanced before the page is sent, so it names the page in progress; while
                    // the third page prints it reads 3.
                    PrintedPagesCount.Value = ++pageCount;

                    // Cancelling is disabled before the last page is sent, so once it has started
                    // the run always ends in the completion path.
                    if (page.Equals(printPages.Last()))
                    {
                        AppStatus.Current.IsPrintCancelable = false;

                    }
                    // The page is sent on a thread-pool thread; this loop waits for it before the
                    // next page.
                    await Task.Run(async () =>
                    {
                        await PrintManager.Current.PrintPage(page);
                    });

                    // Asks the view to close the group of the page that was just printed.
                    FileGroupCloseRequest.Raise(new FileGroupCloseNotification()
                    {
                        TargetGroupName = page.GroupId.Value,
                    });
                }
            }
            // Reached after every page has been sent; the flags are reset before the result
            // message.
            printOperationState = PrintOperationState.Standby;
            AppStatus.Current.IsPrinting = false;
            AppStatus.Current.IsPrintCancelable = true;
            Commons.ShowMessage.ShowMessageResult result;

            // All Completed
            if (PageItemManager.Instance.PageItemCollection.Where(p => p.CurrentPrintStatus.Value == PrintStatus.Pending).Count() == 0 &&
                printPages.All(p => p.CurrentPrintStatus.Value == PrintStatus.Completed))
            {
                // C08 is shown when no page in the collection is Pending and every page of this
                // run is Completed, and C09 otherwise. Both messages offer the checkbox to delete
                // printed files.
                AppStatus.Current.PrintOperationState = PrintOperationMode.StartPrint;
                result = ShowMessage(MessageIds.C08, false, CalroVik.Properties.Resources.IDS_Delete_Printed_File);
            }
            // Pending Page
            else
            {
                AppStatus.Current.PrintOperationState = PrintOperationMode.StartPrint;
                result = ShowMessage(MessageIds.C09, false, CalroVik.Properties.Resources.IDS_Delete_Printed_File);
            }

            // The checkbox on either message removes files whose pages all completed.
            if (result.IsChecked)
            {
                RemovePrintCompletedFile();
            }


            // True whenever the loop ran to the end, whether or not every page completed.
            return true;
        }

        private void RemovePrintCompletedFile()
        {
            // Each file Guid is collected once, and a file is removed only when every one of its
            // pages is Completed. For example, a 4-page file with one page Pending stays.
            var groupsToClear = new List<Guid>();
            foreach (var page in PageItemManager.Instance.PageItemCollection)
            {
                if (!groupsToClear.Contains(page.Guid.Value))
                {
                    groupsToClear.Add(page.Guid.Value);
                }
            }

            foreach (var id in groupsToClear)
            {
                var file = PageItemManager.Instance.PageItemCollection.Where(x => x.Guid.Value == id).ToList();
                if (file.All(p => p.CurrentPrintStatus.Value == PrintStatus.Completed))
                {
                    foreach (var item in file)
                    {
                        // Each page is flagged as removed and its thumbnail file deleted; deletion
                        // failures are only logged.
                        PageItemManager.Instance.PageItemCollection.Remove(item);
                        item.IsRemoved = true;

                        if (item.ImageSource.Value != null)
                        {
                            try
                            {
                                File.Delete(item.ImageSource.Value);
                            }
                            catch (Exception ex)
                            {
                                Log.Current.Warn($"Could not delete thumbnail file.[{item.ImageSource.Value}]");
                                Log.Current.Warn(ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepare Print Retry Now
        /// </summary>
        private void PrintRetryPrepare()
        {
            // Resets the progress counter and returns the operation mode to StartPrint after a
            // run, however it ended.
            PrintedPagesCount.Value = 0;
            AppStatus.Current.PrintOperationState = PrintOperationMode.StartPrint;
        }

        private void UpdateStatusBarPageCount()
        {
            // Files are counted by distinct GroupId. The printable count includes pages in
            // DataSending, the skipped count covers pages turned off that are still SelectCount,
            // and the pending count includes PrintError.
            AllFilesCount.Value = PageItemManager.Instance.PageItemCollection.GroupBy(x => x.GroupId.Value).Count();
            AllPagesCount.Value = PageItemManager.Instance.PageItemCollection.Count;
            PrintablePagesCount.Value = PageItemManager.Instance.PageItemCollection.Where(x => x.IsPrintable.Value && (x.CurrentPrintStatus.Value == PrintStatus.SelectCount || x.CurrentPrintStatus.Value == PrintStatus.DataSending)).Count();
            PrintSkipPagesCount.Value = PageItemManager.Instance.PageItemCollection.Where(x => !(x.IsPrintable.Value) && x.CurrentPrintStatus.Value == PrintStatus.SelectCount).Count();
            PrintPendingPagesCount.Value = PageItemManager.Instance.PageItemCollection.Where(x => (x.CurrentPrintStatus.Value == PrintStatus.Pending) || (x.CurrentPrintStatus.Value == PrintStatus.PrintError)).Count();
            PrintCompletedPagesCount.Value = PageItemManager.Instance.PageItemCollection.Where(x => x.CurrentPrintStatus.Value == PrintStatus.Completed).Count();
        }

        private void UpdateAllPrintingPagesCount()
        {
            // Uses the same filter as the page selection in PrintPagesAsync, so the total matches
            // the run unless the collection changes in between.
            AllPrintingPagesCount.Value = PageItemManager.Instance.PageItemCollection.Where(x => x.IsPrintable.Value && (x.CurrentPrintStatus.Value == PrintStatus.SelectCount || x.CurrentPrintStatus.Value == PrintStatus.PrintError)).Count();
        }

        private void UpdatePrintableState()
        {
            // True only with at least one SelectCount or PrintError page marked printable, a
            // current preset with CopiesCount above 0, valid printer info, no acquisition running
            // and no mismatch check running. With no such page, && stops at the first clause and
            // the current preset is not read.
            IsPrintable.Value = PageItemManager.Instance.PageItemCollection.Where(x => (x.CurrentPrintStatus.Value == PrintStatus.SelectCount || x.CurrentPrintStatus.Value == PrintStatus.PrintError) && x.IsPrintable.Value).Count() > 0
                    && PresetSettingManager.Instance.CurrentPreset.Value.CopiesCount > 0
                    && PicSetting.Current.PrinterInfo.IsValid
                    && AppStatus.Current.IsDuringAcquirePrinterInfo == false
                    && AppStatus.Current.IsCheckingMismatch == false;
        }

        /// <summary>
        /// Apply to PrinterSetting
        /// </summary>
        /// <param name="presetSetting"></param>
        private void ApplyToPrinterSetting(PresetSetting presetSetting)
        {
            // Copies the preset into the printer settings field by field.
            var printerSetting = PicSetting.Current;

            // NOTE Printer Name is Migh be null in Pic.Instance.ActivePrinter.
            if (string.IsNullOrEmpty(printerSetting.ActivePrinter) ||
                (!string.IsNullOrEmpty(printerSetting.ActivePrinter) &&
                !printerSetting.ActivePrinter.Equals(presetSetting.PrinterName)))
            {
                // The printer name is assigned only when the active printer is empty or differs
                // from the preset's, so the same printer is never reassigned.
                printerSetting.ActivePrinter = presetSetting.PrinterName;
            }

            printerSetting.ActiveLayout = presetSetting.Layout;
            // Only the size field that belongs to the chosen layout is set: DefinedSize takes the
            // output size, UserWidth the width, UserHeight the length. Other layouts leave the
            // size fields untouched.
            if (presetSetting.Layout == PicSetting.LayoutEnum.DefinedSize)
            {
                printerSetting.ActiveDefinedSize = presetSetting.LayoutOutputSize;
            }
            else if (presetSetting.Layout == PicSetting.LayoutEnum.UserWidth)
            {
                printerSetting.UserWidth = presetSetting.LayoutWidth;
            }
            else if (presetSetting.Layout == PicSetting.LayoutEnum.UserHeight)
            {
                printerSetting.UserHeight = presetSetting.LayoutLength;
            }
            printerSetting.ActiveSource = presetSetting.PaperSource;
            printerSetting.ActiveMediaType = presetSetting.MediaType;
            printerSetting.ActivePrintTarget = presetSetting.SelectTarget;
            printerSetting.IsAutoRotate = presetSetting.IsAutoRotation;
            printerSetting.IsBorderless = presetSetting.IsBorderless;
            printerSetting.ActiveAutoCut = presetSetting.AutoCut;
            printerSetting.IsHighQuality = presetSetting.IsHighQuality;
            printerSetting.IsPrintPageLine = presetSetting.IsPrintPageLine;
            printerSetting.IsPrintPreview = presetSetting.IsPrintPreview;
            printerSetting.IsPSUnit = presetSetting.IsPSUnit;
            printerSetting.ActivePrintPendingCondition = presetSetting.PrintMismatch;

            // From now on, OnCurrentPresetChanged applies presets inside the loading dialog.
            isFirstApplyPrinterSetting = false;
        }

        /// <summary>
        /// Show preview thmbnail.
        /// </summary>
        private void ShowPreviewThumbnail()
        {
            PageItem selectedItem = null;
            // The preview shows a page only when exactly one page is selected; with none or
            // several selected, null is published.
            if (PageItemManager.Instance.SelectedPageItems.Count == 1)
            {
                selectedItem = PageItemManager.Instance.SelectedPageItems.FirstOrDefault();
            }
            EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PageItemSelectionChangedEventArgs>>().
                Publish(new PageItemSelectionChangedEventArgs()
                {
                    PageItem = selectedItem
                });
        }

        /// <summary>
        /// The command properties are assigned in the constructor and are read-only from outside.
        /// </summary>
        public ReactiveCommand RemoveFileCommand { get; private set; }

        public ReactiveCommand MinimizeCommand { get; private set; }
        public ReactiveCommand RestoreCommand { get; private set; }
        public ReactiveCommand MaximizeCommand { get; private set; }
        public ReactiveCommand ShowSystemMenuCommand { get; private set; }
        public ReactiveCommand ShowPreferencesCommand { get; private set; }
        public ReactiveCommand HowToCommand { get; private set; }
        public ReactiveCommand ShowAboutCommand { get; private set; }
        public ReactiveCommand ShowHelpCommand { get; private set; }
        public ReactiveCommand DetailsOpenCommand { get; private set; }

        /**
         * Button Commands
         *
         */
        public ReactiveCommand StartPrintCommand { get; private set; }
        public ReactiveCommand CancelPrintCommand { get; private set; }
        public ReactiveCommand SelectFileCommand { get; private set; }
        /// <summary>
        /// Removes every page of each file that has a selected page, unlike RemoveFileCommand,
        /// which removes a single group.
        /// </summary>
        public ReactiveCommand RemoveFilesCommand { get; private set; }
    }
}

/*
 * Loads the application settings from an XML file under the roaming application-data folder,
 * creating the file with defaults on first run and upgrading older files, and then saves the file
 * again each time a persisted value changes. AppSettings is a lazily created singleton whose
 * constructor runs the debug guard, then Load, then links Data.IsChanged to a two-way reactive
 * property so that a change triggers Save. SettingData holds the serialized values, and each of
 * its setters raises IsChanged only when the value really differs. Save clears that flag after a
 * successful write, which rearms the trigger for the next change.
 */
using CalroVik.Models;
using System;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Reactive.Bindings.Extensions;
using System.Globalization;
using Prism.Mvvm;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CalroVik.Commons
{
    class AppSettings
    {
        /// <summary>
        /// Built by the static initializer when the type is first used, so the constructor's file
        /// I/O runs at that moment; an exception thrown there, such as from CheckDebug or a missing
        /// product attribute, reaches the first caller wrapped in a TypeInitializationException.
        /// </summary>
        static readonly AppSettings current = new AppSettings();
        public static AppSettings Current
        {
            get
            {
                return current;
            }
        }

        /// <summary>
        /// Load may replace this instance with the deserialized one, so other code should read Data
        /// only after construction has finished.
        /// </summary>
        public SettingData Data { get; private set; } = new SettingData();
        /// <summary>
        /// Never loaded or saved; each start begins with both flags false.
        /// </summary>
        public DebugSetting Debug { get; private set; } = new DebugSetting();

        /// <summary>
        /// This first instance is not linked to anything; the constructor replaces it with a
        /// property kept in sync with Data.IsChanged in both directions.
        /// </summary>
        Reactive.Bindings.ReactiveProperty<bool> IsDataChanged = new Reactive.Bindings.ReactiveProperty<bool>();

        public AppSettings()
        {
            // Runs before any file access, so enabled debug flags stop startup before the settings
            // file is touched.
            CheckDebug();

            Load();
            // IsPrintAsImageSupported is always false here, so a stored true is overridden after
            // loading.
            if (!IsPrintAsImageSupported)
            {
                Data.IsPrintAsImage = false;
            }

            // The link is created only after Load, because Load can swap Data for a new object;
            // linking earlier would watch the discarded instance.
            IsDataChanged = Data.ToReactivePropertyAsSynchronized(x => x.IsChanged);
            // Each setter that changes a value sets IsChanged to true, and this handler then saves
            // at once, so every change rewrites the file synchronously. For example, changing Unit
            // from Inch to Millimeter sets IsChanged, Save writes the file, and Save then resets
            // the flag to false.
            IsDataChanged.Subscribe(b =>
            {
                if (b)
                {
                    Save();
                }
            });
        }

        /// <summary>
        /// Throws when either debug flag is true, so construction cannot finish with those
        /// behaviours turned on.
        /// </summary>
        void CheckDebug()
        {
            if (Debug.IsDummyPrint || Debug.IsForceErrorAfterPrintingPage)
            {
                throw new Exception("DebugSetting Enabled!!");
            }
        }

        /// <summary>
        /// Reads the existing file, or creates one on first run. Exceptions are logged rather than
        /// thrown, so a corrupt file leaves Data with whatever values it held before the failure.
        /// </summary>
        private void Load()
        {
            var serializer = new XmlSerializer(typeof(SettingData));

            var path = GetFilePath();
            if (File.Exists(path))
            {
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // XmlSerializer assigns through the public setters, so each value that
                        // differs from a field default sets IsChanged; the flag is cleared further
                        // down.
                        Data = (SettingData)serializer.Deserialize(fs);
                        fs.Close();
                    }

                    // Example: a file stored with Version 1 has its panel-open, watch-folder and
                    // file-type flags reset to their defaults, is raised to Version 2 and is
                    // written back. Unit, WatchFolderSettings, presets and window placement are
                    // kept as stored.
                    if (Data.Version < SettingData.currentVersion)
                    {
                        Data.IsPrinterSettingOpen = IsPrinterSettingOpenDefaultValue;
                        Data.IsLayoutSettingOpen = IsLayoutSettingOpenDefaultValue;
                        Data.IsPrintQualitySettingOpen = IsPrintQualitySettingOpenDefaultValue;
                        Data.IsDetailsSettingOpen = IsDetailsSettingOpenDefaultValue;
                        Data.IsWatchFolder = IsWatchFolderDefaultValue;
                        Data.IsShowWatchFolderMessage = IsShowWatchFolderMessageDefaultValue;
                        Data.IsFileTypePdf = IsFileTypePdfDefaultValue;
                        Data.IsFileTypePdfUpperA3Only = IsFileTypePdfUpperA3OnlyDefaultValue;
                        Data.IsFileTypeJpeg = IsFileTypeJpegDefaultValue;
                        Data.IsFileTypeTiff = IsFileTypeTiffDefaultValue;

                        Data.Version = SettingData.currentVersion;
                        Save();
                    }
                    // Clears the flag raised by deserialization and migration, so a value just
                    // read is not taken as a user change.
                    Data.IsChanged = false;

                    Log.Current.Debug("AppSettings.Loaded.");
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    Log.Current.Warn("Open settings failed.");
                }
            }
            else
            {
                try
                {
                    // First run: creates the folder and writes the blank object, then sets the
                    // defaults and saves again. Unit and WatchFolderSettings get their defaults
                    // only in this branch.
                    var dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        serializer.Serialize(fs, this.Data);
                    }

                    Data.Unit = UnitDefaultValue;
                    Data.IsPrintAsImage = IsPrintAsImageDefaultValue;
                    Data.IsPrinterSettingOpen = IsPrinterSettingOpenDefaultValue;
                    Data.IsLayoutSettingOpen = IsLayoutSettingOpenDefaultValue;
                    Data.IsPrintQualitySettingOpen = IsPrintQualitySettingOpenDefaultValue;
                    Data.IsDetailsSettingOpen = IsDetailsSettingOpenDefaultValue;
                    Data.WatchFolderSettings = WatchFolderSettingManager.CreateDefaultWatchFolderSettingsData();
                    Data.IsWatchFolder = IsWatchFolderDefaultValue;
                    Data.IsShowWatchFolderMessage = IsShowWatchFolderMessageDefaultValue;
                    Data.IsFileTypePdf = IsFileTypePdfDefaultValue;
                    Data.IsFileTypePdfUpperA3Only = IsFileTypePdfUpperA3OnlyDefaultValue;
                    Data.IsFileTypeJpeg = IsFileTypeJpegDefaultValue;
                    Data.IsFileTypeTiff = IsFileTypeTiffDefaultValue;

                    Save();
                    // Save has already reset the flag through the reactive property when the write
                    // succeeds; this line also clears it after a failed save.
                    Data.IsChanged = false;

                    Log.Current.Debug("AppSettings.Loaded(Created).");
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex);
                    Log.Current.Warn("Create settings failed.");
                }
            }
        }

        /// <summary>
        /// Serializes Data to the settings path and logs any failure instead of throwing, so
        /// callers cannot tell whether the write succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(SettingData));

                var path = GetFilePath();
                if (File.Exists(path))
                {
                    // Truncate empties the existing file before writing, so a shorter document
                    // leaves no old trailing bytes behind.
                    using (FileStream fs = new FileStream(path, FileMode.Truncate))
                    {
                        serializer.Serialize(fs, Data);
                    }
                }
                else
                {
                    var dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    using (FileStream fs = new FileStream(path, FileMode.Create))
                    {
                        serializer.Serialize(fs, Data);
                    }
                }

                // Reached only after a successful write. Setting false here flows back to
                // Data.IsChanged; if the write fails, the flag stays true.
                IsDataChanged.Value = false;
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex);
                Log.Current.Warn("Save settings failed.");
            }

            Log.Current.Debug("AppSettings.Saved.");
        }

        /// <summary>
        /// Builds the path as roaming AppData, then a fixed folder, then a folder named after the
        /// assembly product, then settings.xml.
        /// </summary>
        private string GetFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"printvendor" + Path.DirectorySeparatorChar + GetProductName(),
                    @"settings.xml");
        }

        /// <summary>
        /// Throws when the product attribute is missing or empty. GetFilePath is called outside
        /// Load's try blocks, so this stops the singleton from being built.
        /// </summary>
        private string GetProductName()
        {
            string ret = null;

            var productName = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
            if (productName != null && productName.Product.Length > 0)
            {
                ret = productName.Product;
            }

            if (ret == null)
            {
                throw new Exception("ASSERT: AssemblyProduct undefined.");
            }

            return ret;
        }

        public UnitType UnitDefaultValue
        {
            get
            {
                // メートル法の地域ならミリ、それ以外ならインチ
                try
                {
                    // RegionInfo is built from the current culture's tag: "en-US" gives a
                    // non-metric region and therefore Inch, while "ja-JP" gives Millimeter. A tag
                    // that cannot name a region, such as the neutral "en", throws
                    // ArgumentException and falls back to Millimeter.
                    RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.IetfLanguageTag);
                    return regionInfo.IsMetric ? UnitType.Millimeter : UnitType.Inch;
                }
                catch (ArgumentException argEx)
                {
                    Log.Current.Error(argEx.Message);
                    Log.Current.Warn("DefaultUnitType get - Create RegionInfo Error!");
                    return UnitType.Millimeter;
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex.Message);
                    Log.Current.Warn("DefaultUnitType get - Error!");
                    return UnitType.Millimeter;
                }
            }
        }

        public bool IsPrintAsImageSupported { get => false;  }
        public bool IsPrintAsImageDefaultValue { get => false; }

        public bool IsWatchFolderDefaultValue { get => false; }
        public bool IsShowWatchFolderMessageDefaultValue { get => true; }
        public bool IsShowFileSelectedDefaultValue { get => false; }
        public bool IsFileTypePdfDefaultValue { get => true; }
        public bool IsFileTypePdfUpperA3OnlyDefaultValue { get => true; }
        public bool IsFileTypeJpegDefaultValue { get => false; }
        public bool IsFileTypeTiffDefaultValue { get => false; }

        /// <summary>
        /// Fixed limits of 100 exposed to the rest of the program; nothing in this class reads
        /// them.
        /// </summary>
        public int MaxPageNum { get => 100; }
        public int MaxFileNum { get => 100; }

        /// <summary>
        /// Default expanded state of each settings panel, applied by Load on first run and during
        /// migration.
        /// </summary>
        public bool IsPrinterSettingOpenDefaultValue { get => true; }
        public bool IsLayoutSettingOpenDefaultValue { get => true; }
        public bool IsPrintQualitySettingOpenDefaultValue { get => true; }
        public bool IsDetailsSettingOpenDefaultValue { get => false; }
    }

    /// <summary>
    /// Serializable settings model. Each persisted setter passes a callback to SetProperty that
    /// sets IsChanged, and the callback runs only when the new value differs from the stored one.
    /// </summary>
    public class SettingData : BindableBase
    {
        bool isChanged;
        /// <summary>
        /// Not written to the XML and raises no change of its own; it only signals AppSettings that
        /// a save is needed.
        /// </summary>
        [XmlIgnore]
        public bool IsChanged
        {
            get => isChanged;
            set => SetProperty(ref isChanged, value);
        }



        /// <summary>
        /// Stored files with a lower Version are migrated by Load.
        /// </summary>
        public static readonly int currentVersion = 2;
        /// <summary>
        /// New instances start at the current version, so a file whose XML has no Version element
        /// is treated as current and is not migrated.
        /// </summary>
        int version = currentVersion;
        public int Version
        {
            get => version;
            set => SetProperty(ref version, value, () => { IsChanged = true; });
        }

        string mainWindowPlacement;
        public string MainWindowPlacement
        {
            get => mainWindowPlacement;
            set => SetProperty(ref mainWindowPlacement, value, () => { IsChanged = true; });
        }

        string presetSettingsJsonText;
        public string PresetSettingsJsonText
        {
            get => presetSettingsJsonText;
            set => SetProperty(ref presetSettingsJsonText, value, () => { IsChanged = true; });
        }

        Guid selectedPresetId;
        public Guid SelectedPresetId
        {
            get => selectedPresetId;
            set => SetProperty(ref selectedPresetId, value, () => { IsChanged = true; });
        }

        UnitType unit;
        public UnitType Unit
        {
            get => unit;
            set => SetProperty(ref unit, value, () => { IsChanged = true; });
        }

        /// <summary>
        /// SetProperty compares List references, so only assigning a new list marks the data as
        /// changed; editing the existing list in place triggers no save.
        /// </summary>
        List<string> watchFolderSettings;
        public List<string> WatchFolderSettings
        {
            get => watchFolderSettings;
            set => SetProperty(ref watchFolderSettings, value, () => { IsChanged = true; });
        }

        string selectedWatchFolder;
        public string SelectedWatchFolder
        {
            get => selectedWatchFolder;
            set => SetProperty(ref selectedWatchFolder, value, () => { IsChanged = true; });
        }

        bool isWatchFolder;
        public bool IsWatchFolder
        {
            get => isWatchFolder;
            set => SetProperty(ref isWatchFolder, value, () => { IsChanged = true; });
        }

        bool isShowWatchFolderMessage;
        public bool IsShowWatchFolderMessage
        {
            get => isShowWatchFolderMessage;
            set => SetProperty(ref isShowWatchFolderMessage, value, () => { IsChanged = true; });
        }

        bool isFileTypePdf;
        public bool IsFileTypePdf
        {
            get => isFileTypePdf;
            set => SetProperty(ref isFileTypePdf, value, () => { IsChanged = true; });
        }

        bool isFileTypePdfUpperA3Only;
        public bool IsFileTypePdfUpperA3Only
        {
            get => isFileTypePdfUpperA3Only;
            set => SetProperty(ref isFileTypePdfUpperA3Only, value, () => { IsChanged = true; });
        }

        bool isFileTypeJpeg;
        public bool IsFileTypeJpeg
        {
            get => isFileTypeJpeg;
            set => SetProperty(ref isFileTypeJpeg, value, () => { IsChanged = true; });
        }

        bool isFileTypeTiff;
        public bool IsFileTypeTiff
        {
            get => isFileTypeTiff;
            set => SetProperty(ref isFileTypeTiff, value, () => { IsChanged = true; });
        }

        bool isPrintAsImage;
        public bool IsPrintAsImage
        {
            get => isPrintAsImage;
            set => SetProperty(ref isPrintAsImage, value, () => { IsChanged = true; });
        }

        bool isPrinterSettingOpen;
        public bool IsPrinterSettingOpen
        {
            get => isPrinterSettingOpen;
            set => SetProperty(ref isPrinterSettingOpen, value, () => { IsChanged = true; });
        }

        bool isLayoutSettingOpen;
        public bool IsLayoutSettingOpen
        {
            get => isLayoutSettingOpen;
            set => SetProperty(ref isLayoutSettingOpen, value, () => { IsChanged = true; });
        }

        bool isPrintQualitySettingOpen;
        public bool IsPrintQualitySettingOpen
        {
            get => isPrintQualitySettingOpen;
            set => SetProperty(ref isPrintQualitySettingOpen, value, () => { IsChanged = true; });
        }

        bool isDetailsSettingOpen;
        public bool IsDetailsSettingOpen
        {
            get => isDetailsSettingOpen;
            set => SetProperty(ref isDetailsSettingOpen, value, () => { IsChanged = true; });
        }
    }

    /// <summary>
    /// Runtime-only flags that are not part of SettingData and not tied to IsChanged, so changing
    /// them never causes a save.
    /// </summary>
    public class DebugSetting : BindableBase
    {
        bool isDummyPrint;
        public bool IsDummyPrint
        {
            get => isDummyPrint;
            set => SetProperty(ref isDummyPrint, value);
        }

        bool isForceErrorAfterPrintingPage;
        public bool IsForceErrorAfterPrintingPage
        {
            get => isForceErrorAfterPrintingPage;
            set => SetProperty(ref isForceErrorAfterPrintingPage, value);
        }
    }
}

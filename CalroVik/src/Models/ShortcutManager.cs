namespace CalroVik.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Forms;
    using CalroVik.Commons;

    /// <summary>
    /// ショートカットアイコン.
    /// </summary>
    internal class ShortcutIcon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShortcutIcon"/> class.
        /// </summary>
        /// <param name="iconSourcePath">アイコンパス</param>
        public ShortcutIcon(string iconSourcePath)
        {
            // Null marks an icon file that was not found.
            this.IconSourcePath = iconSourcePath;
        }

        /// <summary>
        /// Gets or sets アイコンパス.
        /// </summary>
        public string IconSourcePath { get; set; }
    }

    /// <summary>
    /// ショートカット管理.
    /// </summary>
    internal class ShortcutManager
    {
        /// <summary>
        /// ショートカットアイコンフォルダ名.
        /// </summary>
        private static readonly string SHORTCUT_ICONS_FOLDER_NAME = "Icons";

        /// <summary>
        /// The boot strapper exe file name.
        /// </summary>
        private static readonly string BOOTSTRAPPER_EXE_FILE_NAME = "CalroVikG.exe";

        /// <summary>
        /// インスタンス.
        /// </summary>
        private static ShortcutManager instance;

        /// <summary>
        /// ショートカットアイコンファイルリスト.
        /// </summary>
        private List<string> iconFileNameList = new List<string>()
            {
            "shortcut_1_std.ico",
            "shortcut_2_std.ico",
            "shortcut_3_std.ico",
            "shortcut_1_1.ico",
            "shortcut_2_1.ico",
            "shortcut_3_1.ico",
            "shortcut_1_2.ico",
            "shortcut_2_2.ico",
            "shortcut_3_2.ico",
            "shortcut_1_3.ico",
            "shortcut_2_3.ico",
            "shortcut_3_3.ico",
            "shortcut_1_4.ico",
            "shortcut_2_4.ico",
            "shortcut_3_4.ico",
            "shortcut_1_5.ico",
            "shortcut_2_5.ico",
            "shortcut_3_5.ico",
            "shortcut_1_6.ico",
            "shortcut_2_6.ico",
            "shortcut_3_6.ico",
            "shortcut_1_7.ico",
            "shortcut_2_7.ico",
            "shortcut_3_7.ico",
            "shortcut_1_8.ico",
            "shortcut_2_8.ico",
            "shortcut_3_8.ico",
            "shortcut_1_9.ico",
            "shortcut_2_9.ico",
            "shortcut_3_9.ico",
            "shortcut_1_10.ico",
            "shortcut_2_10.ico",
            "shortcut_3_10.ico",
            "shortcut_1_more.ico",
            "shortcut_2_more.ico",
            "shortcut_3_more.ico"
            };

        /// <summary>
        /// Prevents a default instance of the <see cref="ShortcutManager"/> class from being created.
        /// </summary>
        private ShortcutManager()
        {
            // The icon list is built once, so icon files added after the first access are not
            // picked up.
            this.CreateShortcutIconsList();
        }

        /// <summary>
        /// Gets シングルトンインスタンス.
        /// </summary>
        public static ShortcutManager Instance
        {
            get
            {
                // The lazy creation is unsynchronised, so first access from two threads could
                // create two instances.
                if (instance == null)
                {
                    instance = new ShortcutManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets ショートカットアイコンリスト番号リスト.
        /// </summary>
        public ObservableCollection<ShortcutIcon> ShortcutIcons { get; private set; }

        /// <summary>
        /// Writes a shell link at shortcutFilePath that starts this program with
        /// /preset "presetName" and shows the icon at iconPath.
        /// </summary>
        public void CreateShortcut(string shortcutFilePath, string presetName, string iconPath)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(shortcutFilePath);
            shortcut.TargetPath = Application.ExecutablePath;
            shortcut.Arguments = $"{StartupParam.PRESET_PARAMETER_STRING} \"{presetName}\"";
            shortcut.WorkingDirectory = Application.StartupPath;
            shortcut.IconLocation = iconPath;
            shortcut.Save();
        }

        /// <summary>
        /// ショートカットアイコンリストを作成する。
        /// </summary>
        private void CreateShortcutIconsList()
        {
            this.ShortcutIcons = new ObservableCollection<ShortcutIcon>();

            // アイコンファイルをフルパスで取得.
            string iconsDir = Path.Combine(Application.StartupPath, SHORTCUT_ICONS_FOLDER_NAME);
            // A slot is added for every name, found or not, so the indexes stay aligned with
            // iconFileNameList; for example, index 3 is always "shortcut_1_1.ico".
            foreach (string filename in this.iconFileNameList)
            {
                if (File.Exists(Path.Combine(iconsDir, filename)))
                {
                    this.ShortcutIcons.Add(new ShortcutIcon(Path.Combine(iconsDir, filename)));
                }
                else
                {
                    // Consumers must tolerate a null path in a slot.
                    this.ShortcutIcons.Add(new ShortcutIcon(null));
                }
            }
        }
    }
}

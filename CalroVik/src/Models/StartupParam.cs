/*
 * Reads the process arguments once, in the constructor, and turns them into the values that
 * startup code queries: auto-run, the no-print switch, a preset name, a raw copies string, input
 * files, and whether to show the splash window. Parse expects a fixed order: /np, then /preset
 * with its name, then /copies with its count, then files. A later /np or /preset token is dropped,
 * while any other later token, including a misplaced /copies, becomes an input file.
 * ShortcutManager.CreateShortcut writes shortcuts whose arguments use the /preset form that Parse
 * reads. The two static helpers convert between an argument array and one quoted command-line
 * string.
 */
namespace CalroVik.Models
{
    using System.Collections.Generic;
    using System.Text;
    using CalroVik.Commons;

    /// <summary>
    /// 起動時のパラメータ.
    /// </summary>
    public class StartupParam
    {
        /// <summary>
        /// プリセット名指定時オプションパラメータ文字列.
        /// </summary>
        public static readonly string PRESET_PARAMETER_STRING = "/preset";

        /// <summary>
        /// 印刷実行指定時パラメータ文字列.
        /// </summary>
        public static readonly string NOPRINT_PARAMETER_STRING = "/np";

        /// <summary>
        /// On Windows Startup Event.
        /// </summary>
        public static readonly string STARTUP_PARAMETER_STRING = @"/startup";

        /// <summary>
        /// 印刷枚数指定パラメータ文字列.
        /// </summary>
        public static readonly string COPIES_PARAMETER_STRING = @"/copies";

        /// <summary>
        /// The default of true stays in place when the arguments are null or empty or start with
        /// /startup, because Parse returns before the last step.
        /// </summary>
        public bool IsShowSplashWindow { get; set; } = true;
        public List<string> InputFiles { get; } = new List<string>();

        /// <summary>
        /// 起動時のパラメータ.
        /// </summary>
        /// <param name="args">起動時のコマンドライン</param>
        public StartupParam(string[] args)
        {
            // PresetName and Copies have private setters, so this call to Parse is the only place
            // they are assigned.
            this.Parse(args);
        }

        /// <summary>
        /// /npの指定があるか.
        /// <para>印刷を実行するか?のダイアログを表示する・しないが指定できる。</para>
        /// </summary>
        public bool IsNoPrintSpecified { get; set; }

        /// <summary>
        /// False when /preset was given with an empty name, even though Parse still consumed both
        /// tokens.
        /// </summary>
        public bool IsPresetSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(this.PresetName);
            }
        }

        /// <summary>
        /// プリセット名.
        /// </summary>
        public string PresetName { get; private set; }
        /// <summary>
        /// Set when the first argument is /startup. In that case every other argument is ignored.
        /// </summary>
        public bool IsAutoRun { get; set; }

        public bool IsInputFilesSpecified
        {
            get
            {
                return this.InputFiles.Count > 0;
            }
        }

        public bool IsCopiesSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(this.Copies);
            }
        }

        /// <summary>
        /// Kept exactly as typed and not checked as a number. For example, "/copies abc" gives
        /// "abc".
        /// </summary>
        public string Copies
        {
            get;
            private set;
        }

        /// <summary>
        /// 起動時のパラメータからStartupParamに値を設定する。
        /// </summary>
        /// <param name="args">起動時のパラメータ</param>
        private void Parse(string[] args)
        {
            // if args length == 0 -> normal execution, no arguments were passed
            if (args == null)
            {
                return;
            }

            if (args.Length == 0)
            {
                return;
            }

            // トレース用に引数全部ログに出力しておく.
            for (int i = 0; i < args.Length; i++)
            {
                // Every argument is logged before any parsing, so the raw input can be traced even
                // if it is later ignored.
                Log.Current.Debug($"*** Arg[{i}] = {args[i]}");
            }

            // /startup
            // ユーザーが Windows にログオンした際に起動されます。
            this.IsAutoRun = args[0].Equals(STARTUP_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase);
            if (this.IsAutoRun)
            {
                // With /startup, no other flag, file or splash decision is read from the
                // arguments.
                return;
            }

            // [/np]<<<印刷を実行するか?のダイアログを表示するかどうかの指定>>>
            this.IsNoPrintSpecified = args[0].Equals(NOPRINT_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase) && args.Length >= 3;
            // /np counts only when at least three arguments are present. For example, {"/np",
            // "a.pdf"} leaves the index at 0, and the file loop then skips "/np" and adds "a.pdf".
            int currentIndex = this.IsNoPrintSpecified ? 1 : 0;

            // [/preset "presetname"]<<<入力ファイルを指定したプリセットで印刷実行するモード>>>
            bool isPresetNameSpecified = args[currentIndex].Equals(PRESET_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase) && args.Length >= currentIndex + 2;
            if (isPresetNameSpecified)
            {
                // The name is taken verbatim. An empty string here leaves IsPresetSpecified false.
                this.PresetName = args[currentIndex + 1];
                currentIndex += 2;
            }

            // [/copies n]<<<印刷枚数指定>>>
            if (args.Length >= currentIndex + 2 && args[currentIndex].Equals(COPIES_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase))
            {
                // The count is whatever token follows /copies. For example, {"/preset", "P",
                // "/copies", "2", "a.pdf"} sets Copies to "2", and the index moves to 4.
                this.Copies = args[currentIndex + 1];
                currentIndex += 2;
            }

            // ファイル指定があるか履歴に追加するファイルを処理
            if (args.Length >= currentIndex + 1)
                {
                for (int i = currentIndex; i < args.Length; i++)
                    {
                    // [/np]<<<印刷を実行するか?のダイアログを表示するかどうかの指定>>> か [/preset "presetname"]<<<入力ファイルを指定したプリセットで印刷実行するモード>>>指定以外は履歴に追加するファイル
                    if (!args[i].Equals(NOPRINT_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase) && !args[i].Equals(PRESET_PARAMETER_STRING, System.StringComparison.OrdinalIgnoreCase))
                        {
                        // Every remaining token except /np and /preset is added, so a stray
                        // "/copies" or any unknown switch becomes an input file.
                        this.InputFiles.Add(args[i]);
                        }
                    }
            }

            //スプラッシュウィンドウを表示しない場合は、以下
            //[/preset "presetname"]<<<入力ファイルを指定したプリセットで印刷実行するモード>>>指定かつ印刷対象ファイルが指定されているのが条件
            this.IsShowSplashWindow = !(isPresetNameSpecified && this.InputFiles.Count > 0);
        }

        /// <summary>
        /// Wraps each argument in double quotes unless it already starts and ends with one, then
        /// joins them with single spaces. For example, {"a", "\"b c\""} gives "a" "b c" with each
        /// part quoted. An empty array gives an empty string.
        /// </summary>
        public static string ArgsToCommandLine(string[] args)
        {
            string ret = string.Empty;
            foreach (string arg in args)
            {
                if (!string.IsNullOrEmpty(ret))
                {
                    ret += " ";
                }

                if (arg.Length >= 2 && arg[0] == '\"' && arg[arg.Length - 1] == '\"')
                {
                    ret += arg;
                }
                else
                {
                    ret += "\"" + arg + "\"";
                }
            }

            return ret;
        }

        /// <summary>
        /// Splits on spaces outside quotes and removes the quotes themselves. For example, /preset
        /// "My Set" a.pdf gives ["/preset", "My Set", "a.pdf"]. Only the space character separates
        /// arguments.
        /// </summary>
        public static List<string> CommandLineToArgs(string cmdLine)
        {
            var inQuotes = false;

            var args = new List<string>();
            if (string.IsNullOrWhiteSpace(cmdLine))
            {
                // A null or whitespace-only input gives an empty list rather than null.
                return args;
            }

            var parmChars = cmdLine.ToCharArray();
            var sb = new StringBuilder();

            for (var index = 0; index < cmdLine.Length; index++)
            {
                if (cmdLine[index] == '\"')
                {
                    if (inQuotes)
                    {
                        // A closing quote always ends the current argument, even an empty one, so
                        // "" yields an empty-string entry.
                        args.Add(sb.ToString());
                        sb = new StringBuilder();
                        inQuotes = false;
                    }
                    else
                    {
                        inQuotes = true;
                    }

                    continue;
                }

                if (cmdLine[index] == ' ')
                {
                    if (inQuotes)
                    {
                        sb.Append(parmChars[index]);
                    }
                    else
                    {
                        // The length check keeps runs of spaces outside quotes from producing
                        // empty entries.
                        if (sb.Length > 0)
                        {
                            args.Add(sb.ToString());
                            sb = new StringBuilder();
                        }
                    }

                    continue;
                }

                sb.Append(parmChars[index]);
            }

            if (sb.Length > 0)
            {
                // Leftover text becomes the last argument, including the text after a quote that
                // is never closed.
                args.Add(sb.ToString());
            }

            return args;
        }
    }
}

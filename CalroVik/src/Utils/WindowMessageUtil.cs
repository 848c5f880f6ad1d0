/*
 * Wraps the Win32 messaging used to pass data to another window. FindWindow locates the target,
 * and SendCopyDataMessage packs a string as UTF-16 into unmanaged memory and sends it with
 * WM_COPYDATA. GetCopyData unpacks such a message on the receiving side back into its type tag and
 * string. SendWaitMainWindowStartedMessage sends the private WM_USER+1 message with no payload.
 * Failures are logged or reported as false rather than thrown to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CalroVik.Commons;

namespace CalroVik.Utils
{
    /// <summary>
    /// ウインドウメッセージ操作クラス
    /// </summary>
    class WindowMessageUtil
    {
        #region Windowメッセージ使用定数

        /// <summary>
        /// Windowメッセージ定義値_ユーザ定義
        /// </summary>
        public static readonly int WM_USER = 1024;

        /// <summary>
        /// Windowメッセージ_アプリ間データ送受信
        /// </summary>
        public static readonly int WM_COPYDATA = 0x4A;

        /// <summary>
        /// Windowメッセージ_アプリ内データ送受信
        /// </summary>
        public static readonly int WM_WAITMAINWINDOWSTARTED = WM_USER + 1;

        #endregion

        #region Windowメッセージ使用構造体

        /// <summary>
        /// Managed layout of the Win32 COPYDATASTRUCT: a caller-defined tag, the payload byte count
        /// and a pointer to the payload.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        #endregion

        #region 外部DLL

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Overload for messages whose parameters carry no pointed-to data.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        #endregion

        /// <summary>
        /// 送信処理
        /// </summary>
        /// <param name="handle">ターゲットになるウィンドウハンドル</param>
        /// <param name="dataType">データタイプ</param>
        /// <param name="data">送信データ</param>
        public static void SendCopyDataMessage(IntPtr handle, IntPtr dataType, string data)
        {
            IntPtr stringPointer = IntPtr.Zero;
            try
            {
                #region Copy_DataStrucutureを初期化

                // Encoded as UTF-16 without a terminator, so the receiver must rely on cbData for
                // the length; "ab" becomes 4 bytes.
                byte[] bytes = Encoding.Unicode.GetBytes(data);
                int size = bytes.Length;
                stringPointer = Marshal.AllocHGlobal(size);
                Marshal.Copy(bytes, 0, stringPointer, size);
                // Equals size, since both come from Encoding.Unicode for the same string.
                int dataSize = Encoding.Unicode.GetByteCount(data);
                COPYDATASTRUCT structData = new COPYDATASTRUCT { dwData = dataType, cbData = dataSize, lpData = stringPointer };

                #endregion

                // 送信する。
                // 処理が完了するまで返ってこないので、呼び先のアプリは処理を待たせておかないと落ちる。
                SendMessage(handle, WM_COPYDATA, IntPtr.Zero, ref structData);

                // 利用済みメモリを削除する
                Marshal.FreeHGlobal(structData.lpData);
                // Clearing the pointer makes the FreeHGlobal in the finally block a no-op, so the
                // buffer is freed only once.
                stringPointer = IntPtr.Zero;
            }
            catch (Exception er)
            {
                Log.Current.Error("SendCopyDataMessage : " + er.Message);
            }
            finally
            {
                // Frees the buffer when an exception skipped the normal release; FreeHGlobal on
                // IntPtr.Zero does nothing.
                Marshal.FreeHGlobal(stringPointer);
            }
        }

        /// <summary>
        /// WM_COPYDATAのWapr Parameter型からデータを取得する
        /// </summary>
        /// <param name="lParam">WM_COPYDATAのWapr Parameter型</param>
        /// <param name="type">データタイプ</param>
        /// <param name="data">送信データ</param>
        /// <returns>取得に成功すれば true　そうでなければ false</returns>
        public static bool GetCopyData(IntPtr lParam, out IntPtr type, out string data)
        {
            try
            {
                // lParam must point to a COPYDATASTRUCT as WM_COPYDATA delivers it, and the
                // payload is then copied into a managed array before decoding.
                COPYDATASTRUCT receiveData = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                type = receiveData.dwData;
                byte[] bytes = new byte[receiveData.cbData];
                Marshal.Copy(receiveData.lpData, bytes, 0, receiveData.cbData);
                // Decoded as UTF-16 to match the encoding used by SendCopyDataMessage.
                data = Encoding.Unicode.GetString(bytes);
                return true;
            }
            catch
            {
                // Out parameters must be assigned on every path, so a failure yields a zero tag
                // and an empty string.
                type = IntPtr.Zero;
                data = string.Empty;
            }
            return false;
        }


        /// <summary>
        /// 送信処理をする
        /// </summary>
        /// <param name="handle">メインウインドウのウインドウハンドル</param>
        /// <returns>true: 起動待ち画面と本体画面の起動完了を伝えられたら　そうでなければ false</returns>
        public static bool SendWaitMainWindowStartedMessage(IntPtr handle)
        {
            bool result = false;

            try
            {
                // Success means the target window's handler returned zero for this message.
                result = SendMessage(handle, WM_WAITMAINWINDOWSTARTED, IntPtr.Zero, IntPtr.Zero) == IntPtr.Zero;
            }
            catch (Exception er)
            {
                Log.Current.Error("SendWaitMainWindowStartedMessage : " + er.Message);
            }
            return result;
        }
    }
}

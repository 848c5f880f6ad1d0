using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace CalroVik.Utils
{
    /// <summary>
    /// 画面制御ユーティリティ
    /// </summary>
    class ScreenUtil
    {
        /// <summary>
        /// 解像度の最小幅
        /// </summary>
        public static readonly int MinDisplayWidth = 800;

        /// <summary>
        /// 解像度の最小高さ
        /// </summary>
        public static readonly int MinDisplayHeight = 560;

        /// <summary>
        /// 解像度チェック
        /// </summary>
        /// <returns>True : 基準以上, False : 基準以下</returns>
        public static bool CheckScreenSize()
        {
            int displayWidth, displayHeight;
            // プライマリーモニターの解像度を取得
            GetScreenSize(out displayWidth, out displayHeight);
            int dpiX, dpiY;
            // プライマリーモニターのDPIを取得
            GetScreenDpi(out dpiX, out dpiY);

            // Converts device pixels to 96-DPI independent units. For example, 1920 px at 144 DPI
            // is 1280.
            displayWidth = (int)(displayWidth * (96.0 / dpiX));
            // The height is scaled by dpiX too, so both axes assume square pixels.
            displayHeight = (int)(displayHeight * (96.0 / dpiX));

            if (displayWidth >= MinDisplayWidth && displayHeight >= MinDisplayHeight)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 解像度チェック
        /// </summary>
        /// <param name="window">Main Window</param>
        /// <returns>True : 基準以上, False : 基準以下</returns>
        public static bool CheckScreenSize(Window window)
        {
            int displayWidth, displayHeight;
            // 画面情報を取得する

            GetScreenSize(window, out displayWidth, out displayHeight);
            int dpiX, dpiY;
            // 画面情報を取得する
            GetScreenDpi(window, out dpiX, out dpiY);

            // Same conversion as the primary-screen check, but using the monitor that shows the
            // window.
            displayWidth = (int)(displayWidth * (96.0 / dpiX));
            displayHeight = (int)(displayHeight * (96.0 / dpiX));

            if (displayWidth >= MinDisplayWidth && displayHeight >= MinDisplayHeight)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// プライマリーモニターの解像度を取得する
        /// </summary>
        /// <param name="width">プライマリーモニターの解像度の幅を取得する</param>
        /// <param name="height">プライマリーモニターの解像度の高さを取得する</param>
        public static void GetScreenSize(out int width, out int height)
        {

            //WPF の Window の有する Width	Height などで取得できる値は独立ピクセルであるため、
            //実際のスクリーンの PX 単位の Bounds を求めるためには Windows.Forms.Screen.FromControl（や FromHandle/ FromPoint/ FromRectangle/）メソッドを利用して Windows.Forms.Screen オブジェクトを取得する
            width = Screen.PrimaryScreen.Bounds.Width;
            height = Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// 指定された画面が表示されているモニターの解像度を取得する
        /// </summary>
        /// <param name="window">画面の解像度を取得する対象となる<see cref="Window"/></param>
        /// <param name="width">指定された画面の解像度の幅を取得する</param>
        /// <param name="height">指定された画面の解像度の高さを取得する</param>
        public static void GetScreenSize(Window window, out int width, out int height)
        {

            //WPF の Window の有する Width	Height などで取得できる値は独立ピクセルであるため、
            //実際のスクリーンの PX 単位の Bounds を求めるためには Windows.Forms.Screen.FromControl（や FromHandle/ FromPoint/ FromRectangle/）メソッドを利用して Windows.Forms.Screen オブジェクトを取得する
            var helper = new WindowInteropHelper(window);
            // The window must already have a handle. Before SourceInitialized the handle is zero.
            var screen = Screen.FromHandle(helper.Handle);
            width = screen.Bounds.Width;
            height = screen.Bounds.Height;
        }

        /// <summary>
        /// プライマリーモニターの DPI を取得する
        /// </summary>
        /// <param name="dpiX">DPI X を取得する</param>
        /// <param name="dpiY">DPI Y を取得する</param>
        public static void GetScreenDpi(out int dpiX, out int dpiY)
        {
            // Reads non-public WPF static properties by reflection. If they are renamed,
            // GetProperty returns null and the next lines throw.
            var propertyInfoX = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            var propertyInfoY = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            // These values are the system DPI at startup, not a per-monitor DPI.
            dpiX= (int)propertyInfoX.GetValue(null, null);
            dpiY= (int)propertyInfoY.GetValue(null, null);
        }

        /// <summary>
        /// モニターの DPI を取得する
        /// </summary>
        /// <param name="visual">DPI を取得する画面</param>
        /// <param name="dpiX">DPI X を取得する</param>
        /// <param name="dpiY">DPI Y を取得する</param>
        public static void GetScreenDpi(Visual visual, out int dpiX, out int dpiY)
        {
            // System.Windows.PresentationSourceクラスを取得して、
            // コンポジションターゲットを介して実際のモニター解像度を取得する
            PresentationSource source = PresentationSource.FromVisual(visual);
            // Before the visual is connected to a presentation source, this falls back to 96 DPI.
            if (source != null)
            {
                // The device transform scales from 96 DPI. For example, M11 of 1.5 gives 144.
                dpiX = (int)(96.0 * source.CompositionTarget.TransformToDevice.M11);
                dpiY = (int)(96.0 * source.CompositionTarget.TransformToDevice.M22);
                return;
            }
            dpiX = 96;
            dpiY = 96;
        }

        /// <summary>
        /// ミリをピクセルに変換する。360DPI で計算
        /// </summary>
        /// <param name="millimeter">ミリ</param>
        /// <returns>ピクセル</returns>
        public static double MM2PX(double millimeter)
        {
            // The default printer resolution is 360 DPI, so 25.4 mm gives 360 px.
            return MM2PX(millimeter, 360.0);
        }

        /// <summary>
        /// ミリをピクセルに変換する。1インチ = 25.4mm を基に計算
        /// </summary>
        /// <param name="millimeter">ミリ</param>
        /// <param name="dpi">DPI</param>
        /// <returns>ピクセル</returns>
        public static double MM2PX(double millimeter, double dpi)
        {
            // For example, 10 mm at 96 DPI is about 37.8 px.
            return dpi / 25.4 * millimeter;
        }
    }
}

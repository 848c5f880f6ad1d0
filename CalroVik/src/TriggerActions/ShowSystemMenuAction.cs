/*
 * Trigger action that opens the window's system menu at a point offset from the window's absolute
 * position, using a different offset when the window is maximized.
 */
using CalroVik.Extensions;
using System.Windows;
using System.Windows.Interactivity;

namespace CalroVik.TriggerActions
{
    /// <summary>
    /// システムコマンドメニューを表示するアクション
    /// </summary>
    internal class ShowSystemMenuAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            Window window = AssociatedObject as Window;

            // 対象の Window の絶対座標を取得
            Point windowPosition = window.GetAbsolutePosition();

            // 指定の座標を基準にシステムコマンドメニューを表示
            if (window.WindowState == WindowState.Maximized)
            {
                // ウィンドウが最大化
                SystemCommands.ShowSystemMenu(window, new Point(windowPosition.X + 0, windowPosition.Y + 24));
            }
            else
            {
                // Example: a window at (100, 50) shows the menu at (108, 80); a maximized window
                // at (0, 0) shows it at (0, 24).
                SystemCommands.ShowSystemMenu(window, new Point(windowPosition.X + 8, windowPosition.Y + 30));
            }
        }
    }
}

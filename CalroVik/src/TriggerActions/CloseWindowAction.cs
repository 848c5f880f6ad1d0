/*
 * Trigger action that closes the window it is attached to, casting the associated object to
 * Window.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace CalroVik.TriggerActions
{
    /// <summary>
    /// ウィンドウを閉じるアクション
    /// </summary>
    internal class CloseWindowAction : TriggerAction<DependencyObject>
    {
        protected override void Invoke(object parameter)
        {
            (this.AssociatedObject as Window).Close();
        }
    }
}

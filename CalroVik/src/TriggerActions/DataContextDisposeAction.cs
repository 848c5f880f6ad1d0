/*
 * Trigger action that disposes the attached element's DataContext when that context implements
 * IDisposable, logging the element's type first.
 */
using CalroVik.Commons;
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace CalroVik.TriggerActions
{
    /// <summary>
    /// 対象オブジェクトのDataContextクラスが<see cref="IDisposable"/>を継承していればDispose()を呼び出す
    /// </summary>
    internal class DataContextDisposeAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            var ctx = this.AssociatedObject.DataContext as IDisposable;
            // A null DataContext or one that is not IDisposable gives null from the cast, so
            // nothing happens.
            if (ctx != null)
            {
                Log.Current.Debug($"Dispose [{this.AssociatedObject.GetType().ToString()}]");
                ctx.Dispose();
            }
        }
    }
}

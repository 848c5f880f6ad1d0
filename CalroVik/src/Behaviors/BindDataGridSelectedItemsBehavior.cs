/*
 * Mirrors a DataGrid's selection into a bound IList by replaying each SelectionChanged event's
 * added and removed items onto SelectedItems, between OnAttached and OnDetaching.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace CalroVik.Behaviors
{
    /// <summary>
    /// DataGrid 用の【SelectedItems】セット動作
    /// </summary>
    class BindDataGridSelectedItemsBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// SelectedItems プロパティ
        /// </summary>
        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// 依存プロパティ
        /// </summary>
        public static DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(BindDataGridSelectedItemsBehavior));

        /// <summary>
        /// Subscribes after base.OnAttached, which sets AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            var item = this.AssociatedObject;
            if (item != null)
            {
                item.SelectionChanged += DataGrid_SelectionChanged;
            }
        }

        /// <summary>
        /// Unsubscribes before the base call clears AssociatedObject.
        /// </summary>
        protected override void OnDetaching()
        {
            var item = this.AssociatedObject;
            if (item != null)
            {
                item.SelectionChanged -= DataGrid_SelectionChanged;
            }

            base.OnDetaching();
        }

        /// <summary>
        /// SelectionChangedイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベントデータ</param>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItems must hold a list before the first selection change, or Add throws.
            // Adds run before removes: selecting row B while A was selected turns [A] into [A, B]
            // and then into [B]. Rows that were already selected when the behavior attached are
            // never copied.
            foreach (var item in e.AddedItems)
            {
                SelectedItems.Add(item);
            }

            foreach (var item in e.RemovedItems)
            {
                SelectedItems.Remove(item);
            }
        }
    }
}

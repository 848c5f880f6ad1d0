/*
 * Thumbnail list of pages whose item-level click and mouse handlers keep selection and the
 * printable badge in step. Several buttons first make their own page the selected list item,
 * clearing the others if it was not already selected. Two paths publish through the shared Prism
 * event aggregator: toggling a page's printable state and clicking a page whose printing has
 * completed. The badge is set to whether the page's status is SelectCount, recomputed on hover, on
 * leaving an unselected page and on each selection change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using CalroVik.Models;
using CalroVik.Utils;
using Prism.Events;
using CalroVik.Behaviors;
using CalroVik.Commons;
using System.Windows.Input;

namespace CalroVik.Controls
{
    public partial class ThumbnailListBox : UserControl
    {
        /// <summary>
        /// Neither property registers a default value or change callback, so both are plain storage
        /// for bindings.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<PageItem>), typeof(ThumbnailListBox));

        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(PageItem), typeof(ThumbnailListBox));

        public ObservableCollection<PageItem> ItemsSource
        {
            get { return (ObservableCollection<PageItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public PageItem SelectedValue
        {
            get { return (PageItem)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public ThumbnailListBox()
        {
            InitializeComponent();

            this.listBox.MouseDown += new MouseButtonEventHandler(this.ListBox_MouseDown);
        }

        /// <summary>
        /// Only logs; it takes no part in selection.
        /// </summary>
        private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Current.Debug("ListBox_MouseDown");
        }

        /// <summary>
        /// Finds the list item by walking up from the clicked button; a button outside any list
        /// item does nothing.
        /// </summary>
        private void PendingIcon_Click(object sender, RoutedEventArgs e)
        {
            var button = (sender as Button);
            var item = button.FindVisualParent<ListBoxItem>();

            // 親要素のListBoxItemが未選択状態であれば
            if(item != null)
            {
                if (item.IsSelected == false)
                {
                    // 親要素のListBoxの子要素のうち、選択状態のListBoxItemをすべて解除する
                    var listbox = item.FindVisualParent<ListBox>();
                    if (listbox != null)
                    {
                        var items = listbox.FindVisualChilds<ListBoxItem>();
                        if (items != null && items.Count > 0)
                        {
                            items.ForEach(i => i.IsSelected = false);
                        }
                    }
                }

                // 親要素のListBoxItemを選択状態にする
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Makes the page of this Details button the only selected one before its command opens the
        /// details panel, which shows the single selected page.
        /// </summary>
        private void DetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // After UnselectAll the item reads as unselected, so PendingIcon_Click always takes
            // its clearing branch before selecting it.
            this.listBox.UnselectAll();
            this.PendingIcon_Click(sender, e);
        }

        /// <summary>
        /// Selects the page the same way as PendingIcon_Click, then publishes the toggle's new
        /// checked state; nothing is published when the button is not inside a list item.
        /// </summary>
        private void PrintableStateButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Primitives.ToggleButton;
            var item = button.FindVisualParent<ListBoxItem>();

            // 親要素のListBoxItemが未選択状態であれば
            if (item != null)
            {
                if (item.IsSelected == false)
                {
                    // 親要素のListBoxの子要素のうち、選択状態のListBoxItemをすべて解除する
                    var listbox = item.FindVisualParent<ListBox>();
                    if (listbox != null)
                    {
                        var items = listbox.FindVisualChilds<ListBoxItem>();
                        if (items != null && items.Count > 0)
                        {
                            items.ForEach(i => i.IsSelected = false);
                        }
                    }
                }

                // 親要素のListBoxItemを選択状態にする
                item.IsSelected = true;

                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintableStateChangedEventArgs>>().Publish(new PrintableStateChangedEventArgs { IsPrintable = button.IsChecked.Value });
            }
        }

        /// <summary>
        /// Only a Completed page reacts: its status goes back to SelectCount, which also shows its
        /// badge, and the page is published in a PrintedPageClickEventArgs.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
                return;

            var pageItem = border.DataContext as PageItem;
            if (pageItem == null)
                return;

            if (pageItem.CurrentPrintStatus.Value == PrintStatus.Completed)
            {
                pageItem.CurrentPrintStatus.Value = PrintStatus.SelectCount;
                // Evaluates to true here, since the status was just set to SelectCount.
                pageItem.IsPrintableBadgeVisible.Value = (pageItem.CurrentPrintStatus.Value == PrintStatus.SelectCount);

                EventAggregatorUtil.EventAggregator.GetEvent<PubSubEvent<PrintedPageClickEventArgs>>().Publish(new PrintedPageClickEventArgs { PageItem = pageItem });
            }
        }

        /// <summary>
        /// Badge visibility is recomputed from the status on hover, then the item is asked to
        /// refresh its thumbnail transparency.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
                return;

            var pageItem = border.DataContext as PageItem;
            if (pageItem == null)
                return;

            pageItem.IsPrintableBadgeVisible.Value = (pageItem.CurrentPrintStatus.Value == PrintStatus.SelectCount);
            pageItem.NotifyThumbnailTransparent();
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border == null)
                return;

            var pageItem = border.DataContext as PageItem;
            if (pageItem == null)
                return;

            // A selected page keeps its badge state when the pointer leaves, so only unselected
            // pages are recomputed; transparency is refreshed either way.
            if (pageItem.IsSelected.Value == false)
            {
                pageItem.IsPrintableBadgeVisible.Value = (pageItem.CurrentPrintStatus.Value == PrintStatus.SelectCount);
            }
            pageItem.NotifyThumbnailTransparent();
        }

        /// <summary>
        /// Added and removed pages get the same rule, so here the badge depends only on status, not
        /// on whether the page is now selected.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach(var item in e.AddedItems)
            {
                var pageItem = item as PageItem;
                pageItem.IsPrintableBadgeVisible.Value = (pageItem.CurrentPrintStatus.Value == PrintStatus.SelectCount);
            }

            foreach (var item in e.RemovedItems)
            {
                var pageItem = item as PageItem;
                pageItem.IsPrintableBadgeVisible.Value = (pageItem.CurrentPrintStatus.Value == PrintStatus.SelectCount);
            }
        }
    }
}

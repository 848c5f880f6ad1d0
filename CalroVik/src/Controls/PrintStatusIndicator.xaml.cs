/*
 * Shows a page's print state as one of three icons, chosen from the copy count and the current
 * print status, and toggles a drop-down for picking copies when an icon is clicked. Count and
 * CurrentStatus share one change callback that recomputes icon visibility from both, so setting
 * either refreshes the view. Clicking an icon first makes the enclosing list item the selected one
 * and then flips IsOpen; losing keyboard focus to anything outside the control clears IsOpen
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CalroVik.Commons;
using CalroVik.Models;
using CalroVik.Utils;

namespace CalroVik.Controls
{
    public partial class PrintStatusIndicator : UserControl
    {
        /// <summary>
        /// Both this and CurrentStatus route to OnPropertyChanged, which reads the two together, so
        /// the order in which they are assigned does not change the final icons.
        /// </summary>
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count", typeof(int), typeof(PrintStatusIndicator), new FrameworkPropertyMetadata(0,
                new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty CurrentStatusProperty =
            DependencyProperty.Register("CurrentStatus", typeof(PrintStatus), typeof(PrintStatusIndicator), new FrameworkPropertyMetadata(PrintStatus.SelectCount,
                new PropertyChangedCallback(OnPropertyChanged)));

        /// <summary>
        /// Plain state with no change callback; it is flipped by icon clicks and cleared when focus
        /// leaves the control.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(PrintStatusIndicator), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When false, icon clicks still select the list item but no longer toggle IsOpen.
        /// </summary>
        public static readonly DependencyProperty IsCopiesEnabledProperty =
            DependencyProperty.Register("IsCopiesEnabled", typeof(bool), typeof(PrintStatusIndicator), new FrameworkPropertyMetadata(true));

        private static readonly Int32 MaxCount = 99;
        private static readonly Int32 MinCount = 0;

        public Int32 Count
        {
            get { return (Int32)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public PrintStatus CurrentStatus
        {
            get { return (PrintStatus)GetValue(CurrentStatusProperty); }
            set { SetValue(CurrentStatusProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool IsCopiesEnabled
        {
            get { return (bool)GetValue(IsCopiesEnabledProperty); }
            set { SetValue(IsCopiesEnabledProperty, value); }
        }

        /// <summary>
        /// Worked cases: SelectCount with Count 3 shows only countIcon; SelectCount with Count 0
        /// shows only countZeroIcon; Pending or PrintError with Count 3 hides all three, and with
        /// Count 0 shows only countZeroIcon; DataSending shows only printingIcon whatever the
        /// count; Completed hides all three. A status outside these cases leaves visibility as it
        /// was.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as PrintStatusIndicator;
            switch (sender.CurrentStatus)
            {
                case PrintStatus.SelectCount:
                    if (sender.Count > 0)
                    {
                        sender.countZeroIcon.Visibility = Visibility.Collapsed;
                        sender.countIcon.Visibility = Visibility.Visible;
                        sender.printingIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        sender.countZeroIcon.Visibility = Visibility.Visible;
                        sender.countIcon.Visibility = Visibility.Collapsed;
                        sender.printingIcon.Visibility = Visibility.Collapsed;
                    }
                    break;
                case PrintStatus.Pending:
                case PrintStatus.PrintError:
                    if (sender.Count > 0)
                    {
                        sender.countZeroIcon.Visibility = Visibility.Collapsed;
                        sender.countIcon.Visibility = Visibility.Collapsed;
                        sender.printingIcon.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        sender.countZeroIcon.Visibility = Visibility.Visible;
                        sender.countIcon.Visibility = Visibility.Collapsed;
                        sender.printingIcon.Visibility = Visibility.Collapsed;
                    }
                    break;
                case PrintStatus.DataSending:
                    sender.countZeroIcon.Visibility = Visibility.Collapsed;
                    sender.countIcon.Visibility = Visibility.Collapsed;
                    sender.printingIcon.Visibility = Visibility.Visible;
                    break;
                case PrintStatus.Completed:
                    sender.countZeroIcon.Visibility = Visibility.Collapsed;
                    sender.countIcon.Visibility = Visibility.Collapsed;
                    sender.printingIcon.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public PrintStatusIndicator()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.PrintStatusIndicator_Loaded);
            this.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.PrintStatusIndicator_LostKeyboardFocus);
            this.countIcon.Click += new RoutedEventHandler(this.CountIcon_Click);
            this.countZeroIcon.Click += new RoutedEventHandler(this.CountIcon_Click);
        }

        /// <summary>
        /// The change callback fires only when a value changes, so a Count left at its default of 0
        /// never triggers it; this sets the zero-count icons at load instead. printingIcon is not
        /// touched here.
        /// </summary>
        private void PrintStatusIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            if (Count <= 0)
            {
                countIcon.Visibility = Visibility.Collapsed;
                countZeroIcon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// LostKeyboardFocus also bubbles up from inner elements, so focus moving between children
        /// of this control keeps IsOpen as it is.
        /// </summary>
        private void PrintStatusIndicator_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Close the DropDown if the vaule of IsKeyboardFocusWithin property is false.
            if (!this.IsKeyboardFocusWithin)
            {
                this.IsOpen = false;
            }
        }

        /// <summary>
        /// Shared by countIcon and countZeroIcon, so both icons take the same selection and
        /// drop-down path.
        /// </summary>
        private void CountIcon_Click(object sender, RoutedEventArgs e)
        {
            Log.Current.Debug("PrintStatusIndicator - CountIcon_Click");

            this.OnIconClick(sender, e);
        }

        /// <summary>
        /// Selection comes first so the page whose icon was clicked is selected before the
        /// drop-down state flips. Other items are cleared only when the clicked item was not yet
        /// selected; clicking an already selected item keeps any multi-selection.
        /// </summary>
        private void OnIconClick(object sender, RoutedEventArgs e)
        {
            var item = this.FindVisualParent<ListBoxItem>();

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
                        if(items != null && items.Count > 0)
                        {
                            items.ForEach(i => i.IsSelected = false);
                        }
                    }
                }

                // 親要素のListBoxItemを選択状態にする
                item.IsSelected = true;
            }

            // Toggles, so a second click on an icon clears IsOpen again.
            if (IsCopiesEnabled) this.IsOpen = !this.IsOpen;
        }
    }
}

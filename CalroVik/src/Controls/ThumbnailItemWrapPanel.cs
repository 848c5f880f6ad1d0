/*
 * Wrap panel for thumbnail list items that re-measures whenever its nearest ancestor ScrollViewer
 * scrolls. Each measure asks every item's data context to raise an image-source change when its
 * Image has no source yet but a valid one is available. The pass also records the viewport and an
 * item size, which GetGroupPositionFromItemCount turns into a height for a count of items.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using CalroVik.Behaviors;
using CalroVik.Utils;

namespace CalroVik.Controls
{
    public class ThumbnailItemWrapPanel : WrapPanel
    {
        /// <summary>
        /// Found on Loaded and released on Unloaded; null when the panel has no ScrollViewer
        /// ancestor, in which case scrolling never triggers a re-measure.
        /// </summary>
        ScrollViewer _parentScrollViewer;

        public ThumbnailItemWrapPanel()
        {
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // attach handlers here
            _parentScrollViewer = this.FindVisualParent<ScrollViewer>();
            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged += this.ScrollViewer_ScrollChanged;
            }

            // cause an initial layout pass
            this.InvalidateMeasure();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // remove handlers here
            if (_parentScrollViewer != null)
            {
                _parentScrollViewer.ScrollChanged -= this.ScrollViewer_ScrollChanged;
            }
        }

        void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var s = base.MeasureOverride(constraint);
            // The viewport and the item size are kept for GetGroupPositionFromItemCount.
            if (_parentScrollViewer != null)
            {
                LastViewPortRect = new Rect(_parentScrollViewer.HorizontalOffset, _parentScrollViewer.VerticalOffset, _parentScrollViewer.ViewportWidth, _parentScrollViewer.ViewportHeight);
            }
            var items = this.FindVisualChilds<ListBoxItem>();
           
            // Every ListBoxItem child must carry an IAsyncImage data context and contain an Image,
            // otherwise measuring throws NotSupportedException.
            int l = items?.Count ?? 0;
            for (int i = 0; i < l; i++)
            {
                var innerItem = items[i];
                // Overwritten on each pass, so it ends as the desired size of the last item found.
                LastItemSize = innerItem.DesiredSize;
                var boxItem = innerItem.DataContext as IAsyncImage;
                if (boxItem == null)
                    throw new NotSupportedException();
                var image = innerItem.FindVisualChild<Image>();
                if (image == null)
                    throw new NotSupportedException();

                if (image.Source == null && boxItem.IsImageSourceValid())
                {
                    boxItem.NotifyImageSourceChanged();
                }
            }
            return s;
        }

        internal Size LastItemSize { get; set; }

        Rect LastViewPortRect { get; set; }

        /// <summary>
        /// Example: viewport width 500 and item 120 by 150 give floor(500/120)=4 per row; 10 items
        /// take ceil(10/4)=3 rows, so 450; 3 items are fewer than a row and return one item height,
        /// 150. An item width of zero, as before any item has been measured, makes the decimal
        /// division throw.
        /// </summary>
        public double GetGroupPositionFromItemCount(int itemCount)
        {
            decimal itemHeight = (decimal)LastItemSize.Height;
            decimal itemWidth = (decimal)LastItemSize.Width;
            decimal itemsPerRow = Math.Floor((decimal)LastViewPortRect.Width / itemWidth);
            return (double)(itemsPerRow <= itemCount ? Math.Ceiling((decimal)itemCount / itemsPerRow) * itemHeight : itemHeight);
        }
    }
}

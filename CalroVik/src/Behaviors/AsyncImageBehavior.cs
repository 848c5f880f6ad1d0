/*
 * Loads a picture into a WPF Image in the background whenever its attached AsyncThumbnailSource
 * URI changes, with every handler passing through one AsyncSemaphore shared by all Images and
 * releasing it in a finally block. Each change stamps the Image with a fresh GUID in the private
 * AsyncTag property. The handler compares that tag after waiting on the semaphore and again after
 * the load, so a change that has been superseded leaves Source alone. The load-error flag is
 * cleared when a change arrives and set at the end when the Image still has no Source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalroVik.Utils;
using CalroVik.Extensions;

namespace CalroVik.Behaviors
{
    interface IAsyncImage
    {
        bool IsImageSourceValid();
        void NotifyImageSourceChanged();
    }

    class AsyncImageBehavior
    {
        #region Dependency Properties

        public static readonly DependencyProperty AsyncThumbnailSourceProperty =
            DependencyProperty.RegisterAttached("AsyncThumbnailSource", typeof(Uri), typeof(AsyncImageBehavior),
            new PropertyMetadata(null, AsyncSource_Changed));

        public static readonly DependencyProperty AsyncTagProperty =
            DependencyProperty.RegisterAttached("AsyncTag", typeof(object), typeof(AsyncImageBehavior), new PropertyMetadata(null));

        #endregion

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static Uri GetAsyncThumbnailSource(Image element)
        {
            return (Uri)element.GetValue(AsyncThumbnailSourceProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetAsyncThumbnailSource(Image element, Uri value)
        {
            element.SetValue(AsyncThumbnailSourceProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        private static object GetAsyncTag(Image element)
        {
            return element.GetValue(AsyncTagProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(object))]
        private static void SetAsyncTag(Image element, object value)
        {
            element.SetValue(AsyncTagProperty, value);
        }

        /// <summary>
        /// Count given to the shared semaphore that every Image's change handler waits on and then
        /// releases.
        /// </summary>
        public static readonly int AsyncImageThreadNum = 4;
        private static AsyncSemaphore _semaphore = new AsyncSemaphore(AsyncImageThreadNum);

        private static async void AsyncSource_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // When invoking twice consecutively, the first is invalid.
            // Generate an individual tag for each call, and refer to the tag set finally.
            Image element = sender as Image;
            if (element == null) return;

            ImageExtension.SetIsLoadError(element, false);

            // The tag is stored before the wait, so a later change overwrites it even while this
            // call is still queued.
            string tag = Guid.NewGuid().ToString();
            SetAsyncTag(element, tag);

            await _semaphore.WaitAsync();
            try
            {
                // A newer change came in while this call waited and runs its own load, so this one
                // quits without touching Source; the finally block still releases the semaphore.
                if (((string)GetAsyncTag(element)) != tag)
                    return;

                var newValue = e.NewValue;
                if (newValue == null)
                {
                    element.Source = null;
                }
                else
                {
                    // An Image with no Window ancestor is cleared and not loaded.
                    if(VisualUtil.FindVisualParent<Window>(element) == null)
                    {
                        element.Source = null;
                        return;
                    }

                    bool original = false;
                    // Only AsyncThumbnailSource registers this handler, so the cache width here is
                    // 300.
                    int bitmapCacheWidth = e.Property.Name.Equals(AsyncThumbnailSourceProperty.Name) ? 300 : 0;
                    var bitmapImage = await ImageUtil.GetBitmapImageAsync(newValue as Uri, original, bitmapCacheWidth);
                    // A change made while this load ran has its own tag and its own load, so
                    // this older result is dropped.
                    if (((string)GetAsyncTag(element)) != tag)
                        return;

                    // A null result leaves Source as it was: an earlier picture stays on screen
                    // and the error flag stays false, while with no earlier picture the flag is
                    // set.
                    if (bitmapImage != null)
                    {
                        element.Source = bitmapImage;
                    }

                    ImageExtension.SetIsLoadError(element, element.Source == null);
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}

/*
 * Declares a bool attached property for Image elements, read and written through the static Get
 * and Set accessors that WPF and XAML expect.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalroVik.Extensions
{
    class ImageExtension : DependencyObject
    {
        /// <summary>
        /// Owner is Image and the default is false, so an image that was never flagged reads false.
        /// </summary>
        public static readonly DependencyProperty IsLoadErrorProperty =
            DependencyProperty.RegisterAttached("IsLoadError", typeof(bool), typeof(Image),
                new PropertyMetadata(false));

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static bool GetIsLoadError(Image element)
        {
            return (bool)element.GetValue(IsLoadErrorProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(Image))]
        public static void SetIsLoadError(Image element, bool value)
        {
            element.SetValue(IsLoadErrorProperty, value);
        }
    }
}

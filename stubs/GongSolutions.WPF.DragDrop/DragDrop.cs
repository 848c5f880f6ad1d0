// Stands in for GongSolutions.Wpf.DragDrop, which no registry here serves: the drop-target side only.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>
        /// The dragged data object.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The effects the handler allows; none until it sets them.
        /// </summary>
        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// While IsDropTarget is true, passes the element's DragOver and Drop to DropHandler.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDropTarget(UIElement element)
        {
            return (bool)element.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement element, bool value)
        {
            element.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement element)
        {
            return (IDropTarget)element.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement element, IDropTarget value)
        {
            element.SetValue(DropHandlerProperty, value);
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            GetDropHandler((UIElement)sender)?.DragOver(Pass(e));
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            GetDropHandler((UIElement)sender)?.Drop(Pass(e));
        }

        /// <summary>
        /// Makes the drop info for e; the effects the handler sets on it are copied back to e.
        /// </summary>
        private static IDropInfo Pass(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return new DropInfo(e);
        }

        private class DropInfo : IDropInfo
        {
            private readonly DragEventArgs args;

            public DropInfo(DragEventArgs args)
            {
                this.args = args;
            }

            public object Data
            {
                get { return this.args.Data; }
            }

            public DragDropEffects Effects
            {
                get { return this.args.Effects; }
                set { this.args.Effects = value; }
            }
        }
    }
}

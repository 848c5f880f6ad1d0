using System.Windows;

namespace CalroVik.Extensions
{
    static class WindowExtension
    {
        /// <summary>
        /// The window's top-left corner on the screen. While maximized, Left and Top keep the
        /// restore position, so the position is taken from the window's visual instead.
        /// </summary>
        public static Point GetAbsolutePosition(this Window window)
        {
            if (window.WindowState != WindowState.Maximized)
            {
                return new Point(window.Left, window.Top);
            }

            var position = window.PointToScreen(new Point(0, 0));
            var source = PresentationSource.FromVisual(window);
            return source != null ? source.CompositionTarget.TransformFromDevice.Transform(position) : position;
        }
    }
}

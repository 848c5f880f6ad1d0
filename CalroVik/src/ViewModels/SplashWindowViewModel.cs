/*
 * View model of the splash window; it adds no behaviour of its own and passes Loaded on to the
 * base class.
 */
using CalroVik.Notifications;

namespace CalroVik.ViewModels
{
    /// <summary>
    /// ViewModel for SplashWindow.
    /// </summary>
    internal class SplashWindowViewModel : AboutWindowViewModelBase
    {
        public SplashWindowViewModel()
        {
        }

        /// <inheritdoc />
        public override void Loaded()
        {
            base.Loaded();
        }
    }
}

/*
 * Runs the spinner animation from its resources only while the control is visible: each time it
 * becomes visible a new storyboard wraps the animation and starts it on the circle, and hiding
 * stops and removes that storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalroVik.Controls
{
    public partial class PrintProgressCircle : UserControl
    {
        private Storyboard storyboard;
        private DoubleAnimation animation;

        public PrintProgressCircle()
        {
            this.InitializeComponent();

            this.animation = this.Resources["progressAnimation"] as DoubleAnimation;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PrintProgressCircle_IsVisibleChanged);
        }
        private void PrintProgressCircle_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                this.storyboard = new Storyboard();
                this.storyboard.Children.Add(this.animation);
                // Passing true makes the storyboard controllable, which the Stop and Remove calls
                // in the hidden branch need.
                this.storyboard.Begin(this.progressCircle, true);
            }
            else
            {
                this.storyboard.Stop(this.progressCircle);
                this.storyboard.Remove();
            }
        }
    }
}

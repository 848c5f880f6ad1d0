using System;
using System.Threading.Tasks;
using System.Windows;

namespace CalroVik.Controls
{
    /// <summary>
    /// Modal "please wait" window: runs the action on a worker thread once loaded and closes itself
    /// when the action returns.
    /// </summary>
    public partial class LoadingDialog : Window
    {
        private readonly Action action;

        public LoadingDialog(Action action)
        {
            InitializeComponent();

            this.action = action;
            this.Loaded += async (s, e) =>
            {
                await Task.Run(this.action);
                this.Close();
            };
        }
    }
}

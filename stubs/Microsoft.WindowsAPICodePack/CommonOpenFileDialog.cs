// Stands in for CommonOpenFileDialog of Microsoft.WindowsAPICodePack, which no registry here serves: a folder
// picker only (every caller sets IsFolderPicker), handing on to Windows Forms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        private readonly string title;

        public CommonOpenFileDialog(string name)
        {
            this.title = name;
        }

        public bool IsFolderPicker { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { Description = this.title, SelectedPath = this.InitialDirectory ?? string.Empty })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                this.FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}

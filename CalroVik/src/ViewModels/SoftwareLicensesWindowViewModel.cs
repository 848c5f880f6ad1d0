/*
 * Reads Licenses.txt from the directory of the executing assembly once, during construction, and
 * exposes its text as a read-only string.
 */
using System.IO;
using System.Reflection;
using CalroVik.Commons;
using log4net;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Interactivity.InteractionRequest;
using CalroVik.Utils;

namespace CalroVik.ViewModels
{
    internal class SoftwareLicensesWindowViewModel : ViewModelBase
    {
        public string LicensesText { get; private set; }

        public SoftwareLicensesWindowViewModel()
            : base()
        {
            LicensesText = GetSoftwareLicensesText();
        }

        private string GetSoftwareLicensesText()
        {
            string retstr = string.Empty;
            // The path comes from the assembly's own folder, not the working directory, so the
            // same file is found however the process was started.
            string filepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Licenses.txt");
            // Any read failure, such as a missing file, leaves retstr empty, so LicensesText
            // becomes an empty string instead of the constructor throwing.
            try
            {
                using (var sr = new StreamReader(filepath))
                {
                    retstr = sr.ReadToEnd();
                }
            }
            catch
            {
                // N.O.P
            }
            return retstr;
        }
    }
}

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using CalroVik.Utils;
using log4net;

namespace CalroVik.ViewModels
{
    internal class AboutWindowViewModelBase : ViewModelBase
    {
        public string VersionName { get; private set; }

        public string Copyright { get; private set; }
        
        /// <summary>
        /// Both values are read once here; the properties keep them for the view's lifetime.
        /// </summary>
        public AboutWindowViewModelBase()
        {
            VersionName = GetVersionName();
            Copyright = GetCopyright();
        }

        private string GetVersionName()
        {
            // Shows the file version, not the assembly version, so both numbers can differ.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        private string GetCopyright()
        {
            string retStr = null;
            // Reads the AssemblyCopyright attribute of this assembly.
            var info = (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            if (info != null && info.Copyright.Length > 0)
            {
                retStr = info.Copyright;
            }
            if (retStr == null)
            {
                throw new Exception("ASSERT: AssemblyCopyright undefined.");
            }
            return retStr;
        }
    }
}

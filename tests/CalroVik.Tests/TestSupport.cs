using System;
using System.IO;
using CalroVik.Models;
using PICLibV40;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace CalroVik.Tests
{
    /// <summary>
    /// Runs before any test: the program's settings (settings.xml under ApplicationData) go to a scratch folder
    /// below the temp folder, which .ci/run points at a scratch folder of its own (TMPDIR).
    /// </summary>
    internal static class TestSupport
    {
        public static readonly string Scratch = Path.Combine(Path.GetTempPath(), "CalroVik.Tests");

        /// <summary>
        /// The program's settings file, below the scratch folder.
        /// </summary>
        public static readonly string SettingsXml = Path.Combine(Scratch, "config", "printvendor", "CalroVik", "settings.xml");

        public static readonly string PicsdkIni = Path.Combine(Path.GetDirectoryName(typeof(CPICLib).Assembly.Location), "PICSDK.ini");

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            if (Directory.Exists(Scratch))
            {
                Directory.Delete(Scratch, true);
            }

            Directory.CreateDirectory(Scratch);
            Environment.SetEnvironmentVariable("HOME", Scratch);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Scratch, "config"));
        }

        /// <summary>
        /// Makes the driver stand-in report the printer SC-T5700D with the given keys (see stubs/PICSDK/PICSDK.ini)
        /// until the result is disposed, which puts the shipped PICSDK.ini back.
        /// </summary>
        public static IDisposable ReportPrinter(string keys)
        {
            var original = File.ReadAllText(PicsdkIni);
            File.WriteAllText(PicsdkIni, "[SC-T5700D]\nDriver=EPSON SC-T5700D Series\n" + keys);
            return new Restore(() => File.WriteAllText(PicsdkIni, original));
        }

        /// <summary>
        /// Writes a PDF with one blank page for each (width, height) in millimetres.
        /// </summary>
        public static string MakePdf(string path, params (double Width, double Height)[] pages)
        {
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var size in pages)
                {
                    var page = document.AddPage();
                    page.Width = PdfSharp.Drawing.XUnit.FromMillimeter(size.Width);
                    page.Height = PdfSharp.Drawing.XUnit.FromMillimeter(size.Height);
                }

                document.Save(path);
            }

            return path;
        }

        /// <summary>
        /// The driver's settings as its DEVMODE carries them (after the public 220 bytes).
        /// </summary>
        public static unsafe DriverSettings Driver(PicSetting setting)
        {
            fixed (byte* devMode = setting.GetDevMode())
            {
                return *(DriverSettings*)(devMode + 220);
            }
        }

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                this.action();
            }
        }
    }
}

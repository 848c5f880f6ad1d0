// Stand-in for the printer's PS unit, MivolixPSUnitPrint.EPRPCLR (MivolixPSUnitPrint.dll), written from its calls
// in CalroVik/src/Models/PSUnitPrintManager.cs. It keeps every option it is given; Print copies the file set by
// SetFilePath into <temp>/PrintSpool as "<guid>_<file name>" with a ticket "<guid>_<file name>.txt", one key=value
// per line, the key being the setter's name without "Set" (e.g. FileType=PDF, PageSizeWidth=1684).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MivolixPSUnitPrint
{
    /// <summary>
    /// Each setter stores its value under its own name through the caller-name attribute, so
    /// calling a setter again replaces the earlier value. Print needs SetFilePath to have named an
    /// existing file, and otherwise returns false. GetResult gives the message from the last Print,
    /// or an empty string before any.
    /// </summary>
    public class EPRPCLR
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>();
        private string result = string.Empty;

        public void SetFileType(string fileType) => this.Keep(fileType);
        public void SetPrinterQueueName(string printerQueueName) => this.Keep(printerQueueName);
        public void SetMachineName(string machineName) => this.Keep(machineName);
        public void SetUserName(string userName) => this.Keep(userName);
        public void SetFilePath(string filePath) => this.Keep(filePath);
        public void SetJobName(string jobName) => this.Keep(jobName);
        public void SetCopies(string copies) => this.Keep(copies);
        public void SetNoMargintOption(string noMarginOption) => this.Keep(noMarginOption);
        public void SetMargintOption(string marginOption) => this.Keep(marginOption);
        public void SetCutLine(string cutLine) => this.Keep(cutLine);
        public void SetAutoCut(string autoCut) => this.Keep(autoCut);
        public void SetAutoRotate(string autoRotate) => this.Keep(autoRotate);
        public void SetInputSlot(string inputSlot) => this.Keep(inputSlot);
        public void SetColorMode(string colorMode) => this.Keep(colorMode);
        public void SetTargetContents(string targetContents) => this.Keep(targetContents);
        public void SetPageSizeWidth(int width) => this.Keep(width);
        public void SetPageSizeHeight(int height) => this.Keep(height);

        public bool Print()
        {
            this.options.TryGetValue("FilePath", out var filePath);
            if (!File.Exists(filePath))
            {
                this.result = $"File not found: {filePath}";
                return false;
            }
            var spoolDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PrintSpool")).FullName;
            var job = Path.Combine(spoolDir, $"{Guid.NewGuid():N}_{Path.GetFileName(filePath)}");
            File.Copy(filePath, job);
            File.WriteAllLines(job + ".txt", this.options.Select(option => $"{option.Key}={option.Value}"));
            this.result = $"Spooled {Path.GetFileName(job)}";
            return true;
        }

        public string GetResult() => this.result;

        private void Keep(object value, [CallerMemberName] string setter = null)
        {
            this.options[setter.Substring("Set".Length)] = value?.ToString();
        }
    }
}

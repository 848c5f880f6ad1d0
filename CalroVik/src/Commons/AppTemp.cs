/*
 * Gives each run of the program its own scratch folder, created under the system temp path inside
 * a folder named for the assembly's product, with a name built from the current time and a new
 * GUID. Current holds one shared instance, made when the type is first used, so the folder exists
 * before any caller asks for it. The thumbnail, printing image and page PDF folders inside it are
 * created on first read and then cached. Remove deletes this run's folder and RemovePrev deletes
 * the other folders under the product folder; both swallow errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CalroVik.Commons
{
    class AppTemp
    {
        private static AppTemp current = new AppTemp();
        public static AppTemp Current
        {
            get
            {
                // Assigning null through the setter makes the next read build a new instance,
                // which creates a new folder with a new name.
                if (current == null)
                    current = new AppTemp();
                return current;
            }
            set
            {
                current = value;
            }
        }

        private string baseTempPath;
        private string tempPath;
        private string tempName;
        private string thumbnailDir;
        private string printingImageDir;
        private string pagePDFDir;

        public AppTemp()
        {
            Init();
        }

        private void Init()
        {
            baseTempPath = Path.Combine(Path.GetTempPath(), GetProductName());
            // The name is a yyyyMMdd_HHmmss_ timestamp followed by a GUID, so two runs started in
            // the same second still differ.
            tempName = DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString();
            tempPath = Path.Combine(baseTempPath, tempName);
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);
        }

        public void Remove() {
            try
            {
                Directory.Delete(tempPath, true);
            }
            catch(Exception)
            {
                // do nothing
            }
        }

        public void RemovePrev()
        {
            try
            {
                // EnumerateDirectories yields full paths, so Path.Combine returns p unchanged, and
                // removing tempPath skips this run's folder. An error on one folder ends the loop
                // and leaves the rest in place.
                List<string> paths = Directory.EnumerateDirectories(baseTempPath).ToList<string>();
                paths.Remove(tempPath);
                foreach(string p in paths)
                    Directory.Delete(Path.Combine(baseTempPath, p), true);
            }
            catch(Exception)
            {
                // do nothing
            }
        }

        public string ThumbnailDir
        {
            get {
                // Once the path is cached it is not checked again, so after Remove this getter
                // returns a folder that no longer exists.
                if (string.IsNullOrEmpty(thumbnailDir))
                {
                    string newDir = Path.Combine(tempPath, "Thumbnails");
                    if (!Directory.Exists(newDir))
                        Directory.CreateDirectory(newDir);
                    thumbnailDir = newDir;
                }
                return thumbnailDir;
            }
        }
        public string PrintingImageDir
        {
            get
            {
                if (string.IsNullOrEmpty(printingImageDir))
                {
                    string newDir = Path.Combine(tempPath, "PrintingImages");
                    if (!Directory.Exists(newDir))
                        Directory.CreateDirectory(newDir);
                    printingImageDir = newDir;
                }
                return printingImageDir;
            }
        }

        public string PagePDFDir
        {
            get
            {
                if (string.IsNullOrEmpty(pagePDFDir))
                {
                    string newDir = Path.Combine(tempPath, "PagePDF");
                    if (!Directory.Exists(newDir))
                        Directory.CreateDirectory(newDir);
                    pagePDFDir = newDir;
                }
                return pagePDFDir;
            }
        }
        private string GetProductName()
        {
            string name = null;
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            if (product != null)
            {
                if (product.Product.Length > 0)
                {
                    name = product.Product;
                }
            }
            // A missing or empty AssemblyProduct attribute throws, which makes construction of the
            // instance fail.
            if(name == null)
                throw new Exception("ASSERT: AssemblyProduct undefined.");
            return name;
        }
    }
}

/*
 * Wraps one PDF file around the native APDFCLR engine, whose calls return zero on success. Lock
 * creates and initialises the engine and opens the file; Unlock closes it and discards the engine,
 * so each Lock starts with a new engine. Page queries, rendering and printing answer 0, Size.Empty
 * or false while no file is open. PrintPage uses the printer name and device mode set beforehand.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CalroVik.Models
{
    public class PdfDoc
    {
        private EpsonLFP.APDFCLR apdf;
        private string pdfFilePath;
        private bool isOpened;
        /// <summary>
        /// Static, so it is computed once from the executing assembly's folder and shared by every
        /// instance.
        /// </summary>
        private static string apdfResourcePath;
        private string printerName;
        private byte[] devMode;

        public PdfDoc(string filePath)
        {
            pdfFilePath = filePath;

            if (string.IsNullOrEmpty(apdfResourcePath))
            {
                apdfResourcePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AdobePDFL.Resource");
            }
        }

        public bool Lock()
        {
            return Open();
        }

        public void Unlock()
        {
            Close();
        }

        private bool Open()
        {
            if (apdf == null)
            {
                apdf = new EpsonLFP.APDFCLR();
                if (apdf.Init(apdfResourcePath) != 0)
                {
                    // A failed Init leaves no engine behind, so the next Lock tries Init again.
                    apdf = null;
                    return false;
                }
            }

            // If the file fails to open, the engine is kept and isOpened stays false. Unlock still
            // closes and releases it, so Unlock is needed even after a failed Lock.
            if (apdf.Open(pdfFilePath) != 0)
            {
                return false;
            }

            isOpened = true;
            return true;
        }

        private void Close()
        {
            if (apdf != null)
            {
                // After Unlock every query, render or print call answers as unopened until the
                // next successful Lock.
                apdf.Close();
                apdf = null;
                isOpened = false;
            }
        }

        public int GetNumPages()
        {
            if (isOpened == false) return 0;
            var numPages = apdf.GetNumPages();

            // A negative count from the engine is reported as 0.
            return (numPages <= 0) ? 0 : numPages;
        }

        public Size GetPageSize(int pageIndex)
        {
            if (isOpened == false) return Size.Empty;

            Size pageSize = new Size();
            if (apdf.GetPageSize(pageIndex, ref pageSize) != 0)
            {
                return Size.Empty;
            }
            // Rounded to one decimal, halves away from zero: a width of 841.89 becomes 841.9.
            return new Size
            {
                Width = Math.Round(pageSize.Width, 1, MidpointRounding.AwayFromZero),
                Height = Math.Round(pageSize.Height, 1, MidpointRounding.AwayFromZero)
            };
        }

        public bool CreatePageThumbnailFile(int pageIndex, string outputFilePath, int reqWidth, int reqHeight)
        {
            if (isOpened == false) return false;

            if (apdf.CreatePageThumbnailFile(pageIndex, outputFilePath, reqWidth, reqHeight) != 0)
            {
                return false;
            }
            return true;
        }

        public bool CreatePagePDFFile(int pageIndex, string outputFilePath)
        {
            if (isOpened == false) return false;

            if (apdf.CreatePagePDFFile(pageIndex, outputFilePath) != 0)
            {
                return false;
            }
            return true;
        }

        public bool CreatePageImageFile(int pageIndex, string outputFilePath, Size resolution)
        {
            if (isOpened == false) return false;

            if (apdf.CreatePageImageFile(pageIndex, outputFilePath, resolution) != 0)
            {
                return false;
            }
            return true;
        }

        public void SetPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        public void SetDevMode(byte[] devMode)
        {
            // Keeps its own copy, so later changes to the caller's array don't reach printing;
            // null clears the device mode.
            this.devMode = null;

            if (devMode != null)
            {
                this.devMode = new byte[devMode.Length];
                devMode.CopyTo(this.devMode, 0);
            }
        }

        /// <summary>
        /// Requires both an open document and a printer name set through SetPrinter; the printer is
        /// applied again on every call.
        /// </summary>
        public bool PrintPage(int pageIndex, int numCopies, decimal scale, bool centerCropBox)
        {
            if (isOpened == false) return false;
            if (string.IsNullOrEmpty(printerName)) return false;

            apdf.SetPrinter(printerName);

            // The decimal scale is narrowed to float for the engine.
            if (apdf.PrintPage(pageIndex, numCopies, (float)scale, centerCropBox, devMode) != 0)
            {
                return false;
            }
            return true;
        }
    }
}

// Stand-in for the PDF engine wrapper EpsonLFP.APDFCLR (Mivolix.APDFLCLR.dll), written from its calls in
// CalroVik/src/Models/PdfDoc.cs. Page count, page size and one-page extraction hand on to PDFsharp; the
// engine renders nothing, so thumbnails and page images are blank white images. PrintPage spools each job into
// <temp>/PrintSpool as "<guid>_<pdf file name>" (the page as a PDF) and "<guid>_<pdf file name>.txt" (a ticket,
// one key=value per line: printer, pageIndex, copies, scale, centerCropBox, devModeLength).
// Every int result is 0 for success and 1 for failure.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Size = System.Windows.Size;

namespace EpsonLFP
{
    public class APDFCLR
    {
        private PdfDocument document;
        private string filePath;
        private string printerName;

        public int Init(string resourcePath)
        {
            return 0;
        }

        public int Open(string pdfFilePath)
        {
            this.Close();
            this.filePath = pdfFilePath;
            return Run(() => this.document = PdfReader.Open(pdfFilePath, PdfDocumentOpenMode.Import));
        }

        public void Close()
        {
            this.document?.Dispose();
            this.document = null;
        }

        public int GetNumPages()
        {
            return this.document?.PageCount ?? -1;
        }

        /// <summary>
        /// The page as shown, in millimetres.
        /// </summary>
        public int GetPageSize(int pageIndex, ref Size pageSize)
        {
            var size = Size.Empty;
            var result = Run(() => size = this.GetPagePoints(pageIndex));
            if (result == 0)
            {
                pageSize = new Size(size.Width * 25.4 / 72, size.Height * 25.4 / 72);
            }
            return result;
        }

        /// <summary>
        /// A blank image with the page's proportions, as large as fits into reqWidth x reqHeight pixels.
        /// </summary>
        public int CreatePageThumbnailFile(int pageIndex, string outputFilePath, int reqWidth, int reqHeight)
        {
            return Run(() =>
            {
                var points = this.GetPagePoints(pageIndex);
                var scale = Math.Min(reqWidth / points.Width, reqHeight / points.Height);
                SaveBlankImage(outputFilePath, points.Width * scale, points.Height * scale, new Size(96, 96));
            });
        }

        public int CreatePagePDFFile(int pageIndex, string outputFilePath)
        {
            return Run(() => this.SavePage(pageIndex, outputFilePath));
        }

        /// <summary>
        /// A blank image of the page at the given resolution (dots per inch).
        /// </summary>
        public int CreatePageImageFile(int pageIndex, string outputFilePath, Size resolution)
        {
            return Run(() =>
            {
                var points = this.GetPagePoints(pageIndex);
                SaveBlankImage(outputFilePath, points.Width / 72 * resolution.Width, points.Height / 72 * resolution.Height, resolution);
            });
        }

        public void SetPrinter(string printerName)
        {
            this.printerName = printerName;
        }

        public int PrintPage(int pageIndex, int numCopies, float scale, bool centerCropBox, byte[] devMode)
        {
            return Run(() =>
            {
                var spoolDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PrintSpool")).FullName;
                var job = Path.Combine(spoolDir, $"{Guid.NewGuid():N}_{Path.GetFileName(this.filePath)}");
                this.SavePage(pageIndex, job);
                File.WriteAllLines(job + ".txt", new[]
                {
                    "printer=" + this.printerName,
                    "pageIndex=" + pageIndex,
                    "copies=" + numCopies,
                    "scale=" + scale.ToString(CultureInfo.InvariantCulture),
                    "centerCropBox=" + centerCropBox,
                    "devModeLength=" + (devMode?.Length ?? 0),
                });
            });
        }

        /// <summary>
        /// Page size in points: the crop box (else the media box), turned by the page's /Rotate.
        /// </summary>
        private Size GetPagePoints(int pageIndex)
        {
            var page = this.document.Pages[pageIndex];
            var box = page.EffectiveCropBoxReadOnly;
            return page.Rotate % 180 == 0 ? new Size(box.Width, box.Height) : new Size(box.Height, box.Width);
        }

        private void SavePage(int pageIndex, string outputFilePath)
        {
            using (var single = new PdfDocument())
            {
                single.AddPage(this.document.Pages[pageIndex]);
                single.Save(outputFilePath);
            }
        }

        private static void SaveBlankImage(string outputFilePath, double width, double height, Size resolution)
        {
            var isBmp = Path.GetExtension(outputFilePath).Equals(".bmp", StringComparison.OrdinalIgnoreCase);
            using (var bitmap = new Bitmap(Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height)), PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                }
                bitmap.SetResolution((float)resolution.Width, (float)resolution.Height);
                bitmap.Save(outputFilePath, isBmp ? ImageFormat.Bmp : ImageFormat.Jpeg);
            }
            if (isBmp)
            {
                // libgdiplus (Mono) writes 96 dpi whatever the bitmap says, so the header gets the resolution
                // (pixels per metre at offset 38) that the printing code reads back.
                using (var writer = new BinaryWriter(new FileStream(outputFilePath, FileMode.Open, FileAccess.Write)))
                {
                    writer.Seek(38, SeekOrigin.Begin);
                    writer.Write((int)Math.Round(resolution.Width / 0.0254));
                    writer.Write((int)Math.Round(resolution.Height / 0.0254));
                }
            }
        }

        private static int Run(Action action)
        {
            try
            {
                action();
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}

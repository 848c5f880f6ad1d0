/*
 * Mutable description of a page to print: its current and original sizes, file type, media size in
 * millimetres, image information, scale, centring and bounds, with defaults set by property
 * initializers.
 */
using System.Windows;

namespace CalroVik.Models
{
    internal class PrintingPageSize
    {
        public int PageSizeId { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// True only when the page is strictly wider than tall, so a square page is not landscape;
        /// IsOrgLand applies the same rule to the original size.
        /// </summary>
        public bool IsLand { get { return (Width > Height); } }

        public int OrgWidth { get; set; }
        public int OrgHeight { get; set; }
        public FileType FileType { get; set; }
        public Size MediaSizeMM { get; set; }
        public PageItem.ImageInformation ImageInfo { get; set; }

        public bool IsOrgLand { get { return (OrgWidth > OrgHeight); } }

        /// <summary>
        /// Scale defaults to 100, and IsScaling is true for any other value.
        /// </summary>
        public decimal Scale {get; set; } = 100m;
        public bool IsScaling { get { return Scale != 100m; } }

        public bool ToCenter { get; set; } = true;

        public int BoundsWidth { get; set; }
        public int BoundsHeight { get; set; }

        public MediaId MediaId { get; set; } = MediaId.Unknown;

        public PrintingPageSize()
        {
        }
    }
}

/*
 * Holds a preview area's width and height as decimals and derives its orientation, short and long
 * sides and width-to-height ratio. Each Is...Equal, Is...Upper and Is...Lower method passes one
 * side and a given length to GetThumbnailLocation, with both divided by 10. GetThumbnailLocation
 * first tries an integral roll width from MismatchChecker.RollPaperMMList and then falls back to
 * an inch roll range. The private setters fix both sides once the object is constructed.
 */
using System;
using System.Linq;

namespace CalroVik.Models
{
    internal class PreviewAreaInfo
    {
        public PreviewAreaInfo(decimal width, decimal height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Casting double to decimal throws OverflowException for NaN, infinity or magnitudes
        /// beyond decimal's range, so Size.Empty, whose sides are negative infinity, cannot be
        /// passed here.
        /// </summary>
        public PreviewAreaInfo(System.Windows.Size size)
        {
            Width = (decimal)size.Width;
            Height = (decimal)size.Height;
        }

        /// <summary>
        /// Result of comparing a side with a roll width: Fit when they match, Over when the side is
        /// wider than the roll, Margin when the roll is wider, and Unknown when the width matches
        /// no known roll.
        /// </summary>
        public enum ThumbnailLocationType
        {
            Unknown = 0,
            Margin = 1,
            Fit = 2,
            Over = 3,
        }

        /// <summary>
        /// A square area is not portrait, so its ShortLength is Height and its LongLength is Width,
        /// while WidthIsShortLength and WidthIsLongLength are both true.
        /// </summary>
        public bool IsPortrait
        {
            get
            {
                return (Width < Height);
            }
        }

        public bool WidthIsShortLength
        {
            get
            {
                return (Width <= Height);
            }
        }

        public bool WidthIsLongLength
        {
            get
            {
                return (Width >= Height);
            }
        }

        public decimal ShortLength
        {
            get
            {
                return (IsPortrait ? Width : Height);
            }
        }

        public decimal LongLength
        {
            get
            {
                return (!IsPortrait ? Width : Height);
            }
        }

        public decimal Ratio
        {
            get
            {
                // Decimal division throws DivideByZeroException when Height is 0.
                return (Width / Height);
            }
        }

        public decimal Width
        {
            get;
            private set;
        }

        public decimal Height
        {
            get;
            private set;
        }

        public bool IsWidthEqual(decimal length)
        {
            return GetThumbnailLocation(Width / 10, length / 10) == ThumbnailLocationType.Fit;
        }

        public bool IsWidthUpper(decimal length)
        {
            return GetThumbnailLocation(Width / 10, length / 10) == ThumbnailLocationType.Over;
        }

        public bool IsWidthLower(decimal length)
        {
            return GetThumbnailLocation(Width / 10, length / 10) == ThumbnailLocationType.Margin;
        }

        public bool IsHeightEqual(decimal length)
        {
            return GetThumbnailLocation(Height / 10, length / 10) == ThumbnailLocationType.Fit;
        }

        public bool IsHeightUpper(decimal length)
        {
            return GetThumbnailLocation(Height / 10, length / 10) == ThumbnailLocationType.Over;
        }

        public bool IsHeightLower(decimal length)
        {
            return GetThumbnailLocation(Height / 10, length / 10) == ThumbnailLocationType.Margin;
        }

        public bool IsLongLengthEqual(decimal length)
        {
            return GetThumbnailLocation(LongLength / 10, length / 10) == ThumbnailLocationType.Fit;
        }

        public bool IsLongLengthUpper(decimal length)
        {
            return GetThumbnailLocation(LongLength / 10, length / 10) == ThumbnailLocationType.Over;
        }

        public bool IsLongLengthLower(decimal length)
        {
            return GetThumbnailLocation(LongLength / 10, length / 10) == ThumbnailLocationType.Margin;
        }

        public bool IsShortLengthEqual(decimal length)
        {
            return GetThumbnailLocation(ShortLength / 10, length / 10) == ThumbnailLocationType.Fit;
        }

        public bool IsShortLengthLower(decimal length)
        {
            return GetThumbnailLocation(ShortLength / 10, length / 10) == ThumbnailLocationType.Margin;
        }

        private ThumbnailLocationType GetThumbnailLocation(decimal pageWidth, decimal rollWidth)
        {
            var result = ThumbnailLocationType.Unknown;
            int matchedWidth = 0;

            // Get Integral Roll
            matchedWidth = MismatchChecker.RollPaperMMList.FirstOrDefault(w => w == (int)Math.Round(rollWidth, 0, MidpointRounding.AwayFromZero));
            if (matchedWidth > 0)
            {
                // The side is compared without rounding, so Fit on this path needs the side to
                // equal the integral roll width exactly.
                if (matchedWidth == pageWidth)
                {
                    return ThumbnailLocationType.Fit;
                }
                else if (matchedWidth < pageWidth)
                {
                    return ThumbnailLocationType.Over;
                }
                else
                {
                    return ThumbnailLocationType.Margin;
                }
            }

            // Get Inch Roll
            int inchIndex = MismatchChecker.GetRollPaperInchWidth(rollWidth);
            // A negative index means the width matched no inch roll. The result is then Unknown,
            // which every public Is... method compares as false.
            if (inchIndex < 0)
            {
                Commons.Log.Current.Debug("Mismatch Check - IsRollMismatched() - Roll Width Judge Error!");
                return ThumbnailLocationType.Unknown;
            }

            decimal theoryWidth = MismatchChecker.RollPaperInchWidthToMMList[inchIndex];
            decimal roundedWidth = MismatchChecker.RollPaperInchWidthToRoundedMMList[inchIndex];

            // The inch roll's theoretical and rounded millimetre widths bound an inclusive range,
            // whichever is smaller being the lower bound. Any side inside that range counts as
            // Fit.
            decimal minWidth = Math.Min(theoryWidth, roundedWidth);
            decimal maxWidth = Math.Max(theoryWidth, roundedWidth);
            if (minWidth <= pageWidth && pageWidth <= maxWidth)
            {
                result = ThumbnailLocationType.Fit;
            }
            else if (maxWidth < pageWidth)
            {
                result = ThumbnailLocationType.Over;
            }
            else if (minWidth > pageWidth)
            {
                result = ThumbnailLocationType.Margin;
            }

            return result;
        }
    }
}

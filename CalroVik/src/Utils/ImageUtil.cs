/*
 * Static helpers that read still images from disk with WPF imaging. They detect JPEG, TIFF or BMP
 * from the file's leading bytes and read pixel size, DPI and orientation metadata. They also
 * compute how far to shrink an image for a display area and decode a frozen, optionally rotated
 * and downscaled BitmapImage. Orientation values 6 and 8 swap width and height throughout, and the
 * readers catch failures and return a neutral value (Size.Empty, 0, null or Unknown) instead of
 * throwing.
 */
using CalroVik.Commons;
using CalroVik.Models;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CalroVik.Utils
{
    public class ImageUtil
    {
        /// <summary>
        /// Result type of GetImageFormat; Unknown covers both unrecognised headers and read
        /// failures.
        /// </summary>
        private enum ImageFormatEnum
        {
            Jpeg,
            Tiff,
            Bmp,
            Unknown
        }

        /// <summary>
        /// デコード後の画像の縮小率を計算します。
        /// </summary>
        /// <param name="imgSize">デコード前の画像サイズ</param>
        /// <param name="areaSize">デコード後の表示エリアのサイズ</param>
        /// <param name="ignoreOrientation">デコード後の向きを無視するかどうか</param>
        /// <returns>デコード後の画像の縮小率</returns>
        internal static double CalculateReducedDecodeScale(Size imgSize, Size areaSize, bool ignoreOrientation = true)
        {
            // 表示エリアの向きに合わせた画像の幅と高さを取得
            double imageWidth = 0, imageHeight = 0;
            // With ignoreOrientation set, the image's width and height are swapped when its
            // landscape-ness differs from the area's, and a square counts as not landscape. For
            // example, a 4000x3000 image for a 400x400 area is treated as 3000 wide and 4000 tall.
            if (ignoreOrientation)
            {
                if ((imgSize.Width > imgSize.Height) == (areaSize.Width > areaSize.Height))
                {
                    imageWidth = imgSize.Width;
                    imageHeight = imgSize.Height;
                }
                else
                {
                    imageWidth = imgSize.Height;
                    imageHeight = imgSize.Width;
                }
            }
            else
            {
                imageWidth = imgSize.Width;
                imageHeight = imgSize.Height;
            }

            // 幅と高さの縮小率を計算
            // Capped at 1.0 so the result only shrinks and never enlarges. A zero image side gives
            // an infinite ratio here, which the cap turns into 1.0.
            var widthScale = Math.Min(1.0, areaSize.Width / imageWidth);
            var heightScale = Math.Min(1.0, areaSize.Height / imageHeight);

            // 画像のスケールを計算
            double scale = 1.0;
            // The smaller ratio wins so that the whole image fits. Continuing the trace, 3000x4000
            // into 400x400 gives a width ratio of 0.133 and a height ratio of 0.1. The else branch
            // runs, 3000 x 0.1 = 300 is at least 1, and 0.1 is returned.
            if (widthScale <= heightScale)
            {
                // If the chosen ratio would shrink the other side below one pixel, the scale
                // becomes 1 divided by that side, which leaves it exactly one pixel. For example,
                // an image 5000 wide and 1 tall gives a width ratio of 0.02 for a 100x100 area.
                // Since 1 x 0.02 is below 1, the scale becomes 1.
                scale = (imageHeight * widthScale) >= 1.0 ? widthScale : (1.0 / imageHeight);
            }
            else
            {
                scale = (imageWidth * heightScale) >= 1.0 ? heightScale : (1.0 / imageWidth);
            }

            return scale;
        }

        internal static Int32Rect GetScaledInt32Rect(Int32Rect rect, double scale)
        {
            // Int32Rect is a struct, so this is a copy and the caller's rect is unchanged. Each
            // field is floored separately; for example, (10, 15, 101, 51) at a scale of 0.5
            // becomes (5, 7, 50, 25).
            Int32Rect scaledInt32Rect = rect;
            scaledInt32Rect.X = (int)Math.Floor(scaledInt32Rect.X * scale);
            scaledInt32Rect.Y = (int)Math.Floor(scaledInt32Rect.Y * scale);
            scaledInt32Rect.Width = (int)Math.Floor(scaledInt32Rect.Width * scale);
            scaledInt32Rect.Height = (int)Math.Floor(scaledInt32Rect.Height * scale);
            return scaledInt32Rect;
        }

        internal static Size GetImageOrgSize(string filePath, ushort orientation)
        {
            Size orgSize = Size.Empty;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Only frame properties are read here. Any failure, including a missing file,
                    // returns Size.Empty.
                    var bf = BitmapFrame.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                    if (orientation == 6 || orientation == 8)
                    {
                        orgSize = new Size(bf.PixelHeight, bf.PixelWidth);
                    }
                    else
                    {
                        orgSize = new Size(bf.PixelWidth, bf.PixelHeight);
                    }
                }
            }
            catch { }

            return orgSize;
        }

        /// <summary>
        /// On success, every out value comes from the first frame, with width and height and DPI X
        /// and Y swapped for orientation 6 or 8. On any exception, including an Unknown format, all
        /// outs are zeroed or set to Size.Empty, the error is logged, and false is returned.
        /// </summary>
        internal static bool GetImageSize(string filePath, out Size orgSize, out double dpiX, out double dpiY, out ushort resolutionUnit, out ushort orientation)
        {
            Size osize = Size.Empty;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    BitmapFrame frame = null;
                    BitmapMetadata metadata = null;

                    // The format comes from the file's leading bytes through a second open of the
                    // same file, not from its extension. It selects the decoder and the metadata
                    // query paths.
                    var imageFormat = GetImageFormat(filePath);

                    if (imageFormat == ImageFormatEnum.Jpeg)
                    {
                        JpegBitmapDecoder jpegDecoder = new JpegBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        frame = jpegDecoder.Frames[0];
                        metadata = frame.Metadata as BitmapMetadata;
                        // The metadata path differs by container: JPEG is read under app1's EXIF
                        // block, and TIFF from the main IFD. A missing tag or missing metadata
                        // gives 0, which later means no swap.
                        orientation = metadata != null && metadata.ContainsQuery("/app1/ifd/exif:{uint=274}") ? (ushort)metadata.GetQuery("/app1/ifd/exif:{uint=274}") : (ushort)0;
                        resolutionUnit = metadata != null && metadata.ContainsQuery("/app1/ifd/exif:{uint=296}") ? (ushort)(metadata.GetQuery("/app1/ifd/exif:{uint=296}")) : (ushort)0;
                    }
                    else if (imageFormat == ImageFormatEnum.Tiff)
                    {
                        TiffBitmapDecoder tiffDecoder = new TiffBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        frame = tiffDecoder.Frames[0];
                        metadata = frame.Metadata as BitmapMetadata;
                        orientation = metadata != null && metadata.ContainsQuery("/ifd/{uint=274}") ? (ushort)metadata.GetQuery("/ifd/{uint=274}") : (ushort)0;
                        resolutionUnit = metadata != null && metadata.ContainsQuery("/ifd/{uint=296}") ? (ushort)(metadata.GetQuery("/ifd/{uint=296}")) : (ushort)0;
                    }
                    else if (imageFormat == ImageFormatEnum.Bmp)
                    {
                        BmpBitmapDecoder bmpDecoder = new BmpBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        frame = bmpDecoder.Frames[0];
                        // BMP is read without metadata here, so orientation and resolution unit
                        // are fixed at 0.
                        orientation = 0;
                        resolutionUnit = 0;
                    }
                    else
                    {
                        // An Unknown format throws so that the catch below fills in the failure
                        // outputs.
                        throw new Exception();
                    }

                    if (orientation == 6 || orientation == 8)
                    {
                        osize = new Size(frame.PixelHeight, frame.PixelWidth);
                        dpiX = frame.DpiY;
                        dpiY = frame.DpiX;
                    }
                    else
                    {
                        osize = new Size(frame.PixelWidth, frame.PixelHeight);
                        dpiX = frame.DpiX;
                        dpiY = frame.DpiY;
                    }

                    if (osize == Size.Empty)
                    {
                        throw new Exception();
                    }
                    orgSize = osize;
                }
            }
            catch (Exception ex)
            {
                Log.Current.Error(ex.Message);
                Log.Current.Warn("GetImageSize - failed!");
                orgSize = Size.Empty;
                dpiX = 0;
                dpiY = 0;
                resolutionUnit = 0;
                orientation = 0;
                return false;
            }
            return true;
        }

        internal static int GetBitPerPixel(string filePath)
        {
            int bitsPerPixel = 0;

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The result is the first frame's pixel-format bit depth, or 0 when the file
                    // cannot be opened or decoded.
                    var bf = BitmapFrame.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    bitsPerPixel = bf.Format.BitsPerPixel;
                }
            }
            catch { }

            return bitsPerPixel;
        }

        /// <summary>
        /// Reads the first four bytes as two 16-bit values. The first pair is read big-endian and
        /// compared with the JPEG and BMP markers. The second pair uses the first pair as its
        /// byte-order marker and is compared with the TIFF values. A file shorter than four bytes
        /// makes ToInt16 throw and ends as Unknown, as does any open failure.
        /// </summary>
        private static ImageFormatEnum GetImageFormat(string filePath)
        {
            try
            {
                using (var br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var headerByte = br.ReadBytes(2);
                    var headerUint16 = ConvertUSHORT(headerByte);
                    var headerByte2 = br.ReadBytes(2);
                    var headerUint16_2 = ConvertUSHORT(headerByte2, headerUint16);
                    if (headerUint16 == 0xFFD8)
                    {
                        return ImageFormatEnum.Jpeg;
                    }
                    else if (headerUint16 == 0x424D)
                    {
                        return ImageFormatEnum.Bmp;
                    }
                    else if (headerUint16_2 == 0x002A || headerUint16_2 == 0x002B)
                    {
                        return ImageFormatEnum.Tiff;
                    }
                }
            }
            catch { }

            return ImageFormatEnum.Unknown;
        }
        internal static bool IsJpegFile(string filePath)
        {
            return GetImageFormat(filePath) == ImageFormatEnum.Jpeg;
        }

        internal static bool IsTiffFile(string filePath)
        {
            return GetImageFormat(filePath) == ImageFormatEnum.Tiff;
        }

        internal static bool IsBmpFile(string filePath)
        {
            return GetImageFormat(filePath) == ImageFormatEnum.Bmp;
        }

        /// <summary>
        /// This always uses the JPEG decoder, so any non-JPEG file throws inside and returns 0, as
        /// does a JPEG without the orientation tag.
        /// </summary>
        internal static ushort GetImageOrientation(string filePath)
        {
            ushort orientation = 0;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    JpegBitmapDecoder jpegDecoder = new JpegBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    var frame = jpegDecoder.Frames[0];
                    var metadata = frame.Metadata as BitmapMetadata;
                    if (metadata != null && metadata.ContainsQuery("/app1/ifd/exif:{uint=274}"))
                    {
                        orientation = (ushort)metadata.GetQuery("/app1/ifd/exif:{uint=274}");
                    }
                }
            }
            catch { }

            return orientation;
        }

        /// <summary>
        /// With endian 0 the pair is read big-endian on any host, and with 0x4D4D it is reversed;
        /// any other value keeps host order. For example, {0x00, 0x2A} with 0x4D4D and {0x2A, 0x00}
        /// with 0x4949 both give 0x002A on a little-endian host. The array is reversed in place.
        /// </summary>
        internal static ushort ConvertUSHORT(byte[] byteArray, ushort endian = 0)
        {
            if (endian == 0 ? BitConverter.IsLittleEndian :
                endian == 0x4D4D) Array.Reverse(byteArray);
            return (ushort)BitConverter.ToInt16(byteArray, 0);
        }

        /// <summary>
        /// All settings must go between BeginInit and EndInit, and a decodePixelWidth of 0 or less
        /// decodes at full size. Orientation 3 rotates 180, 6 rotates 90 and 8 rotates 270. For 6
        /// and 8 the requested width goes to DecodePixelHeight, because a quarter turn makes the
        /// stored height the displayed width. All other values decode unrotated.
        /// </summary>
        internal static BitmapImage GetBitmapImage(string filePath, ushort orientation, int decodePixelWidth)
        {
            BitmapImage bmiSrc = null;

            try
            {
                bmiSrc = new BitmapImage();
                bmiSrc.BeginInit();

                // EXIFの情報を元に、デコード時に画像を回転
                switch (orientation)
                {
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                        if (decodePixelWidth > 0)
                        {
                            bmiSrc.DecodePixelWidth = decodePixelWidth;
                        }
                        break;
                    case 3:
                        if (decodePixelWidth > 0)
                        {
                            bmiSrc.DecodePixelWidth = decodePixelWidth;
                        }
                        if (orientation == 3)
                        {
                            bmiSrc.Rotation = Rotation.Rotate180;
                        }
                        break;
                    case 6:
                    case 8:
                        if (decodePixelWidth > 0)
                        {
                            bmiSrc.DecodePixelHeight = decodePixelWidth;
                        }

                        bmiSrc.Rotation = orientation == 6 ? Rotation.Rotate90 : Rotation.Rotate270;
                        break;
                    default:
                        if (decodePixelWidth > 0)
                        {
                            bmiSrc.DecodePixelWidth = decodePixelWidth;
                        }
                        break;
                }

                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // OnLoad makes EndInit read the whole stream, so the image stays valid after
                    // the file is closed. Freeze then lets it be used from other threads, which
                    // GetBitmapImageAsync needs.
                    bmiSrc.CacheOption = BitmapCacheOption.OnLoad;
                    bmiSrc.StreamSource = fs;
                    bmiSrc.EndInit();
                    bmiSrc.Freeze();
                }
            }
            catch
            {
                // Any failure, including a missing or undecodable file, returns null.
                bmiSrc = null;
            }

            return bmiSrc;
        }

        /// <summary>
        /// Prefers the metadata's DateTaken, parsed with DateTime.TryParse. A missing file returns
        /// the default DateTime at once. Missing metadata, an empty tag, a parse failure or an
        /// exception falls back to the file's last write time.
        /// </summary>
        public static DateTime GetDateTime(string path)
        {
            DateTime dt = new DateTime();

            if (!File.Exists(path))
            {
                return dt;
            }

            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var bf = BitmapFrame.Create(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    BitmapMetadata metadata = bf.Metadata as BitmapMetadata;
                    if (metadata != null)
                    {
                        string date = metadata.DateTaken;
                        if (!string.IsNullOrEmpty(date))
                        {
                            DateTime.TryParse(date, out dt);
                        }
                    }
                }
            }
            catch { }

            // A value still equal to the default DateTime means no usable DateTaken was found.
            if (dt.Equals(new DateTime()))
            {
                dt = File.GetLastWriteTime(path);
            }

            return dt;
        }

        /// <summary>
        /// A null uri returns null rather than a Task, so callers must check before awaiting.
        /// Otherwise the work runs on the thread pool. ignoreOrientation passes 0, which decodes
        /// unrotated, and a failed decode completes the task with null.
        /// </summary>
        public static System.Threading.Tasks.Task<BitmapImage> GetBitmapImageAsync(Uri uri, bool ignoreOrientation, int decodePixelWidth)
        {
            if (uri == null)
            {
                return null;
            }

            return System.Threading.Tasks.Task.Run(() =>
            {
                var path = uri.LocalPath;
                var orientation = ignoreOrientation ? (ushort)0 : GetImageOrientation(path);
                return GetBitmapImage(path, orientation, decodePixelWidth);
            });
        }
    }
}

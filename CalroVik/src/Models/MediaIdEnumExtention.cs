/*
 * Maps paper-size identifiers to localized display strings and to width/height pairs in
 * millimetres, and maps a measured size back to an identifier. One static dictionary serves as the
 * size table for both GetMediaSize and the reverse search in GetMatchedMediaId. Display strings
 * come from a separate switch over resource strings, so a new MediaId needs both a switch case and
 * a dictionary entry to work in each direction. GetMatchedMediaId returns Unknown when nothing
 * fits, and neither GetMediaIdString nor GetMediaSize accepts Unknown: both throw for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;

namespace CalroVik.Models
{
    static class MediaIdEnumExtention
    {
        /// <summary>
        /// Each case returns at once, so control reaches the throw at the end only for a value with
        /// no case, such as Unknown or an integer cast to MediaId.
        /// </summary>
        public static string GetMediaIdString(this MediaId enumValue)
        {
            switch (enumValue)
            {
                case MediaId.A4: return Properties.Resources.IDS_MediaSize_A4;
                case MediaId.A3: return Properties.Resources.IDS_MediaSize_A3;
                case MediaId.A3_Super: return Properties.Resources.IDS_MediaSize_A3Super;
                case MediaId.A2: return Properties.Resources.IDS_MediaSize_A2;
                case MediaId.A2_Super: return Properties.Resources.IDS_MediaSize_A2Super;
                case MediaId.A1: return Properties.Resources.IDS_MediaSize_A1;
                case MediaId.A1_Super: return Properties.Resources.IDS_MediaSize_A1Super;
                case MediaId.A0: return Properties.Resources.IDS_MediaSize_A0;
                case MediaId.A0_Super: return Properties.Resources.IDS_MediaSize_A0Super;

                case MediaId.B5: return Properties.Resources.IDS_MediaSize_B5;
                case MediaId.B4: return Properties.Resources.IDS_MediaSize_B4;
                case MediaId.B3: return Properties.Resources.IDS_MediaSize_B3;
                case MediaId.B2: return Properties.Resources.IDS_MediaSize_B2;
                case MediaId.B1: return Properties.Resources.IDS_MediaSize_B1;
                case MediaId.B1_Landscape: return Properties.Resources.IDS_MediaSize_B1Landscape;
                case MediaId.B0: return Properties.Resources.IDS_MediaSize_B0;
                case MediaId.B0_Super: return Properties.Resources.IDS_MediaSize_B0Super;

                case MediaId.ISO_B4: return Properties.Resources.IDS_MediaSize_ISO_B4;
                case MediaId.ISO_B3: return Properties.Resources.IDS_MediaSize_ISO_B3;
                case MediaId.ISO_B2: return Properties.Resources.IDS_MediaSize_ISO_B2;
                case MediaId.ISO_B1: return Properties.Resources.IDS_MediaSize_ISO_B1;
                case MediaId.ISO_B0: return Properties.Resources.IDS_MediaSize_ISO_B0;

                case MediaId.Letter: return Properties.Resources.IDS_MediaSize_Letter;
                case MediaId.Legal: return Properties.Resources.IDS_MediaSize_Legal;

                case MediaId.US_B: return Properties.Resources.IDS_MediaSize_US_B;
                case MediaId.US_C: return Properties.Resources.IDS_MediaSize_US_C;
                case MediaId.US_D: return Properties.Resources.IDS_MediaSize_US_D;
                case MediaId.US_E: return Properties.Resources.IDS_MediaSize_US_E;

                case MediaId.ARCH_A: return Properties.Resources.IDS_MediaSize_ARCH_A;
                case MediaId.ARCH_B: return Properties.Resources.IDS_MediaSize_ARCH_B;
                case MediaId.ARCH_C: return Properties.Resources.IDS_MediaSize_ARCH_C;
                case MediaId.ARCH_D: return Properties.Resources.IDS_MediaSize_ARCH_D;
                case MediaId.ARCH_E1: return Properties.Resources.IDS_MediaSize_ARCH_E1;
                case MediaId.ARCH_E: return Properties.Resources.IDS_MediaSize_ARCH_E;

                case MediaId.Inch_24_30: return Properties.Resources.IDS_MediaSize_Inch_24_30;
                case MediaId.Inch_30_40: return Properties.Resources.IDS_MediaSize_Inch_30_40;
                case MediaId.Inch_36_44: return Properties.Resources.IDS_MediaSize_Inch_36_44;

                case MediaId.CM_30_40: return Properties.Resources.IDS_MediaSize_CM_30_40;
                case MediaId.CM_40_60: return Properties.Resources.IDS_MediaSize_CM_40_60;
                case MediaId.CM_50_70: return Properties.Resources.IDS_MediaSize_CM_50_70;
                case MediaId.CM_60_90: return Properties.Resources.IDS_MediaSize_CM_60_90;
                case MediaId.CM_70_100: return Properties.Resources.IDS_MediaSize_CM_70_100;
            }
            throw new NotImplementedException("Invalid MediaId Enum Value!");
        }
        /// <summary>
        /// 用紙サイズを取得します。
        /// </summary>
        public static Size GetMediaSize(this MediaId mediaId)
        {
            // The indexer throws KeyNotFoundException for an identifier with no table entry, such
            // as Unknown. The error is logged and the exception is passed on, so an unmatched
            // result from GetMatchedMediaId must not be passed straight in.
            try
            {
                return mediaSizeDic[mediaId];
            }
            catch(KeyNotFoundException e)
            {
                Commons.Log.Current.Error(e);
                Commons.Log.Current.Warn("Unknown Media Size.");
                throw e;
            }
        }

        /// <summary>
        /// mm単位で目標サイズを指定したときに、最も近い用紙サイズを返します。
        /// </summary>
        public static MediaId GetMatchedMediaId(this Size targetSize)
        {
            // Entries are tested in the dictionary's enumeration order, and the first one within 1
            // mm on both sides, in either orientation, wins. Overlapping entries are therefore
            // settled by order rather than by which is closest.
            foreach (var kv in mediaSizeDic)
            {
                var curSize = kv.Value;
                // The second pair of tests swaps width and height, so 297 x 210 matches A4 just as
                // 210 x 297 does. The bound is inclusive: 211 x 297 still matches A4, but 211.1 x
                // 297 does not.
                if (Math.Abs(curSize.Width - targetSize.Width) <= 1 && Math.Abs(curSize.Height - targetSize.Height) <= 1
                    || Math.Abs(curSize.Width - targetSize.Height) <= 1 && Math.Abs(curSize.Height - targetSize.Width) <= 1)
                {
                    //A1SuperはArchDに近いサイズを持つがArchDを返したほうが都合がいいのでスペシャルハンドリング
                    if (kv.Key == MediaId.A1_Super)
                    {
                        // Within 0.05 mm of 609.6 x 914.4 (or 914.4 x 609.6) returns ARCH_D, so a
                        // size computed from 24 x 36 in matches whatever its last bits. A target of
                        // 610 x 914 still returns A1_Super.
                        if (Math.Abs(targetSize.Width - mediaSizeDic[MediaId.ARCH_D].Width) < 0.05 && Math.Abs(targetSize.Height - mediaSizeDic[MediaId.ARCH_D].Height) < 0.05
                            || Math.Abs(targetSize.Width - mediaSizeDic[MediaId.ARCH_D].Height) < 0.05 && Math.Abs(targetSize.Height - mediaSizeDic[MediaId.ARCH_D].Width) < 0.05)
                        {
                            // A1_Super 610 x 914 and ARCH_D 609.6 x 914.4 lie within 1 mm of each
                            // other, so a target near ARCH_D also matches A1_Super. When A1_Super
                            // is enumerated first, this branch is how ARCH_D gets returned. A
                            // target of 608.8 x 914.4 misses A1_Super by 1.2 mm and can match only
                            // the ARCH_D entry itself.
                            return MediaId.ARCH_D;
                        }
                    }

                    //Archだと出力できないのでB1Landscapeを返す
                    if(kv.Key == MediaId.B1 && targetSize.Width > targetSize.Height)
                    {
                        // Only a wider-than-tall target reaches this branch, so 728 x 1030 still
                        // returns B1. A target of 1030 x 728 fits B1 only when swapped and comes
                        // out here. Because B1 is written before B1_Landscape, it is answered here
                        // before the B1_Landscape entry is tested, provided enumeration follows
                        // that order.
                        return MediaId.B1_Landscape;
                    }
                    return kv.Key;
                }
            }
            // No entry was within tolerance. The caller gets Unknown rather than the nearest size,
            // so the result must be checked before it goes to GetMediaSize or GetMediaIdString.
            return MediaId.Unknown;
        }

        /// <summary>
        /// Table of sizes in millimetres, keyed by identifier. Every entry is written portrait,
        /// with width not above height, except B1_Landscape. Keys must be unique: a repeated key
        /// makes the collection initializer's Add throw while the class is initialized, which
        /// surfaces as a TypeInitializationException on first use of any method here. Inch-based
        /// entries are inches times 25.4, e.g. Letter 8.5 x 11 becomes 215.9 x 279.4. The 0.05 mm
        /// test relies on ARCH_D staying at 609.6 x 914.4.
        /// </summary>
        static Dictionary<MediaId, Size> mediaSizeDic = new Dictionary<MediaId, Size>()
        {
            { MediaId.A4, new System.Windows.Size(210, 297) },
            { MediaId.A3, new System.Windows.Size(297, 420) },
            { MediaId.A3_Super, new System.Windows.Size(329, 483) },
            { MediaId.A2, new System.Windows.Size(420, 594) },
            { MediaId.A2_Super, new System.Windows.Size(432, 610) },
            { MediaId.A1, new System.Windows.Size(594, 841) },
            { MediaId.A1_Super, new System.Windows.Size(610, 914) },
            { MediaId.A0, new System.Windows.Size(841, 1189) },
            { MediaId.A0_Super, new System.Windows.Size(914, 1292) },

            { MediaId.B5, new System.Windows.Size(182, 257) },
            { MediaId.B4, new System.Windows.Size(257, 364) },
            { MediaId.B3, new System.Windows.Size(364, 515) },
            { MediaId.B2, new System.Windows.Size(515, 728) },
            { MediaId.B1, new System.Windows.Size(728, 1030) },
            { MediaId.B1_Landscape, new System.Windows.Size(1030, 728) },
            { MediaId.B0, new System.Windows.Size(1030, 1456) },
            { MediaId.B0_Super, new System.Windows.Size(1118, 1580) },

            { MediaId.ISO_B4, new System.Windows.Size(250, 353) },
            { MediaId.ISO_B3, new System.Windows.Size(353, 500) },
            { MediaId.ISO_B2, new System.Windows.Size(500, 707) },
            { MediaId.ISO_B1, new System.Windows.Size(707, 1000) },
            { MediaId.ISO_B0, new System.Windows.Size(1000, 1456) },

            { MediaId.Letter, new System.Windows.Size(215.9, 279.4) },
            { MediaId.Legal, new System.Windows.Size(215.9, 355.6) },

            { MediaId.US_B, new System.Windows.Size(279.4, 431.8) },
            { MediaId.US_C, new System.Windows.Size(431.8, 558.8) },
            { MediaId.US_D, new System.Windows.Size(558.8, 863.6) },
            { MediaId.US_E, new System.Windows.Size(863.6, 1117.6) },

            { MediaId.ARCH_A, new Size(228.6, 304.8)},
            { MediaId.ARCH_B, new Size(304.8, 457.2) },
            { MediaId.ARCH_C, new Size(457.2, 609.6) },
            { MediaId.ARCH_D, new Size(609.6, 914.4) },
            { MediaId.ARCH_E1, new Size(762, 1066.8) },
            { MediaId.ARCH_E, new Size(914.4, 1219.2) },

            { MediaId.Inch_24_30, new Size(609.6, 762)},
            { MediaId.Inch_30_40, new Size(762, 1016) },
            { MediaId.Inch_36_44, new Size(914.4, 1117.6) },

            { MediaId.CM_30_40, new Size(300, 400)},
            { MediaId.CM_40_60, new Size(400, 600)},
            { MediaId.CM_50_70, new Size(500, 700)},
            { MediaId.CM_60_90, new Size(600, 900)},
            { MediaId.CM_70_100, new Size(700, 1000)},
        };
    }
}

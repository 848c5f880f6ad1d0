/*
 * Converts in both directions between a single PrintTargetEnum value and the pair of a color kind
 * and a content kind. ConvertToPrintTargetValue combines a pair into one value, while
 * ConvertToPrintTargetColorValue and ConvertToPrintTargetContentValue split a value back into its
 * pair. The PS flag selects the content set: PrinterSettings appears only with PS, and Standard,
 * Perspective and the monochrome CAD_Bi value appear only without it. For a pair taken from
 * PrintTargetContent.GetPrintTargetContentList, combining and then splitting with the same PS flag
 * gives back the same pair.
 */
namespace CalroVik.Models
{
    using static CalroVik.Models.PicSetting;

    /// <summary>
    /// 出力対象のカラー/コンテンツ<-->PrintTargetEnumの変換ユーティリティ.
    /// </summary>
    public static class PrintTargetValueConvertUtil
    {
        /// <summary>
        /// カラー種別とコンテンツ種別からPrintTarget値に変換する。
        /// </summary>
        /// <param name="color">カラー種別</param>
        /// <param name="content">コンテンツ種別</param>
        /// <param name="isPSUnit">true:PS(オプション)時の値</param>
        /// <returns>PrintTarget値</returns>
        internal static PrintTargetEnum? ConvertToPrintTargetValue(PrintTargetColorEnum color, PrintTargetContentEnum content, bool isPSUnit)
        {
            // Under PS, every color other than Color goes to the Black mapping, including
            // Monochrome. For example, (Monochrome, CAD, true) gives CAD_Black, not CAD_Bi.
            if (isPSUnit)
            {
                if (color == PrintTargetColorEnum.Color)
                {
                    // Standard and Perspective have no case under PS, so they fall through to the
                    // null return.
                    switch (content)
                    {
                        case PrintTargetContentEnum.PrinterSettings:
                            return PrintTargetEnum.PrinterSettings_Color;
                        case PrintTargetContentEnum.CAD:
                            return PrintTargetEnum.CAD_Color;
                        case PrintTargetContentEnum.GIS:
                            return PrintTargetEnum.GIS_Color;
                        case PrintTargetContentEnum.Poster:
                            return PrintTargetEnum.Poster_Color;
                    }
                }
                else
                {
                    switch (content)
                    {
                        case PrintTargetContentEnum.PrinterSettings:
                            return PrintTargetEnum.PrinterSettings_Black;
                        case PrintTargetContentEnum.CAD:
                            return PrintTargetEnum.CAD_Black;
                        case PrintTargetContentEnum.GIS:
                            return PrintTargetEnum.GIS_Black;
                        case PrintTargetContentEnum.Poster:
                            return PrintTargetEnum.Poster_Black;
                    }
                }
            }
            else
            {
                // Without PS, PrinterSettings has no case in any color branch, so it always ends
                // in null.
                if (color == PrintTargetColorEnum.Color)
                {
                    switch (content)
                    {
                        case PrintTargetContentEnum.Standard:
                            return PrintTargetEnum.Standard;
                        case PrintTargetContentEnum.CAD:
                            return PrintTargetEnum.CAD_Color;
                        case PrintTargetContentEnum.GIS:
                            return PrintTargetEnum.GIS_Color;
                        case PrintTargetContentEnum.Poster:
                            return PrintTargetEnum.Poster_Color;
                        case PrintTargetContentEnum.Perspective:
                            return PrintTargetEnum.Poster_Perspective;
                    }
                }
                else if (color == PrintTargetColorEnum.Black)
                {
                    switch (content)
                    {
                        case PrintTargetContentEnum.CAD:
                            return PrintTargetEnum.CAD_Black;
                        case PrintTargetContentEnum.GIS:
                            return PrintTargetEnum.GIS_Black;
                        case PrintTargetContentEnum.Poster:
                            return PrintTargetEnum.Poster_Black;
                    }
                }
                else
                {
                    // This branch covers every color other than Color and Black. Only CAD maps,
                    // and it maps to CAD_Bi.
                    switch (content)
                    {
                        case PrintTargetContentEnum.CAD:
                            return PrintTargetEnum.CAD_Bi;
                    }
                }
            }

            // Null means the pair has no PrintTargetEnum, which is why the return type is
            // nullable. For example, (Black, Standard, false) reaches this line.
            return null;
        }

        /// <summary>
        /// PrintTarget値からカラー種別に変換する。
        /// </summary>
        /// <param name="printTargetValue">PrintTarget値</param>
        /// <returns>カラー種別</returns>
        internal static PrintTargetColorEnum ConvertToPrintTargetColorValue(PrintTargetEnum printTargetValue)
        {
            // The color depends only on the value and not on the PS flag. For example, CAD_Black
            // gives Black whether or not PS is present.
            switch (printTargetValue)
            {
                case PrintTargetEnum.Standard:
                case PrintTargetEnum.CAD_Color:
                case PrintTargetEnum.GIS_Color:
                case PrintTargetEnum.Poster_Color:
                case PrintTargetEnum.Poster_Perspective:
                case PrintTargetEnum.PrinterSettings_Color:
                    return PrintTargetColorEnum.Color;

                case PrintTargetEnum.CAD_Black:
                case PrintTargetEnum.GIS_Black:
                case PrintTargetEnum.Poster_Black:
                case PrintTargetEnum.PrinterSettings_Black:
                    return PrintTargetColorEnum.Black;

                case PrintTargetEnum.CAD_Bi:
                    return PrintTargetColorEnum.Monochrome;
            }

            // A value that matches no case falls back to Color.
            return PrintTargetColorEnum.Color;
        }

        /// <summary>
        /// PrintTarget値からコンテンツ種別に変換する。
        /// </summary>
        /// <param name="printTargetValue">PrintTarget値</param>
        /// <param name="isPSUnit">true:PS(オプション)時の値</param>
        /// <returns></returns>
        internal static PrintTargetContentEnum ConvertToPrintTargetContentValue(PrintTargetEnum printTargetValue, bool isPSUnit)
        {
            // Under PS, a value with no PS case falls to the default and becomes PrinterSettings.
            // For example, Standard, Poster_Perspective and CAD_Bi each give PrinterSettings.
            if (isPSUnit)
            {
                switch (printTargetValue)
                {
                    case PrintTargetEnum.PrinterSettings_Color:
                    case PrintTargetEnum.PrinterSettings_Black:
                        return PrintTargetContentEnum.PrinterSettings;
                    case PrintTargetEnum.CAD_Black:
                    case PrintTargetEnum.CAD_Color:
                        return PrintTargetContentEnum.CAD;
                    case PrintTargetEnum.GIS_Black:
                    case PrintTargetEnum.GIS_Color:
                        return PrintTargetContentEnum.GIS;
                    case PrintTargetEnum.Poster_Color:
                    case PrintTargetEnum.Poster_Black:
                        return PrintTargetContentEnum.Poster;
                    default:
                        return PrintTargetContentEnum.PrinterSettings;
                }
            }
            else
            {
                // Each non-PS value listed here has its own case. Values without one, such as the
                // two PrinterSettings values, continue to the return after the switch.
                switch (printTargetValue)
                {
                    case PrintTargetEnum.Standard:
                        return PrintTargetContentEnum.Standard;
                    case PrintTargetEnum.CAD_Black:
                    case PrintTargetEnum.CAD_Color:
                    case PrintTargetEnum.CAD_Bi:
                        return PrintTargetContentEnum.CAD;
                    case PrintTargetEnum.GIS_Black:
                    case PrintTargetEnum.GIS_Color:
                        return PrintTargetContentEnum.GIS;
                    case PrintTargetEnum.Poster_Color:
                    case PrintTargetEnum.Poster_Black:
                        return PrintTargetContentEnum.Poster;
                    case PrintTargetEnum.Poster_Perspective:
                        return PrintTargetContentEnum.Perspective;
                }
            }

            // ここには、来ない
            return PrintTargetContentEnum.Poster;
        }
    }

}

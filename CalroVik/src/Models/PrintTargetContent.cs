/*
 * Builds the content entries that can be offered for one color kind, each pairing display text
 * from Properties.Resources with a PrintTargetContentEnum value. The PS-unit flag picks between
 * two fixed sets, and the color picks a subset within that set. Every color and content pair
 * returned here is one that PrintTargetValueConvertUtil.ConvertToPrintTargetValue maps to a
 * non-null PrintTargetEnum when given the same PS flag, so the two methods must be changed
 * together.
 */
using static CalroVik.Models.PicSetting;

namespace CalroVik.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// コンテンツ種別.
    /// </summary>
    public class PrintTargetContent
    {
        /// <summary>
        /// 名称.
        /// </summary>
        public string Name
        {
            // Localized text for the entry; the values come only from resource strings.
            get; set;
        }

        /// <summary>
        /// 値.
        /// </summary>
        public PrintTargetContentEnum Value
        {
            // The value that the conversion utility combines with a color kind to produce a
            // PrintTargetEnum.
            get; set;
        }

        /// <summary>
        /// カラー種別からコンテンツ種別一覧を返す。
        /// </summary>
        /// <param name="color">カラー種別</param>
        /// <param name="isPSUnit">true:PS(オプション)</param>
        /// <returns></returns>
        public static ObservableCollection<PrintTargetContent> GetPrintTargetContentList(PrintTargetColorEnum color, bool isPSUnit)
        {
            // A new collection is built on every call, so a caller that edits the result does not
            // affect any other caller.
            ObservableCollection<PrintTargetContent> ret = new ObservableCollection<PrintTargetContent>();
            // With the PS unit, Color and Black give the same four entries, led by the
            // printer-settings entry rather than Standard. Monochrome has no case here, so it
            // yields an empty list.
            if (isPSUnit)
            {
                switch (color)
                {
                    case PrintTargetColorEnum.Color:
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_Details_Preset_UsePrinterSettings, Value = PrintTargetContentEnum.PrinterSettings });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Cad, Value = PrintTargetContentEnum.CAD });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Gis, Value = PrintTargetContentEnum.GIS });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Poster, Value = PrintTargetContentEnum.Poster });
                        break;
                    case PrintTargetColorEnum.Black:
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_Details_Preset_UsePrinterSettings, Value = PrintTargetContentEnum.PrinterSettings });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Cad, Value = PrintTargetContentEnum.CAD });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Gis, Value = PrintTargetContentEnum.GIS });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Poster, Value = PrintTargetContentEnum.Poster });
                        break;
                }
            }
            else
            {
                // Without the PS unit, Color has five entries, including Standard and Perspective.
                // Black drops those two, and Monochrome offers only CAD.
                switch (color)
                {
                    case PrintTargetColorEnum.Color:
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_Details_Preset_Target_Standard, Value = PrintTargetContentEnum.Standard });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Cad, Value = PrintTargetContentEnum.CAD });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Gis, Value = PrintTargetContentEnum.GIS });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Poster, Value = PrintTargetContentEnum.Poster });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_Details_Preset_Target_Poster_Perspective, Value = PrintTargetContentEnum.Perspective });
                        break;
                    case PrintTargetColorEnum.Black:
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Cad, Value = PrintTargetContentEnum.CAD });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Gis, Value = PrintTargetContentEnum.GIS });
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Poster, Value = PrintTargetContentEnum.Poster });
                        break;
                    case PrintTargetColorEnum.Monochrome:
                        ret.Add(new PrintTargetContent() { Name = Properties.Resources.IDS_PrintTargetContent_Cad, Value = PrintTargetContentEnum.CAD });
                        break;
                }
            }


            // A color value with no matching case returns an empty collection rather than null.
            return ret;
        }
    }
}

/*
 * Builds an observable list of print colour options, each pairing a resource string with its enum
 * value, and leaves out Monochrome when isPSUnit is true.
 */
using CalroVik.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalroVik.Models
{
    
    public class PrintTargetColor
    {
        public string Name { get; set; }
        public PrintTargetColorEnum Value { get; set; }

        public static ObservableCollection<PrintTargetColor> GetPrintTargetColorList(bool isPSUnit)
        {
            Dictionary<PrintTargetColorEnum, string> dict = new Dictionary<PrintTargetColorEnum, string>();
            dict.Add(PrintTargetColorEnum.Color, Resources.IDS_PrintTargetColor_Color);
            dict.Add(PrintTargetColorEnum.Black, Resources.IDS_PrintTargetColor_Black);
            dict.Add(PrintTargetColorEnum.Monochrome, Resources.IDS_PrintTargetColor_Monochrome);

            var items = new ObservableCollection<PrintTargetColor>();
            foreach (var item in dict)
            {
                // With isPSUnit true the list holds Color and Black only; otherwise it holds all
                // three options.
                if (isPSUnit == true && item.Key == PrintTargetColorEnum.Monochrome)
                {
                    continue;
                }

                var viewItem = new PrintTargetColor()
                {
                    Name = item.Value,
                    Value = item.Key,
                };
                items.Add(viewItem);
            }
            return items;
        }

    }
}

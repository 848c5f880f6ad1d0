/*
 * Value converters for WPF bindings. They turn a bool into localized On/Off text, an inverted bool
 * or a Visibility, and turn a count into a plain or unit-formatted status string. One converter
 * shows an element only when exactly one page is selected and that page has a mismatch. Each
 * Convert casts its input directly, so the bound value must already be of the expected type.
 * Display strings come from Properties.Resources, and the mismatch converter reads the
 * PageItemManager singleton as well as the bound value.
 */
using CalroVik.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CalroVik.Converters
{
    /// <summary>
    /// Y/NをOn/Offに変換するコンバータ
    /// </summary>
    public class BooleanToOnOffStringConverter : IValueConverter
    {
        /// <summary>
        /// Y/NをOn/Offに変換する
        /// </summary>
        /// <param name="value">Y/N</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>On/Off</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed straight to bool, so a null or non-bool source throws instead
            // of falling back; true selects IDS_On and false selects IDS_Off.
            if (!(bool)value)
            {
                return Properties.Resources.IDS_Off;
            }
            return Properties.Resources.IDS_On;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// true/falseを反転させるコンバーター
    /// </summary>
    internal class BooleanValueInvertConverter : IValueConverter
    {
        /// <summary>
        /// InputのTrue/FalseをFalse/Trueにして返す
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>反転したbool値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes and negates, e.g. true becomes false; as with the other converters here, a
            // null or non-bool value throws.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Maps true to Visible and false to Collapsed, so a hidden element also gives up its layout
    /// space; the optional parameter can swap the mapping.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Booleanの値をVisibilityに変換して返す
        /// </summary>
        /// <param name="value">ConverterBindingに指定した値</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">変換時の制御情報を使用する場合は、${Binding SelectedItem, ElementName=TaskHistoryList, Converter={StaticResource BoolToVisibilityConverter}, ConverterParameter=invert} こんな感じにして使ってください</param>
        /// <param name="culture">culture</param>
        /// <returns>BooleanからVisibilityに変換された値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = (bool)value;
            bool isInverse = false;

            var _param = parameter as string;

            if (_param != null)
            {
                // Only the text "invert" in any casing flips the result, e.g. true with "Invert"
                // gives Collapsed; any other parameter, or a non-string one, is ignored.
                if (_param.Equals("invert", StringComparison.OrdinalIgnoreCase))
                {
                    isInverse = true;
                }
            }

            if (isInverse)
            {
                flag = !flag;
            }

            return flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// PageItemの件数を文字列に変換するコンバーター
    /// </summary>
    public class NumberDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null count is shown as "0"; any other value is shown through its own ToString.
            var stringValue = (value == null) ? 0.ToString() : value.ToString();
            var convValue = string.Empty;
            var unitStr = parameter as string;

            if (string.IsNullOrEmpty(unitStr))
            {
                convValue = stringValue;
            }
            else
            {
                // The parameter picks a resource format string and is matched case-insensitively,
                // e.g. value 5 with "Pages" becomes string.Format(IDS_StatusBar_Pages, "5"); an
                // unknown unit returns the bare number.
                switch (unitStr.ToLower())
                {
                    case "files":
                        convValue = string.Format(Properties.Resources.IDS_StatusBar_Files, stringValue);
                        break;

                    case "pages":
                        convValue = string.Format(Properties.Resources.IDS_StatusBar_Pages, stringValue);
                        break;

                    case "page":
                        convValue = string.Format(Properties.Resources.IDS_Details_Page, stringValue);
                        break;

                    default:
                        convValue = stringValue;
                        break;
                }
            }

            return convValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class MismatchErrorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is the selected-page count, while the mismatch state comes from the
            // first item of PageItemManager.Instance.SelectedPageItems. Because && short-circuits,
            // that item is only read when the count is exactly 1, and the result is Visible only
            // when its MismatchState is not NoMismatch.
            int count = (int)value;
            PageItem item = PageItemManager.Instance.SelectedPageItems.FirstOrDefault();
            if (count == 1 && item.MismatchState.Value != MismatchPendingStatus.NoMismatch)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

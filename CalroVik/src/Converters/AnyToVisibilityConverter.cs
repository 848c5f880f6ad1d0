/*
 * Turns a bound value into a Visibility by comparing its string form with a ConverterParameter
 * such as "a|b|!c", which may end in ":hidden". Convert returns Visible as soon as one alternative
 * matches. Otherwise it returns Collapsed, or Hidden when the suffix asks for it.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Data;

namespace CalroVik.Converters
{
    public class AnyToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A null value compares as the text "null", and a null or non-string parameter gives
        /// Collapsed. Example: the parameter "Ready|Busy:hidden" shows the target for "Busy" and
        /// hides it for "Idle".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = value == null ? "null" : value.ToString();
            var p = parameter as string;

            var defaultVisibility = Visibility.Collapsed;

            if (p != null)
            {
                var p_val = p;
                if (p.Contains(":"))
                {
                    var ps = p.Split(':');
                    p_val = ps[0];
                    // The suffix is compared case-insensitively, so "Hidden" also works; any other
                    // suffix keeps Collapsed.
                    if (ps[1] != null && ps[1].ToLower().Equals("hidden"))
                    {
                        defaultVisibility = Visibility.Hidden;
                    }
                }

                if (p_val.Contains("|"))
                {
                    var ps = p_val.Split('|');
                    foreach (var i in ps)
                    {
                        if (ParamEquals(v, i) == Visibility.Visible)
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (ParamEquals(v, p_val) == Visibility.Visible)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return defaultVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns Visible as a match flag. Plain text must equal the value exactly, and a leading
        /// '!' inverts the test, so "!Error" matches every value except "Error".
        /// </summary>
        private Visibility ParamEquals(string value, string param)
        {
            if (param[0] == '!')
            {
                var p = param.Substring(1);
                if(value == p)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            else
            {
                if (value == param)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }

        }
    }
}

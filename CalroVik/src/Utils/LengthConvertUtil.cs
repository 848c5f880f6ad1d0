/*
 * Converts lengths between inches and millimetres with the fixed factor 25.4, doing the arithmetic
 * in decimal. The double overloads cast to decimal and back, so NaN, infinity or values outside
 * the decimal range throw OverflowException.
 */
using System;

namespace CalroVik.Utils
{
    /// <summary>
    /// 長さの単位を変換するユーティリティ
    /// </summary>
    public class LengthConvertUtil
    {
        /// <summary>
        /// インチとミリの変換係数取得
        /// </summary>
        public static readonly decimal INCH_TO_MILLIMETER_COEFFICIENT = 25.4m;


        public static double GetMillimeterValueFromInch(double inchValue)
        {
            return (double)GetMillimeterValueFromInch((decimal)inchValue);
        }

        public static decimal GetMillimeterValueFromInch(decimal inchValue)
        {
            // Rounded to one decimal place with halves away from zero: 8.27 in gives 210.058 and
            // then 210.1 mm, so a round trip need not restore the original value.
            return Math.Round(inchValue * INCH_TO_MILLIMETER_COEFFICIENT, 1, MidpointRounding.AwayFromZero);
        }

        public static double GetInchValueFromMillimeter(double millimeterValue)
        {
            return (double)GetInchValueFromMillimeter((decimal)millimeterValue);
        }

        /// <summary>
        /// ミリ単位の値からインチ単位の値を取得する
        /// </summary>
        /// <param name="millimeterValue">ミリの値</param>
        /// <returns>インチの値</returns>
        public static decimal GetInchValueFromMillimeter(decimal millimeterValue)
        {
            // Defaults to the rounded result.
            return GetInchValueFromMillimeter(millimeterValue, true);
        }

        /// <summary>
        /// ミリ単位の値からインチ単位の値を取得する
        /// </summary>
        /// <param name="millimeterValue">ミリの値</param>
        /// <param name="returnRoundedValue">小数第3位で四捨五入を行われた値を返すか</param>
        /// <returns>インチの値</returns>
        public static decimal GetInchValueFromMillimeter(decimal millimeterValue, bool returnRoundedValue)
        {
            if (!returnRoundedValue)
                return millimeterValue / INCH_TO_MILLIMETER_COEFFICIENT;

            // Rounded to two places with halves away from zero: 210 mm gives 8.2677… and then 8.27
            // in, and 0.5 mm gives 0.0197 and then 0.02.
            return Math.Round(millimeterValue / INCH_TO_MILLIMETER_COEFFICIENT, 2, MidpointRounding.AwayFromZero);
        }
    }
}

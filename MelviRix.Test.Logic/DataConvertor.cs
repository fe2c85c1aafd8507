/*
 * Static helpers convert measured doubles to and from display and report text, and hold no state.
 * MeasureDataToString shows a Normal reading with a fixed number of decimals and replaces any
 * other reading with its status label. DoubleToString and StringToDouble carry Double.MinValue and
 * Double.MaxValue through the texts "-OVER" and "+OVER". FormatValueForReport reformats numeric
 * text and leaves other text as it is. FormatStringForReport puts the resource "no data" text in
 * place of an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelviRix.Data.Core;


namespace MelviRix.Test.Logic
{
    public class DataConvertor
    {
        /// <summary>
        /// 記録データを文字列に変換する
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sts"></param>
        /// <param name="deciPos"></param>
        /// <returns></returns>
        public static string MeasureDataToString(double data, DataStatus sts, int deciPos = 3)
        {
            string strData = string.Empty;
            // Builds a fixed-point format string: deciPos 3 gives "F3", so 12.3456 prints as
            // "12.346" in the current culture.
            string format = "F" + Convert.ToString(deciPos);
            if (sts == DataStatus.Normal)
            {
                strData = data.ToString(format);
            }
            else
            {
                // For a status other than Normal the value is ignored and only the label is
                // returned.
                strData = DataStatusHelper.GetStatusLabel(sts);
            }

            return strData;
        }

        /// <summary>
        /// IGBT開放電圧特性計測符号を文字列に変換する
        /// </summary>
        /// <param name="items"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetName(List<NameValueItem> items, int value)
        {
            // SingleOrDefault gives null when no item matches and throws InvalidOperationException
            // when two or more items share the value.
            NameValueItem item = items.Where(d => d.Value == value).SingleOrDefault();
            if (item == null)
            {
                return "";
            }
            else
            {
                return item.Name;
            }
        }

        /// <summary>
        /// 浮動小数点型を文字列（形式変え）
        /// ※"+OVER", "-OVER"は特別処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="deciPos"></param>
        /// <returns></returns>
        public static string DoubleToString(double value, int deciPos = 2)
        {
            string strValue = "";
            string strFmt = "F" + Convert.ToString(deciPos);

            // NaN and both infinities print as an empty string; StringToDouble turns that empty
            // text back into NaN.
            if (Double.IsNaN(value) || Double.IsInfinity(value))
            {
                strValue = "";
            }
            else if (value == Double.MinValue)
            {
                // Only the exact extreme values get the sentinel texts; any other value, however
                // large, is printed as a number.
                strValue = "-OVER";
            }
            else if (value == Double.MaxValue)
            {
                strValue = "+OVER";
            }
            else
            {
                // With the default deciPos of 2, 1.5 prints as "1.50".
                strValue = value.ToString(strFmt);
            }

            return strValue;
        }

        /// <summary>
        /// 文字列を浮動小数点型
        /// ※"+OVER", "-OVER"は特別処理
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static double StringToDouble(string strValue)
        {
            double value;

            // The comparison is exact and case-sensitive, so "+over" falls through to TryParse,
            // fails, and gives NaN.
            if (strValue == "-OVER")
            {
                value = Double.MinValue;
            }
            else if (strValue == "+OVER")
            {
                value = Double.MaxValue;
            }
            else if (!Double.TryParse(strValue, out value))
            {
                // TryParse sets value to 0 when it fails, so NaN is assigned here to keep bad text
                // apart from "0". A null string also ends here.
                value = Double.NaN;
            }

            return value;
        }

        // 帳票テンプレート（DAT）用
        public static string FormatValueForReport(string strValue, short deciPos = 2)
        {
            string formatedValue = strValue;

            // 文字列の場合はそのまま返す
            double temp;

            string format = "F" + Convert.ToString(deciPos);

            // The text is parsed in the current culture: "3.14159" with deciPos 2 becomes "3.14",
            // while "abc" fails and is returned unchanged.
            if (!Double.TryParse(strValue, out temp))
            {
                temp = Double.NaN;
            }

            if (!Double.IsNaN(temp))
            {
                formatedValue = temp.ToString(format);
            }

            return formatedValue;
        }

        public static string FormatStringForReport(string strValue)
        {
            // Only a zero-length string is replaced; a null strValue throws NullReferenceException
            // on Length.
            if (strValue.Length <= 0)
            {
                return Resource.IDS_NoData;
            }

            return strValue;
        }
    }
}

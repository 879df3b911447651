/*
 * Converts loosely typed values, such as database fields that may be DBNull, into bool, string,
 * date, number and formatted text without throwing on bad input. Each object overload treats null
 * and DBNull as missing, calls ToString on anything else and hands the text to the matching string
 * overload. The string overloads use TryParse and fall back to zero, null, the current time or a
 * caller-given default. The class is abstract with a protected constructor, so it is used only
 * through its static methods. The currency helpers are the exception: they parse with
 * decimal.Parse, which throws on text it cannot read.
 */
using System;

namespace EvnoLin.Common
{
    public abstract class DataConverter
    {
        #region 构造函数
        /// <summary>
        /// Protected so the abstract class can only be subclassed, never constructed directly.
        /// </summary>
        protected DataConverter()
        {
        }
        #endregion

        #region 转化为Bool类型
        /// <summary>
        /// 转化为布尔值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>结果布尔值</returns>
        public static bool ToBool(object input)
        {
            // Null and DBNull become "" through ToString, which the string overload maps to false.
            return ToBool(ToString(input));
        }

        /// <summary>
        /// 转化为布尔值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>结果布尔值</returns>
        public static bool ToBool(string input)
        {
            if (!String.IsNullOrEmpty(input))
            {
                // Input is trimmed and lower-cased, so " YES " counts as true; any other text,
                // such as "on" or "2", is false.
                input = input.Trim().ToLower();

                return (String.Compare(input, "true", true) == 0 || String.Compare(input, "yes", true) == 0 || String.Compare(input, "1", true) == 0);
            }

            return false;
        }



        #endregion

        #region 转化为string类型

        /// <summary>
        /// 转化为字符串
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static string ToString(object input)
        {
            return ToString(input, "");
        }

        /// <summary>
        /// 转化为字符串
        /// </summary>
        /// <param name="input">输入值</param>
        /// <param name="defaultValue">默认值值</param>
        /// <returns>输出值</returns>
        public static string ToString(object input, string defaultValue)
        {
            // Both DBNull and null count as missing and yield defaultValue; every other object
            // yields its own ToString result.
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return input.ToString();
            }

            return defaultValue.ToString();
        }

        #endregion

        #region 转为日期类型的方法

        /// <summary>
        /// 转化为日期值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static DateTime? ToDate(object input)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return ToDate(input.ToString());
            }

            return null;
        }

        /// <summary>
        /// 转化为日期值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static DateTime? ToDate(string input)
        {
            DateTime date;

            // Parsing follows the current culture's date formats; text it cannot read gives null
            // rather than an exception.
            if (DateTime.TryParse(input, out date))
                return date;

            return null;
        }

        /// <summary>
        /// 转化为日期值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <param name="outTime">错误的情况下设置的数值</param>
        /// <returns>输出值</returns>
        public static DateTime? ToDate(string input, DateTime? outTime)
        {
            DateTime date;

            if (DateTime.TryParse(input, out date))
                return date;

            return outTime;
        }

        /// <summary>
        /// 转化为日期值。不能转时，返回当前时间。
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static DateTime ToDateNoNull(string input)
        {
            DateTime date;

            if (DateTime.TryParse(input, out date))
                return date;

            // Unparsable text, including null or "", returns the current local time, so callers
            // cannot tell a failed parse from a real value.
            return DateTime.Now;
        }
        #endregion

        #region 转为decimal类型的方法

        /// <summary>
        /// 转化为小数的方法[主要用于字符串格式的扩展方法类]
        /// 主要用于数据库中的内容转换,默认为0.0
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static decimal ToDecimal(object input)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return ToDecimal(input.ToString());
            }

            return 0;
        }

        /// <summary>
        /// 转化为小数
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static decimal ToDecimal(string input)
        {
            decimal d;
            // The result of TryParse is ignored because it sets d to 0 on failure, so "abc"
            // returns 0.
            decimal.TryParse(input, out d);

            return d;
        }

        /// <summary>
        /// 转化为小数
        /// 主要用于数据库中的内容转换,默认为0.0
        /// </summary>
        /// <param name="input">输入值</param>
        /// <param name="defaultValue">默认值值</param>
        /// <returns>输出值</returns>
        public static decimal ToDecimal(string input, decimal defaultValue)
        {
            decimal d;
            // Unlike the one-argument overload, a failed parse returns defaultValue instead of 0.
            if (decimal.TryParse(input, out d))
                return d;

            return defaultValue;
        }

        #endregion

        #region 转化为浮点型的方法

        /// <summary>
        /// 转化为浮点型的方法
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static double ToDouble(object input)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return ToDouble(input.ToString());
            }

            return 0.0;
        }

        /// <summary>
        /// 转化为双精度浮点型
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static double ToDouble(string input)
        {
            double d;
            // On failure TryParse leaves d at 0, so unparsable text returns 0.0.
            Double.TryParse(input, out d);

            return d;
        }

        /// <summary>
        /// 转化为单精度浮点型
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static float ToFloat(object input)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return ToFloat(input.ToString());
            }

            return 0.0f;
        }

        /// <summary>
        /// 转化为单精度浮点型
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static float ToFloat(string input)
        {
            float d;
            // On failure TryParse leaves d at 0, so unparsable text returns 0.
            float.TryParse(input, out d);

            return d;
        }
        #endregion

        #region 转为整型类型的方法

        /// <summary>
        /// 转化字符串为整型数值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static Int32 ToInt(object input)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                return ToInt(input.ToString());
            }

            return 0;
        }

        /// <summary>
        /// 转化字符串为整型数值
        /// </summary>
        /// <param name="input">输入值</param>
        /// <returns>输出值</returns>
        public static Int32 ToInt(string input)
        {
            Int32 i;
            // Int32.TryParse accepts whole numbers only, so "12.5" or a value past Int32 range
            // fails and returns 0.
            Int32.TryParse(input, out i);

            return i;
        }


        /// <summary>
        /// bool2int
        /// </summary>
        public static Int32 ToInt(bool input)
        {
            Int32 i = 0;
            if (input)
                i = 1;

            return i;
        }

        /// <summary>
        /// 转化字符串为整型数值,带有默认值的,在转化失败的时候,启用
        /// </summary>
        /// <param name="input">输入值</param>
        /// <param name="defaultValue">默认值值</param>
        /// <returns>输出值</returns>
        public static Int32 ToInt(object input, Int32 defaultValue)
        {
            if (!Convert.IsDBNull(input) && !Object.Equals(input, null))
            {
                // Null and DBNull skip parsing and return defaultValue; "12.5" also fails and
                // returns defaultValue.
                return ToInt(input.ToString(), defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// 转化字符串为整型数值,带有默认值的,在转化失败的时候,启用
        /// </summary>
        /// <param name="input">输入值</param>
        /// <param name="defaultValue">默认值值</param>
        /// <returns>输出值</returns>
        public static Int32 ToInt(string input, Int32 defaultValue)
        {
            Int32 i;
            if (Int32.TryParse(input, out i))
                return i;

            return defaultValue;
        }
      /// <summary>
    /// bool2int,带有默认值的,在转化失败的时候,启用
    /// </summary>
    /// <param name="input">输入值</param>
    /// <param name="defaultValue">默认值值</param>
    /// <returns>输出值</returns>
        public static Int32 ToInt(bool input,Int32 defaultValue)
        {
            Int32 i;
            // ToInt(input) gives 0 or 1, whose text always parses, so this returns 1 for true and
            // 0 for false.
            if (Int32.TryParse(ToInt(input).ToString(), out i))
                return i;

            return defaultValue;
        }
        #endregion

        /// <summary>
        /// decimal.Parse throws on empty or non-numeric text; "1234.5" becomes "1,234.50" with the
        /// culture's separators.
        /// </summary>
        public static string FormatCurrency(string v)
        {
            return decimal.Parse(v).ToString("#,##0.00");
        }
        public static string FormatCurrency(decimal Currency)
        {
            return Currency.ToString("#,##0.00");
        }
        /// <summary>
        /// When s is false the input is returned unchanged, so callers can pass text that is not a
        /// number.
        /// </summary>
        public static string FormatCurrency(string v,bool s)
        {
            if (s)
            {
                return decimal.Parse(v).ToString("#,##0.00");
            }
            else
            {
                return v;
            }
        }
        //屏蔽IP
        public static string FormatIPString(string IP)
        {
            // Both null and "" return "" before any splitting.
            if (IP != "" && IP != null)
            {
                string[] arr = IP.Split('.');
                if (arr.Length != 4)  //不是四段的IPv4地址（如IPv6）时全部屏蔽
                {
                    return "*.*.*.*";
                }
                return FormatIPString(arr, "{0}.{1}.*.*");
            }
            else
	         {
                return "";
	         }            
        }
        /// <summary>
        /// The array must have at least four elements, since indexes 0 to 3 are always read.
        /// </summary>
        public static string FormatIPString(string[] IP,string FormatStr)
        {
            return string.Format(FormatStr, IP[0], IP[1], IP[2], IP[3]);
        }
    }
}

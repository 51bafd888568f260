/*
 * Static string helpers for converting room codes and for embedding values in SQL text.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.Security;

using COSystemLib.Base;

namespace velrilio
{
    public class PublicFuns
    {
        /// <summary>
        /// 物业系统房间号格式改为使用"_"隔开的形式
        /// </summary>
        /// <param name="RoomCode">物业系统房间号</param>
        /// <returns>楼宇对讲系统的房间号</returns>
        public static string TransformRoomCode(string RoomCode)
        {
            // "1-2-301" becomes "1_2_301". A null RoomCode throws a NullReferenceException.
            return RoomCode.Replace("-", "_");
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        internal static string SqlText(string value)
        {
            // Null passes through as null; O'Neil becomes O''Neil.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 数值条件：非数值时返回NULL
        /// </summary>
        internal static string SqlNumber(string value)
        {
            decimal number;
            // Parsing uses the invariant culture, so "1,234.5" gives 1234.5 and the output always
            // uses a dot. Null or text such as "abc" gives the SQL keyword NULL.
            if (value != null && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }
    }
}

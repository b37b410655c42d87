/*
 * Helpers that check an 11-digit mobile number and turn a Unix millisecond timestamp into local
 * time.
 */
using System;
using System.Text.RegularExpressions;

namespace WelveNix.WebAPI
{
    /// <summary>
    /// 通用方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 是否11位手机号
        /// </summary>
        public static bool IsMobilePhone(string mobile)
        {
            // A 1, then 3 to 9, then nine digits: 11 in all. A null argument throws.
            return Regex.IsMatch(mobile, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 毫秒时间戳转为本地时间
        /// </summary>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            // Example: "1000" is one second after the Unix epoch in UTC, then converted to the
            // server's local time zone; non-numeric text throws.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(timeStamp)).ToLocalTime();
        }
    }
}

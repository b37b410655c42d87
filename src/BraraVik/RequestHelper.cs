/*
 * Reads a named request parameter, preferring the query string over the form, and parses it as an
 * integer when asked.
 */
using System.Web;

namespace BraraVik.Web
{
    /// <summary>
    /// 读取当前请求的参数（查询字符串和表单）
    /// </summary>
    public static class RequestHelper
    {
        public static string GetString(string name, string defaultValue = null)
        {
            var request = HttpContext.Current.Request;
            return request.QueryString[name] ?? request.Form[name] ?? defaultValue;
        }

        public static int? GetInt(string name, int? defaultValue = null)
        {
            int value;
            // Missing or non-numeric text, such as "12a", yields defaultValue.
            return int.TryParse(GetString(name), out value) ? value : defaultValue;
        }
    }
}

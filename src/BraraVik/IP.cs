using System.Web;

namespace BraraVik
{
    /// <summary>
    /// IP地址
    /// </summary>
    public static class IP
    {
        /// <summary>
        /// 当前请求的客户端地址
        /// </summary>
        public static string GetClientIP()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }
    }
}

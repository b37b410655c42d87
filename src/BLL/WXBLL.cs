/*
 * Restores the mini-program login info that the client sends back in the WXUserInfo cookie,
 * URL-decoding the value before parsing it as JSON.
 */
using System.Web;
using Newtonsoft.Json;

namespace WelveNix.BLL
{
    /// <summary>
    /// 小程序
    /// </summary>
    public static class WXBLL
    {
        /// <summary>
        /// 请求Cookie WXUserInfo中带回的登录信息（URL编码的JSON），没有时为null
        /// </summary>
        public static WXUserInfo GetCookie()
        {
            var cookie = HttpContext.Current.Request.Cookies["WXUserInfo"];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                return null;
            }
            // The sign is not compared here; WXUserInfo.Valid does that.
            return JsonConvert.DeserializeObject<WXUserInfo>(HttpUtility.UrlDecode(cookie.Value));
        }
    }
}

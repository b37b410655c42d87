/*
 * Sends a bodiless HTTP request to a URL and returns the reply body as UTF-8 text. The two classes
 * below hold the fields of a session reply and of an error reply.
 */
using System.IO;
using System.Net;
using System.Text;

namespace WelveNix.Common
{
    /// <summary>
    /// 微信接口
    /// </summary>
    public static class WXCommon
    {
        /// <summary>
        /// 请求url，返回应答正文
        /// </summary>
        public static string requestUrl(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Upper-casing lets callers pass "post" or "get".
            request.Method = method.ToUpper();
            if (request.Method == "POST")
            {
                // A POST carries no body here, so its length is declared as 0.
                request.ContentLength = 0;
            }
            // GetResponse throws WebException for error HTTP statuses, so only successful replies
            // reach the return.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// jscode2session的应答
    /// </summary>
    public class WXModel
    {
        public string openid { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
    }

    /// <summary>
    /// 微信接口的错误应答
    /// </summary>
    public class ErrorModel
    {
        public string errmsg { get; set; }
    }
}

/*
 * Posts the mobile number and message text as form fields to the gateway URL from appSettings
 * SMSUrl, then logs the send as an SMSLog row in its own database context, saved at once. Success
 * is read from the gateway's JSON reply: its "code" field must be 0.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using WelveNix.DBModel;
using WelveNix.DBModel.Logs;

namespace WelveNix.BLL
{
    /// <summary>
    /// 短信
    /// </summary>
    public static class SMSBLL
    {
        /// <summary>
        /// 通过短信网关(appSettings SMSUrl)发送验证码，并记录SMSLog
        /// </summary>
        public static void SendSMSCode(string mobile, string code, string text)
        {
            string answer;
            using (var client = new WebClient())
            {
                // UploadValues sends a POST, and the reply bytes are decoded as UTF-8; if the call
                // throws, no log row is written.
                answer = Encoding.UTF8.GetString(client.UploadValues(ConfigurationManager.AppSettings["SMSUrl"], new NameValueCollection { { "mobile", mobile }, { "content", text } }));
            }
            using (var db = new WelveNixDB())
            {
                // A reply without a "code" field gives IsSuccess false, while a reply that is not
                // JSON makes JObject.Parse throw, so no row is written.
                new SMSLog
                {
                    Mobile = mobile,
                    Code = code,
                    Content = text,
                    SMSTypeId = 2,
                    IsSuccess = (int?)JObject.Parse(answer)["code"] == 0,
                    AddTime = DateTime.Now
                }.CreateAndFlush(db);
            }
        }
    }
}

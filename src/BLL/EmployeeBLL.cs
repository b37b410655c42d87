/*
 * Reads the forms-authentication cookie of the current request, decrypts its ticket and returns
 * the ticket's name as the back-office user's UserId.
 */
using System.Web;
using System.Web.Security;
using BraraVik;

namespace WelveNix.BLL
{
    /// <summary>
    /// 后台用户
    /// </summary>
    public static class EmployeeBLL
    {
        /// <summary>
        /// 请求中表单验证票据的用户，没有时为null
        /// </summary>
        public static BaseUserInfo GetCookieEmployeeInfo()
        {
            var cookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
            // No cookie means no ticket, so the method returns null without decrypting.
            var ticket = cookie == null ? null : FormsAuthentication.Decrypt(cookie.Value);
            return ticket == null ? null : new BaseUserInfo { UserId = ticket.Name };
        }
    }
}

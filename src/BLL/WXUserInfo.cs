/*
 * Holds the login info handed to the mini-program, plus a signature that ties EmployeeInfoId and
 * LoginName to the server's SignKey, so values sent back can be checked with Valid.
 */
using System.Configuration;
using BraraVik;

namespace WelveNix.BLL
{
    /// <summary>
    /// 小程序登录信息：登录、注册时返回给小程序，之后每次请求放在Cookie中带回
    /// </summary>
    public class WXUserInfo
    {
        public long EmployeeInfoId { get; set; }
        public string LoginName { get; set; }
        public string sign { get; set; }
        public bool AutoRecharge { get; set; }
        public long RoleId { get; set; }
        public long ConsumerRoleId { get; set; }
        /// <summary>
        /// 0主账户 1亲友子账户
        /// </summary>
        public int AccountType { get; set; }

        /// <summary>
        /// 用服务端密钥(appSettings SignKey)对EmployeeInfoId和LoginName签名
        /// </summary>
        public string GetSign()
        {
            // Example: id 12 and name "abc" hash the text "12|abc|" followed by the key. The other
            // fields do not enter the hash, so changing them leaves sign unchanged.
            return Security.Cryptography.GetSHA1String(EmployeeInfoId + "|" + LoginName + "|" + ConfigurationManager.AppSettings["SignKey"]);
        }

        public bool Valid()
        {
            return sign == GetSign();
        }
    }
}

/*
 * Entity that binds a member to a third-party login through its openid, storing the access token
 * and its expiry as a point in time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Employee
{
    /// <summary>
    /// 第三方登录绑定，OAuthTypeId 1为微信小程序
    /// </summary>
    public class OAuthUser : BaseDB<OAuthUser, WelveNixDB>
    {
        [Key]
        public long? OAuthUserId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public int? OAuthTypeId { get; set; }
        public string Openid { get; set; }
        public string Access_Token { get; set; }
        /// <summary>
        /// A DateTime here, unlike the integer expires_in in WXModel, so a caller storing that
        /// reply must convert it.
        /// </summary>
        public DateTime? Expires_In { get; set; }
        public DateTime? AddTime { get; set; }
        public DateTime? UpdateTime { get; set; }
        public DateTime? DeleteTime { get; set; }
    }
}

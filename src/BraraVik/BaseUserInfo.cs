namespace BraraVik
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class BaseUserInfo
    {
        public string UserId { get; set; }
    }
}

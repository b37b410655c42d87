namespace BraraVik
{
    /// <summary>
    /// 不带数据集的返回状态类
    /// </summary>
    public class HandlerResult
    {
        /// <summary>
        /// 状态1成功-1失败
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Msg { get; set; }
    }
}

/*
 * Entity for sent text messages, written by SMSBLL with the code, message text and whether the
 * send succeeded.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Logs
{
    /// <summary>
    /// 短信记录，SMSTypeId 2为注册验证码
    /// </summary>
    public class SMSLog : BaseDB<SMSLog, WelveNixDB>
    {
        [Key]
        public long? SMSLogId { get; set; }
        public string Mobile { get; set; }
        public string Code { get; set; }
        public string Content { get; set; }
        public long? SMSTypeId { get; set; }
        /// <summary>
        /// SMSBLL sets this from the gateway reply's code being 0.
        /// </summary>
        public bool? IsSuccess { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class SMSLogSC : BaseSC
    {
    }
}

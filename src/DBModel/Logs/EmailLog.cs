/*
 * Key-only entity for email log rows, queried through BaseDB with paging only.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Logs
{
    /// <summary>
    /// 邮件记录
    /// </summary>
    public class EmailLog : BaseDB<EmailLog, WelveNixDB>
    {
        [Key]
        public long? EmailLogId { get; set; }
    }

    public class EmailLogSC : BaseSC
    {
    }
}

/*
 * Entity for messages with a type, content, link, read flag and DeleteTime. Its search class adds
 * no filters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Msg
{
    /// <summary>
    /// 消息，ToId为接收人
    /// </summary>
    public class MsgInfo : BaseDB<MsgInfo, WelveNixDB>
    {
        [Key]
        public long? MsgInfoId { get; set; }
        public long? ToId { get; set; }
        public long? MsgTypeId { get; set; }
        public string MsgContent { get; set; }
        public string MsgLink { get; set; }
        public bool? IsRead { get; set; }
        public DateTime? AddTime { get; set; }
        public DateTime? DeleteTime { get; set; }
    }

    public class MsgInfoSC : BaseSC
    {
    }
}

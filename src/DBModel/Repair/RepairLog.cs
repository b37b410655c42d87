/*
 * Entity for log rows of a repair order, each with its own type, title, detail, position and add
 * time. Its search class adds no filters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 报修记录
    /// </summary>
    public class RepairLog : BaseDB<RepairLog, WelveNixDB>
    {
        [Key]
        public long? RepairLogId { get; set; }
        public long? RepairInfoId { get; set; }
        public long? RepairTypeId { get; set; }
        public string RepairTitle { get; set; }
        public string RepairDetail { get; set; }
        public string SubmitPosition { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class RepairLogSC : BaseSC
    {
    }
}

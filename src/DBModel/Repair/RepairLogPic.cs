/*
 * Stores one ImgUrl per row for a RepairLogId, with an AddTime; WelveNixDB makes RepairLogPicId a
 * database-generated identity, and RepairLogPicSC adds nothing to BaseSC.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 报修记录图片
    /// </summary>
    public class RepairLogPic : BaseDB<RepairLogPic, WelveNixDB>
    {
        [Key]
        public long? RepairLogPicId { get; set; }
        public long? RepairLogId { get; set; }
        public string ImgUrl { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class RepairLogPicSC : BaseSC
    {
    }
}

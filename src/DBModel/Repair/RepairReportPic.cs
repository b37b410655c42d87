/*
 * Same row shape as RepairPic and also tied to a RepairInfoId, but mapped to its own
 * RepairReportPic table, so report images are stored apart from repair images.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 维修报告图片
    /// </summary>
    public class RepairReportPic : BaseDB<RepairReportPic, WelveNixDB>
    {
        [Key]
        public long? RepairReportPicId { get; set; }
        public long? RepairInfoId { get; set; }
        public string ImgUrl { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class RepairReportPicSC : BaseSC
    {
    }
}

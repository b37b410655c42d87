/*
 * Holds one ImgUrl per row against a RepairInfoId, with an AddTime; WelveNixDB makes RepairPicId
 * database-generated, and RepairPicSC only inherits BaseSC.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 报修图片
    /// </summary>
    public class RepairPic : BaseDB<RepairPic, WelveNixDB>
    {
        [Key]
        public long? RepairPicId { get; set; }
        public long? RepairInfoId { get; set; }
        public string ImgUrl { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class RepairPicSC : BaseSC
    {
    }
}

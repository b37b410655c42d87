/*
 * Entity for inspection points, each tied to a member, an interval and a date range, with the
 * current QR version. EndTime is held in memory only and is not stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveNix.DBModel.Inspection
{
    /// <summary>
    /// 巡查点，InspectionIntervalId 1每天 2每周 3每月；QRVersion为当前二维码版本
    /// </summary>
    public class InspectionInfo : BaseDB<InspectionInfo, WelveNixDB>
    {
        [Key]
        public long? InspectionInfoId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public long? InspectionIntervalId { get; set; }
        public DateTime? BeginDate { get; set; }
        public DateTime? EndDate { get; set; }
        public long? QRVersion { get; set; }

        /// <summary>
        /// 本期截止时间（未签到清单中计算）
        /// </summary>
        [NotMapped]
        public DateTime? EndTime { get; set; }
    }

    public class InspectionInfoSC : BaseSC
    {
        /// <summary>
        /// Filters points by the listed member ids.
        /// </summary>
        public long?[] EmployeeInfoIdArr { get; set; }
    }
}

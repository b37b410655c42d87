/*
 * Entity for one check-in at an inspection point, recording the member, the QR version, whether it
 * succeeded, the client IP and the time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Inspection
{
    /// <summary>
    /// 巡查签到记录
    /// </summary>
    public class InspectionLog : BaseDB<InspectionLog, WelveNixDB>
    {
        [Key]
        public long? InspectionLogId { get; set; }
        public long? InspectionInfoId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public long? QRVersion { get; set; }
        public bool? IsSuccess { get; set; }
        public string IP { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class InspectionLogSC : BaseSC
    {
        /// <summary>
        /// Filters check-ins by the listed member ids.
        /// </summary>
        public long?[] EmployeeInfoIdArr { get; set; }
    }
}

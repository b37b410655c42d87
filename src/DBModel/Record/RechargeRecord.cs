/*
 * Entity for one recharge batch of points for a member, with a navigation to that member.
 * RechargeBLL creates it with PointBalance equal to Point.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using WelveNix.DBModel.Employee;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 充值记录，PointBalance为该批次剩余点数
    /// </summary>
    public class RechargeRecord : BaseDB<RechargeRecord, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public decimal? Point { get; set; }
        public decimal? PointBalance { get; set; }
        public DateTime? AddTime { get; set; }

        [ForeignKey("EmployeeInfoId"), JsonIgnore]
        public virtual EmployeeInfo MPEmployeeInfoId { get; set; }
    }

    public class RechargeRecordSC : BaseSC
    {
        /// <summary>
        /// Filters batches by the listed member ids.
        /// </summary>
        public long?[] EmployeeInfoIdArr { get; set; }
    }
}

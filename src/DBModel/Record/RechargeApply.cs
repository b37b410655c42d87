/*
 * Entity for recharge applications audited by RechargeBLL. The point and RealName fields are
 * NotMapped display fields and are not stored.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 充值申请，ApplyId为申请人，AuditStateId 0待审核 1通过
    /// </summary>
    public class RechargeApply : BaseDB<RechargeApply, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? ApplyId { get; set; }
        public decimal? Amount { get; set; }
        public long? AuditorId { get; set; }
        /// <summary>
        /// RechargeBLL.PassAudit also treats null as pending.
        /// </summary>
        public long? AuditStateId { get; set; }
        public DateTime? AddTime { get; set; }
        public DateTime? AuditTime { get; set; }

        [NotMapped]
        public string point { get; set; }

        [NotMapped]
        public string RealName { get; set; }
    }

    public class RechargeApplySC : BaseSC
    {
        /// <summary>
        /// Filters applications by applicant ids.
        /// </summary>
        public long?[] ApplyIdArr { get; set; }
    }
}

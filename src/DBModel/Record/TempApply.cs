/*
 * Entity for extra-meal applications with a reason, head count, time span, organization and audit
 * state. Its search class filters by applicant ids.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 加餐申请，ApplyId为申请人
    /// </summary>
    public class TempApply : BaseDB<TempApply, WelveNixDB>
    {
        [Key]
        public long? TempApplyId { get; set; }
        public long? ApplyId { get; set; }
        public string ApplyReason { get; set; }
        public int? ApplyPerson { get; set; }
        public DateTime? ApplyBeginTime { get; set; }
        public DateTime? ApplyEndTime { get; set; }
        public long? OrganizeId { get; set; }
        public long? AuditStateId { get; set; }
        public long? AuditorId { get; set; }
    }

    public class TempApplySC : BaseSC
    {
        /// <summary>
        /// Matches ApplyId against the listed ids.
        /// </summary>
        public long?[] ApplyIdArr { get; set; }
    }
}

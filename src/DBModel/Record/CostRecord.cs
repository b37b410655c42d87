/*
 * Entity for consumption records: who spent, at which organization or POS, and the amount and
 * points involved, with a navigation to the organization. Its search class filters by member ids
 * and by cost types.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using WelveNix.DBModel.Organize;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 消费记录，CostTypeId 1食堂就餐 2POS付款
    /// </summary>
    public class CostRecord : BaseDB<CostRecord, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public long? SubAccountId { get; set; }
        public long? OrganizeId { get; set; }
        public long? PosId { get; set; }
        public long? CostTypeId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Point { get; set; }
        public decimal? PointBalance { get; set; }
        public decimal? ExtraPoint { get; set; }
        public long? SignTime { get; set; }
        public DateTime? AddTime { get; set; }

        /// <summary>
        /// JsonIgnore keeps the organization out of JSON output.
        /// </summary>
        [ForeignKey("OrganizeId"), JsonIgnore]
        public virtual OrganizeInfo MPOrganizeId { get; set; }
    }

    public class CostRecordSC : BaseSC
    {
        public long?[] EmployeeInfoIdArr { get; set; }
        /// <summary>
        /// Example: CostTypeIdArr {1} keeps only canteen meals, per the type codes above.
        /// </summary>
        public long?[] CostTypeIdArr { get; set; }
    }
}

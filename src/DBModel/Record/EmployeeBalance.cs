/*
 * Entity for a member's points balance. RechargeBLL finds it by EmployeeInfoId, creates it with 0
 * points when it is missing, and increases it on approved recharges.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 员工余额，Temp*为审核通过的加餐
    /// </summary>
    public class EmployeeBalance : BaseDB<EmployeeBalance, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public decimal? Point { get; set; }
        public DateTime? TempBeginTime { get; set; }
        public DateTime? TempEndTime { get; set; }
        public int? TempPerson { get; set; }
        public long? OrganizeId { get; set; }
        public DateTime? UpdateTime { get; set; }
    }

    public class EmployeeBalanceSC : BaseSC
    {
    }
}

/*
 * Entity for repair orders: the reporter, repair type, repairer, state, city, descriptions,
 * report, cost and times. Its search class filters by one member id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 报修单，RepairStateId 1已提交 3待付费 5已完成
    /// </summary>
    public class RepairInfo : BaseDB<RepairInfo, WelveNixDB>
    {
        [Key]
        public long? RepairInfoId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public long? RepairTypeId { get; set; }
        public long? RepairerId { get; set; }
        public long? RepairStateId { get; set; }
        public long? CityId { get; set; }
        public string RepairTitle { get; set; }
        public string DefectPosition { get; set; }
        public string RepairDetail { get; set; }
        public string SubmitPosition { get; set; }
        public string RepairReport { get; set; }
        public decimal? RepairCost { get; set; }
        public DateTime? RepairTime { get; set; }
        public DateTime? AddTime { get; set; }
    }

    public class RepairInfoSC : BaseSC
    {
        /// <summary>
        /// A single id compared by equality, unlike the XArr list filters.
        /// </summary>
        public long? EmployeeInfoId { get; set; }
    }
}

/*
 * Key-only entities for inspection types and intervals. Their search classes add no filters, so
 * only paging applies.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Inspection
{
    /// <summary>
    /// 巡查类型
    /// </summary>
    public class InspectionType : BaseDB<InspectionType, WelveNixDB>
    {
        [Key]
        public long? InspectionTypeId { get; set; }
    }

    public class InspectionTypeSC : BaseSC
    {
    }

    /// <summary>
    /// 巡查周期
    /// </summary>
    public class InspectionInterval : BaseDB<InspectionInterval, WelveNixDB>
    {
        /// <summary>
        /// The interval codes are listed on InspectionInfo.
        /// </summary>
        [Key]
        public long? InspectionIntervalId { get; set; }
    }

    public class InspectionIntervalSC : BaseSC
    {
    }
}

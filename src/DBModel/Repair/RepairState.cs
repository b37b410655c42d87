/*
 * Declares two lookup entities, RepairState and RepairType, whose only declared property is a key
 * the database generates on insert; each has an empty BaseSC subclass.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 报修状态
    /// </summary>
    public class RepairState : BaseDB<RepairState, WelveNixDB>
    {
        [Key]
        public long? RepairStateId { get; set; }
    }

    public class RepairStateSC : BaseSC
    {
    }

    /// <summary>
    /// 报修类型
    /// </summary>
    public class RepairType : BaseDB<RepairType, WelveNixDB>
    {
        [Key]
        public long? RepairTypeId { get; set; }
    }

    public class RepairTypeSC : BaseSC
    {
    }
}

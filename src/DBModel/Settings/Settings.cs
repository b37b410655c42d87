/*
 * Defines two tables that do not derive from BaseDB, unlike RepairPic and its siblings, yet
 * WelveNixDB still exposes them as DbSets: device identifiers per OrganizeId, and key-value
 * settings grouped by CommonSettingsTypeId.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Settings
{
    /// <summary>
    /// POS设备
    /// </summary>
    public class DeviceInfo
    {
        [Key]
        public long? DeviceInfoId { get; set; }
        public long? OrganizeId { get; set; }
        public string DevinceUNID { get; set; }
    }

    /// <summary>
    /// 系统设置，CommonSettingsTypeId 1为月份(yyyy-MM-01)对应的每点金额
    /// </summary>
    public class CommonSettings
    {
        [Key]
        public long? CommonSettingsId { get; set; }
        public long? CommonSettingsTypeId { get; set; }
        public string CommonKey { get; set; }
        public string CommonValue { get; set; }
    }
}

/*
 * Entity for organizations, each with an optional ParentId, a level, a type, a name and the
 * recharge settings used by RechargeBLL. Its search class adds no filters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Organize
{
    /// <summary>
    /// 组织（单位、门店、食堂）
    /// </summary>
    public class OrganizeInfo : BaseDB<OrganizeInfo, WelveNixDB>
    {
        [Key]
        public long? OrganizeId { get; set; }
        public long? ParentId { get; set; }
        public int? NavLevel { get; set; }
        public long? OrganizeTypeId { get; set; }
        public string OrganizeName { get; set; }
        /// <summary>
        /// 是否每月自动充值
        /// </summary>
        public bool? AutoRecharge { get; set; }
        /// <summary>
        /// 充值金额与点数的比率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        public DateTime? DeleteTime { get; set; }
    }

    public class OrganizeInfoSC : BaseSC
    {
    }
}

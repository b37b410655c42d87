/*
 * Entity for members, with navigation properties to the member's organization and role. Its search
 * class filters by a list of ids and by LoginName.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using WelveNix.DBModel.Organize;

namespace WelveNix.DBModel.Employee
{
    /// <summary>
    /// 员工（会员），ParentId不为空的是亲友子账户
    /// </summary>
    public class EmployeeInfo : BaseDB<EmployeeInfo, WelveNixDB>
    {
        [Key]
        public long? EmployeeInfoId { get; set; }
        public long? ParentId { get; set; }
        public long? OrganizeId { get; set; }
        public long? EmployeeRoleId { get; set; }
        public long? ConsumerRoleId { get; set; }
        public long? EmployeeStateId { get; set; }
        public long? SexId { get; set; }
        public long? SubAccountTypeId { get; set; }
        /// <summary>
        /// 可用餐的食堂，逗号分隔
        /// </summary>
        public string ST { get; set; }
        public string Mobile { get; set; }
        public string RealName { get; set; }
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        public string PYName { get; set; }
        public DateTime? AddTime { get; set; }
        public DateTime? UpdateTime { get; set; }
        public DateTime? DeleteTime { get; set; }

        /// <summary>
        /// Linked through OrganizeId; RechargeBLL reads ExchangeRate through it. JsonIgnore keeps
        /// this navigation out of JSON output.
        /// </summary>
        [ForeignKey("OrganizeId"), JsonIgnore]
        public virtual OrganizeInfo MPOrganizeId { get; set; }

        /// <summary>
        /// Linked through EmployeeRoleId and also excluded from JSON.
        /// </summary>
        [ForeignKey("EmployeeRoleId"), JsonIgnore]
        public virtual EmployeeRole MPEmployeeRoleId { get; set; }
    }

    public class EmployeeInfoSC : BaseSC
    {
        /// <summary>
        /// Matches EmployeeInfoId against the listed ids; RechargeBLL passes a single applicant id.
        /// </summary>
        public long?[] EmployeeInfoIdArr { get; set; }
        /// <summary>
        /// Compared by equality, so only an exact name matches.
        /// </summary>
        public string LoginName { get; set; }
    }
}

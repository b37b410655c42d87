/*
 * Plain classes for roles and relationship types. They do not derive from BaseDB, so they have
 * none of its query or save helpers.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Employee
{
    /// <summary>
    /// 角色
    /// </summary>
    public class EmployeeRole
    {
        [Key]
        public long? EmployeeRoleId { get; set; }
        public string RoleName { get; set; }
    }

    /// <summary>
    /// 亲友关系类型
    /// </summary>
    public class SubAccountType
    {
        [Key]
        public long? SubAccountTypeId { get; set; }
    }
}

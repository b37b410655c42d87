/*
 * Entity for a member's address rows, stored and queried through BaseDB. Its search class adds no
 * filters, so searching with it only pages.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Employee
{
    /// <summary>
    /// 地址
    /// </summary>
    public class EmployeeAddress : BaseDB<EmployeeAddress, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? EmployeeInfoId { get; set; }
        public string UserName { get; set; }
        public string UserMobile { get; set; }
        public string UserAddress { get; set; }
        public bool? IsDefault { get; set; }
        public DateTime? DeleteTime { get; set; }
    }

    public class EmployeeAddressSC : BaseSC
    {
    }
}

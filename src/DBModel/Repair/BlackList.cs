/*
 * Entity listing members by EmployeeInfoId. Its search class adds no filters, so only paging
 * applies.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 黑名单，名单中的会员不能报修
    /// </summary>
    public class BlackList : BaseDB<BlackList, WelveNixDB>
    {
        [Key]
        public long? BlackListId { get; set; }
        public long? EmployeeInfoId { get; set; }
    }

    public class BlackListSC : BaseSC
    {
    }
}

namespace WelveNix.DBModel
{
    /// <summary>
    /// 查询条件基类：子类中不为null的属性都作为条件，名为XArr的数组按属性X的值列表过滤
    /// </summary>
    public class BaseSC
    {
        /// <summary>
        /// 页码，从1开始
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页条数，0为不分页
        /// </summary>
        public int PageSize { get; set; }
    }
}

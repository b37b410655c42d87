/*
 * Entity linking an organization to its three meal periods, each stored as text, and the points
 * for each. Its search class adds no filters.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Record
{
    /// <summary>
    /// 食堂早、午、晚餐时间段（HH:mm-HH:mm）与扣点
    /// </summary>
    public class Rel_Org_Point : BaseDB<Rel_Org_Point, WelveNixDB>
    {
        [Key]
        public long? RelId { get; set; }
        public long? OrganizeId { get; set; }
        public string zaoTime { get; set; }
        public string wuTIme { get; set; }
        public string wanTime { get; set; }
        public decimal? zaoPoint { get; set; }
        public decimal? wuPoint { get; set; }
        public decimal? wanPoint { get; set; }
    }

    public class Rel_Org_PointSC : BaseSC
    {
    }
}

/*
 * Plain city class outside BaseDB, with a name and a DeleteTime.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel.Repair
{
    /// <summary>
    /// 城市
    /// </summary>
    public class CityInfo
    {
        [Key]
        public long? CityId { get; set; }
        public string CityName { get; set; }
        public DateTime? DeleteTime { get; set; }
    }
}

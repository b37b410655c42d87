/*
 * Records one uploaded file per row, with its FilePath, FileUrl, FileType, FileSize, PageName, a
 * RelCount and an EmployeeInfoId; UploadLogId is generated by the database on insert.
 */
using System.ComponentModel.DataAnnotations;

namespace WelveNix.DBModel
{
    /// <summary>
    /// 上传文件记录
    /// </summary>
    public class UploadLog : BaseDB<UploadLog, WelveNixDB>
    {
        [Key]
        public long? UploadLogId { get; set; }
        public string FilePath { get; set; }
        public string FileUrl { get; set; }
        public string FileType { get; set; }
        public string PageName { get; set; }
        public int? RelCount { get; set; }
        public decimal? FileSize { get; set; }
        public long? EmployeeInfoId { get; set; }
    }
}

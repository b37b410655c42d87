/*
 * Entity Framework 6 context that exposes a DbSet for each listed entity, so each becomes a table
 * reachable through this class. When the model is first built, OnModelCreating keeps table names
 * equal to class names and turns each property carrying [Key] into an identity column. Inserts
 * therefore leave the key unset and read the generated value back from the database. The
 * connection and its provider come from the WelveNixDB entry in the application's config, and that
 * provider turns the model's queries and changes into SQL.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Inspection;
using WelveNix.DBModel.Logs;
using WelveNix.DBModel.Msg;
using WelveNix.DBModel.Organize;
using WelveNix.DBModel.Record;
using WelveNix.DBModel.Repair;
using WelveNix.DBModel.Settings;

namespace WelveNix.DBModel
{
    /// <summary>
    /// 数据库上下文，连接字符串WelveNixDB；表名与类名相同，[Key]主键为自增列
    /// </summary>
    public class WelveNixDB : DbContext
    {
        /// <summary>
        /// The "name=" form requires a connectionStrings entry called WelveNixDB; Entity Framework
        /// throws on first use if it is missing, rather than creating a database by convention.
        /// </summary>
        public WelveNixDB() : base("name=WelveNixDB")
        {
        }

        public DbSet<BlackList> BlackList { get; set; }
        public DbSet<CityInfo> CityInfo { get; set; }
        public DbSet<CommonSettings> CommonSettings { get; set; }
        public DbSet<CostRecord> CostRecord { get; set; }
        public DbSet<DeviceInfo> DeviceInfo { get; set; }
        public DbSet<EmailLog> EmailLog { get; set; }
        public DbSet<EmployeeAddress> EmployeeAddress { get; set; }
        public DbSet<EmployeeBalance> EmployeeBalance { get; set; }
        public DbSet<EmployeeInfo> EmployeeInfo { get; set; }
        public DbSet<EmployeeRole> EmployeeRole { get; set; }
        public DbSet<InspectionInfo> InspectionInfo { get; set; }
        public DbSet<InspectionInterval> InspectionInterval { get; set; }
        public DbSet<InspectionLog> InspectionLog { get; set; }
        public DbSet<InspectionType> InspectionType { get; set; }
        public DbSet<MsgInfo> MsgInfo { get; set; }
        public DbSet<OAuthUser> OAuthUser { get; set; }
        public DbSet<OrganizeInfo> OrganizeInfo { get; set; }
        public DbSet<RechargeApply> RechargeApply { get; set; }
        public DbSet<RechargeRecord> RechargeRecord { get; set; }
        public DbSet<Rel_Org_Point> Rel_Org_Point { get; set; }
        public DbSet<RepairInfo> RepairInfo { get; set; }
        public DbSet<RepairLog> RepairLog { get; set; }
        public DbSet<RepairLogPic> RepairLogPic { get; set; }
        public DbSet<RepairPic> RepairPic { get; set; }
        public DbSet<RepairReportPic> RepairReportPic { get; set; }
        public DbSet<RepairState> RepairState { get; set; }
        public DbSet<RepairType> RepairType { get; set; }
        public DbSet<SMSLog> SMSLog { get; set; }
        public DbSet<SubAccountType> SubAccountType { get; set; }
        public DbSet<TempApply> TempApply { get; set; }
        public DbSet<UploadLog> UploadLog { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, EF6 would map RepairPic to a table named RepairPics; removing the
            // convention keeps each table name equal to its class name.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Every property with [Key] across the model becomes Identity, so a new RepairPic is
            // added with RepairPicId null and the database supplies the value during insert; a key
            // value set by hand is left out of the INSERT.
            modelBuilder.Properties().Where(p => p.IsDefined(typeof(KeyAttribute), true)).Configure(p => p.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity));
        }
    }
}

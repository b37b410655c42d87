/*
 * Serves the signed-in user of a mini-program: home-page figures, profile, monthly totals, paged
 * cost and recharge history, addresses, sub-accounts, and login by phone binding. Almost every
 * action first resolves the caller through GetAuth and stops with state -1 when no id comes back.
 * A sub-account is an EmployeeInfo row whose ParentId points at its owner, and balance and billing
 * queries switch to that parent id so owner and sub-accounts share one ledger. Login, SendMsg and
 * Register form one flow: an unbound login returns state -2, the client then requests an SMS code
 * and calls Register, which links the external openid to the account. Each action opens and
 * disposes its own WelveNixDB context.
 */
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Organize;
using WelveNix.DBModel.Record;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WelveNix.BLL;
using BraraVik.Web;
using System.Configuration;
using Newtonsoft.Json;
using WelveNix.Common;
using System.Linq.Expressions;
using WelveNix.DBModel.Logs;

namespace WelveNix.WebAPI.Controllers.Employee
{
    /// <summary>
    /// Web API controller for EmployeeInfo that adds account-facing actions to the generic Get,
    /// List, Post, Put and Delete inherited from BaseWebAPI. The result fields (state, msg, data,
    /// total) set by each action come from the base class; state 1 means success and negative
    /// values mean failure.
    /// </summary>
    public class EmployeeInfoController : WelveNix.WebAPI.BaseWebAPI<WelveNix.DBModel.Employee.EmployeeInfo, WelveNix.DBModel.Employee.EmployeeInfoSC, WelveNix.DBModel.WelveNixDB>
    {
        // GET: /EmployeeInfo/

        public override HandlerResult<EmployeeInfo> Get(long id)
        {
            // Passes straight through to the base implementation; the override only exists so the
            // action is declared on this controller.
            return base.Get(id);
        }
        /// <summary>
        /// Pins the inherited list search to an explicit route; the EmployeeInfoSC search criteria
        /// are bound from the request.
        /// </summary>
        [Route("api/Employee/List")]
        public override HandlerResult<WelveNix.DBModel.Employee.EmployeeInfo> List(WelveNix.DBModel.Employee.EmployeeInfoSC sc)
        {
            return base.List(sc);
        }
        public override HandlerResult<EmployeeInfo> Post(EmployeeInfo model)
        {
            return base.Post(model);
        }
        public override HandlerResult<EmployeeInfo> Put(long id, EmployeeInfo model)
        {
            return base.Put(id, model);
        }
        public override HandlerResult<EmployeeInfo> Delete(long id)
        {
            return base.Delete(id);
        }

        /// <summary>
        /// Returns the balance and the unread message count shown on the home page.
        /// </summary>
        public HandlerResult<EmployeeInfo> HomePage()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                // Only ParentId is selected; it is null for a top-level account and also when no
                // row matches, so both cases fall to the caller's own balance.
                long? parent = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).Select(s => s.ParentId).FirstOrDefault();
                decimal? balance = 0;
                if (parent != null)
                {
                    // The current balance is the Point of the EmployeeBalance row with the highest
                    // RelId, i.e. the newest entry, for the parent when the caller is a
                    // sub-account. No rows gives null, which is then turned into 0.
                    balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == parent).OrderByDescending(s => s.RelId).Select(s => s.Point).FirstOrDefault();
                }
                else
                {
                    balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == EmployeeInfoId).OrderByDescending(s => s.RelId).Select(s => s.Point).FirstOrDefault();
                }
                if (balance == null)
                    balance = 0;
                // Unread messages are counted for the caller's own id even when balance uses the
                // parent, and soft-deleted messages (DeleteTime set) are ignored.
                var count = db.MsgInfo.Count(s => s.DeleteTime == null && s.ToId == EmployeeInfoId && s.IsRead == false);
                // The unread count is sent under the key cont.
                hr.data = new { balance = balance, cont = count };
                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// Builds the profile card: contact details, store names, role name and the formatted
        /// shared balance.
        /// </summary>
        public HandlerResult<EmployeeInfo> Employee()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                // Loads the caller with navigation properties (MPOrganizeId, MPEmployeeRoleId)
                // that the later lines read.
                var user = WelveNix.DBModel.Employee.EmployeeInfo.SearchOne(new EmployeeInfoSC { EmployeeInfoIdArr = new long?[] { EmployeeInfoId } }, db);
                decimal? balance = 0;
                if (user.ParentId != null)
                {
                    // EmployeeInfoId is reused as the balance owner from here on, so any later use
                    // of it means the parent for a sub-account.
                    EmployeeInfoId = user.ParentId;
                }
                balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == EmployeeInfoId).OrderByDescending(s => s.RelId).Select(s => s.Point).FirstOrDefault();
                if (balance == null)
                    balance = 0;
                string parentName = "";
                string childrenName = "";
                // At NavLevel 1 the caller's own organize name goes to SubOrganizeName and
                // OrganizeName stays empty. At deeper levels the caller's organize name goes to
                // OrganizeName and the non-deleted parent organize's name goes to SubOrganizeName.
                if (user.MPOrganizeId.NavLevel == 1)
                {
                    childrenName = user.MPOrganizeId.OrganizeName;
                }
                else {
                    parentName = user.MPOrganizeId.OrganizeName;
                    childrenName = db.OrganizeInfo.Where(s => s.OrganizeId == user.MPOrganizeId.ParentId && s.DeleteTime == null).Select(s => s.OrganizeName).FirstOrDefault();
                }
                hr.data = new
                {
                    Mobile = user.Mobile,//手机号
                    RealName = user.RealName,//真名
                    OrganizeName = parentName,//父门店
                    SubOrganizeName = childrenName,//子门店
                    EmployeeRoleName = user.MPEmployeeRoleId.RoleName,//角色名称
                    BalancePoint = balance.Value.ToString("f2")//余额
                };
                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// Totals cost and recharge points for the current calendar month, using the parent's
        /// records for a sub-account.
        /// </summary>
        public HandlerResult<EmployeeInfo> TotalBill()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                try
                {
                    var parent = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).Select(s => s.ParentId).FirstOrDefault();
                    // Formatting with a literal day of 01 and reparsing gives local midnight on
                    // the first of the month; a call on the 17th yields the 1st of this month and,
                    // below, the 1st of the next. AddMonths(1) carries December into January of
                    // the next year.
                    var startTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-01 00:00:00"));
                    var endTime = Convert.ToDateTime(DateTime.Now.AddMonths(1).ToString("yyyy-MM-01 00:00:00"));
                    hr.state = 1;
                    long? UserId = EmployeeInfoId;
                    if (parent != null)
                    {
                        UserId = parent;
                    }
                    // The window is half-open (start inclusive, end exclusive), so a record at
                    // exactly midnight on the 1st of next month is left out. Sum over an empty set
                    // of nullable points yields null, handled below.
                    decimal? cost = db.CostRecord.Where(s => s.EmployeeInfoId == UserId && s.AddTime >= startTime && s.AddTime < endTime).Sum(s => s.Point);
                    decimal? recharge = db.RechargeRecord.Where(s => s.EmployeeInfoId == UserId && s.AddTime >= startTime && s.AddTime < endTime).Sum(s => s.Point);
                    if (cost == null)
                        cost = 0;
                    if (recharge == null)
                        recharge = 0;
                    hr.data = new
                    {
                        cost = cost.Value.ToString("f2"),
                        recharge = recharge.Value.ToString("f2")
                    };
                }
                catch (Exception e)
                {
                    hr.state = -1;
                    hr.msg = e.Message;
                    BraraVik.Log4Helper.Error("" + e);
                }
                return hr;
            }
        }
        /// <summary>
        /// Returns one page of ten cost records of the given CostType for the ledger owner (parent
        /// if any), with the total page count in total.
        /// </summary>
        public HandlerResult<EmployeeInfo> CostInfo(long CostType, int PageIndex)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                try
                {
                    var parent = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).Select(s => s.ParentId).FirstOrDefault();
                    long? UserId = EmployeeInfoId;
                    if (parent != null)
                    {
                        UserId = parent;
                    }
                    // The same criteria object drives both SearchAll and CountAll, so the page
                    // contents and the page count are filtered identically.
                    var sc = new CostRecordSC();
                    sc.EmployeeInfoIdArr = new long?[] { UserId };
                    sc.CostTypeIdArr = new long?[] { CostType };
                    sc.PageIndex = PageIndex;
                    sc.PageSize = 10;
                    // MachineName is taken from the organize linked to each cost record.
                    var list = CostRecord.SearchAll(sc, db).Select(s => new
                    {
                        AddTime = s.AddTime,
                        Point = s.Point,
                        MachineName = s.MPOrganizeId.OrganizeName
                    }).ToArray();
                    var count = CostRecord.CountAll(sc, db);
                    // Page count is the ceiling of count divided by page size: 23 records give
                    // 2.3, rounded up to 3 pages; 0 records give 0 pages.
                    hr.total = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(count) / Convert.ToDecimal(sc.PageSize)));//总页数
                    hr.data = list;
                    hr.state = 1;
                }
                catch (Exception e)
                {
                    BraraVik.Log4Helper.Error("" + e);
                    hr.state = -1;
                    hr.msg = e.Message;
                }
                return hr;
            }
        }
        /// <summary>
        /// Paged recharge history for the ledger owner, ten per page, built like CostInfo but with
        /// no cost-type filter and no try/catch around the queries.
        /// </summary>
        public HandlerResult<EmployeeInfo> RechargeInfo(int PageIndex)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                var parent = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).Select(s => s.ParentId).FirstOrDefault();
                long? UserId = EmployeeInfoId;
                if (parent != null)
                {
                    UserId = parent;
                }
                var sc = new RechargeRecordSC();
                sc.EmployeeInfoIdArr = new long?[] { UserId };
                sc.PageIndex = PageIndex;
                sc.PageSize = 10;
                var list = RechargeRecord.SearchAll(sc, db).Select(s => new
                {
                    AddTime = s.AddTime,
                    Point = s.Point,
                    MachineName = db.OrganizeInfo.Where(t => t.OrganizeId == s.MPEmployeeInfoId.OrganizeId).Select(t => t.OrganizeName).FirstOrDefault()
                }).ToArray();
                var count = RechargeRecord.CountAll(sc, db);
                hr.total = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(count) / Convert.ToDecimal(sc.PageSize)));//总页数
                hr.data = list;
                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// Lists the caller's non-deleted addresses, ordering by IsDefault descending so the
        /// default address comes first, then by RelId descending so newer entries come first.
        /// </summary>
        public HandlerResult<EmployeeInfo> AddressList()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                hr.state = 1;
                // Projects only the fields the client needs; the query runs inside ToArray before
                // the context is disposed.
                hr.data = db.EmployeeAddress.Where(s => s.DeleteTime == null && s.EmployeeInfoId == EmployeeInfoId).OrderByDescending(s => s.IsDefault).ThenByDescending(s => s.RelId).Select(s => new { RelId = s.RelId, UserName = s.UserName, UserMobile = s.UserMobile, UserAddress = s.UserAddress, IsDefault = s.IsDefault }).ToArray();
                return hr;
            }
        }
        /// <summary>
        /// Fetches one address by RelId, matched on both the caller and the id so another user's
        /// address cannot be read; no match gives null data with state 1.
        /// </summary>
        public HandlerResult<EmployeeInfo> AddressInfo(int RelId)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                hr.state = 1;
                hr.data = db.EmployeeAddress.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.RelId == RelId).FirstOrDefault();
                return hr;
            }
        }
        //删除 
        public HandlerResult<EmployeeInfo> DelAddress(long RelId)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                // Restricting to the caller's own, not-yet-deleted rows makes a repeat delete or a
                // foreign RelId return the not-found branch.
                var address = db.EmployeeAddress.Where(s => s.DeleteTime == null && s.EmployeeInfoId == EmployeeInfoId && s.RelId == RelId).FirstOrDefault();
                if (address == null)
                {
                    hr.state = -1;
                    // On this failure path the message is placed in data, not msg.
                    hr.data = "地址不存在";
                    return hr;
                }
                address.DeleteTime = DateTime.Now;
                address.UpdateAndFlush(db);
                hr.state = 1;
                return hr;
            }
        }
        //子账户 
        public HandlerResult<EmployeeInfo> SubAccountList()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                hr.data = db.EmployeeInfo.Where(s => s.ParentId == EmployeeInfoId && s.DeleteTime == null).Select(s => new
                {
                    EmployeeInfoId = s.EmployeeInfoId,
                    RealName = s.RealName,
                    Mobile = s.Mobile,
                    SubAccountTypeId = s.SubAccountTypeId,
                    relAccount = db.SubAccountType.Where(w => w.SubAccountTypeId == s.SubAccountTypeId).FirstOrDefault()
                }).ToArray();
                hr.state = 1;
                return hr;
            }
        }

        /// <summary>
        /// Creates a sub-account under the caller after checking the inputs, the caller's rights
        /// and that the mobile is unused.
        /// </summary>
        public HandlerResult<EmployeeInfo> AddSubAccount(string RealName, string mobile, int SubAccountTypeId)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            if (string.IsNullOrEmpty(RealName))
            {
                hr.state = -1;
                hr.msg = "请填写亲友姓名";
                return hr;
            }
            if (string.IsNullOrEmpty(mobile))
            {
                hr.state = -1;
                hr.msg = "请填写亲友手机号";
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                // Only a top-level account (ParentId null) with ConsumerRoleId 1 may manage
                // sub-accounts; a sub-account cannot create its own children. The result of
                // FirstOrDefault is used without a null check.
                var parent = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == EmployeeInfoId);
                if (parent.ParentId != null)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                if (parent.ConsumerRoleId != 1)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                // Uniqueness here is checked on Mobile among non-deleted accounts, while the new
                // row also uses the mobile as LoginName.
                if (db.EmployeeInfo.Count(s => s.DeleteTime == null && s.Mobile == mobile) > 0)
                {
                    hr.state = -1;
                    hr.msg = "手机号已存在，请重新输入";
                    return hr;
                }
                try
                {
                    var info = new WelveNix.DBModel.Employee.EmployeeInfo();
                    info.AddTime = DateTime.Now;
                    info.LoginName = mobile;
                    // The stored password is the SHA1 string of a fixed value produced by the
                    // library helper, so every new sub-account starts with the same password.
                    info.LoginPassword = BraraVik.Security.Cryptography.GetSHA1String("111111");
                    info.Mobile = mobile;
                    info.RealName = RealName;
                    // Organize, roles, state and sex are copied from the parent so the child is
                    // placed in the same store and role as its owner.
                    info.OrganizeId = parent.OrganizeId;
                    info.ConsumerRoleId = parent.ConsumerRoleId;
                    info.EmployeeRoleId = parent.EmployeeRoleId;
                    info.EmployeeStateId = parent.EmployeeStateId;
                    info.SexId = parent.SexId;
                    info.SubAccountTypeId = SubAccountTypeId;
                    // Setting ParentId is what makes the new row a sub-account; the balance and
                    // billing actions follow it back to this owner.
                    info.ParentId = parent.EmployeeInfoId;//父账户设置
                    info.UpdateTime = DateTime.Now;
                    info.CreateAndFlush(db);
                    hr.state = 1;
                }
                catch (Exception e)
                {
                    Log4Helper.Error("" + e);
                    hr.state = -1;
                    // The exception message is returned in data on this path.
                    hr.data = e.Message;
                }
                return hr;
            }
        }
        /// <summary>
        /// Returns a sub-account only if it is non-deleted and belongs to the caller; otherwise
        /// data is null while state is still 1.
        /// </summary>
        public HandlerResult<EmployeeInfo> GetSubAccount(int Id)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                hr.data = db.EmployeeInfo.Where(s => s.EmployeeInfoId == Id && s.DeleteTime == null && s.ParentId == EmployeeInfoId).Select(s => new
                {
                    EmployeeInfoId = s.EmployeeInfoId,
                    RealName = s.RealName,
                    Mobile = s.Mobile,
                    SubAccountTypeId = s.SubAccountTypeId
                }).FirstOrDefault();
                hr.state = 1;
                return hr;
            }
        }
        /// <summary>
        /// Renames a sub-account and changes its mobile, login name and type, under the same owner
        /// checks as AddSubAccount.
        /// </summary>
        public HandlerResult<EmployeeInfo> UpdateSubAccount(int Id, string RealName, string mobile, int SubAccountTypeId)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            if (string.IsNullOrEmpty(RealName))
            {
                hr.state = -1;
                hr.msg = "请填写亲友姓名";
                return hr;
            }
            if (string.IsNullOrEmpty(mobile))
            {
                hr.state = -1;
                hr.msg = "请填写亲友手机号";
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                var parent = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == EmployeeInfoId);
                if (parent.ParentId != null)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                if (parent.ConsumerRoleId != 1 )
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                // The duplicate check here compares LoginName among non-deleted rows and excludes
                // the account being edited, so keeping the same mobile passes.
                if (db.EmployeeInfo.Count(s => s.DeleteTime == null && s.LoginName == mobile && s.EmployeeInfoId != Id) > 0)
                {
                    hr.state = -1;
                    hr.msg = "手机号已存在，请重新输入";
                    return hr;
                }
                // The ParentId filter keeps an owner from editing accounts that are not their own
                // children; a foreign or deleted Id lands in the not-found branch.
                var info = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == Id && s.DeleteTime == null && s.ParentId == EmployeeInfoId);
                if (info != null)
                {
                    info.RealName = RealName;
                    info.Mobile = mobile;
                    info.LoginName = mobile;
                    info.SubAccountTypeId = SubAccountTypeId;
                    info.UpdateTime = DateTime.Now;
                    info.UpdateAndFlush(db);
                    hr.state = 1;
                }
                else
                {
                    hr.state = -1;
                    hr.msg = "账号不存在";
                }
                return hr;
            }
        }
        /// <summary>
        /// Soft-deletes one of the caller's sub-accounts by stamping DeleteTime, after the same
        /// owner and role checks.
        /// </summary>
        public HandlerResult<EmployeeInfo> DelSubAccount(int Id)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                var parent = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == EmployeeInfoId);
                if (parent.ParentId != null)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                if (parent.ConsumerRoleId != 1)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }
                var info = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == Id && s.DeleteTime == null && s.ParentId == parent.EmployeeInfoId);
                if (info != null)
                {
                    info.DeleteTime = DateTime.Now;
                    info.UpdateAndFlush(db);
                    hr.state = 1;
                }
                else
                {
                    hr.state = -1;
                    hr.msg = "账号不存在";
                }
                return hr;
            }
        }

        /// <summary>
        /// Reports the shared balance and, for stores with AutoRecharge on, the carried-over
        /// recharge balance and the next upgrade amount and date.
        /// </summary>
        public HandlerResult<EmployeeInfo> MyPoint()
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                var parent = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).Select(s => s.ParentId).FirstOrDefault();
                long? UserId = EmployeeInfoId;
                if (parent != null)
                {
                    UserId = parent;
                }
                var balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == UserId).OrderByDescending(s => s.RelId).Select(s => s.Point).FirstOrDefault();
                if (balance == null)
                    balance = 0;
                // Joins the ledger owner to their organize to read its AutoRecharge flag; no match
                // gives null, which fails the true comparison below.
                var isRecharge = (from o in db.OrganizeInfo
                                  join e in db.EmployeeInfo on o.OrganizeId equals e.OrganizeId
                                  where e.EmployeeInfoId == UserId
                                  select o.AutoRecharge).FirstOrDefault();
                decimal? monthRecharge = 0;
                decimal? upgradePoint = 0;
                string upgradeDate = "";
                if (isRecharge == true)
                {
                    var lastMonth = DateTime.Now.AddMonths(-1);
                    // lastMonthDate is midnight on the first of the previous month; a call on the
                    // 17th gives the 1st of last month.
                    var lastMonthDate = Convert.ToDateTime(lastMonth.ToString("yyyy-MM-01 00:00:00"));
                    // Sums the remaining PointBalance of positive-balance recharges added before
                    // that date; an empty set yields null, reset to 0.
                    monthRecharge = db.RechargeRecord.Where(s => s.EmployeeInfoId == UserId && s.PointBalance > 0 && s.AddTime < lastMonthDate).OrderBy(s => s.AddTime).Sum(s => s.PointBalance);
                    if (monthRecharge == null)
                        monthRecharge = 0;
                    //计算升级 
                    var rechargeInfo = db.RechargeRecord.Where(s => s.EmployeeInfoId == UserId && s.PointBalance > 0 && s.AddTime >= lastMonthDate).OrderBy(s => s.AddTime).FirstOrDefault();
                    if (rechargeInfo != null)
                    {
                        upgradePoint = rechargeInfo.PointBalance.Value;
                        // The upgrade date is the first of the month two months after that
                        // recharge, so a recharge on the 10th of a month reports the 1st of the
                        // month two later.
                        upgradeDate = rechargeInfo.AddTime.Value.AddMonths(2).ToString("yyyy-MM-01");
                    }
                }
                hr.state = 1;
                // All amounts go out as two-decimal strings; upgradeDate stays empty when
                // auto-recharge is off or no qualifying recharge exists.
                hr.data = new { Balance = balance.Value.ToString("f2"), monthRecharge = monthRecharge.Value.ToString("f2"), upgradePoint = upgradePoint.Value.ToString("f2"), upgradeDate = upgradeDate };
                return hr;
            }
        }
        //登录 
        public HandlerResult<EmployeeInfo> Login(string code)
        {
            try
            {
                var auth = GetAuth();
                using (var db = new WelveNix.DBModel.WelveNixDB())
                {
                    if (auth == null)
                    {
                        // The code is required only when GetAuth returns no id; an already
                        // authenticated caller skips the external exchange.
                        if (string.IsNullOrEmpty(code))
                        {
                            hr.state = -1;
                            hr.msg = "code不能为空";
                            return hr;
                        }
                        string url = ConfigurationManager.AppSettings["jscode2session"];
                        string appid = ConfigurationManager.AppSettings["appid"];
                        string secret = ConfigurationManager.AppSettings["secret"];
                        // Builds the code-to-session request from the configured base URL, app id
                        // and secret; the base URL setting is expected to end where query
                        // parameters can be appended.
                        string requestUrl = url + "appid=" + appid + "&secret=" + secret + "&js_code=" + code + "&grant_type=authorization_code";
                        string resdata = WXCommon.requestUrl(requestUrl, "post");
                        // Any response text containing errcode is treated as an error and its
                        // errmsg is returned with state -2.
                        if (resdata.Contains("errcode"))
                        {
                            var error = JsonConvert.DeserializeObject<ErrorModel>(resdata);
                            hr.state = -2;
                            hr.msg = error.errmsg;
                            return hr;
                        }
                        else
                        {
                            WXModel wxModel = JsonConvert.DeserializeObject<WXModel>(resdata);
                            string openId = wxModel.openid;
                            // Looks up a non-deleted OAuthUser of type 1 for this openid; when
                            // none exists the client gets state -2 and must bind the phone through
                            // SendMsg and Register.
                            var user = db.OAuthUser.Where(s => s.OAuthTypeId == 1 && s.DeleteTime == null && s.Openid == openId).FirstOrDefault();
                            if (user == null)
                            {
                                hr.state = -2;
                                hr.msg = "请绑定手机号";
                                return hr;
                            }
                            hr.state = 1;
                            var data = new BLL.WXUserInfo();
                            var emode = new EmployeeInfoSC();
                            emode.EmployeeInfoIdArr = new long?[] { user.EmployeeInfoId };
                            // Reloads the bound employee with navigation properties so the
                            // organize's AutoRecharge flag and the role ids can be read.
                            var info = WelveNix.DBModel.Employee.EmployeeInfo.SearchOne(emode, db);
                            data.EmployeeInfoId = user.EmployeeInfoId.Value;
                            data.LoginName = info.LoginName;
                            // The sign is computed after EmployeeInfoId and LoginName are
                            // assigned.
                            data.sign = data.GetSign();
                            data.AutoRecharge = info.MPOrganizeId.AutoRecharge.Value;
                            data.RoleId = info.EmployeeRoleId.Value;
                            data.ConsumerRoleId = info.ConsumerRoleId.Value;
                            if (info.ParentId != null)
                            {
                                // AccountType is 1 for a sub-account (ParentId set) and 0 for a
                                // top-level account.
                                data.AccountType = 1;
                            }
                            else
                            {
                                data.AccountType = 0;
                            }
                            hr.data = data;
                        }
                        hr.state = 1;
                        hr.msg = "登录成功";
                    }
                    else
                    {
                        // Authenticated path: rebuilds the same WXUserInfo payload from the
                        // current id without contacting the external service.
                        hr.state = 1;
                        var emode = new EmployeeInfoSC();
                        emode.EmployeeInfoIdArr = new long?[] { auth };
                        var info = WelveNix.DBModel.Employee.EmployeeInfo.SearchOne(emode, db);
                        var data = new BLL.WXUserInfo();
                        data.EmployeeInfoId = auth.Value;
                        data.LoginName = info.LoginName;
                        data.sign = data.GetSign();
                        data.AutoRecharge = info.MPOrganizeId.AutoRecharge.Value;
                        data.RoleId = info.EmployeeRoleId.Value;
                        data.ConsumerRoleId = info.ConsumerRoleId.Value;
                        if (info.ParentId != null)
                        {
                            data.AccountType = 1;
                        }
                        else
                        {
                            data.AccountType = 0;
                        }
                        hr.data = data;
                        hr.state = 1;
                        hr.msg = "登录成功";
                    }
                }
            }
            catch (Exception e)
            {
                // Failures anywhere in the login, including nulls from the lookups or a failed
                // HTTP request, are logged and returned as state -1 with the exception message.
                BraraVik.Log4Helper.Error("" + e);
                hr.state = -1;
                hr.msg = e.Message;
            }
            return hr;
        }
        //短信验证码 
        public HandlerResult<EmployeeInfo> SendMsg(string mobile)
        {
            string chars;
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                // Four random bytes form a uint that is reduced modulo 1,000,000 and zero-padded:
                // 4294967295 gives "967295" and 42 gives "000042".
                chars = (BitConverter.ToUInt32(bytes, 0) % 1000000).ToString("D6");
            }
            try
            {
                using (var db = new WelveNix.DBModel.WelveNixDB())
                {
                    // Only numbers already present as a LoginName may receive a code; unknown
                    // numbers get state -1 before any SMS is sent.
                    if (db.EmployeeInfo.Count(s => s.LoginName == mobile) == 0)
                    {
                        hr.state = -1;
                        hr.msg = "请绑定系统指定的手机号!";
                        return hr;
                    }
                    DateTime timeEnd = DateTime.Now.AddSeconds(-60);
                    // Any SMSLog row for this mobile added in the last 60 seconds blocks a new
                    // send.
                    var sms = db.SMSLog.FirstOrDefault(t => t.Mobile == mobile && t.AddTime > timeEnd);
                    if (sms != null) {
                        hr.state = -1;
                        hr.msg = "60秒内不能重复发送";
                        return hr;
                    }
                    // 短信接口调用
                    WelveNix.BLL.SMSBLL.SendSMSCode(mobile, chars, string.Format("{0}(注册验证码),30分钟内有效。如非本人操作，请删除。", chars));
                    hr.state = 1;
                    hr.msg = "验证码发送成功";
                }
            }
            catch (Exception e)
            {
                hr.state = -1;
                hr.msg = e.Message;
                BraraVik.Log4Helper.Error("" + e);
            }
            return hr;
        }

        //账户注册绑定 
        public HandlerResult<EmployeeInfo> Register(string mobile, string vcode, string code)
        {
            if (string.IsNullOrEmpty(mobile))
            {
                hr.state = -1;
                hr.msg = "手机号不能为空";
                return hr;
            }
            if (string.IsNullOrEmpty(vcode))
            {
                hr.state = -1;
                hr.msg = "验证码不能为空";
                return hr;
            }
            if (string.IsNullOrEmpty(code))
            {
                hr.state = -1;
                hr.msg = "code不能为空";
                return hr;
            }
            using (var db = new WelveNix.DBModel.WelveNixDB())
            {
                try
                {
                    if (db.EmployeeInfo.Count(s => s.LoginName == mobile) == 0)
                    {
                        hr.state = -1;
                        hr.msg = "请绑定系统指定的手机号!";
                        return hr;
                    }
                    //只认最近一次发送的验证码，输错一次即作废，需重新获取
                    var sms = db.SMSLog.OrderByDescending(s => s.SMSLogId).FirstOrDefault(t => t.Mobile == mobile && t.IsSuccess == true && t.SMSTypeId == 2);
                    if (sms == null || sms.Code != vcode)
                    {
                        // A wrong code clears the stored code, so a single mistake voids it and a
                        // new code must be requested.
                        if (sms != null)
                        {
                            sms.Code = null;
                            sms.UpdateAndFlush(db);
                        }
                        hr.state = -1;
                        hr.msg = "验证码错误";
                        return hr;
                    }
                    DateTime timeEnd = DateTime.Now.AddMinutes(-30);
                    // Codes older than 30 minutes are rejected; a code sent 31 minutes ago fails
                    // here even though it matched.
                    if (timeEnd > sms.AddTime)
                    {
                        hr.state = -1;
                        hr.msg = "验证码过期";
                        return hr;
                    }
                    string url = ConfigurationManager.AppSettings["jscode2session"];
                    string appid = ConfigurationManager.AppSettings["appid"];
                    string secret = ConfigurationManager.AppSettings["secret"];
                    string requestUrl = url + "appid=" + appid + "&secret=" + secret + "&js_code=" + code + "&grant_type=authorization_code";

                    //调用接口获取openid
                    string resdata = WXCommon.requestUrl(requestUrl, "post");
                    // If the code exchange fails the SMS code has not yet been cleared, so the
                    // same verification code can be retried with a new login code.
                    if (resdata.Contains("errcode"))
                    {//返回异常                    
                        var error = JsonConvert.DeserializeObject<ErrorModel>(resdata);
                        hr.state = -1;
                        hr.msg = error.errmsg;
                        return hr;
                    }
                    WXModel wxModel = JsonConvert.DeserializeObject<WXModel>(resdata);
                    string openId = wxModel.openid;
                    //验证码只能使用一次
                    sms.Code = null;
                    sms.UpdateAndFlush(db);
                    var user = WelveNix.DBModel.Employee.EmployeeInfo.SearchOne(new EmployeeInfoSC { LoginName = mobile }, db);
                    // A link row is created only when no OAuthUser of type 1 already ties this
                    // employee to this openid, so repeat registrations do not duplicate it.
                    if (db.OAuthUser.Count(s => s.EmployeeInfoId == user.EmployeeInfoId && s.Openid == wxModel.openid && s.OAuthTypeId == 1) == 0)
                    {
                        var oauth = new OAuthUser();
                        oauth.AddTime = DateTime.Now;
                        oauth.Access_Token = wxModel.access_token;
                        oauth.EmployeeInfoId = user.EmployeeInfoId;
                        // Expiry is stored as now plus the returned expires_in seconds.
                        oauth.Expires_In = DateTime.Now.AddSeconds(Convert.ToDouble(wxModel.expires_in));
                        oauth.OAuthTypeId = 1;
                        oauth.Openid = wxModel.openid;
                        oauth.UpdateTime = DateTime.Now;
                        oauth.CreateAndFlush(db);
                    }
                    hr.state = 1;
                    var data = new BLL.WXUserInfo();
                    data.EmployeeInfoId = user.EmployeeInfoId.Value;
                    // The payload mirrors Login's, with LoginName taken from the submitted mobile
                    // that matched the account.
                    data.LoginName = mobile;
                    data.sign = data.GetSign();
                    data.RoleId = user.EmployeeRoleId.Value;
                    data.AutoRecharge = user.MPOrganizeId.AutoRecharge.Value;
                    data.ConsumerRoleId = user.ConsumerRoleId.Value;
                    if (user.ParentId != null)
                    {
                        data.AccountType = 1;
                    }
                    else
                    {
                        data.AccountType = 0;
                    }
                    hr.data = data;
                    return hr;
                }
                catch (Exception e)
                {
                    // Errors are logged and returned as state -1 with the exception message.
                    BraraVik.Log4Helper.Error("" + e);
                    hr.state = -1;
                    hr.msg = e.Message;
                    return hr;
                }
            }
        }
    }
}

/*
 * Handles recharge applications: an employee submits an amount, and employees with role id 5 whose
 * organization is the applicant's or one of its ancestors can view and audit it. Each action first
 * resolves the caller with GetAuth and returns state -1 when that gives null. Reads add the
 * applicant's real name and the amount divided by the organization's exchange rate to each record.
 * The organization subtree is collected into the shared Oid list by recursive GetOrganizeId calls,
 * which List and IsManagerOf reset first. Creating and auditing also store MsgInfo notifications
 * linking to the detail page.
 */
using BraraVik;
using BraraVik.Web;
using WelveNix.BLL;
using WelveNix.DBModel;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Msg;
using WelveNix.DBModel.Record;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
/// <summary>
///充值申请
/// </summary>
namespace WelveNix.WebAPI.Controllers.Record
{
    public class RechargeApplyController : BaseWebAPI<RechargeApply, RechargeApplySC, WelveNixDB>
    {

        /// <summary>
        /// Instance state shared by List, IsManagerOf and GetOrganizeId; after a reset and fill it
        /// holds the caller's organization followed by all of its descendants.
        /// </summary>
        public List<long?> Oid = new List<long?>();
        /// <summary>
        ///get one
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeApply> Get(long id)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (WelveNixDB dbContext = new WelveNixDB())
            {
                var m= dbContext.RechargeApply.Where(s => s.RelId == id).FirstOrDefault();
                // A missing record and a caller with no rights get the same message. Access is
                // allowed to the applicant or to a role 5 employee whose organization subtree
                // contains the applicant; IsManagerOf rebuilds Oid as a side effect.
                if (m == null || (m.ApplyId != EmployeeInfoId && !IsManagerOf(EmployeeInfoId, m.ApplyId, dbContext)))
                {
                    hr.state = -1;
                    hr.msg = "网络错误";
                    return hr;
                }
                var em=EmployeeInfo.SearchOne(new EmployeeInfoSC() { EmployeeInfoIdArr = new long?[] { m.ApplyId } }, dbContext);
                // Points are the amount divided by the applicant organization's ExchangeRate,
                // formatted to two decimals; for example, amount 100 at rate 4 gives "25.00".
                string point = Convert.ToDouble(m.Amount / em.MPOrganizeId.ExchangeRate).ToString("f2");
                // Returns an anonymous projection rather than the entity, so the computed point
                // and the applicant's RealName travel with the record.
                hr.data = new
                {
                    m.RelId,
                    m.AddTime,
                    m.Amount,
                    m.ApplyId,
                    m.AuditorId,
                    m.AuditStateId,
                    m.AuditTime,
                    point,
                    em.RealName
                };
                hr.state = 1;
            }
            return hr;
        }

        /// <summary>
        ///search list
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        [Route("api/RechargeApply/List")]
        public override HandlerResult<RechargeApply> List(RechargeApplySC sc)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            using (WelveNixDB dbContext = new WelveNixDB())
            {
                try
                {
                    var o = dbContext.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.DeleteTime == null).FirstOrDefault();
                    // Any caller whose role is not 5 sees only their own applications. The
                    // client's ApplyIdArr is overwritten in both branches, so it cannot widen the
                    // search.
                    if (o.EmployeeRoleId != 5)
                    {
                        sc.ApplyIdArr = new long?[] { EmployeeInfoId };
                    }
                    else
                    {
                        // Oid is reset before the recursive fill so that ids from an earlier call
                        // on this instance do not leak into this filter.
                        Oid = new List<long?>() { o.OrganizeId };
                        GetOrganizeId(o.OrganizeId, dbContext);
                        // Role 5 callers see applications from every non-deleted employee in their
                        // organization and its descendants.
                        sc.ApplyIdArr = dbContext.EmployeeInfo.Where(s => Oid.Contains(s.OrganizeId) && s.DeleteTime == null).Select(s => s.EmployeeInfoId).ToArray();
                    }
                    hr = base.List(sc);
                    var re = hr.rows;
                    // Each returned row triggers one more employee lookup to fill point and
                    // RealName the same way Get does.
                    foreach (var m in re)
                    {
                        var em = EmployeeInfo.SearchOne(new EmployeeInfoSC() { EmployeeInfoIdArr = new long?[] { m.ApplyId } }, dbContext);
                        m.point = Convert.ToDouble(m.Amount / em.MPOrganizeId.ExchangeRate).ToString("f2");
                        m.RealName = em.RealName;
                    }
                }
                catch (Exception ex)
                {
                    hr.state = -1;
                    hr.msg = ex.Message;
                    Log4Helper.Error(ex + "");
                }
                return hr;
            }
        }

        /// <summary>
        /// Depth-first walk that appends each child organization to Oid and then recurses into it,
        /// with one query per visited node. For example, if org 1 has children 2 and 3 and org 2
        /// has child 4, starting from [1] gives [1, 2, 4, 3].
        /// </summary>
        private void GetOrganizeId(long? OrganizeId, WelveNixDB db)
        {
            List<long?> o = db.OrganizeInfo.Where(s => s.ParentId == OrganizeId).Select(s => s.OrganizeId).ToList();
            foreach (var m in o)
            {
                Oid.Add(m);
                GetOrganizeId(m, db);
            }
        }

        /// <summary>
        /// 是否为申请人所在组织或其上级组织的审核人员(角色5)
        /// </summary>
        private bool IsManagerOf(long? EmployeeInfoId, long? ApplyId, WelveNixDB db)
        {
            var o = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.DeleteTime == null).FirstOrDefault();
            if (o.EmployeeRoleId != 5)
            {
                return false;
            }
            Oid = new List<long?>() { o.OrganizeId };
            GetOrganizeId(o.OrganizeId, db);
            // True only when the applicant is in the caller's organization or a descendant of it,
            // per the Oid list just built.
            return db.EmployeeInfo.Count(s => s.EmployeeInfoId == ApplyId && Oid.Contains(s.OrganizeId)) > 0;
        }
        /// <summary>
        ///create 
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeApply> Post(RechargeApply model)
        {
            long? EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            // A null amount and a non-positive amount both get the same prompt to enter an amount.
            if (model.Amount == null)
            {
                hr.msg = "请输入充值金额!";
                hr.state = -1;
                return hr;
            }
            if (model.Amount <= 0)
            {
                hr.msg = "请输入充值金额!";
                hr.state = -1;
                return hr;
            }
            using (WelveNixDB dbContext = new WelveNixDB())
            {
                try
                {
                    var user = EmployeeInfo.SearchOne(new EmployeeInfoSC() { EmployeeInfoIdArr = new long?[] { EmployeeInfoId } }, dbContext);

                    // Organizations flagged for automatic recharge refuse manual applications.
                    if (user.MPOrganizeId.AutoRecharge.Value)
                    {
                        hr.state = -1;
                        hr.msg = "不允许充值";
                        return hr;
                    }
                    // The applicant, creation time and initial audit state are set on the server,
                    // replacing anything the client sent.
                    model.ApplyId = EmployeeInfoId;
                    model.AddTime = DateTime.Now;
                    model.AuditStateId = 0;
                    hr = base.Post(model);
                    // No notifications are sent unless the base save reports state 1; the link
                    // below uses model.RelId as it stands after base.Post.
                    if (hr.state != 1)
                    {
                        return hr;
                    }
                    // Only role 5 employees in the applicant's own organization are notified, not
                    // those in ancestor organizations who can also audit.
                    var ss = dbContext.EmployeeInfo.Where(s => s.OrganizeId == user.OrganizeId && s.EmployeeRoleId == 5).ToList();
                    foreach (var s in ss)
                    {
                        MsgInfo m = new MsgInfo();
                        m.AddTime = DateTime.Now;
                        m.IsRead = false;
                        m.MsgContent = user.RealName + "申请充值" + model.Amount + "元待审核!";
                        m.MsgTypeId = 7;
                        m.ToId = s.EmployeeInfoId;
                        m.MsgLink = "/pages/person/chongzhi/ApplyList/czdetail?relid=" + model.RelId;
                        // Each message is created and flushed on its own, so an exception partway
                        // leaves the earlier messages stored and the application already saved.
                        m.CreateAndFlush(dbContext);
                    }
                }
                catch (Exception ex)
                {
                    hr.state = -1;
                    hr.msg = ex.Message; Log4Helper.Error(ex + "");
                }
                return hr;
            }
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeApply> Put(long id, RechargeApply model)
        {
            // Delegates unchanged to the base implementation.
            return base.Put(id, model);
        }

        /// <summary>
        /// delete
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override HandlerResult<RechargeApply> Delete(long id)
        {
            // Delegates unchanged to the base implementation.
            return base.Delete(id);
        }

        /// <summary>
        /// Audits application id with result stateid; only a state of 1 produces the approved
        /// notification wording.
        /// </summary>
        public HandlerResult<RechargeApply> AuditApply(long id, long stateid)
        {
            try
            {
                long? EmployeeInfoId = GetAuth();

                if (EmployeeInfoId == null)
                {
                    hr.msg = "请登录!";
                    hr.state = -1;
                    return hr;
                }
                using (WelveNixDB dbContext = new WelveNixDB())
                {
                    var emp = dbContext.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.DeleteTime == null).
                    FirstOrDefault();
                    // The role check happens before the record lookup, so non-auditors are turned
                    // away without querying the application.
                    if (emp.EmployeeRoleId != 5)
                    {
                        hr.state = -1;
                        hr.msg = "网络错误";
                        return hr;
                    }
                    var user = dbContext.RechargeApply.Where(s => s.RelId == id).FirstOrDefault();
                    if (user == null || !IsManagerOf(EmployeeInfoId, user.ApplyId, dbContext))
                    {
                        hr.state = -1;
                        hr.msg = "网络错误";
                        return hr;
                    }
                    var m = new BraraVik.HandlerResult();
                    // PassAudit reports its outcome through m; its State and Msg are copied into
                    // hr, and the applicant is notified only when State is 1.
                    RechargeBLL.PassAudit(m, dbContext, user.RelId, stateid, EmployeeInfoId); 
                    hr.state = m.State;
                    hr.msg = m.Msg;
                    if (hr.state != 1)
                    {
                        return hr;
                    }
                    MsgInfo ms = new MsgInfo();
                    ms.AddTime = DateTime.Now;
                    ms.IsRead = false;
                    // A stateid of 1 reads as approved; any other value reads as not approved.
                    ms.MsgContent = "您的充值申请" + (stateid == 1 ? "已通过" : "未通过");
                    ms.MsgTypeId = 7;
                    ms.ToId = user.ApplyId;
                    ms.MsgLink = "/pages/person/chongzhi/ApplyList/czdetail?relid=" + user.RelId;
                    ms.CreateAndFlush(dbContext);
                }
            }
            catch (Exception ex)
            {
                Log4Helper.Error(ex + "");
                hr.state = -1;
                hr.msg = ex.Message;
            }
            return hr;
        }
    }
}

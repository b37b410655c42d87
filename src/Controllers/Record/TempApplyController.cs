using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Msg;
using WelveNix.DBModel.Record;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Record
{
    public class TempApplyController : BaseWebAPI<TempApply, TempApplySC, WelveNixDB>
    {
        public override HandlerResult<TempApply> Get(long id)
        {
            return base.Get(id);
        }
        [Route("api/TempApply/List")]
        public override HandlerResult<TempApply> List(TempApplySC sc)
        {
            try
            {
                var EmployeeInfoId = GetAuth();

                if (EmployeeInfoId == null)
                {
                    hr.msg = "请登录!";
                    hr.state = -1;
                    return hr;
                }

                using (WelveNixDB db = new WelveNixDB())
                {
                    var user = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.DeleteTime == null).FirstOrDefault();
                    // Role 4 widens the filter to every undeleted employee of the caller's
                    // organization; any other role sees only applications it made.
                    if (user.EmployeeRoleId == 4)
                    {
                        sc.ApplyIdArr = db.EmployeeInfo.Where(s => s.OrganizeId == user.OrganizeId && s.DeleteTime == null).Select(s => s.EmployeeInfoId).ToArray();
                    }
                    else
                    {
                        sc.ApplyIdArr = new long?[] { EmployeeInfoId };
                    }
                }

                return base.List(sc);
            }
            catch (Exception ex)
            {
                Log4Helper.Error(ex + "");
                hr.state = -1;
                hr.msg = ex.Message;
                return hr;
            }
        }
        public override HandlerResult<TempApply> Post(TempApply model)
        {
            var EmployeeInfoId = GetAuth();

            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            if (string.IsNullOrEmpty(model.ApplyReason))
            {
                hr.state = -1;
                hr.msg = "请填写申请事由";
                return hr;
            }

            // A null or zero person count is rejected; any other value passes.
            if (model.ApplyPerson == null || model.ApplyPerson == 0)
            {
                hr.state = -1;
                hr.msg = "请选择人数";
                return hr;
            }

            if (model.ApplyBeginTime == null)
            {
                hr.state = -1;
                hr.msg = "请选择开始日期";
                return hr;
            }

            if (model.ApplyEndTime == null)
            {
                hr.state = -1;
                hr.msg = "请选择结束日期";
                return hr;
            }

            // The applicant comes from the login, not the request body, and the application always
            // starts at audit state 0.
            model.ApplyId = EmployeeInfoId;
            model.AuditStateId = 0;
            hr=base.Post(model);
            // Notifications are sent only after base.Post reports state 1; a failed save returns
            // its result unchanged.
            if (hr.state != 1)
            {
                return hr;
            }

            using (WelveNix.DBModel.WelveNixDB db = new WelveNixDB())
            {
                var user = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId).FirstOrDefault();
                // Recipients are found by the applicant's organization and role 4, so a role-4
                // applicant is also messaged. Each message is flushed on its own, and the link
                // carries the new application id.
                foreach (var item in db.EmployeeInfo.Where(s => s.OrganizeId == user.OrganizeId && s.EmployeeRoleId == 4).ToList())
                {
                    new MsgInfo
                    {
                        AddTime = DateTime.Now,
                        IsRead = false,
                        MsgContent = user.RealName + "申请加餐待审核",
                        MsgLink = "/pages/shenqing/info/shenqing?id=" + model.TempApplyId,
                        MsgTypeId = 2,
                        ToId = item.EmployeeInfoId,
                    }.CreateAndFlush(db);
                }
            }   

            // The result of base.Post is what gets returned, so the message loop does not change
            // the reported outcome.
            return hr;
        }
        public override HandlerResult<TempApply> Put(long id, TempApply model)
        {
            return base.Put(id, model);
        }
        public override HandlerResult<TempApply> Delete(long id)
        {
            return base.Delete(id);
        }


        /// <summary>
        /// 审核操作
        /// </summary>
        /// <returns></returns>
        public HandlerResult<TempApply> AuditApply(long id, long stateid)
        {
            var EmployeeInfoId = GetAuth();
            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }
            using (WelveNix.DBModel.WelveNixDB db = new WelveNixDB())
            {
                var user = db.EmployeeInfo.Where(s => s.EmployeeInfoId == EmployeeInfoId && s.DeleteTime == null).FirstOrDefault();
                // Only role-4 employees may audit.
                if (user.EmployeeRoleId != 4)
                {
                    hr.state = -1;
                    hr.msg = "没有操作权限";
                    return hr;
                }

                TempApply model = db.TempApply.Where(s => s.TempApplyId == id).FirstOrDefault();
                // A missing application and an applicant from another organization give the same
                // generic error, so the caller cannot tell which check failed.
                if (model == null || db.EmployeeInfo.Count(s => s.EmployeeInfoId == model.ApplyId && s.OrganizeId == user.OrganizeId) == 0)
                {
                    hr.state = -1;
                    hr.msg = "网络错误";
                    return hr;
                }

                // Only state 1 is treated as final; an application in any other state, including a
                // rejected one, can be audited again.
                if (model.AuditStateId == 1)
                {
                    hr.state = -1;
                    hr.msg = "已审核";
                    return hr;
                }

                // The applicant's balance row with the highest RelId is required even when
                // rejecting; without one nothing is saved.
                var EmployeeBalance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == model.ApplyId).OrderByDescending(s => s.RelId).FirstOrDefault();
                if (EmployeeBalance == null)
                {
                    hr.state = -1;
                    hr.msg = "网络错误";
                    return hr;
                }

                // stateid is stored as given. Only 1 counts as approval, and any other value
                // produces the not-passed message.
                model.AuditStateId = stateid;
                model.AuditorId = EmployeeInfoId;
                model.UpdateAndFlush(db);

                // The balance row is changed only on approval; the organization copied onto it is
                // the one on the application.
                if (stateid == 1)
                {
                    EmployeeBalance.TempBeginTime = model.ApplyBeginTime;
                    EmployeeBalance.TempEndTime = model.ApplyEndTime;
                    EmployeeBalance.TempPerson = model.ApplyPerson;
                    EmployeeBalance.OrganizeId = model.OrganizeId;
                    EmployeeBalance.UpdateAndFlush(db);
                }
                // The applicant is notified on approval and on rejection, linking back to the same
                // application.
                new MsgInfo
                {
                    AddTime = DateTime.Now,
                    IsRead = false,
                    MsgContent ="您的加餐申请" + ( stateid == 1 ?"已通过" : "未通过"),
                    MsgLink = "/pages/shenqing/info/shenqing?id=" + model.TempApplyId,
                    MsgTypeId = 2,
                    ToId = model.ApplyId,
                }.CreateAndFlush(db);
                hr.state = 1;
                hr.msg = "操作成功";
                return hr;
            }
        }
        public HandlerResult<TempApply> OrganizeList()
        {
            var EmployeeInfoId = GetAuth();

            if (EmployeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            using (WelveNix.DBModel.WelveNixDB db = new WelveNixDB())
            {
                hr.state = 1;
                // Projects only name and id into anonymous objects, so hr.data holds no full
                // organization entities.
                hr.data = db.OrganizeInfo.Where(s => s.DeleteTime == null && s.OrganizeTypeId == 1).Select(s => new { s.OrganizeName, s.OrganizeId }).ToArray();
            } 

            return hr;
        }
    }
}

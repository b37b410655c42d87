/*
 * Audits one recharge application and, when it is approved, turns the paid amount into points. An
 * application already marked with an audit state is refused. Otherwise the audit state, auditor
 * and time are recorded. State 1 also divides the amount by the member's organization
 * ExchangeRate, writes a recharge record and adds the points to the member's newest balance row,
 * creating that row when none exists. One SaveChanges call persists the changes, and the outcome
 * is reported through the HandlerResult's State and Msg.
 */
using System;
using System.Linq;
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Employee;
using WelveNix.DBModel.Record;

namespace WelveNix.BLL
{
    /// <summary>
    /// 充值
    /// </summary>
    public static class RechargeBLL
    {
        /// <summary>
        /// 审核充值申请；通过(1)时按组织的ExchangeRate把金额换算为点数充入会员账户
        /// </summary>
        public static void PassAudit(HandlerResult hr, WelveNixDB db, long? relId, long stateId, long? auditorId)
        {
            // LINQ First throws when no application has this relId, so this method does not report
            // a missing application through hr.
            var apply = db.RechargeApply.First(s => s.RelId == relId);
            // Null and 0 both mean not yet audited. Any other state returns -1 before anything is
            // changed or saved.
            if (apply.AuditStateId != null && apply.AuditStateId != 0)
            {
                hr.State = -1;
                hr.Msg = "已审核";
                return;
            }
            apply.AuditStateId = stateId;
            apply.AuditorId = auditorId;
            apply.AuditTime = DateTime.Now;
            if (stateId == 1)
            {
                var user = EmployeeInfo.SearchOne(new EmployeeInfoSC { EmployeeInfoIdArr = new long?[] { apply.ApplyId } }, db);
                // For example, Amount 100 at ExchangeRate 2 gives 50 points, and that value is
                // stored as both Point and PointBalance of the record.
                decimal? point = apply.Amount / user.MPOrganizeId.ExchangeRate;
                new RechargeRecord { EmployeeInfoId = apply.ApplyId, Point = point, PointBalance = point, AddTime = DateTime.Now }.Create(db);
                // Ordering by RelId descending picks the most recently created balance row when a
                // member has several.
                var balance = db.EmployeeBalance.OrderByDescending(s => s.RelId).FirstOrDefault(s => s.EmployeeInfoId == apply.ApplyId);
                if (balance == null)
                {
                    // Starting at 0 means the += below leaves the new row holding just this
                    // recharge. An existing balance of 10 becomes 60 after 50 points.
                    balance = new EmployeeBalance { EmployeeInfoId = apply.ApplyId, Point = 0 };
                    balance.Create(db);
                }
                balance.Point += point;
                balance.UpdateTime = DateTime.Now;
            }
            db.SaveChanges();
            hr.State = 1;
            hr.Msg = "审核成功";
        }
    }
}

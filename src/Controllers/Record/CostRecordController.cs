/*
 * Handles HTTP endpoints for cost records: the standard record operations, plus a meal-charging
 * action for canteen terminals. The list action limits results to the logged-in employee. The
 * charging action resolves whose account pays, checks permission for the canteen and the current
 * meal window, and blocks a second meal in the same window. It then deducts points inside one
 * database transaction, writes a cost record, and commits. After the commit it plays an
 * announcement through a POS controller and stores an in-app message. Every outcome goes through
 * the inherited hr object: state -1 is an error, 0 asks the client for a guest count, and 1 is a
 * charged meal.
 */
using BraraVik;
using BraraVik.Json;
using Newtonsoft.Json;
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
    /// <summary>
    /// Inherits generic create, read, update, delete and search handling from BaseWebAPI, typed by
    /// the record, its search criteria and the database context; the inherited hr result object
    /// carries state, msg, data and rows back to the caller.
    /// </summary>
    public class CostRecordController : BaseWebAPI<CostRecord, CostRecordSC, WelveNixDB>
    {
        /// <summary>
        /// Initialised from the literal "0", and C# interns string literals, so the field in every
        /// controller instance refers to the same object; the lock in Comsumption therefore
        /// serialises charging across all instances in the process.
        /// </summary>
        private Object obj = "0";

        /// <summary>
        /// Get, Post, Put and Delete only forward to the base implementation and add no checks of
        /// their own.
        /// </summary>
        public override HandlerResult<CostRecord> Get(long id)
        {
            return base.Get(id);
        }
        /// <summary>
        /// Lists cost records, but only those of the logged-in employee, whatever the client sent
        /// in the criteria.
        /// </summary>
        [Route("api/CostRecord/List")]
        public override HandlerResult<CostRecord> List(CostRecordSC sc)
        {
            try {
                // GetAuth yields the caller's employee id, or null when no one is logged in; the
                // null case answers "please log in" with state -1.
                long? auth = base.GetAuth();
                if (!auth.HasValue) {
                    hr.msg = "请登录!";
                    hr.state = -1;
                    return hr;
                }
                // Overwrites any employee filter sent by the client with the caller's own id, so
                // one user cannot list another user's records through this route.
                sc.EmployeeInfoIdArr = new long?[] { auth };
                hr = base.List(sc);
                // Writes the row count followed directly by the user id, with no separator, at
                // error level; 5 rows for id 12 logs "512".
                Log4Helper.Error(hr.rows.Count()+""+auth);
                return hr;
            } catch (Exception e) {
                Log4Helper.Error(e + "");
                hr.state = -1;
                hr.msg = e.Message;
                return hr;
            }

        }

        public override HandlerResult<CostRecord> Post(CostRecord model)
        {
            return base.Post(model);
        }

        public override HandlerResult<CostRecord> Put(long id, CostRecord model)
        {
            return base.Put(id, model);
        }

        public override HandlerResult<CostRecord> Delete(long id)
        {
            return base.Delete(id);
        }

        /// <summary>
        /// Charges the logged-in user for one meal at the canteen OrganizeId. TempPerson is a guest
        /// count; -1 means not yet asked, which can trigger a state 0 reply whose data is the
        /// allowed guest count, so the client can ask and call again. Sub-accounts (users with a
        /// ParentId) are charged to the parent's balance. Two funding modes follow, chosen by the
        /// organisation's AutoRecharge flag: this month's recharge row only, or all recharge rows
        /// oldest first.
        /// </summary>
        public HandlerResult<CostRecord> Comsumption(int OrganizeId, int TempPerson)
        {
            // The whole check-then-deduct sequence runs under the shared lock, so two concurrent
            // scans cannot both pass the balance and already-eaten checks before either writes.
            lock (obj) {
                long? auth = base.GetAuth();
                if (!auth.HasValue) {
                    hr.msg = "请登录!";
                    hr.state = -1;
                    return hr;
                }
                // Start of the text that PosController.playAudio announces after a successful
                // charge ("welcome", with tone-marked pinyin); the payer's or guest details are
                // appended below.
                string msg = "欢(huan1)迎(ying2)";
                // Each early return below happens before Commit, so the transaction is disposed
                // uncommitted; only a full pass reaches SaveChanges and Commit.
                using (var db = new WelveNixDB())
                using (var transaction = db.Database.BeginTransaction()) {
                    try {
                        // Loads the logged-in employee; if no row matches, the final else answers
                        // "network error" with state -1.
                        var user = EmployeeInfo.SearchOne(new EmployeeInfoSC { EmployeeInfoIdArr = new long?[] { auth } }, db);
                        if (user != null) {
                            // ST holds a comma-separated list of canteen ids this person may eat
                            // at; for a sub-account it is replaced below by the parent's list.
                            string RestaurantIds = user.ST;
                            if (user.ParentId != null) {
                                // From here on, auth is the paying account's id: the parent for a
                                // sub-account, otherwise the user. The balance, recharge and
                                // cost-record queries all use it.
                                auth = user.ParentId;
                                EmployeeInfo parent = db.EmployeeInfo.FirstOrDefault(s => s.EmployeeInfoId == auth);
                                // EmployeeStateId 2 is refused with "employee has left", checked
                                // on the parent for sub-accounts and on the user otherwise.
                                if (parent.EmployeeStateId == 2) {
                                    hr.state = -1;
                                    hr.msg = "员工已离职";
                                    return hr;
                                }

                                RestaurantIds = parent.ST;
                                // For a sub-account the announcement names the parent followed by
                                // "relative/friend of".
                                msg += parent.PYName + "的亲友";
                            } else {

                                if (user.EmployeeStateId == 2) {
                                    hr.state = -1;
                                    hr.msg = "员工已离职";
                                    return hr;
                                }
                            }
                            // A null ST means no canteen access at all ("no dining permission").
                            if (RestaurantIds == null) {
                                hr.state = -1;
                                hr.msg = "无用餐权限";
                                return hr;
                            }
                            string[] RestaurantArr = RestaurantIds.Split(',');
                            // Exact string match after splitting on commas, with no trimming: ST
                            // "3,7,12" lets OrganizeId 7 through, but ST "3, 7" would not.
                            if (!RestaurantArr.Contains(OrganizeId.ToString())) {
                                hr.state = -1;
                                hr.msg = "无用餐权限";
                                return hr;
                            }
                            // AutoRecharge.Value on the user's organisation chooses the funding
                            // mode; a null organisation or flag throws, and the catch reports it
                            // as state -1.
                            if (user.MPOrganizeId.AutoRecharge.Value) {
                                // Midnight at the start of the first day of the current month,
                                // built by formatting today as yyyy-MM-01 and parsing it back.
                                var thisMonth = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-01 00:00:00"));
                                // The employee's balance row with the highest RelId is taken as
                                // the current one.
                                var balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == auth).OrderByDescending(s => s.RelId).FirstOrDefault();
                                // Only a recharge added after the month start that still has
                                // points left can fund a meal in this mode; the first match is
                                // used.
                                var recharge = db.RechargeRecord.Where(s => s.AddTime > thisMonth && s.PointBalance > 0 && s.EmployeeInfoId == auth).FirstOrDefault();
                                // Without both a balance row and a usable recharge, the reply is
                                // "insufficient balance"; this path falls through to the final
                                // return instead of returning early.
                                if (balance != null && recharge != null) {
                                    DateTime nowTime = DateTime.Now;
                                    var org_point = db.Rel_Org_Point.Where(s => s.OrganizeId == OrganizeId).FirstOrDefault();
                                    if (org_point != null) {
                                        // Each of the zao, wu and wan settings is a "start-end"
                                        // time string such as "06:30-09:00"; it is split on '-'
                                        // and each half is joined to today's date to make a
                                        // DateTime.
                                        string[] zaoTimeArr = org_point.zaoTime.Split('-');
                                        string[] wuTimeArr = org_point.wuTIme.Split('-');
                                        string[] wanTimeArr = org_point.wanTime.Split('-');
                                        DateTime strtDate1 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + zaoTimeArr[0]);
                                        DateTime endDate1 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + zaoTimeArr[1]);
                                        DateTime strtDate2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wuTimeArr[0]);
                                        DateTime endDate2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wuTimeArr[1]);
                                        DateTime strtDate3 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wanTimeArr[0]);
                                        DateTime endDate3 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wanTimeArr[1]);
                                        decimal Point = 0;
                                        DateTime? startTime = null;
                                        DateTime? endTime = null;
                                        // Each window is half-open, start inclusive and end
                                        // exclusive, and they are tried in order zao, wu, wan.
                                        // With zao "06:30-09:00", 09:00 exactly falls outside it,
                                        // so it either matches wu or ends in "not meal time yet".
                                        // The matching window sets the price Point and the range
                                        // used for the duplicate check.
                                        if (strtDate1 <= nowTime && nowTime < endDate1) {
                                            Point = org_point.zaoPoint.Value;
                                            startTime = strtDate1;
                                            endTime = endDate1;
                                        } else if (strtDate2 <= nowTime && nowTime < endDate2) {
                                            Point = org_point.wuPoint.Value;
                                            startTime = strtDate2;
                                            endTime = endDate2;
                                        } else if (strtDate3 <= nowTime && nowTime < endDate3) {
                                            Point = org_point.wanPoint.Value;
                                            startTime = strtDate3;
                                            endTime = endDate3;
                                        } else {
                                            hr.state = -1;
                                            hr.msg = "未到用餐时间";
                                            return hr;
                                        }
                                        // In this mode only the single recharge row is checked
                                        // against the price, not the balance row.
                                        if (recharge.PointBalance < Point) {
                                            hr.state = -1;
                                            hr.msg = "账户余额不足";
                                            return hr;
                                        }
                                        // Cost type 1 records within the current window count as a
                                        // meal already taken. A sub-account is matched by its own
                                        // SubAccountId; a main account only by records without a
                                        // SubAccountId, so a relative's meal does not block the
                                        // parent.
                                        if (user.ParentId != null) {
                                            if (db.CostRecord.Count(s => s.SubAccountId == user.EmployeeInfoId && s.CostTypeId == 1 && s.AddTime > startTime && s.AddTime < endTime) > 0) {
                                                hr.state = -1;
                                                hr.msg = "您已就餐";
                                                return hr;
                                            }
                                        } else {
                                            if (db.CostRecord.Count(s => s.SubAccountId == null && s.EmployeeInfoId == user.EmployeeInfoId && s.CostTypeId == 1 && s.AddTime > startTime && s.AddTime < endTime) > 0) {
                                                hr.state = -1;
                                                hr.msg = "您已就餐";
                                                return hr;
                                            }
                                        }

                                        // Only for a main account that has not yet given a guest
                                        // count: while a temporary-guest period is active, nothing
                                        // is charged. State 0 returns balance.TempPerson so the
                                        // client can ask how many guests came.
                                        if (TempPerson == -1 && user.ParentId == null) {
                                            // The end date is widened to 23:59:59 of that day, so
                                            // the whole last day counts as active; the begin time
                                            // is compared as stored.
                                            if (balance.TempBeginTime != null && balance.TempEndTime != null && Convert.ToDateTime(balance.TempEndTime.Value.ToString("yyyy-MM-dd 23:59:59")) > nowTime && balance.TempBeginTime <= nowTime) {
                                                hr.state = 0;
                                                hr.data = balance.TempPerson;
                                                return hr;
                                            }
                                        }

                                        // Only the single meal price is deducted, from both the
                                        // recharge row and the balance; guests are recorded in
                                        // ExtraPoint but not subtracted here.
                                        recharge.PointBalance = recharge.PointBalance - Point;
                                        recharge.Update(db);
                                        balance.Point = balance.Point - Point;
                                        // Guests are announced only when 1 to balance.TempPerson
                                        // of them are claimed. Otherwise a main account is
                                        // announced by name, and a sub-account keeps the parent
                                        // phrase alone.
                                        if (TempPerson > 0 && TempPerson <= balance.TempPerson) {
                                            msg += user.PYName + "带" + TempPerson + "位客人";
                                        } else {
                                            if (user.ParentId == null) {
                                                msg += user.PYName;
                                            }
                                        }

                                        balance.UpdateTime = nowTime;
                                        balance.Update(db);
                                        var model = new CostRecord();
                                        model.AddTime = nowTime;
                                        model.CostTypeId = 1;
                                        // The record belongs to the paying account (the parent for
                                        // sub-accounts); SubAccountId, set below, identifies who
                                        // actually ate.
                                        model.EmployeeInfoId = auth;
                                        // Unlike the announcement, a count of 0 also passes here
                                        // and gives ExtraPoint 0. For example, TempPerson 2 at a
                                        // price of 15 gives ExtraPoint 30, while a count above
                                        // balance.TempPerson leaves ExtraPoint unset.
                                        if (TempPerson > -1 && TempPerson <= balance.TempPerson) {
                                            model.ExtraPoint = TempPerson * Point;
                                        }
                                        model.OrganizeId = OrganizeId;
                                        model.Point = Point;
                                        // Stores the paying balance after this deduction as the
                                        // record's running balance.
                                        model.PointBalance = balance.Point;
                                        model.Amount = 0;
                                        if (user.ParentId != null) {
                                            model.SubAccountId = user.EmployeeInfoId;
                                        }


                                        // Saves all pending changes and commits; the audio call
                                        // and the message below run after the commit.
                                        model.Create(db);
                                        db.SaveChanges();
                                        transaction.Commit();
                                        // Announces msg on the terminal of this canteen; state 1
                                        // and the reply "deducted X points, Y remaining" are set
                                        // only after the commit has succeeded.
                                        var ctr = new PosController();
                                        ctr.playAudio(OrganizeId + "", msg);
                                        hr.state = 1;
                                        hr.msg = "已扣除" +
                                                 Convert.ToDouble(Point).ToString("f2") +
                                                 "点，账户剩余" +
                                                  Convert.ToDouble(balance.Point).ToString("f2") +
                                                 "点。";

                                        // In-app notice of the charge, addressed to the person who
                                        // ate (the sub-account itself, not the parent) and linked
                                        // to the new cost record by its RelId as text.
                                        var msgInfo = new MsgInfo();
                                        msgInfo.AddTime = DateTime.Now;
                                        msgInfo.IsRead = false;
                                        msgInfo.MsgContent = "您消费" + Convert.ToDouble(Point).ToString("f2")+ "点，剩余" + Convert.ToDouble(balance.Point).ToString("f2") + "点。";
                                        msgInfo.MsgTypeId = 1;
                                        msgInfo.ToId = user.EmployeeInfoId;
                                        msgInfo.MsgLink = model.RelId+"";
                                        // Saved after the commit, so it is outside the transaction
                                        // that made the charge.
                                        msgInfo.CreateAndFlush(db);
                                    } else {
                                        hr.state = -1;
                                        hr.msg = "食堂不存在";
                                        return hr;
                                    }

                                } else {
                                    // Reached when the balance row or this month's recharge is
                                    // missing; the uncommitted transaction changes nothing.
                                    hr.state = -1;
                                    hr.msg = "余额不足";
                                }
                            } else {
                                // Second funding mode: only a current balance row is required, and
                                // recharge rows are drawn down afterwards.
                                var balance = db.EmployeeBalance.Where(s => s.EmployeeInfoId == auth).OrderByDescending(s => s.RelId).FirstOrDefault();
                                if (balance != null) {
                                    DateTime nowTime = DateTime.Now;
                                    var org_point = db.Rel_Org_Point.Where(s => s.OrganizeId == OrganizeId).FirstOrDefault();
                                    if (org_point != null) {
                                        string[] zaoTimeArr = org_point.zaoTime.Split('-');
                                        string[] wuTimeArr = org_point.wuTIme.Split('-');
                                        string[] wanTimeArr = org_point.wanTime.Split('-');
                                        DateTime strtDate1 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + zaoTimeArr[0]);
                                        DateTime endDate1 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + zaoTimeArr[1]);
                                        DateTime strtDate2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wuTimeArr[0]);
                                        DateTime endDate2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wuTimeArr[1]);
                                        DateTime strtDate3 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wanTimeArr[0]);
                                        DateTime endDate3 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd") + " " + wanTimeArr[1]);
                                        decimal Point = 0;
                                        DateTime? startTime = null;
                                        DateTime? endTime = null;
                                        if (strtDate1 <= nowTime && nowTime < endDate1) {
                                            Point = org_point.zaoPoint.Value;
                                            startTime = strtDate1;
                                            endTime = endDate1;
                                        } else if (strtDate2 <= nowTime && nowTime < endDate2) {
                                            Point = org_point.wuPoint.Value;
                                            startTime = strtDate2;
                                            endTime = endDate2;
                                        } else if (strtDate3 <= nowTime && nowTime < endDate3) {
                                            Point = org_point.wanPoint.Value;
                                            startTime = strtDate3;
                                            endTime = endDate3;
                                        } else {
                                            hr.state = -1;
                                            hr.msg = "未到用餐时间";
                                            return hr;
                                        }
                                        // Here the price is checked against the running balance
                                        // instead of a single recharge row.
                                        if (balance.Point < Point) {
                                            hr.state = -1;
                                            hr.msg = "账户余额不足";
                                            return hr;
                                        }


                                        if (user.ParentId != null) {
                                            if (db.CostRecord.Count(s => s.SubAccountId == user.EmployeeInfoId && s.CostTypeId == 1 && s.AddTime > startTime && s.AddTime < endTime) > 0) {
                                                hr.state = -1;
                                                hr.msg = "您已就餐";
                                                return hr;
                                            }
                                        } else {
                                            if (db.CostRecord.Count(s => s.SubAccountId == null && s.EmployeeInfoId == user.EmployeeInfoId && s.CostTypeId == 1 && s.AddTime > startTime && s.AddTime < endTime) > 0) {
                                                hr.state = -1;
                                                hr.msg = "您已就餐";
                                                return hr;
                                            }
                                        }

                                        if (TempPerson == -1 && user.ParentId == null) {
                                            if (balance.TempBeginTime != null && balance.TempEndTime != null && Convert.ToDateTime(balance.TempEndTime.Value.ToString("yyyy-MM-dd 23:59:59")) > nowTime && balance.TempBeginTime <= nowTime) {
                                                hr.state = 0;
                                                hr.data = balance.TempPerson;
                                                return hr;
                                            }
                                        }

                                        // Every recharge of the paying account with points left,
                                        // oldest RelId first; the meal is paid from them in that
                                        // order.
                                        var rechargeRecord = db.RechargeRecord.OrderBy(s => s.RelId).Where(s => s.EmployeeInfoId == auth && s.PointBalance > 0).ToList();

                                        decimal pointBar = Point;
                                        // Takes from each row until the price is covered. For
                                        // example, a price of 15 against rows of 10 and 20 empties
                                        // the first, leaves 5 outstanding, cuts the second to 15,
                                        // and stops.
                                        for (int i = 0; i < rechargeRecord.Count; i++) {
                                            if (rechargeRecord[i].PointBalance >= pointBar) {
                                                rechargeRecord[i].PointBalance = rechargeRecord[i].PointBalance - pointBar;
                                                rechargeRecord[i].Update(db);
                                                break;
                                            } else {
                                                pointBar = pointBar - rechargeRecord[i].PointBalance.Value;
                                                rechargeRecord[i].PointBalance = 0;
                                                rechargeRecord[i].Update(db);
                                            }
                                        }

                                        // The balance drops by the full price however the recharge
                                        // rows were drawn down.
                                        balance.Point = balance.Point - Point;
                                        if (TempPerson > 0 && TempPerson <= balance.TempPerson) {
                                            msg += user.PYName + "带" + TempPerson + "位客人";
                                        } else {
                                            if (user.ParentId == null) {
                                                msg += user.PYName;
                                            }
                                        }
                                        balance.UpdateTime = nowTime;
                                        balance.Update(db);
                                        var model = new CostRecord();
                                        model.AddTime = nowTime;
                                        model.CostTypeId = 1;
                                        model.EmployeeInfoId = auth;
                                        if (TempPerson > -1 && TempPerson <= balance.TempPerson) {
                                            model.ExtraPoint = TempPerson * Point;
                                        }
                                        model.OrganizeId = OrganizeId;
                                        model.Point = Point;
                                        model.PointBalance = balance.Point;
                                        model.Amount = 0;
                                        if (user.ParentId != null) {
                                            model.SubAccountId = user.EmployeeInfoId;
                                        }
                                        // Same record, commit, announcement and message sequence
                                        // as in the first funding mode.
                                        model.Create(db);
                                        db.SaveChanges();
                                        transaction.Commit();

                                        var ctr = new PosController();
                                        ctr.playAudio(OrganizeId + "", msg);
                                        hr.state = 1;
                                        hr.msg = "已扣除" +
                                                 Convert.ToDouble(Point).ToString("f2") +
                                                 "点，账户剩余" +
                                                  Convert.ToDouble(balance.Point).ToString("f2") +
                                                 "点。";

                                        var msgInfo = new MsgInfo();
                                        msgInfo.AddTime = DateTime.Now;
                                        msgInfo.IsRead = false;
                                        msgInfo.MsgContent = "您消费" + Convert.ToDouble(Point).ToString("f2") + "点，剩余" + Convert.ToDouble(balance.Point).ToString("f2") + "点。";
                                        msgInfo.MsgTypeId = 1;
                                        msgInfo.ToId = user.EmployeeInfoId;
                                        msgInfo.MsgLink = model.RelId + "";
                                        msgInfo.CreateAndFlush(db);
                                    } else {
                                        hr.state = -1;
                                        hr.msg = "食堂不存在";
                                        return hr;
                                    }
                                } else {
                                    hr.state = -1;
                                    hr.msg = "余额不足";
                                }
                            }
                        } else {
                            // The logged-in id has no employee row.
                            hr.state = -1;
                            hr.msg = "网络错误";
                        }
                    } catch (Exception e) {
                        // Every failure inside the transaction is logged first; the branch below
                        // decides whether it is still reported as an error and rolled back.
                        Log4Helper.Error(e + "");
                        if (transaction.UnderlyingTransaction.Connection != null) {//已提交的扣款不回滚，仍按成功返回
                            hr.state = -1;
                            hr.msg = e.Message;
                            transaction.Rollback();
                        }
                    }
                }
            }
            return hr;
        }
    }
}

/*
 * Serves CRUD for inspection records through the generic base controller, limits listing to the
 * logged-in employee, and works out which of that employee's inspections still lack a successful
 * log in the current period. NoCheckList loads the employee's inspections and builds a period
 * window for each from its interval id and begin/end dates. It then counts successful
 * InspectionLog rows since the window start and returns the items that have none, each stamped
 * with a deadline in EndTime. Every handler writes into the inherited hr result: state -1 with a
 * message when GetAuth returns null, 1 on success.
 */
using BraraVik;
using WelveNix.DBModel;
using WelveNix.DBModel.Inspection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace WelveNix.WebAPI.Controllers.Inspection
{
    public class InspectionInfoController : BaseWebAPI<InspectionInfo, InspectionInfoSC, WelveNixDB>
    {
        public override HandlerResult<InspectionInfo> Get(long id)
        {
            return base.Get(id);
        }
        [Route("api/Inspection/List")]
        public override HandlerResult<InspectionInfo> List(InspectionInfoSC sc)
        {
            var employeeInfoId = GetAuth();
            if (employeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }

            // Any employee filter sent by the client is replaced, so base.List only returns the
            // caller's own inspections.
            sc.EmployeeInfoIdArr = new long?[] { employeeInfoId };
            return base.List(sc);
        }
        public override HandlerResult<InspectionInfo> Post(InspectionInfo model)
        {
            return base.Post(model);
        }
        public override HandlerResult<InspectionInfo> Put(long id, InspectionInfo model)
        {
            return base.Put(id, model);
        }
        public override HandlerResult<InspectionInfo> Delete(long id)
        {
            return base.Delete(id);
        }

        /// <summary>
        /// 获取未签到清单
        /// </summary>
        /// <returns></returns>
        public HandlerResult<InspectionInfo> NoCheckList()
        {
            var employeeInfoId = GetAuth();
            if (employeeInfoId == null)
            {
                hr.msg = "请登录!";
                hr.state = -1;
                return hr;
            }


            using (WelveNix.DBModel.WelveNixDB db = new WelveNixDB())
            {
                // Materialized before the loop, which runs its own count query per item against
                // the same context.
                var list = InspectionInfo.SearchAll(new InspectionInfoSC { EmployeeInfoIdArr = new long?[] { employeeInfoId } }, db).ToArray();

                List<InspectionInfo> newlist = new List<InspectionInfo>();

                // Formatting to a midnight string and parsing it back drops the time of day, so
                // today is the current date at 00:00.
                DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                DateTime startTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                DateTime endTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                DateTime endTime2 = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
                foreach (var item in list)
                {
                    // The window is reset for each item; items that match no branch below keep a
                    // single-day window at today.
                    startTime = today;
                    endTime = today;
                    endTime2 = today;

                    if (item.InspectionIntervalId == 2)//周
                    {
                        if (startTime > item.BeginDate && startTime < item.EndDate)
                        {
                            // The start moves back to the last 7-day boundary counted from
                            // BeginDate. Example: BeginDate Jan 1, today Jan 10 gives 9 % 7 = 2,
                            // so start Jan 8, endTime Jan 13, endTime2 Jan 15.
                            int Interval = (startTime - (DateTime)item.BeginDate).Days % 7;
                            if (Interval == 0)
                            {
                                // On a boundary day, such as Jan 15 with BeginDate Jan 1, the
                                // start goes back a full week to Jan 8, so that day closes the
                                // previous period instead of opening a new one.
                                Interval = 7;
                            }

                            startTime = startTime.AddDays(-(Interval));
                            endTime = startTime.AddDays(5);
                            endTime2 = startTime.AddDays(7);
                        }
                    }
                    else if (item.InspectionIntervalId == 3)//月
                    {
                        if (startTime > item.BeginDate && startTime < item.EndDate)
                        {
                            startTime = Convert.ToDateTime(startTime.ToString("yyyy-MM-01 00:00:00"));
                            // Example: today Mar 20 gives start Mar 1, endTime Mar 30 (two days
                            // before next month), endTime2 Apr 1.
                            endTime = startTime.AddMonths(1).AddDays(-2);
                            endTime2 = startTime.AddMonths(1);
                        }
                    }

                    // Clamps the window to the item's own dates; a null date compares false and
                    // leaves the window unchanged.
                    if (startTime < item.BeginDate)
                    {
                        startTime = (DateTime)item.BeginDate;
                    }

                    if (endTime > item.EndDate)
                    {
                        endTime = (DateTime)item.EndDate;
                    }

                    if (item.InspectionIntervalId > 1)
                    {
                        // Periodic items are listed only from endTime onward, and only while today
                        // lies strictly between BeginDate and EndDate.
                        if (today > item.BeginDate && today < item.EndDate && today >= endTime)
                        {
                            var count = db.InspectionLog.Count(s => s.InspectionInfoId == item.InspectionInfoId && s.IsSuccess == true && s.AddTime > startTime);
                            if (count == 0)
                            {
                                // The deadline is the end of the period's last day, for example
                                // Jan 15 23:59:59 in the weekly example.
                                item.EndTime = Convert.ToDateTime(endTime2.ToString("yyyy-MM-dd 23:59:59"));
                                newlist.Add(item);
                            }
                        }
                    }
                    else if (item.BeginDate == null || item.EndDate == null || (item.BeginDate < DateTime.Now && DateTime.Now < item.EndDate))
                    {
                        var count = db.InspectionLog.Count(s => s.IsSuccess == true && s.InspectionInfoId == item.InspectionInfoId && s.AddTime > today);
                        if (count == 0)
                        {
                            item.EndTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
                            newlist.Add(item);
                        }
                    }
                }

                hr.data = newlist;
                hr.state = 1;
                return hr;
            }
        }
    }
}

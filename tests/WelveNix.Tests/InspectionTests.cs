/*
 * Integration tests for inspection items and their scan logs. Each member sees only their own
 * items and logs whatever employee ids they ask for. The unchecked list shows due items with the
 * deadline of the current period. A scan is logged for any existing item but marked successful
 * only with the current QR version inside the item's dates. Helpers insert items with day offsets
 * from today and QRVersion 3, and logs with a chosen success flag and time.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelveNix.Tests
{
    public class InspectionTests
    {
        static long Member() => Server.NewEmployee(Server.NewOrganize());

        /// <summary>
        /// begin and end are day offsets from today; for example, -1 and 1 give an item valid from
        /// yesterday to tomorrow.
        /// </summary>
        static long Item(long employee, long interval, int begin, int end)
        {
            return Server.Insert("InspectionInfo", "InspectionInfoId", new { EmployeeInfoId = employee, InspectionIntervalId = interval, BeginDate = DateTime.Today.AddDays(begin), EndDate = DateTime.Today.AddDays(end), QRVersion = 3L });
        }

        static long Scan(long item, long employee, bool success, DateTime time)
        {
            return Server.Insert("InspectionLog", "InspectionLogId", new { InspectionInfoId = item, EmployeeInfoId = employee, IsSuccess = success, AddTime = time });
        }

        [Fact]
        public void ListsShowOnlyOwnItemsAndLogs()
        {
            long me = Member(), other = Member();
            long mine = Item(me, 1, -1, 1), log = Scan(mine, me, true, DateTime.Now);
            Scan(Item(other, 1, -1, 1), other, true, DateTime.Now);
            string cookie = Server.Login(me);
            // Asking for another employee's ids still returns only the caller's single item, and
            // likewise for logs.
            var items = Server.Post("api/Inspection/List", new { EmployeeInfoIdArr = new[] { other } }, cookie);
            Assert.Equal(mine, (long)items["rows"].Single()["InspectionInfoId"]);
            var logs = Server.Post("api/InspectionLog/List", new { EmployeeInfoIdArr = new[] { other } }, cookie);
            Assert.Equal(log, (long)logs["rows"].Single()["InspectionLogId"]);
            Assert.Equal("请登录!", (string)Server.Post("api/Inspection/List", new { })["msg"]);
        }

        [Fact]
        public void NoCheckListShowsUncheckedItemsWithTheirDeadline()
        {
            // dayEnd is the last second of today. month is the first of this month: on the 15th, 1
            // - 15 = -14 days back.
            DateTime today = DateTime.Today, dayEnd = today.AddDays(1).AddSeconds(-1), month = today.AddDays(1 - today.Day);
            long me = Member();
            long day = Item(me, 1, -10, 10), dayDone = Item(me, 1, -10, 10), others = Item(Member(), 1, -10, 10);
            long week = Item(me, 2, -6, 10), weekDone = Item(me, 2, -6, 10), weekNotDue = Item(me, 2, -2, 10), monthly = Item(me, 3, -40, 40), expired = Item(me, 1, -10, -1), future = Item(me, 1, 1, 10);
            // A failed scan today and a successful one before today both leave the item unchecked,
            // while a successful scan today clears dayDone.
            Scan(day, me, false, DateTime.Now);
            Scan(day, me, true, today.AddHours(-1));
            Scan(dayDone, me, true, DateTime.Now);
            Scan(weekDone, me, true, DateTime.Now);
            var rows = (JArray)Server.Post("InspectionInfo/NoCheckList", null, Server.Login(me))["data"];
            DateTime? End(long id) => (DateTime?)rows.FirstOrDefault(r => (long)r["InspectionInfoId"] == id)?["EndTime"];
            Assert.Equal(dayEnd, End(day));
            // An interval-2 item begun six days ago is due by the end of tomorrow, while one begun
            // two days ago is not listed yet.
            Assert.Equal(dayEnd.AddDays(1), End(week));
            Assert.Null(End(dayDone));
            Assert.Null(End(weekDone));
            Assert.Null(End(weekNotDue));
            Assert.Null(End(others));
            Assert.Null(End(expired));
            Assert.Null(End(future));
            // The monthly item is listed only from two days before month end, with a deadline at
            // the end of the first day of next month.
            Assert.Equal(today >= month.AddMonths(1).AddDays(-2) ? month.AddMonths(1).AddDays(1).AddSeconds(-1) : (DateTime?)null, End(monthly));
        }

        [Fact]
        public void LogSucceedsOnlyWithCurrentVersionInsideDates()
        {
            long me = Member(), live = Item(me, 1, -1, 1), over = Item(me, 1, -10, -1);
            string cookie = Server.Login(me);
            // All three scans answer "操作成功". The stored logs below show the wrong version and the
            // expired item saved as failures.
            foreach (var scan in new[] { live + "&QRVersion=3", live + "&QRVersion=2", over + "&QRVersion=3" })
            {
                Assert.Equal("操作成功", (string)Server.Post("InspectionLog/Log?InspectionInfoId=" + scan, null, cookie)["msg"]);
            }
            Assert.Equal("设备不存在", (string)Server.Post("InspectionLog/Log?InspectionInfoId=-1&QRVersion=3", null, cookie)["msg"]);
            Assert.Equal("请登录!", (string)Server.Post("InspectionLog/Log?InspectionInfoId=" + live + "&QRVersion=3")["msg"]);
            // Each log stores item, version, success flag and caller IP, in insertion order.
            Assert.Equal($"{live} 3 t 127.0.0.1,{live} 2 f 127.0.0.1,{over} 3 f 127.0.0.1", Server.Sql("SELECT string_agg(concat_ws(' ', \"InspectionInfoId\", \"QRVersion\", \"IsSuccess\", \"IP\"), ',' ORDER BY \"InspectionLogId\") FROM \"InspectionLog\" WHERE \"EmployeeInfoId\" = @p0", me));
        }
    }
}

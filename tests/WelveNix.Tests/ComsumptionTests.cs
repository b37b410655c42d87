/*
 * Integration tests for the meal payment endpoint CostRecord/Comsumption. Canteen creates an
 * organization whose meal-point schedule has a lunch window covering the current time, and Eat
 * charges a logged-in member there. Heard polls the local audio service for the greeting a paid
 * meal produces. The tests then check the balance, the remaining points of each recharge batch,
 * the cost record, the member's message and every refusal message.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelveNix.Tests.Server;

namespace WelveNix.Tests
{
    public class ComsumptionTests
    {
        /// <summary>
        /// Window used for the meals that must never match the clock.
        /// </summary>
        const string None = "00:00-00:00";

        // lunch (wu) holds now, zao and wan never match
        static long Canteen(bool windows = true)
        {
            var now = DateTime.Now;
            // Close to midnight the ±30 minute window would wrap past 00:00, so the method sleeps
            // until five seconds into the next day and starts from there.
            if (now.TimeOfDay > new TimeSpan(23, 57, 0))
            {
                Thread.Sleep(now.Date.AddDays(1).AddSeconds(5) - now);
                now = DateTime.Now;
            }
            // Both ends are clamped to today. At 23:50 the window becomes 23:20-23:59 (1439
            // minutes after midnight); at 00:10 it becomes 00:00-00:40.
            var from = now.AddMinutes(-30).Date < now.Date ? now.Date : now.AddMinutes(-30);
            var to = now.AddMinutes(30).Date > now.Date ? now.Date.AddMinutes(1439) : now.AddMinutes(30);
            long canteen = NewOrganize();
            // With windows false every slot is None, which gives a canteen that is never open.
            // Lunch costs 3 points, the price the tests expect.
            Insert("Rel_Org_Point", "RelId", new { OrganizeId = canteen, zaoTime = None, wuTIme = windows ? from.ToString("HH:mm") + "-" + to.ToString("HH:mm") : None, wanTime = None, zaoPoint = 1m, wuPoint = 3m, wanPoint = 5m });
            return canteen;
        }

        /// <summary>
        /// TempPerson -1 asks for the guest count instead of paying, as the first test shows.
        /// </summary>
        static JObject Eat(string cookie, long canteen, int temp = 0) => Post("CostRecord/Comsumption?OrganizeId=" + canteen + "&TempPerson=" + temp, null, cookie);


        static void Heard(long canteen, string msg)
        {
            JToken frame = null;
            // Up to 50 tries 100 ms apart, about five seconds, looking for a frame whose id is the
            // canteen's id.
            for (int i = 0; i < 50 && frame == null; i++, Thread.Sleep(100))
                frame = JArray.Parse(new WebClient { Encoding = Encoding.UTF8 }.DownloadString("http://127.0.0.1:8202/audio/received")).FirstOrDefault(f => (string)f["id"] == canteen.ToString());
            Assert.Equal("欢(huan1)迎(ying2)" + msg, (string)frame["msg"]);
        }

        [Fact]
        public void MealSpendsBatchesWithGuests()
        {
            long canteen = Canteen(), user = NewEmployee(NewOrganize(), st: "9," + canteen);
            // The extra-meal window from yesterday to today with 2 guests is what makes the
            // guest-count query return 2.
            long bal = Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = user, Point = 10m, TempBeginTime = DateTime.Today.AddDays(-1), TempEndTime = DateTime.Today, TempPerson = 2 });
            long a = Insert("RechargeRecord", "RelId", new { EmployeeInfoId = user, PointBalance = 2m }), b = Insert("RechargeRecord", "RelId", new { EmployeeInfoId = user, PointBalance = 5m });
            string cookie = Login(user);
            var ask = Eat(cookie, canteen, -1);
            Assert.Equal(0, (int)ask["state"]);
            Assert.Equal(2, (int)ask["data"]);
            // Only the member's own 3 points leave the balance, taking it from 10 to 7.
            Is(Eat(cookie, canteen, 2), 1, "已扣除3.00点，账户剩余7.00点。");
            Assert.Equal(7m, Column("EmployeeBalance", "Point", "RelId", bal));
            // The 3 points are taken from the batches in insertion order: all 2 from a, then 1 of
            // b's 5.
            Assert.Equal(0m, Column("RechargeRecord", "PointBalance", "RelId", a));
            Assert.Equal(4m, Column("RechargeRecord", "PointBalance", "RelId", b));
            // The guests' 2 x 3 = 6 appear only as ExtraPoint. concat_ws skips NULL, so a string
            // ending in the user id shows that SubAccountId is empty for a main account's own
            // meal.
            Assert.Equal("1|" + canteen + "|3.00|6.00|7.00|0.00|" + user, Sql("SELECT concat_ws('|',\"CostTypeId\",\"OrganizeId\",\"Point\",\"ExtraPoint\",\"PointBalance\",\"Amount\",\"EmployeeInfoId\",\"SubAccountId\") FROM \"CostRecord\" WHERE \"EmployeeInfoId\"=@p0", user));
            Assert.Equal("您消费3.00点，剩余7.00点。", Sql("SELECT \"MsgContent\" FROM \"MsgInfo\" m JOIN \"CostRecord\" c ON m.\"MsgLink\"=c.\"RelId\"::text WHERE \"ToId\"=@p0", user));
            Heard(canteen, "hui4 yuan2带2位客人");
            Is(Eat(cookie, canteen), -1, "您已就餐");
        }

        [Fact]
        public void AutoRechargeMealOfSubAccountSpendsThisMonthsBatch()
        {
            // sub is linked to main through parentId and has no canteen list of its own, yet it
            // eats at main's canteen.
            long canteen = Canteen(), org = NewOrganize(true), main = NewEmployee(org, st: canteen.ToString()), sub = NewEmployee(org, parentId: main);
            Sql("UPDATE \"EmployeeInfo\" SET \"PYName\"='zhu3' WHERE \"EmployeeInfoId\"=@p0", main);
            long bal = Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = main, Point = 10m });
            long batch = Insert("RechargeRecord", "RelId", new { EmployeeInfoId = main, PointBalance = 6m, AddTime = DateTime.Now });
            string cookie = Login(sub);
            // The sub-account's meal is charged to main: the balance goes from 10 to 7 and this
            // month's batch from 6 to 3. The record is kept under main with sub as SubAccountId,
            // while the message goes to sub.
            Is(Eat(cookie, canteen), 1, "已扣除3.00点，账户剩余7.00点。");
            Assert.Equal(7m, Column("EmployeeBalance", "Point", "RelId", bal));
            Assert.Equal(3m, Column("RechargeRecord", "PointBalance", "RelId", batch));
            Assert.Equal("1|3.00|7.00|" + sub, Sql("SELECT concat_ws('|',\"CostTypeId\",\"Point\",\"PointBalance\",\"SubAccountId\") FROM \"CostRecord\" WHERE \"EmployeeInfoId\"=@p0", main));
            Assert.Equal("您消费3.00点，剩余7.00点。", Sql("SELECT \"MsgContent\" FROM \"MsgInfo\" WHERE \"ToId\"=@p0", sub));
            Heard(canteen, "zhu3的亲友");
            Is(Eat(cookie, canteen), -1, "您已就餐");
            Sql("UPDATE \"RechargeRecord\" SET \"PointBalance\"=2 WHERE \"RelId\"=@p0", batch);
            // With the month's batch cut to 2, main is refused for lack of balance although the
            // balance row still holds 7. Main is not blocked by the sub-account having already
            // eaten.
            Is(Eat(Login(main), canteen), -1, "账户余额不足");
        }

        [Fact]
        public void MealRefusals()
        {
            long canteen = Canteen(), closed = Canteen(false), bare = NewOrganize(), org = NewOrganize();
            // The st list allows the open, closed and schedule-less canteens, so each refusal
            // below comes from a different check.
            string st = canteen + "," + closed + "," + bare;
            Func<long, bool, string> member = (o, balance) =>
            {
                long id = NewEmployee(o, st: st);
                if (balance) Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = id, Point = 2m });
                return Login(id);
            };
            Is(Eat(null, canteen), -1, "请登录!");
            string poor = member(org, true);
            // 2 points do not cover the 3-point lunch.
            Is(Eat(poor, canteen), -1, "账户余额不足");
            // The closed canteen gives its time refusal even though this member could not pay.
            Is(Eat(poor, closed), -1, "未到用餐时间");
            Is(Eat(poor, bare), -1, "食堂不存在");
            Is(Eat(poor, NewOrganize()), -1, "无用餐权限");
            Is(Eat(Login(NewEmployee(org)), canteen), -1, "无用餐权限");
            // A member with no balance row gets a shorter message than one with a low balance.
            Is(Eat(member(org, false), canteen), -1, "余额不足");
            // In an auto-recharge organization, a 2-point balance with no batch gets the same
            // short message.
            Is(Eat(member(NewOrganize(true), true), canteen), -1, "余额不足");
            long left = NewEmployee(org, st: st);
            // EmployeeStateId 2 marks the employee as having left; the meal is refused even though
            // the canteen is on the list.
            Sql("UPDATE \"EmployeeInfo\" SET \"EmployeeStateId\"=2 WHERE \"EmployeeInfoId\"=@p0", left);
            Is(Eat(Login(left), canteen), -1, "员工已离职");
        }
    }
}

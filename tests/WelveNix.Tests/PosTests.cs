/*
 * Runs HTTP tests against the POS endpoints, using the shared Server helpers to seed employees,
 * organizations, balances and recharge batches directly in the database and then checking both the
 * JSON replies and the rows left behind. The tests cover login, paying from a user's balance, the
 * payment log, payment-state lookup and the audio relay. Each test builds its own organizations
 * and employees, so tests do not depend on each other's data.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelveNix.Tests.Server;

namespace WelveNix.Tests
{
    public class PosTests
    {
        /// <summary>
        /// Current Unix time in milliseconds as a string, shifted by the given minutes; a negative
        /// value backdates it, so Ms(-11) yields a stamp eleven minutes old.
        /// </summary>
        static string Ms(double minutes = 0) => DateTimeOffset.UtcNow.AddMinutes(minutes).ToUnixTimeMilliseconds().ToString();

        [Fact]
        public void LogInPosChecksSignedPasswordRoleAndDevice()
        {
            string mobile = NewMobile(), time = Ms(), device = "Dev-" + Guid.NewGuid();
            long org = NewOrganize(false, 2), id = NewEmployee(org, 1, mobile);
            // The device code is stored upper-cased, but the login below sends the mixed-case
            // value and still succeeds, so the device lookup does not depend on case.
            Insert("DeviceInfo", "DeviceInfoId", new { OrganizeId = org, DevinceUNID = device.ToUpper() });
            string pwd;
            using (var sha = SHA1.Create())
                pwd = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes((mobile + "pw" + time).ToLower())).Select(b => b.ToString("x2")));
            Func<object, JObject> login = body => Post("Pos/LogInPos", body);
            var r = login(new { mobile, pwd, time, device });
            Is(r, 0, "登录成功");
            Assert.Equal(id.ToString(), (string)r["Data"]);
            Is(login(new { pwd, time, device }), -1, "请输入手机号！");
            Is(login(new { mobile, time, device }), -1, "请输入密码！");
            // A missing time gets the same timeout message as a stale one.
            Is(login(new { mobile, pwd, device }), -1, "登录超时，请重新登录！");
            Is(login(new { mobile, pwd, time }), -1, "未获取到设备信息！");
            Is(login(new { mobile = "12345", pwd, time, device }), -1, "请输入正确的手机号！");
            // Eleven minutes old is past the allowed login window, while Ms() a moment earlier was
            // accepted.
            Is(login(new { mobile, pwd, time = Ms(-11), device }), -1, "登录超时，请重新登录！");
            Is(login(new { mobile = NewMobile(), pwd, time, device }), -1, "未找到用户信息！");
            // Only the hex case differs, and the login is refused, so the digest comparison is
            // case-sensitive.
            Is(login(new { mobile, pwd = pwd.ToUpper(), time, device }), -1, "账户或者密码错误，请重新输入");
            // An unbound device gets code -2, not -1, and the message echoes the device code it
            // received.
            Is(login(new { mobile, pwd, time, device = "other" }), -2, "该设备未绑定，请联系管理员，该手机设备码为  other");
            // Changing only the organization's OrganizeTypeId to 1 makes an otherwise valid login
            // fail on permission.
            Sql("UPDATE \"OrganizeInfo\" SET \"OrganizeTypeId\"=1 WHERE \"OrganizeId\"=@p0", org);
            Is(login(new { mobile, pwd, time, device }), -1, "您没有权限，请联系管理员");
        }

        [Fact]
        public void PayPosSpendsOldBatchesByMonthRate()
        {
            // Inserts the per-month rates only when the key is absent, so reruns against the same
            // database do not duplicate them.
            foreach (var rate in new[] { new[] { "2003-07-01", "2" }, new[] { "2003-08-01", "3" } })
                Sql("INSERT INTO \"CommonSettings\" (\"CommonSettingsTypeId\",\"CommonKey\",\"CommonValue\") SELECT 1,@p0,@p1 WHERE NOT EXISTS (SELECT 1 FROM \"CommonSettings\" WHERE \"CommonSettingsTypeId\"=1 AND \"CommonKey\"=@p0)", rate[0], rate[1]);
            long posOrg = NewOrganize(false, 2), pos = NewEmployee(posOrg), user = NewEmployee(NewOrganize());
            long bal = Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = user, Point = 100m });
            Func<decimal, DateTime, long> batch = (p, t) => Insert("RechargeRecord", "RelId", new { EmployeeInfoId = user, Point = p, PointBalance = p, AddTime = t });
            // Two old batches, dated July and August 2003 to match the rate rows above, plus a
            // current batch of 50 that the first payment must not touch.
            long now = batch(50m, DateTime.Now), a = batch(10m, new DateTime(2003, 7, 9)), b = batch(20m, new DateTime(2003, 8, 9));
            string time = Ms();
            JObject pay(string money, string t, long u = 0) => Post("Pos/PayPos", new { money, posId = pos.ToString(), userid = (u > 0 ? u : user).ToString(), time = t });
            // Paying 27 takes 13 points: all 10 from the July batch, 3 from the August batch (20 →
            // 17) and none from the current one, so the balance drops 100 → 87.
            var r = pay("27", time);
            Is(r, 0, "收款成功");
            string orgName = (string)Column("OrganizeInfo", "OrganizeName", "OrganizeId", posOrg);
            Assert.Equal(orgName, (string)r["Data"]["OrgName"]);
            Assert.Equal(0m, Column("RechargeRecord", "PointBalance", "RelId", a));
            Assert.Equal(17m, Column("RechargeRecord", "PointBalance", "RelId", b));
            Assert.Equal(50m, Column("RechargeRecord", "PointBalance", "RelId", now));
            Assert.Equal(87m, Column("EmployeeBalance", "Point", "RelId", bal));
            // The cost record stores type 2, the POS and its organization, 13 points, the 27 paid,
            // the 87 left and the caller's time value as its sign.
            Assert.Equal("2|" + pos + "|" + posOrg + "|13.00|27.00|87.00|" + time, Sql("SELECT concat_ws('|',\"CostTypeId\",\"PosId\",\"OrganizeId\",\"Point\",\"Amount\",\"PointBalance\",\"SignTime\") FROM \"CostRecord\" WHERE \"EmployeeInfoId\"=@p0", user));
            Assert.Equal("你于" + orgName + "消费13.00点，账户剩余87.00点。", Column("MsgInfo", "MsgContent", "ToId", user));
            // Reusing the same time value counts as the same QR code and is refused.
            Is(pay("1", time), -1, "二维码已使用，请刷新");
            Is(pay("1", Ms(-6)), -1, "二维码已过期，请重新尝试！");
            Is(pay("55", Ms()), -1, "扣款失败，余额不足！");
            // Each thread's time is 0.6 s apart, so none is refused as a reused code, and balance
            // is the only limit on how many go through.
            var payers = Enumerable.Range(0, 8).Select(i => new Thread(() => pay("51", Ms(-0.01 * i)))).ToList();
            payers.ForEach(t => t.Start());
            payers.ForEach(t => t.Join());
            // Two cost records mean the first payment plus exactly one of the eight concurrent
            // ones.
            Assert.Equal(2L, Sql("SELECT count(*) FROM \"CostRecord\" WHERE \"EmployeeInfoId\"=@p0", user));
            Is(Post("Pos/PayPos", new { money = "1", userid = user.ToString(), time = Ms() }), -1, "参数错误！");
            long poor = NewEmployee(NewOrganize()), left = NewEmployee(NewOrganize());
            // This user has no EmployeeBalance row, which gives the points-unavailable reply.
            Is(pay("1", Ms(), poor), -1, "该用户点数不可用！");
            Sql("UPDATE \"EmployeeInfo\" SET \"EmployeeStateId\"=2 WHERE \"EmployeeInfoId\"=@p0", left);
            Is(pay("1", Ms(), left), -1, "员工已离职，无法消费！");
            Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = poor, Point = 9m });
            // A batch dated in a month with no rate row inserted by this test; paying from it ends
            // with the system-fault message.
            Insert("RechargeRecord", "RelId", new { EmployeeInfoId = poor, PointBalance = 9m, AddTime = new DateTime(1991, 2, 3) });
            Is(pay("1", Ms(), poor), -1, "系统故障，请联系管理员！");
        }

        [Fact]
        public void PosLogListsLast15Payments()
        {
            long org = NewOrganize(), pos = NewEmployee(org);
            // Rows are 1..17 minutes in the future so their order is fixed; row 17 is type 1 and
            // must be left out of the log.
            for (int i = 1; i <= 17; i++)
                Insert("CostRecord", "RelId", new { PosId = pos, OrganizeId = org, CostTypeId = i == 17 ? 1L : 2L, Amount = (decimal)i, AddTime = DateTime.Now.AddMinutes(i) });
            var r = Post("Pos/PosLog", new { posId = pos.ToString() });
            var rows = (JArray)r["Data"];
            Assert.Equal(15, rows.Count);
            // The newest type-2 row (16) comes first, and 15 of the 16 type-2 rows are returned,
            // so the oldest (1) is dropped.
            Assert.Equal("16.00", (string)rows[0]["money"]);
            Assert.Equal(Column("OrganizeInfo", "OrganizeName", "OrganizeId", org), (string)rows[0]["org"]);
            Is(Post("Pos/PosLog", new { }), -1, "参数错误！");
        }

        [Fact]
        public void PosPayStateFindsPaymentBySign()
        {
            long user = NewEmployee(NewOrganize());
            Insert("CostRecord", "RelId", new { EmployeeInfoId = user, CostTypeId = 2L, Point = 4.5m, SignTime = 1234567L });
            var r = Call("GET", "Pos/PosPayState?orderSign=1234567&userId=" + user);
            Is(r, 0, "付款成功");
            Assert.Equal(4.5m, (decimal)r["Data"]);
            // An unknown sign is still code 0, only with the not-finished message, so callers must
            // check the message as well as the code.
            Is(Call("GET", "Pos/PosPayState?orderSign=1234568&userId=" + user), 0, "订单未完成");
            Is(Call("GET", "Pos/PosPayState?orderSign=&userId=" + user), -1, "参数错误");
        }

        [Fact]
        public void PlayAudioSendsFrameToRelay()
        {
            string id = Guid.NewGuid().ToString("N");
            // The reply body is a JSON string; the message is sent URL-escaped.
            Assert.Equal("\"成功\"", Text("GET", "Pos/playAudio?id=" + id + "&msg=" + Uri.EscapeDataString("欢(huan1)迎(ying2)$")));
            JToken frame = null;
            // Polls the relay's received list up to 50 times at 100 ms (about five seconds) for a
            // frame with this request's id.
            for (int i = 0; i < 50 && frame == null; i++, Thread.Sleep(100))
                frame = JArray.Parse(new WebClient { Encoding = Encoding.UTF8 }.DownloadString("http://127.0.0.1:8202/audio/received")).FirstOrDefault(f => (string)f["id"] == id);
            Assert.Equal("欢(huan1)迎(ying2)$", (string)frame["msg"]);
        }
    }
}

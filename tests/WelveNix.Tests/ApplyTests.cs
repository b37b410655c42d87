/*
 * Integration tests that drive the recharge and extra-meal application endpoints over HTTP. Each
 * test seeds fresh organizations, employees, mobiles and balances through the Server helpers, then
 * posts applications as members. They check the notification text, who may list, read and audit an
 * application, and the rows an approval writes. Separate tests check the refusal messages for
 * missing or disallowed input.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelveNix.Tests.Server;

namespace WelveNix.Tests
{
    public class ApplyTests
    {
        /// <summary>
        /// Joins the content and link of the message sent to one employee with '|', so a single
        /// string comparison checks both.
        /// </summary>
        static object Msg(long to) => Sql("SELECT concat_ws('|',\"MsgContent\",\"MsgLink\") FROM \"MsgInfo\" WHERE \"ToId\"=@p0", to);

        /// <summary>
        /// Always posts stateid=1 (approve). The refusal case in the temp-apply test posts
        /// stateid=2 directly.
        /// </summary>
        static JObject Audit(string c, long id, string who) => Post(c + "/AuditApply?id=" + id + "&stateid=1", null, who);

        /// <summary>
        /// Projects the given key of every row in a list response, for membership and exact-set
        /// checks.
        /// </summary>
        static long[] Ids(JObject r, string key) => r["rows"].Select(x => (long)x[key]).ToArray();

        [Fact]
        public void RechargeApplyPostGetListAudit()
        {
            // staff belongs to the parent organization and local to the member's own one. Later
            // asserts show local gets the notice and can list the application, while staff can
            // also read and audit it.
            long parent = NewOrganize(), org = NewOrganize(false, 1, parent), staff = NewEmployee(parent, 5), local = NewEmployee(org, 5);
            string m = NewMobile();
            long user = NewEmployee(org, 1, m), other = NewEmployee(NewOrganize());
            // The seeded 10 points plus the 50 from approving 100 explain the 60 asserted after
            // the audit.
            Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = user, Point = 10m });
            string me = Login(user), boss = Login(staff);
            var r = Post("RechargeApply/Post", new { Amount = 100 }, me);
            Assert.Equal(1, (int)r["state"]);
            long id = (long)r["rows"][0]["RelId"];
            // An application from an unrelated organization, used to prove it stays out of the
            // auditor's list and cannot be audited by them.
            long theirs = (long)Post("RechargeApply/Post", new { Amount = 30 }, Login(other))["rows"][0]["RelId"];
            string link = "/pages/person/chongzhi/ApplyList/czdetail?relid=" + id;
            Assert.Equal("会员" + m + "申请充值100元待审核!|" + link, Msg(local));
            // Both the applicant and the parent-organization staff can read the application. The
            // amount of 100 shows as 50.00 points, so this organization converts at 2. An outsider
            // gets -1.
            foreach (string who in new[] { me, boss })
            {
                var g = Call("GET", "RechargeApply/Get/" + id, null, who)["data"];
                Assert.Equal("50.00", (string)g["point"]);
                Assert.Equal("会员" + m, (string)g["RealName"]);
            }
            Is(Call("GET", "RechargeApply/Get/" + id, null, Login(other)), -1, "网络错误");
            Assert.Contains(id, Ids(Post("api/RechargeApply/List", new { }, Login(local)), "RelId"));
            var list = Post("api/RechargeApply/List", new { }, boss);
            Assert.Contains(id, Ids(list, "RelId"));
            Assert.DoesNotContain(theirs, Ids(list, "RelId"));
            Assert.Equal("50.00", (string)list["rows"].First(x => (long)x["RelId"] == id)["point"]);
            // A member's own list holds exactly their own application and nothing else.
            Assert.Equal(new[] { id }, Ids(Post("api/RechargeApply/List", new { }, me), "RelId"));
            // The applicant cannot approve their own application.
            Is(Audit("RechargeApply", id, me), -1, "网络错误");
            Is(Audit("RechargeApply", id, boss), 1, "审核成功");
            // The recharge record holds the converted points in both Point and PointBalance.
            Assert.Equal("50.00|50.00", Sql("SELECT concat_ws('|',\"Point\",\"PointBalance\") FROM \"RechargeRecord\" WHERE \"EmployeeInfoId\"=@p0", user));
            Assert.Equal(60m, Sql("SELECT \"Point\" FROM \"EmployeeBalance\" WHERE \"EmployeeInfoId\"=@p0", user));
            Assert.Equal("您的充值申请已通过|" + link, Msg(user));
            Assert.Equal(staff, Sql("SELECT \"AuditorId\" FROM \"RechargeApply\" WHERE \"RelId\"=@p0 AND \"AuditStateId\"=1", id));
            // A second audit of the same application is refused rather than crediting the points
            // twice.
            Is(Audit("RechargeApply", id, boss), -1, "已审核");
            Is(Audit("RechargeApply", -1, boss), -1, "网络错误");
            Is(Audit("RechargeApply", theirs, boss), -1, "网络错误");
            // The unrelated member's application was never approved, so no balance row was created
            // for them.
            Assert.Null(Sql("SELECT \"Point\" FROM \"EmployeeBalance\" WHERE \"EmployeeInfoId\"=@p0", other));
        }

        [Fact]
        public void RechargeApplyPostRefusals()
        {
            string me = Login(NewEmployee(NewOrganize()));
            // A missing amount and a zero amount give the same message. An organization created
            // with autoRecharge true refuses manual applications.
            Is(Post("RechargeApply/Post", new { }, me), -1, "请输入充值金额!");
            Is(Post("RechargeApply/Post", new { Amount = 0 }, me), -1, "请输入充值金额!");
            Is(Post("RechargeApply/Post", new { Amount = 5 }, Login(NewEmployee(NewOrganize(true)))), -1, "不允许充值");
        }

        [Fact]
        public void TempApplyPostListAudit()
        {
            string m = NewMobile();
            long org = NewOrganize(), canteen = NewOrganize(), staff = NewEmployee(org, 4), user = NewEmployee(org, 1, m), other = NewEmployee(NewOrganize());
            // The row id is kept so Window can read the temporary-meal columns of this exact
            // balance row.
            long bal = Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = user, Point = 1m });
            Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = other, Point = 1m });
            object Window() => Sql("SELECT concat_ws('|',\"TempBeginTime\",\"TempEndTime\",\"TempPerson\",\"OrganizeId\") FROM \"EmployeeBalance\" WHERE \"RelId\"=@p0", bal);
            string me = Login(user), boss = Login(staff);
            var apply = new { ApplyReason = "客人", ApplyPerson = 3, ApplyBeginTime = "2030-01-02 00:00:00", ApplyEndTime = "2030-01-04 00:00:00", OrganizeId = canteen };
            var r = Post("TempApply/Post", apply, me);
            Assert.Equal(1, (int)r["state"]);
            long id = (long)r["rows"][0]["TempApplyId"];
            long theirs = (long)Post("TempApply/Post", apply, Login(other))["rows"][0]["TempApplyId"];
            string link = "/pages/shenqing/info/shenqing?id=" + id;
            Assert.Equal("会员" + m + "申请加餐待审核|" + link, Msg(staff));
            var list = Ids(Post("api/TempApply/List", new { }, boss), "TempApplyId");
            Assert.Contains(id, list);
            Assert.DoesNotContain(theirs, list);
            Assert.Equal(new[] { id }, Ids(Post("api/TempApply/List", new { }, me), "TempApplyId"));
            // Here the applicant's refusal reads "没有操作权限", unlike the generic error the recharge
            // endpoint returns.
            Is(Audit("TempApply", id, me), -1, "没有操作权限");
            Is(Audit("TempApply", id, boss), 1, "操作成功");
            string window = "2030-01-02 00:00:00|2030-01-04 00:00:00|3|" + canteen;
            Assert.Equal(window, Window());
            Assert.Equal("您的加餐申请已通过|" + link, Msg(user));
            Assert.Equal(staff, Sql("SELECT \"AuditorId\" FROM \"TempApply\" WHERE \"TempApplyId\"=@p0 AND \"AuditStateId\"=1", id));
            Is(Audit("TempApply", id, boss), -1, "已审核");
            // A second application with different dates and no organization, refused with state 2.
            // The unchanged window below shows a refusal writes nothing to the balance row.
            long no = (long)Post("TempApply/Post", new { ApplyReason = "r", ApplyPerson = 5, ApplyBeginTime = "2031-01-02", ApplyEndTime = "2031-01-04" }, me)["rows"][0]["TempApplyId"];
            Is(Post("TempApply/AuditApply?id=" + no + "&stateid=2", null, boss), 1, "操作成功");
            Assert.Equal(window, Window());
            Is(Audit("TempApply", -1, boss), -1, "网络错误");
            Is(Audit("TempApply", theirs, boss), -1, "网络错误");
        }

        [Fact]
        public void TempApplyPostRefusals()
        {
            // The checks run in order: reason, head count, begin date, end date. Each request
            // supplies the fields before the one being tested.
            string me = Login(NewEmployee(NewOrganize()));
            Is(Post("TempApply/Post", new { ApplyPerson = 1 }, me), -1, "请填写申请事由");
            Is(Post("TempApply/Post", new { ApplyReason = "r", ApplyPerson = 0 }, me), -1, "请选择人数");
            Is(Post("TempApply/Post", new { ApplyReason = "r", ApplyPerson = 1 }, me), -1, "请选择开始日期");
            Is(Post("TempApply/Post", new { ApplyReason = "r", ApplyPerson = 1, ApplyBeginTime = "2030-01-02" }, me), -1, "请选择结束日期");
        }

        [Fact]
        public void OrganizeListHasCanteensOnly()
        {
            // The organization created with second argument 2 must not appear among those offered
            // for extra-meal applications.
            long canteen = NewOrganize(), pos = NewOrganize(false, 2);
            var ids = ((JArray)Post("TempApply/OrganizeList", null, Login(NewEmployee(canteen)))["data"]).Select(x => (long)x["OrganizeId"]).ToArray();
            Assert.Contains(canteen, ids);
            Assert.DoesNotContain(pos, ids);
        }
    }
}

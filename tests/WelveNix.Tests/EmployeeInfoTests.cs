/*
 * Integration tests for the member-facing EmployeeInfo actions over HTTP: home page, profile,
 * monthly bill, paged cost and recharge history, addresses, sub-accounts and points. The local
 * helpers post to "EmployeeInfo/{action}" with no body, read single columns, and insert cost and
 * recharge rows with chosen times so month boundaries can be tested. Several tests log in as a
 * sub-account, created with parentId, to check it sees the main account's balance and bill.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelveNix.Tests
{
    public class EmployeeInfoTests
    {
        /// <summary>
        /// A null login sends the request anonymously, which the login test uses to check every
        /// action refuses.
        /// </summary>
        static JObject Post(string action, string login)
        {
            return Server.Post("EmployeeInfo/" + action, null, login);
        }

        static string OrganizeName(long id) => (string)Server.Column("OrganizeInfo", "OrganizeName", "OrganizeId", id);

        static string Employee(long id, string column) => (string)Server.Column("EmployeeInfo", column, "EmployeeInfoId", id);

        /// <summary>
        /// monthsAgo moves AddTime back whole months, placing a row outside the current month. type
        /// defaults to cost type 1.
        /// </summary>
        static void Cost(long owner, decimal point, long org, long type = 1, int monthsAgo = 0)
        {
            Server.Insert("CostRecord", "RelId", new { EmployeeInfoId = owner, OrganizeId = org, CostTypeId = type, Point = point, AddTime = DateTime.Now.AddMonths(-monthsAgo) });
        }

        /// <summary>
        /// Point and PointBalance are set equal, matching what an approved recharge writes.
        /// </summary>
        static void Recharge(long owner, decimal point, DateTime? time = null)
        {
            Server.Insert("RechargeRecord", "RelId", new { EmployeeInfoId = owner, Point = point, PointBalance = point, AddTime = time ?? DateTime.Now });
        }

        /// <summary>
        /// field lets a caller check refusals that put their text in "data" instead of "msg", as
        /// DelAddress does.
        /// </summary>
        static void Refused(JObject result, string msg, string field = "msg")
        {
            Assert.Equal(-1, (int)result["state"]);
            Assert.Equal(msg, (string)result[field]);
        }

        [Fact]
        public void HomePageShowsBalanceAndUnreadCount()
        {
            long org = Server.NewOrganize();
            long me = Server.NewEmployee(org);
            Server.Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = me, Point = 12.5m });
            // Of three messages, one is read and one is soft-deleted, so the unread count expected
            // is 1.
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = me, MsgContent = "m", IsRead = false });
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = me, MsgContent = "m", IsRead = true });
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = me, MsgContent = "m", IsRead = false, DeleteTime = DateTime.Now });
            var result = Post("HomePage", Server.Login(me));
            Assert.Equal(12.5m, (decimal)result["data"]["balance"]);
            Assert.Equal(1, (int)result["data"]["cont"]);
            // A sub-account shows the main account's balance of 12.5, while its own message count
            // stays 0.
            var sub = Post("HomePage", Server.Login(Server.NewEmployee(org, parentId: me)))["data"];
            Assert.Equal(12.5m, (decimal)sub["balance"]);
            Assert.Equal(0, (int)sub["cont"]);
        }

        [Fact]
        public void MemberActionsNeedLogin()
        {
            // Every member action refuses an anonymous call with "请登录!". GetSubAccount is checked
            // separately because it is called with GET.
            foreach (var action in new[] { "HomePage", "Employee", "TotalBill", "CostInfo?CostType=1&PageIndex=1", "RechargeInfo?PageIndex=1", "AddressList",
                "AddressInfo?RelId=1", "DelAddress?RelId=1", "SubAccountList", "AddSubAccount?RealName=a&mobile=1&SubAccountTypeId=1",
                "UpdateSubAccount?Id=1&RealName=a&mobile=1&SubAccountTypeId=1", "DelSubAccount?Id=1", "MyPoint" })
            {
                Refused(Post(action, null), "请登录!");
            }
            Refused(Server.Call("GET", "EmployeeInfo/GetSubAccount?Id=1"), "请登录!");
        }

        [Fact]
        public void ProfileShowsStoresRoleAndBalance()
        {
            long parentOrg = Server.NewOrganize(), org = Server.NewOrganize(parentId: parentOrg);
            string mobile = Server.NewMobile();
            // The employee is created with a new role named "职员" so EmployeeRoleName can be
            // checked by text.
            long me = Server.NewEmployee(org, Server.Insert("EmployeeRole", "EmployeeRoleId", new { RoleName = "职员" }), mobile);
            Server.Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = me, Point = 3.5m });
            var data = Post("Employee", Server.Login(me))["data"];
            Assert.Equal(mobile, (string)data["Mobile"]);
            Assert.Equal("会员" + mobile, (string)data["RealName"]);
            Assert.Equal(OrganizeName(org), (string)data["OrganizeName"]);
            // SubOrganizeName carries the parent organization's name. BalancePoint is formatted
            // with two decimals, 3.5 becoming "3.50".
            Assert.Equal(OrganizeName(parentOrg), (string)data["SubOrganizeName"]);
            Assert.Equal("职员", (string)data["EmployeeRoleName"]);
            Assert.Equal("3.50", (string)data["BalancePoint"]);
        }

        [Fact]
        public void TotalBillSumsThisMonthOfTheMainAccount()
        {
            long org = Server.NewOrganize();
            long me = Server.NewEmployee(org);
            // Cost is 2.25 of type 1 plus 1 of type 2, which gives 3.25. The 50 from a month ago
            // is excluded, and likewise only the 100 of the 107 recharged counts. The sub-account
            // sees the same totals.
            Cost(me, 2.25m, org);
            Cost(me, 1m, org, 2);
            Cost(me, 50m, org, 1, 1);
            Recharge(me, 100m);
            Recharge(me, 7m, DateTime.Now.AddMonths(-1));
            foreach (long member in new[] { me, Server.NewEmployee(org, parentId: me) })
            {
                var data = Post("TotalBill", Server.Login(member))["data"];
                Assert.Equal("3.25", (string)data["cost"]);
                Assert.Equal("100.00", (string)data["recharge"]);
            }
        }

        [Fact]
        public void CostInfoPagesByTenWithOrganisationName()
        {
            long org = Server.NewOrganize();
            long me = Server.NewEmployee(org);
            // Eleven type-1 costs make two pages of ten. The newest, point 11, comes first on page
            // 1, and the oldest, point 1, is alone on page 2.
            for (int i = 1; i <= 11; i++)
                Cost(me, i, org);
            Cost(me, 99m, org, 2);
            string login = Server.Login(me);
            var page1 = Post("CostInfo?CostType=1&PageIndex=1", login);
            Assert.Equal(2, (int)page1["total"]);
            Assert.Equal(11m, (decimal)page1["data"][0]["Point"]);
            // MachineName carries the cost's organization name. The single type-2 cost of 99 is
            // listed only under CostType=2.
            Assert.Equal(OrganizeName(org), (string)page1["data"][0]["MachineName"]);
            Assert.Equal(1m, (decimal)Post("CostInfo?CostType=1&PageIndex=2", login)["data"].Single()["Point"]);
            Assert.Equal(99m, (decimal)Post("CostInfo?CostType=2&PageIndex=1", login)["data"].Single()["Point"]);
        }

        [Fact]
        public void RechargeInfoPagesByTenWithMembersOrganisation()
        {
            long org = Server.NewOrganize();
            long me = Server.NewEmployee(org);
            for (int i = 1; i <= 11; i++)
                Recharge(me, i);
            // A recharge of another member in the same organization must not appear in this
            // member's pages.
            Recharge(Server.NewEmployee(org), 99m);
            string login = Server.Login(me);
            var page1 = Post("RechargeInfo?PageIndex=1", login);
            Assert.Equal(2, (int)page1["total"]);
            // Recharge rows have no organization, so MachineName here matches the member's own
            // organization.
            Assert.Equal(OrganizeName(org), (string)page1["data"][0]["MachineName"]);
            Assert.Equal(1m, (decimal)Post("RechargeInfo?PageIndex=2", login)["data"].Single()["Point"]);
        }

        [Fact]
        public void AddressesOwnDefaultFirstAndSoftDeleted()
        {
            long me = Server.NewEmployee(Server.NewOrganize());
            Func<long, bool, DateTime?, long> add = (owner, isDefault, deleted) => Server.Insert("EmployeeAddress", "RelId", new { EmployeeInfoId = owner, UserName = "u", IsDefault = isDefault, DeleteTime = deleted });
            // The expected order b, c, a puts the default address first and then newer rows before
            // older. The soft-deleted and foreign addresses are left out.
            long a = add(me, false, null), b = add(me, true, null), c = add(me, false, null);
            add(me, false, DateTime.Now);
            long foreign = add(Server.NewEmployee(Server.NewOrganize()), true, null);
            string login = Server.Login(me);
            Assert.Equal(new[] { b, c, a }, Post("AddressList", login)["data"].Select(r => (long)r["RelId"]));
            Assert.Equal(c, (long)Post("AddressInfo?RelId=" + c, login)["data"]["RelId"]);
            // Asking for another member's address returns null data rather than a refusal.
            Assert.Equal(JTokenType.Null, Post("AddressInfo?RelId=" + foreign, login)["data"].Type);
            Assert.Equal(1, (int)Post("DelAddress?RelId=" + c, login)["state"]);
            // Deletion is soft: the row stays with DeleteTime set, and a second delete is refused
            // like a foreign one.
            Assert.NotNull(Server.Sql("SELECT \"DeleteTime\" FROM \"EmployeeAddress\" WHERE \"RelId\"=@p0", c));
            Refused(Post("DelAddress?RelId=" + c, login), "地址不存在", "data");
            Refused(Post("DelAddress?RelId=" + foreign, login), "地址不存在", "data");
        }

        [Fact]
        public void SubAccountsAddListGetUpdateDelete()
        {
            long me = Server.NewEmployee(Server.NewOrganize());
            // A bare sub-account type row gives a valid SubAccountTypeId to attach to.
            long type = (long)Server.Sql("INSERT INTO \"SubAccountType\" DEFAULT VALUES RETURNING \"SubAccountTypeId\"");
            string login = Server.Login(me), mobile = Server.NewMobile(), mobile2 = Server.NewMobile();
            Assert.Equal(1, (int)Post("AddSubAccount?RealName=亲友&mobile=" + mobile + "&SubAccountTypeId=" + type, login)["state"]);
            var row = Post("SubAccountList", login)["data"].Single();
            long sub = (long)row["EmployeeInfoId"];
            Assert.Equal(mobile, (string)row["Mobile"]);
            Assert.Equal(type, (long)row["relAccount"]["SubAccountTypeId"]);
            // Updating with a new mobile also changes the sub-account's LoginName, checked after
            // the name change.
            Assert.Equal(1, (int)Post("UpdateSubAccount?Id=" + sub + "&RealName=新名&mobile=" + mobile2 + "&SubAccountTypeId=" + type, login)["state"]);
            Assert.Equal("新名", (string)Server.Call("GET", "EmployeeInfo/GetSubAccount?Id=" + sub, null, login)["data"]["RealName"]);
            Assert.Equal(mobile2, Employee(sub, "LoginName"));
            Assert.Equal(1, (int)Post("DelSubAccount?Id=" + sub, login)["state"]);
            Assert.Empty(Post("SubAccountList", login)["data"]);
        }

        [Fact]
        public void SubAccountChangesRefused()
        {
            long org = Server.NewOrganize();
            long me = Server.NewEmployee(org), sub = Server.NewEmployee(org, parentId: me), consumer2 = Server.NewEmployee(org);
            // Setting ConsumerRoleId to 2 gives a main account that, like a sub-account, may not
            // manage sub-accounts.
            Server.Sql("UPDATE \"EmployeeInfo\" SET \"ConsumerRoleId\"=2 WHERE \"EmployeeInfoId\"=@p0", consumer2);
            // free begins with '&', so "RealName=" + free sends an empty name. other is a
            // sub-account belonging to consumer2, not to me.
            string login = Server.Login(me), free = "&SubAccountTypeId=1&mobile=" + Server.NewMobile();
            string other = "Id=" + Server.NewEmployee(org, parentId: consumer2);
            Refused(Post("AddSubAccount?RealName=" + free, login), "请填写亲友姓名");
            Refused(Post("AddSubAccount?RealName=a&SubAccountTypeId=1&mobile=", login), "请填写亲友手机号");
            // A mobile already used by any employee is refused on both add and update, including
            // the caller's own mobile.
            Refused(Post("AddSubAccount?RealName=a&SubAccountTypeId=1&mobile=" + Employee(sub, "Mobile"), login), "手机号已存在，请重新输入");
            Refused(Post("UpdateSubAccount?Id=" + sub + "&RealName=a&SubAccountTypeId=1&mobile=" + Employee(me, "Mobile"), login), "手机号已存在，请重新输入");
            Refused(Post("UpdateSubAccount?RealName=a&" + other + free, login), "账号不存在");
            Refused(Post("DelSubAccount?" + other, login), "账号不存在");
            // Sub-accounts and role-2 consumers get "没有操作权限" for add, update and delete, even with
            // otherwise valid input.
            foreach (long member in new[] { sub, consumer2 })
            {
                string cookie = Server.Login(member);
                Refused(Post("AddSubAccount?RealName=a" + free, cookie), "没有操作权限");
                Refused(Post("UpdateSubAccount?RealName=a&Id=" + sub + free, cookie), "没有操作权限");
                Refused(Post("DelSubAccount?" + other, cookie), "没有操作权限");
            }
        }

        [Fact]
        public void MyPointShowsCarriedAndUpgradePointsForAutoRecharge()
        {
            // Only the first member's organization has autoRecharge. The second member is used to
            // show the upgrade fields stay empty without it.
            long me = Server.NewEmployee(Server.NewOrganize(autoRecharge: true)), plain = Server.NewEmployee(Server.NewOrganize());
            Server.Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = me, Point = 5m });
            // Of two balance rows, the later one with 80 points is reported as Balance.
            Server.Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = me, Point = 80m });
            var lastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
            // lastMonth is the first day of the previous month. Both members get 30 points five
            // days before it; only the first gets 0 points forty days before it, 50 inside last
            // month and 60 now.
            foreach (long member in new[] { me, plain })
                Recharge(member, 30m, lastMonth.AddDays(-5));
            Recharge(me, 0m, lastMonth.AddDays(-40));
            Recharge(me, 50m, lastMonth.AddDays(2));
            Recharge(me, 60m);
            var data = Post("MyPoint", Server.Login(me))["data"];
            Assert.Equal("80.00", (string)data["Balance"]);
            // monthRecharge 30 matches the recharge five days before last month began, and
            // upgradePoint 50 the one inside last month. upgradeDate is the first day of next
            // month, two months after lastMonth.
            Assert.Equal("30.00", (string)data["monthRecharge"]);
            Assert.Equal("50.00", (string)data["upgradePoint"]);
            Assert.Equal(lastMonth.AddMonths(2).ToString("yyyy-MM-01"), (string)data["upgradeDate"]);
            data = Post("MyPoint", Server.Login(plain))["data"];
            // Without autoRecharge, monthRecharge stays 0.00 and upgradeDate empty despite the
            // 30-point recharge.
            Assert.Equal("0.00", (string)data["monthRecharge"]);
            Assert.Equal("", (string)data["upgradeDate"]);
        }
    }
}

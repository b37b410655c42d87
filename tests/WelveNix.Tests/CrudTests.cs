/*
 * Integration tests for the generic create, read, update, delete and list actions that several
 * controllers expose. They cover partial updates, hard deletion, filtered and paged listing, and
 * the refusal of missing or altered login cookies. Every call goes through Server with the cookie
 * string returned by Server.Login.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelveNix.Tests
{
    public class CrudTests
    {
        [Fact]
        public void PostGetPutDeleteThroughBaseWebApi()
        {
            long employee = Server.NewEmployee(Server.NewOrganize());
            string login = Server.Login(employee);
            var created = Server.Post("EmployeeAddress/Post", new { EmployeeInfoId = employee, UserName = "张三", UserAddress = "一路1号", IsDefault = true }, login);
            // The create reply carries the new key as a string; it is parsed to a number for the
            // SQL check.
            string id = (string)created["rows"][0]["RelId"];
            // The body leaves out UserAddress, and the read-back shows it unchanged, so PUT only
            // overwrites the fields it is sent.
            Assert.Equal(1, (int)Server.Call("PUT", "EmployeeAddress/Put/" + id, new { UserName = "李四", IsDefault = false }, login)["state"]);
            var stored = Server.Call("GET", "EmployeeAddress/Get/" + id, null, login)["rows"][0];
            Assert.Equal("李四|一路1号|False|" + employee, string.Join("|", stored["UserName"], stored["UserAddress"], stored["IsDefault"], stored["EmployeeInfoId"]));
            Assert.Equal(1, (int)Server.Call("DELETE", "EmployeeAddress/Delete/" + id, null, login)["state"]);
            // This Delete removes the row outright, unlike the member action DelAddress, which
            // only stamps DeleteTime.
            Assert.Equal(0L, Server.Sql("SELECT count(*) FROM \"EmployeeAddress\" WHERE \"RelId\"=@p0", long.Parse(id)));

            long organize = Server.NewOrganize(autoRecharge: true);
            Server.Call("PUT", "OrganizeInfo/Put/" + organize, new { AutoRecharge = false }, login);
            var organizeRow = Server.Call("GET", "OrganizeInfo/Get/" + organize, null, login)["rows"][0];
            Assert.False((bool)organizeRow["AutoRecharge"]);
            // Updating AutoRecharge leaves ExchangeRate at 2.
            Assert.Equal(2m, (decimal)organizeRow["ExchangeRate"]);
        }

        [Fact]
        public void ListFiltersBySearchConditionAndPagesNewestFirst()
        {
            long employee = Server.NewEmployee(Server.NewOrganize());
            string login = Server.Login(employee);
            var keys = new[] { employee, employee, employee, Server.NewEmployee(Server.NewOrganize()) }
                .Select(e => Server.Insert("RechargeRecord", "RelId", new { EmployeeInfoId = e, Point = 1m })).ToArray();
            Func<int, int, JObject> list = (index, size) => Server.Post("api/RechargeRecord/List", new { EmployeeInfoIdArr = new[] { employee }, PageIndex = index, PageSize = size }, login);
            var page1 = list(1, 2);
            Assert.Equal(3, (int)page1["total"]);
            // total counts all three matching rows, while a page of size 2 holds the two newest,
            // keys[2] then keys[1]; page 2 holds keys[0].
            Assert.Equal(new[] { keys[2], keys[1] }, page1["rows"].Select(r => (long)r["RelId"]));
            Assert.Equal(new[] { keys[0] }, list(2, 2)["rows"].Select(r => (long)r["RelId"]));
            // PageIndex and PageSize of 0 return every matching row without paging.
            Assert.Equal(3, list(0, 0)["rows"].Count());

            var byName = Server.Post("api/Employee/List", new { LoginName = Server.Sql("SELECT \"LoginName\" FROM \"EmployeeInfo\" WHERE \"EmployeeInfoId\"=@p0", employee) }, login);
            Assert.Equal(employee, (long)byName["rows"].Single()["EmployeeInfoId"]);
        }

        [Fact]
        public void RecordsNeedAValidLogin()
        {
            long employee = Server.NewEmployee(Server.NewOrganize());
            string login = Server.Login(employee), mark = Server.NewMobile();
            // The cookie is JSON. Changing only its EmployeeInfoId makes it invalid, so the server
            // checks more than that field.
            var forged = JObject.Parse(login);
            forged["EmployeeInfoId"] = employee + 1;
            long id = Server.Insert("EmployeeAddress", "RelId", new { EmployeeInfoId = employee, UserName = mark });
            foreach (var cookie in new[] { null, forged.ToString() })
            {
                foreach (var result in new[] {
                    Server.Post("api/EmployeeAddress/List", new { }, cookie),
                    Server.Call("GET", "EmployeeAddress/Get/" + id, null, cookie),
                    Server.Post("EmployeeAddress/Post", new { UserName = mark }, cookie),
                    Server.Call("PUT", "EmployeeAddress/Put/" + id, new { UserName = "x" }, cookie),
                    Server.Call("DELETE", "EmployeeAddress/Delete/" + id, null, cookie) })
                {
                    Assert.Equal(-1, (int)result["state"]);
                    Assert.Equal("未登录", (string)result["msg"]);
                }
            }
            // A single row with the mark shows that none of the refused calls added, renamed or
            // removed a row.
            Assert.Equal(1L, Server.Sql("SELECT count(*) FROM \"EmployeeAddress\" WHERE \"UserName\"=@p0", mark));
            // A valid login on an id far past the inserted one gets the not-found message instead
            // of the login refusal.
            Assert.Equal("记录不存在", (string)Server.Call("PUT", "EmployeeAddress/Put/" + (id + 1000000), new { UserName = "x" }, login)["msg"]);
        }

        [Fact]
        public void CostRecordListShowsOnlyTheCallersRows()
        {
            long organize = Server.NewOrganize();
            long employee = Server.NewEmployee(organize), other = Server.NewEmployee(organize);
            foreach (long owner in new[] { employee, employee, other })
                Server.Insert("CostRecord", "RelId", new { EmployeeInfoId = owner, OrganizeId = organize, CostTypeId = 1L, Point = 3m });
            // The filter asks for other's rows, but the result holds only the caller's two.
            var result = Server.Post("api/CostRecord/List", new { EmployeeInfoIdArr = new[] { other } }, Server.Login(employee));
            Assert.Equal(2, (int)result["total"]);
            Assert.All(result["rows"], r => Assert.Equal(employee, (long)r["EmployeeInfoId"]));
            // Without a cookie this list is refused with a different message than the generic
            // actions above.
            Assert.Equal("请登录!", (string)Server.Post("api/CostRecord/List", new { })["msg"]);
        }
    }
}

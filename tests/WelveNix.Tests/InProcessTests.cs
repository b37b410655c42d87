/*
 * Runs library and controller code inside the test process instead of over HTTP. It checks three
 * things: HandlerResult round trips through JSON and XML, SetSCModelValue filling an object from
 * the query string, and reading the signed-in id from a forms-authentication cookie. Request
 * installs a new HttpContext.Current before each check, so controller code sees only the query and
 * cookie just set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Security;
using WelveNix.DBModel.Employee;
using WelveNix.WebAPI.Controllers.Employee;
using Xunit;
using Result = BraraVik.HandlerResult<WelveNix.DBModel.Employee.EmployeeAddress>;

namespace WelveNix.Tests
{
    public class InProcessTests
    {
        // Under Mono, System.Web outside a host needs the app path before its first use
        static InProcessTests()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        /// <summary>
        /// Builds a request for the given query and adds the forms cookie when a ticket is given.
        /// Response output goes to TextWriter.Null.
        /// </summary>
        static void Request(string query, string ticket = null)
        {
            var request = new HttpRequest("", "http://127.0.0.1/", query);
            if (ticket != null)
                request.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, ticket));
            HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
        }

        [Fact]
        public void HandlerResultRoundTripsJsonAndXml()
        {
            // Every field holds a non-default value, so each field surviving both JSON and XML is
            // actually tested.
            var hr = new Result { state = -1, msg = "失败", data = "数据", total = 7, rows = new List<EmployeeAddress> { new EmployeeAddress { RelId = 3, UserName = "张", IsDefault = true } } };
            foreach (var back in new[] { Result.FromJson(hr.ToJson()), Result.FromXml(hr.ToXml()) })
            {
                Assert.Equal(-1, back.state);
                Assert.Equal("失败", back.msg);
                Assert.Equal(7, back.total);
                Assert.Equal("数据", back.data);
                Assert.Equal(3L, back.rows[0].RelId);
                Assert.Equal("张", back.rows[0].UserName);
                Assert.True(back.rows[0].IsDefault);
            }
        }

        [Fact]
        public void SetSCModelValueFillsFromRequest()
        {
            // '+' decodes to a space, so LoginName arrives as " ab ". "1,2" fills the long? array,
            // and "UserName-x" only matches when a suffix "x" is passed.
            Request("LoginName=+ab+&EmployeeInfoIdArr=1,2&PageIndex=3&UserName-x=+q+");
            var sc = new EmployeeInfoSC();
            EmployeeInfoController.SetSCModelValue(null, sc, true);
            Assert.Equal("ab", sc.LoginName);
            Assert.Equal(new long?[] { 1, 2 }, sc.EmployeeInfoIdArr);
            Assert.Equal(3, sc.PageIndex);

            var bools = new EmployeeAddress();
            // With true as third argument, an absent bool becomes false and the suffixed key is
            // ignored. The false, false, "x" call leaves IsDefault null and keeps " q " untrimmed.
            EmployeeAddressController.SetSCModelValue(null, bools, true);
            Assert.False(bools.IsDefault);
            Assert.Null(bools.UserName);
            var kept = new EmployeeAddress();
            EmployeeAddressController.SetSCModelValue(null, kept, false, false, "x");
            Assert.Null(kept.IsDefault);
            Assert.Equal(" q ", kept.UserName);
        }

        [Fact]
        public void BackOfficeIdentityFromFormsTicket()
        {
            // The ticket's name "42" is the id both GetAuth methods parse, and it is valid for ten
            // minutes.
            string ticket = FormsAuthentication.Encrypt(new FormsAuthenticationTicket("42", false, 10));
            Request("", ticket);
            var controller = new EmployeeAddressController();
            Assert.Equal(42L, controller.GetAuthEmployee());
            Assert.Equal(42L, controller.GetAuthTollStation());

            // hr is a private field on the controller's base class, read by reflection to see the
            // result set when authentication fails.
            var hr = typeof(EmployeeAddressController).BaseType.GetField("hr", BindingFlags.NonPublic | BindingFlags.Instance);
            // No cookie, and a copy of the ticket with its first character changed so it no longer
            // decrypts; each must give null and "权限不够".
            foreach (var cookie in new[] { null, (ticket[0] == 'A' ? "B" : "A") + ticket.Substring(1) })
            {
                Request("", cookie);
                foreach (var call in new Func<EmployeeAddressController, long?>[] { c => c.GetAuthEmployee(), c => c.GetAuthTollStation() })
                {
                    // A fresh controller for every call keeps one call's hr result from being
                    // mistaken for another's.
                    controller = new EmployeeAddressController();
                    Assert.Null(call(controller));
                    var result = (Result)hr.GetValue(controller);
                    Assert.Equal(-1, result.state);
                    Assert.Equal("权限不够", result.msg);
                }
            }
        }
    }
}

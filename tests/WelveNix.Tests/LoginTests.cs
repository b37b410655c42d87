/*
 * Integration tests for code-based login, SMS verification and registration. An OAuth code maps to
 * an openid through the Server.OpenId helper. Login returns the member's info, and sending that
 * info back as the cookie keeps the member logged in. SendMsg logs a six-digit code and sends it
 * through a local SMS stub, and Register binds the openid to the member after checking the logged
 * code.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static WelveNix.Tests.Server;

namespace WelveNix.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// A fresh code each call, so every test gets an openid not yet bound.
        /// </summary>
        static string Code() => "c" + Guid.NewGuid().ToString("N");

        [Fact]
        public void LoginGivesSignedUserInfoThenKeepsIt()
        {
            long org = NewOrganize(true);
            string mobile = NewMobile(), code = Code();
            // A sub-account with role 3 in an autoRecharge organization, giving RoleId 3 and
            // AccountType 1 in the login data.
            long sub = NewEmployee(org, 3, mobile, NewEmployee(org));
            Insert("OAuthUser", "OAuthUserId", new { EmployeeInfoId = sub, OAuthTypeId = 1, Openid = OpenId(code), AddTime = DateTime.Now });
            var r = Post("EmployeeInfo/Login?code=" + code);
            Is(r, 1, "登录成功");
            var d = r["data"];
            Assert.Equal(sub, (long)d["EmployeeInfoId"]);
            Assert.Equal(mobile, (string)d["LoginName"]);
            Assert.True((bool)d["AutoRecharge"]);
            Assert.Equal(3, (long)d["RoleId"]);
            Assert.Equal(1, (int)d["AccountType"]);
            // With an empty code, the previously returned data sent as the cookie yields identical
            // data. A forged object with a bad sign falls through to "code不能为空".
            var again = Post("EmployeeInfo/Login?code=", null, d.ToString(Formatting.None));
            Assert.True(JToken.DeepEquals(d, again["data"]));
        }

        [Fact]
        public void LoginRefusals()
        {
            Is(Post("EmployeeInfo/Login?code="), -1, "code不能为空");
            // An invalid code and an openid without a bound mobile both return -2 rather than -1.
            Is(Post("EmployeeInfo/Login?code=bad.code"), -2, "invalid code");
            Is(Post("EmployeeInfo/Login?code=" + Code()), -2, "请绑定手机号");
            string forged = JsonConvert.SerializeObject(new { EmployeeInfoId = NewEmployee(NewOrganize()), LoginName = "x", sign = "x" });
            Is(Post("EmployeeInfo/Login?code=", null, forged), -1, "code不能为空");
        }

        [Fact]
        public void SendMsgSendsLogsAndWaits60s()
        {
            string mobile = NewMobile();
            NewEmployee(NewOrganize(), 1, mobile);
            Is(Post("EmployeeInfo/SendMsg?mobile=" + mobile), 1, "验证码发送成功");
            // The code is logged with SMSTypeId 2 and success, and the stub's single sent message
            // begins with it.
            string code = (string)Sql("SELECT \"Code\" FROM \"SMSLog\" WHERE \"Mobile\"=@p0 AND \"SMSTypeId\"=2 AND \"IsSuccess\"", mobile);
            Assert.Matches("^[0-9]{6}$", code);
            var sent = JArray.Parse(new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString("http://127.0.0.1:8202/sms/sent?mobile=" + mobile));
            Assert.StartsWith(code, (string)Assert.Single(sent)["content"]);
            // A second send within 60 seconds is refused, as is any mobile not held by an
            // employee.
            Is(Post("EmployeeInfo/SendMsg?mobile=" + mobile), -1, "60秒内不能重复发送");
            Is(Post("EmployeeInfo/SendMsg?mobile=" + NewMobile()), -1, "请绑定系统指定的手机号!");
        }

        [Fact]
        public void RegisterBindsOpenIdWithLoggedCode()
        {
            string mobile = NewMobile(), code = Code();
            long id = NewEmployee(NewOrganize(), 1, mobile);
            Post("EmployeeInfo/SendMsg?mobile=" + mobile);
            var vcode = Sql("SELECT \"Code\" FROM \"SMSLog\" WHERE \"Mobile\"=@p0", mobile);
            var r = Post("EmployeeInfo/Register?mobile=" + mobile + "&vcode=" + vcode + "&code=" + code);
            Assert.Equal(1, (int)r["state"]);
            Assert.Equal(id, (long)r["data"]["EmployeeInfoId"]);
            // A main account reports AccountType 0, and logging in with the same code afterwards
            // returns identical data.
            Assert.Equal(0, (int)r["data"]["AccountType"]);
            Assert.Equal(id, Sql("SELECT \"EmployeeInfoId\" FROM \"OAuthUser\" WHERE \"Openid\"=@p0 AND \"OAuthTypeId\"=1", OpenId(code)));
            Assert.True(JToken.DeepEquals(r["data"], Post("EmployeeInfo/Login?code=" + code)["data"]));
            // The same verification code is not accepted a second time.
            Is(Post("EmployeeInfo/Register?mobile=" + mobile + "&vcode=" + vcode + "&code=" + Code()), -1, "验证码错误");
        }

        [Fact]
        public void RegisterRefusals()
        {
            string mobile = NewMobile(), ok = "&code=" + Code();
            NewEmployee(NewOrganize(), 1, mobile);
            string reg = "EmployeeInfo/Register?mobile=" + mobile + "&vcode=";
            // A code sent 31 minutes ago is reported as expired, while a newer 222222 is then
            // logged as current.
            Insert("SMSLog", "SMSLogId", new { Mobile = mobile, Code = "123456", SMSTypeId = 2L, IsSuccess = true, AddTime = DateTime.Now.AddMinutes(-31) });
            Is(Post(reg + "123456" + ok), -1, "验证码过期");
            Insert("SMSLog", "SMSLogId", new { Mobile = mobile, Code = "222222", SMSTypeId = 2L, IsSuccess = true, AddTime = DateTime.Now });
            Is(Post(reg + "222222&code=bad.code"), -1, "invalid code");
            Is(Post(reg + "654321" + ok), -1, "验证码错误");
            // After the attempt with a bad OAuth code, 222222 is also refused as wrong.
            Is(Post(reg + "222222" + ok), -1, "验证码错误");
            // Empty verification code, empty OAuth code, empty mobile and unknown mobile each have
            // their own message.
            Is(Post(reg + ok), -1, "验证码不能为空");
            Is(Post(reg + "222222&code="), -1, "code不能为空");
            Is(Post("EmployeeInfo/Register?mobile=&vcode=1" + ok), -1, "手机号不能为空");
            Is(Post("EmployeeInfo/Register?mobile=" + NewMobile() + "&vcode=1" + ok), -1, "请绑定系统指定的手机号!");
        }
    }
}

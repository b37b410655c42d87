using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace WelveNix.Tests
{
    /// <summary>
    /// The started back end (./run.sh start): HTTP calls, its PostgreSQL database, and members made for a test.
    /// </summary>
    public static class Server
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("WELVENIX_URL") ?? "http://127.0.0.1:8080/";
        const string Db = "Host=127.0.0.1;Port=5433;Database=welvenix;Username=welvenix;Password=welvenix";
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(120) };
        static readonly Random random = new Random();

        /// <summary>Sends a request; cookie is the WXUserInfo (JSON) that Login returned, body is sent as JSON.</summary>
        public static JObject Call(string method, string path, object body = null, string cookie = null)
        {
            return JObject.Parse(Text(method, path, body, cookie));
        }

        public static JObject Post(string path, object body = null, string cookie = null)
        {
            return Call("POST", path, body, cookie);
        }

        public static string Text(string method, string path, object body = null, string cookie = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Url + path);
            request.Content = body == null ? new StringContent("") : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (cookie != null)
            {
                request.Headers.Add("Cookie", "WXUserInfo=" + WebUtility.UrlEncode(cookie));
            }
            var response = http.SendAsync(request).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Runs SQL with @p0, @p1 ... parameters and returns the first column of the first row.</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Db))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>Asserts a result's state and message (HandlerResult's state/msg or JsonResult's State/Msg).</summary>
        public static void Is(JObject result, int state, string msg)
        {
            Xunit.Assert.Equal(msg, (string)(result["msg"] ?? result["Msg"]));
            Xunit.Assert.Equal(state, (int)(result["state"] ?? result["State"]));
        }

        /// <summary>One column of the row whose key column equals id.</summary>
        public static object Column(string table, string column, string key, long id)
        {
            return Sql("SELECT \"" + column + "\" FROM \"" + table + "\" WHERE \"" + key + "\"=@p0", id);
        }

        /// <summary>Inserts a row and returns its key.</summary>
        public static long Insert(string table, string key, object row)
        {
            var columns = new List<string>();
            var names = new List<string>();
            var values = new List<object>();
            foreach (var property in row.GetType().GetProperties())
            {
                columns.Add("\"" + property.Name + "\"");
                names.Add("@p" + values.Count);
                values.Add(property.GetValue(row));
            }
            return Convert.ToInt64(Sql("INSERT INTO \"" + table + "\" (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", names) + ") RETURNING \"" + key + "\"", values.ToArray()));
        }

        public static string NewMobile()
        {
            lock (random)
            {
                return "139" + random.Next(10000000, 99999999);
            }
        }

        /// <summary>An organisation of its own (ExchangeRate 2), returns OrganizeId.</summary>
        public static long NewOrganize(bool autoRecharge = false, long organizeTypeId = 1, long? parentId = null)
        {
            return Insert("OrganizeInfo", "OrganizeId", new { ParentId = parentId, NavLevel = parentId == null ? 1 : 2, OrganizeTypeId = organizeTypeId, OrganizeName = "组织" + NewMobile(), AutoRecharge = autoRecharge, ExchangeRate = 2m });
        }

        /// <summary>A main account in the organisation, returns EmployeeInfoId.</summary>
        public static long NewEmployee(long organizeId, long roleId = 1, string mobile = null, long? parentId = null, string st = null)
        {
            mobile = mobile ?? NewMobile();
            return Insert("EmployeeInfo", "EmployeeInfoId", new { ParentId = parentId, OrganizeId = organizeId, EmployeeRoleId = roleId, ConsumerRoleId = 1L, EmployeeStateId = 1L, ST = st, Mobile = mobile, RealName = "会员" + mobile, LoginName = mobile, LoginPassword = "pw", PYName = "hui4 yuan2", AddTime = DateTime.Now });
        }

        /// <summary>The openid the WeChat stand-in answers for a code.</summary>
        public static string OpenId(string code)
        {
            using (var sha1 = SHA1.Create())
            {
                var hex = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes("wx-local-appid" + code))).Replace("-", "").ToLower();
                return "o" + hex.Substring(0, 27);
            }
        }

        /// <summary>Binds the employee to a WeChat code and logs in through EmployeeInfo/Login; returns the WXUserInfo JSON.</summary>
        public static string Login(long employeeInfoId)
        {
            string code = "c" + Guid.NewGuid().ToString("N");
            Insert("OAuthUser", "OAuthUserId", new { EmployeeInfoId = employeeInfoId, OAuthTypeId = 1, Openid = OpenId(code), AddTime = DateTime.Now });
            var result = Post("EmployeeInfo/Login?code=" + code);
            return result["data"].ToString(Formatting.None);
        }
    }
}

/*
 * Runs HTTP tests against the repair endpoints: creating requests, viewing them, listing,
 * uploading pictures, changing state and filing a report. Helpers seed RepairInfo rows through
 * Server.Insert and read back columns with concat_ws, so one string assertion checks several
 * fields at once. Logged-in calls pass a cookie from Server.Login; uploads write real files under
 * the repository's src folder, and the upload test deletes them afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelveNix.Tests
{
    public class RepairTests
    {
        /// <summary>
        /// Content unique to this run, so reading a saved file back proves it came from this
        /// upload.
        /// </summary>
        static readonly byte[] Image = Encoding.ASCII.GetBytes("img" + Guid.NewGuid());

        static long Member() => Server.NewEmployee(Server.NewOrganize());

        /// <summary>
        /// Seeds a repair in state 1 with title "t"; a repairer is set only when passed.
        /// </summary>
        static long Repair(long owner, long? repairer = null)
        {
            return Server.Insert("RepairInfo", "RepairInfoId", new { EmployeeInfoId = owner, RepairerId = repairer, RepairStateId = 1L, RepairTitle = "t", AddTime = DateTime.Now });
        }

        static string Msg(string path, object body, string cookie = null) => (string)Server.Post(path, body, cookie)["msg"];

        /// <summary>
        /// concat_ws skips NULL columns in PostgreSQL, so an unset column simply drops out of the
        /// joined string.
        /// </summary>
        static object Row(string columns, string table, long id) => Server.Sql("SELECT concat_ws(' ', " + columns + ") FROM \"" + table + "\" WHERE \"RepairInfoId\" = @p0", id);

        /// <summary>
        /// CallerFilePath gives this source file's compile-time path; two folders up and then src
        /// is where uploaded image URLs resolve on disk.
        /// </summary>
        static string Src([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "src"));

        static JObject Upload(string path, string cookie, string fileName)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, Server.Url + path) { Content = new MultipartFormDataContent { { new ByteArrayContent(Image), "file", fileName } } };
            // The session cookie is URL-encoded into the WXUserInfo cookie by hand, just as the
            // other helpers send it.
            request.Headers.Add("Cookie", "WXUserInfo=" + WebUtility.UrlEncode(cookie));
            // UseCookies is off so the handler's own cookie container does not replace the
            // manually added Cookie header.
            using (var http = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                return JObject.Parse(http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void PostSavesRepairAndLog()
        {
            long me = Member();
            var data = Server.Post("RepairInfo/Post", new { DefectPosition = "门口", RepairDetail = "灯坏了", RepairTypeId = 2, RepairTitle = "灯", SubmitPosition = "一楼" }, Server.Login(me))["data"];
            long id = (long)data["RepairInfoId"];
            // The new request is stored under the caller from the cookie, in state 1.
            Assert.Equal($"{me} 1 门口", Row("\"EmployeeInfoId\", \"RepairStateId\", \"DefectPosition\"", "RepairInfo", id));
            // The reply's RepairLogId matches a RepairLog row for the same repair, which carries
            // type, title, detail and submit position.
            Assert.Equal($"{data["RepairLogId"]} 2 灯 灯坏了 一楼", Row("\"RepairLogId\", \"RepairTypeId\", \"RepairTitle\", \"RepairDetail\", \"SubmitPosition\"", "RepairLog", id));
        }

        [Fact]
        public void PostRefusesIncompleteOrBlacklisted()
        {
            long me = Member(), barred = Member();
            Server.Insert("BlackList", "BlackListId", new { EmployeeInfoId = barred });
            string cookie = Server.Login(me);
            var full = new { DefectPosition = "p", RepairDetail = "d", RepairTypeId = 1 };
            // Each required field is dropped in turn; each gap has its own message.
            Assert.Equal("请填写缺陷位置!", Msg("RepairInfo/Post", new { full.RepairDetail, full.RepairTypeId }, cookie));
            Assert.Equal("请填写缺陷详情!", Msg("RepairInfo/Post", new { full.DefectPosition, full.RepairTypeId }, cookie));
            Assert.Equal("请选择缺陷类型!", Msg("RepairInfo/Post", new { full.DefectPosition, full.RepairDetail }, cookie));
            Assert.Equal("无法报修，请联系管理员!", Msg("RepairInfo/Post", full, Server.Login(barred)));
            Assert.Equal("请登录!", Msg("RepairInfo/Post", full));
            // None of the refused calls left a RepairInfo row.
            Assert.Equal(0L, Server.Sql("SELECT count(*) FROM \"RepairInfo\" WHERE \"EmployeeInfoId\" IN (@p0, @p1)", me, barred));
        }

        [Fact]
        public void GetShowsRepairWithPicturesAndCities()
        {
            long me = Member(), id = Repair(me);
            long pic = Server.Insert("RepairPic", "RepairPicId", new { RepairInfoId = id, ImgUrl = "/a.jpg" });
            long reportPic = Server.Insert("RepairReportPic", "RepairReportPicId", new { RepairInfoId = id, ImgUrl = "/b.jpg" });
            string city = "城" + Server.NewMobile(), gone = "城" + Server.NewMobile();
            Server.Insert("CityInfo", "CityId", new { CityName = city });
            // A city with DeleteTime set must not appear in the city list.
            Server.Insert("CityInfo", "CityId", new { CityName = gone, DeleteTime = DateTime.Now });
            string cookie = Server.Login(me);
            var data = Server.Call("GET", "RepairInfo/Get/" + id, null, cookie)["data"];
            Assert.Equal(me, (long)data["EmployeeInfoId"]);
            Assert.Equal(pic, (long)data["ImgList"].Single()["RepairPicId"]);
            var cities = data["CityList"].Select(c => (string)c["CityName"]).ToList();
            Assert.Contains(city, cities);
            Assert.DoesNotContain(gone, cities);
            Assert.Equal(reportPic, (long)Server.Call("GET", "RepairInfo/GetReport/" + id, null, cookie)["data"]["ImgList"].Single()["RepairReportPicId"]);
            Assert.Contains(city, Server.Post("RepairInfo/CityList", null, cookie)["data"].Select(c => (string)c["CityName"]));
            Assert.Equal("请登录!", (string)Server.Call("GET", "RepairInfo/Get/" + id)["msg"]);
            string stranger = Server.Login(Member());
            foreach (string path in new[] { "Get/", "GetReport/" })
                Assert.Equal(JTokenType.Null, Server.Call("GET", "RepairInfo/" + path + id, null, stranger)["data"].Type);
        }

        [Fact]
        public void ListShowsOnlyOwnRepairs()
        {
            long me = Member(), other = Member(), mine = Repair(me);
            Repair(other);
            // The body asks for another member's repairs, but only the caller's own repair comes
            // back.
            var rows = Server.Post("api/Repair/List", new { EmployeeInfoId = other }, Server.Login(me))["rows"];
            Assert.Equal(mine, (long)rows.Single()["RepairInfoId"]);
        }

        [Fact]
        public void UploadsSavePicturesWithTheirRows()
        {
            long me = Member(), id = Repair(me), log = Server.Insert("RepairLog", "RepairLogId", new { RepairInfoId = id });
            string cookie = Server.Login(me), url = null, report = null;
            try
            {
                // Upper-case extensions are accepted; passing LogId also links the same picture to
                // that log entry.
                Assert.Equal(1, (int)Upload("RepairInfo/AddPic?Id=" + id + "&LogId=" + log, cookie, "a.PNG")["state"]);
                url = (string)Server.Sql("SELECT \"ImgUrl\" FROM \"RepairPic\" WHERE \"RepairInfoId\" = @p0", id);
                Assert.Equal(url, Server.Sql("SELECT \"ImgUrl\" FROM \"RepairLogPic\" WHERE \"RepairLogId\" = @p0", log));
                Assert.Equal(1, (int)Upload("RepairInfo/AddReportPic?Id=" + id, cookie, "b.gif")["state"]);
                report = (string)Server.Sql("SELECT \"ImgUrl\" FROM \"RepairReportPic\" WHERE \"RepairInfoId\" = @p0", id);
                Assert.StartsWith("/ImgUpload/Repair/", url);
                Assert.StartsWith("/ImgUpload/Repair/Report/", report);
                // Comparing the bytes on disk with Image shows the stored URL points at this
                // upload.
                Assert.Equal(Image, File.ReadAllBytes(Src() + url));
                Assert.Equal(Image, File.ReadAllBytes(Src() + report));
            }
            finally
            {
                // Runs even when an assertion fails, so saved files do not build up under src;
                // URLs not yet read are null and skipped.
                foreach (var saved in new[] { url, report }.Where(u => u != null))
                {
                    File.Delete(Src() + saved);
                }
            }
        }

        [Fact]
        public void UploadsRefuseMissingOrNonImageFiles()
        {
            long me = Member(), id = Repair(me);
            string cookie = Server.Login(me);
            foreach (string path in new[] { "RepairInfo/AddPic?Id=" + id + "&LogId=0", "RepairInfo/AddReportPic?Id=" + id })
            {
                // A non-image file gets state -1, and a call with no file at all gets the
                // not-found message.
                Assert.Equal(-1, (int)Upload(path, cookie, "a.txt")["state"]);
                Assert.Equal("未找到图片", Msg(path, null, cookie));
                Assert.Equal("请登录!", Msg(path, null));
            }
            // Neither endpoint stored a picture row for the refused uploads.
            Assert.Equal(0L, Server.Sql("SELECT (SELECT count(*) FROM \"RepairPic\" WHERE \"RepairInfoId\" = @p0) + (SELECT count(*) FROM \"RepairReportPic\" WHERE \"RepairInfoId\" = @p0)", id));
        }

        [Fact]
        public void ChangeStateByOwnerOrRepairerNeedsCostForState3()
        {
            long owner = Member(), repairer = Member(), id = Repair(owner, repairer);
            string path = "RepairInfo/ChangeState?RepairInfoId=" + id + "&StateId=", cookie = Server.Login(repairer);
            // The owner may move the repair to state 2 with no cost.
            Assert.Equal(1, (int)Server.Post(path + "2&RepairCost=", null, Server.Login(owner))["state"]);
            Assert.Equal("维修费用为金额", Msg(path + "3&RepairCost=", null, cookie));
            // The refused state-3 change left state 2 and a NULL cost, which concat_ws drops,
            // hence just "2".
            Assert.Equal("2", Row("\"RepairStateId\", \"RepairCost\"", "RepairInfo", id));
            Assert.Equal(1, (int)Server.Post(path + "3&RepairCost=12.5", null, cookie)["state"]);
            Assert.Equal("无操作权限", Msg(path + "4&RepairCost=1", null, Server.Login(Member())));
            // The stranger's refused change left the repairer's state 3 and the cost 12.5 stored
            // as 12.50.
            Assert.Equal("3 12.50", Row("\"RepairStateId\", \"RepairCost\"", "RepairInfo", id));
        }

        [Fact]
        public void RepairReportByRepairerCompletesAndTellsOwner()
        {
            long owner = Member(), repairer = Member(), id = Repair(owner, repairer);
            string cookie = Server.Login(repairer);
            // The owner is not the repairer, and the report is refused with the same network-error
            // message as a missing id.
            Assert.Equal("网络错误!", Msg("RepairInfo/RepairReport", new { RepairInfoId = id, RepairReport = "x" }, Server.Login(owner)));
            Assert.Equal("网络错误!", Msg("RepairInfo/RepairReport", new { RepairReport = "x" }, cookie));
            Assert.Equal(1, (int)Server.Post("RepairInfo/RepairReport", new { RepairInfoId = id, RepairReport = "换灯" }, cookie)["state"]);
            // The trailing "t" is PostgreSQL's text for the true RepairTime IS NOT NULL, not the
            // title; state becomes 5.
            Assert.Equal("5 换灯 t", Row("\"RepairStateId\", \"RepairReport\", \"RepairTime\" IS NOT NULL", "RepairInfo", id));
            // The owner gets an unread (f) type-5 message whose link carries the repair id, state
            // 5 and the owner id.
            Assert.Equal($"5 /pages/baogao/index?eid={id}&isCheck=true&RepairStateId=5&EmployeeInfoId={owner} f", Server.Sql("SELECT concat_ws(' ', \"MsgTypeId\", \"MsgLink\", \"IsRead\") FROM \"MsgInfo\" WHERE \"ToId\" = @p0", owner));
        }
    }
}

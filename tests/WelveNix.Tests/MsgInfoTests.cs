/*
 * Seeds two messages for a fresh employee and one for someone else. MsgInfo/Home must return the
 * newest own message as f1 and the unread count as f2, and must refuse callers who are not logged
 * in.
 */
using System;
using Xunit;

namespace WelveNix.Tests
{
    public class MsgInfoTests
    {
        [Fact]
        public void HomeShowsLatestMessageAndUnreadCount()
        {
            long employee = Server.NewEmployee(Server.NewOrganize());
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = employee, MsgContent = "旧", IsRead = false, AddTime = DateTime.Now });
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = employee, MsgContent = "新", IsRead = true, AddTime = DateTime.Now });
            // The other employee's unread message must not raise the count.
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = Server.NewEmployee(Server.NewOrganize()), MsgContent = "别人", IsRead = false });
            var data = Server.Post("MsgInfo/Home", null, Server.Login(employee))["data"];
            Assert.Equal("新", (string)data["f1"]["MsgContent"]);
            // Only "旧" is unread, so the count is 1.
            Assert.Equal(1, (int)data["f2"]);
            Assert.Equal("请登录!", (string)Server.Post("MsgInfo/Home")["msg"]);
        }
    }
}

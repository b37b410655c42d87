using Xunit;

namespace WelveNix.Tests
{
    public class EmployeeInfoTests
    {
        [Fact]
        public void HomePageShowsBalanceAndUnreadCount()
        {
            long employee = Server.NewEmployee(Server.NewOrganize());
            Server.Insert("EmployeeBalance", "RelId", new { EmployeeInfoId = employee, Point = 12.5m });
            Server.Insert("MsgInfo", "MsgInfoId", new { ToId = employee, MsgContent = "m", IsRead = false });
            var result = Server.Post("EmployeeInfo/HomePage", null, Server.Login(employee));
            Assert.Equal(1, (int)result["state"]);
            Assert.Equal(12.5m, (decimal)result["data"]["balance"]);
            Assert.Equal(1, (int)result["data"]["cont"]);
        }
    }
}

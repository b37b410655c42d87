/*
 * Fetches the site root with GET and checks that the returned page holds the back-end heading.
 */
using Xunit;

namespace WelveNix.Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomePageRendersIndexView()
        {
            Assert.Contains("<h1>Back end</h1>", Server.Text("GET", ""));
        }
    }
}

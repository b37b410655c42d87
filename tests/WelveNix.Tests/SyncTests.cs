/*
 * Checks that the running back end's Sync/test echoes a posted sign in its raw reply.
 */
using System;
using Xunit;

namespace WelveNix.Tests
{
    public class SyncTests
    {
        [Fact]
        public void TestEchoesSign()
        {
            string sign = Guid.NewGuid().ToString("N");
            // The whole body must be a JSON string: two spaces, a colon, then the sign.
            Assert.Equal("\"  :" + sign + "\"", Server.Text("POST", "Sync/test", new { sign }));
        }
    }
}

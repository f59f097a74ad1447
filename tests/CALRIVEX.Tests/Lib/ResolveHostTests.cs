using System.Diagnostics;
using CALRIVEX.Lib.ResolveHost;
using Xunit;

namespace CALRIVEX.Tests.Lib
{
    public class ResolveHostTests
    {
        [Fact]
        public void LocalhostResolvesToLoopback()
        {
            string ip = "";
            Assert.True(new ClsResolveHostName().ResolveHostName("localhost", 5000, ref ip));
            Assert.Equal("127.0.0.1", ip);
        }

        [Fact]
        public void UnknownNameFailsWithinTheTimeout()
        {
            string ip = "unchanged";
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(new ClsResolveHostName().ResolveHostName("no-such-host.invalid", 1000, ref ip));
            // The .invalid domain is reserved and never resolves. The 3000 ms bound leaves slack
            // over the 1000 ms timeout passed in.
            Assert.True(watch.ElapsedMilliseconds < 3000, watch.ElapsedMilliseconds + " ms");
            Assert.Equal("unchanged", ip);
        }
    }
}

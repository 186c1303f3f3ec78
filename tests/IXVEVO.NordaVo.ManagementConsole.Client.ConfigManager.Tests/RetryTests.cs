using System;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using Xunit;

namespace IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager.Tests
{
    /// <summary>
    /// The client's retry helper (036), over the client's message bus.
    /// </summary>
    public class RetryTests
    {
        [Fact]
        public void DoRunsTheActionAndReturnsItsResult()
        {
            int runs = 0;
            int result = Retry.Do<int, BalloonNotificationPayload>(() => ++runs * 42, TimeSpan.Zero, new BalloonNotificationPayload { Message = "retry" });

            Assert.Equal(1, runs);
            Assert.Equal(42, result);
        }
    }
}

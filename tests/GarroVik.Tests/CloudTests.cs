using System;
using System.Collections.Concurrent;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The program's cloud calls, through its own classes, answered by the cloud stand-in (TestCloud).
    /// </summary>
    public class CloudTests
    {
        // The sign-in's error path no window test takes (AccountTests: a wrong password): an account the cloud does not have.
        [Fact]
        public void SignInIsRefusedForAnAccountTheCloudDoesNotHave()
        {
            var socket = AirSocket.Shares;
            var results = new ConcurrentQueue<AirMsgType>();
            EventHandler<AirEventArgs> handler = (sender, e) => results.Enqueue(e.Type);
            socket.LoginCallBack += handler;
            try
            {
                socket.Login("nobody@garrovik.test", TestCloud.TryPassword, false, false);

                Assert.True(results.TryPeek(out var result));
                Assert.Equal(AirMsgType.UserLoginAccountDoesnotExist, result);
            }
            finally
            {
                socket.LoginCallBack -= handler;
            }
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelviRix.Message;
using MelviRix.Platform;
using MelviRix.Test.Base;
using MelviRix.TestServer;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The client's data model (ProTESTApp's TestServerDataModel) against the real server. It
    /// calls the server's port of the client's .config: here the test server's, set in its place.
    /// The tests' .config keeps the session alive every second (KeepAliveInterval).
    /// </summary>
    [Collection("ConfigData")]
    public class TestServerDataModelTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public TestServerDataModelTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TheClientLogsInKeepsItsSessionReadsTheDevicesAndLogsOut()
        {
            TestServerDataModel model = TestServerDataModel.DataModel;
            typeof(TestServerDataModel).GetField("servicePort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, new Uri(server.Uri).Port);
            ServerInfo info;
            Version serverVersion, clientVersion;
            TimeSpan diff;

            Assert.Equal(ErrorCode.PasswordError, model.Login("127.0.0.1", "admin", "wrong", DateTime.Now, out info, out serverVersion, out clientVersion, out diff));
            Assert.Equal(ErrorCode.None, model.Login("127.0.0.1", "admin", "", DateTime.Now, out info, out serverVersion, out clientVersion, out diff));
            try
            {
                Assert.Equal(new object[] { "admin", true, 1, true }, new object[] { model.CurrentUser.Name, model.CurrentUser.IsAdmin, info.OnlineClientNum, model.IsLocalAccess });
                Assert.Equal(serverVersion.ToString(2), clientVersion.ToString(2));
                Assert.Equal("admin", model.GetUserName(model.CurrentUser.ID));

                long id = DeviceOperationTests.Add(DeviceOperationTests.NewDevice("Client's device", "Ethernet,192.168.1.1,34596,YOKOGAWA-VZ20X,1,1000,10000,,,"));
                Assert.DoesNotContain(model.DeviceList, d => d.ID == id);
                model.RefreshDeviceList();
                Assert.Equal("Client's device", model.DeviceList.Single(d => d.ID == id).Name);

                // the session outlives the server's timeout of 5 s without a call of the test's
                Thread.Sleep(6000);
                Assert.Equal(ErrorCode.None, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));
            }
            finally
            {
                model.Logout();
            }
            Assert.Equal(ErrorCode.NotLogin, TestServiceExecutor.Execute(c => c.GetServerInfo(out info)));

            // a server that is not running answers an error on each try, not an exception
            TestServiceExecutor.Open(String.Format("net.tcp://127.0.0.1:{0}/TestService", ServerFixture.FreePort()));
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(ErrorCode.CommunicationWithServerError, TestServiceExecutor.Execute(c => c.Login(clientVersion, DateTime.Now, "admin", ServerFixture.Hash(""), out serverVersion, out diff)));
            }
        }
    }
}

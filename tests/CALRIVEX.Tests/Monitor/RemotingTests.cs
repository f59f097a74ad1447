/*
 * Opens a Remoting server channel under a unique name and connects a client to it. It sends a
 * request carrying start and error notices and checks that the server's event hands over the same
 * values. The handler runs on another thread, so the test waits on a reset event for up to ten
 * seconds before reading the captured object.
 */
using System;
using System.Threading;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.RemoteTransObject;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>The .NET Remoting link between the controlling process and a monitor window.</summary>
    public class RemotingTests
    {
        [Fact]
        public void MessageSentByClientArrivesAtServerWithItsNotices()
        {
            string channel = "CALRIVEXtest" + Guid.NewGuid().ToString("N");
            ClsServer server = new ClsServer();
            EventObj received = null;
            ManualResetEvent arrived = new ManualResetEvent(false);
            server.SendReceiveMessage += e => { received = e; arrived.Set(); };
            // The server channel must exist before the client sends. The GUID in its name keeps
            // runs from sharing a channel.
            server.create_server_channel(channel);

            ClsClient client = new ClsClient();
            client.ServerChannelName = channel;
            client.make_client_channel();
            EventObj sent = new EventObj();
            sent.EventNo = clsCommon.PROTOCOL.EventNo.REQ;
            sent.FunctionNo = clsCommon.PROTOCOL.FunctionNo.LoadViewSetting;
            sent.StartNotice = new clsStartNotification { PortNo = 8081, LocalIPAddress = "127.0.0.1", ASC970ServerIPAddress = "127.0.0.1", UserID = 7 };
            sent.ErrorNotice = new clsErrorNotification { ErrorCode = -2319, ErrorMes = "audio" };

            Assert.True(client.sendmessage(sent));
            Assert.True(arrived.WaitOne(10000));
            Assert.Equal(clsCommon.PROTOCOL.FunctionNo.LoadViewSetting, received.FunctionNo);
            // Comparing one object array checks every notice field at once and shows all of them
            // when one differs.
            Assert.Equal(new object[] { 8081, "127.0.0.1", "127.0.0.1", 7, -2319, "audio" },
                new object[] { received.StartNotice.PortNo, received.StartNotice.LocalIPAddress, received.StartNotice.ASC970ServerIPAddress,
                    received.StartNotice.UserID, received.ErrorNotice.ErrorCode, received.ErrorNotice.ErrorMes });

            // With no controlling process on the channel the send fails, and the monitor ends.
            ClsClient orphan = new ClsClient();
            orphan.ServerChannelName = channel + "none";
            orphan.make_client_channel();
            // Making the client channel does not fail without a server. The failure shows only
            // when the message is sent.
            Assert.False(orphan.sendmessage(sent));
        }
    }
}

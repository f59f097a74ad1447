using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIVEX.control;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.Tests.XML;
using Xunit;

namespace CALRIVEX.Tests.ControlProgram
{
    /// <summary>
    /// The control program as the controlling process of a monitor window, over the real IPC link.
    /// Each side runs in an application domain of its own, as in its own process (Mono takes one
    /// IPC server channel a domain).
    /// </summary>
    public class MonitorLinkTests : IClassFixture<LoginFixture>
    {
        private readonly LoginFixture fixture;

        public MonitorLinkTests(LoginFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AStartedWindowGetsItsSettingsAndTablesThenFinish()
        {
            ControlSide control = Create<ControlSide>("control");
            control.Start(new Settings { Info = fixture.Info });
            // Window 1's side, as the monitor program joins it: its server, then its start notice.
            WindowSide window = Create<WindowSide>("window");
            window.Start();
            Assert.True(window.Send(new EventObj { EventNo = 2, FunctionNo = 1, MonitorWindowNumber = 1 }));
            int expected = 1 + fixture.Info.UnitIdList.Count;
            for (int i = 0; i < 100 && window.Got.Length < expected; i++) Thread.Sleep(100);

            EventObj[] got = window.Got;
            EventObj load = got[0];
            Assert.Equal(new object[] { clsCommon.PROTOCOL.EventNo.REQ, clsCommon.PROTOCOL.FunctionNo.LoadViewSetting, 1, 50001, "127.0.0.1", "127.0.0.1", 1, false, "OpeLog" },
                new object[] { load.EventNo, load.FunctionNo, load.MonitorWindowNumber, load.StartNotice.PortNo, load.StartNotice.LocalIPAddress,
                    load.StartNotice.ASC970ServerIPAddress, load.StartNotice.UserID, load.IsFace, load.OpeLogFolderPath });
            Assert.Equal(fixture.Info.UnitIdList.Select(u => (int)u), got.Skip(1).Select(e => e.RecRddNotify.xml_unitNumber));

            // A window's other messages go to the host; Finish goes to every started window.
            Assert.True(window.Send(new EventObj { FunctionNo = 18, MonitorWindowNumber = 1 }));
            Assert.Equal(new[] { 18 }, control.Others);
            control.Finish();
            Assert.Equal(clsCommon.PROTOCOL.FunctionNo.Finish, window.Got.Last().FunctionNo);
        }

        private static T Create<T>(string name)
        {
            AppDomain domain = AppDomain.CreateDomain(name + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>The logged-in server information, read where the test logged in.</summary>
        public class Settings : MarshalByRefObject
        {
            public CALRIVEX.Lib.XML.XMLServerInfo Info;

            public List<EventObj> For(int window)
            {
                return ClsMonitorLink.ViewSettings(Info, window, "127.0.0.1", null, null, null, null, "OpeLog");
            }
        }

        public class ControlSide : MarshalByRefObject
        {
            private ClsMonitorLink link;
            private readonly List<int> others = new List<int>();

            public void Start(Settings settings)
            {
                link = new ClsMonitorLink(settings.For);
                link.Received += e => { lock (others) others.Add(e.FunctionNo); };
                link.Start("CALRIVEX.monitor.exe", 0);
            }

            public int[] Others
            {
                get { lock (others) return others.ToArray(); }
            }

            public void Finish()
            {
                link.Finish();
            }
        }

        public class WindowSide : MarshalByRefObject
        {
            private readonly List<EventObj> got = new List<EventObj>();
            private ClsClient client;

            public void Start()
            {
                ClsServer server = new ClsServer();
                server.SendReceiveMessage += e => { lock (got) got.Add(e); };
                server.create_server_channel(ClsMonitorLink.MonitorChannelPrefix + "1");
                client = new ClsClient();
                client.make_client_channel();
            }

            public bool Send(EventObj message)
            {
                return client.sendmessage(message);
            }

            public EventObj[] Got
            {
                get { lock (got) return got.ToArray(); }
            }
        }
    }
}

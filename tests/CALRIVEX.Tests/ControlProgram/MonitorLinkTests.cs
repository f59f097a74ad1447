using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using CALRIVEX.control;
using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.XML;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.Tests.XML;
using Xunit;

namespace CALRIVEX.Tests.ControlProgram
{
    /// <summary>
    /// The control program as the controlling process of monitor windows, over the real IPC link.
    /// Each side runs in an application domain of its own, as in its own process (Mono takes one
    /// IPC server channel a domain). The server's data is a copy of the stand-in's with four
    /// monitor ports (port_n 5000n).
    /// </summary>
    public class MonitorLinkTests : IClassFixture<LoginFixture>, IDisposable
    {
        private readonly string data = Path.Combine(Path.GetTempPath(), "linkdata" + Guid.NewGuid().ToString("N"));
        private readonly List<AppDomain> domains = new List<AppDomain>();

        public MonitorLinkTests()
        {
            foreach (string file in Directory.GetFiles(LoginFixture.DataFolder, "*", SearchOption.AllDirectories))
            {
                string copy = data + file.Substring(LoginFixture.DataFolder.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Edit("serverinfo.xml", "port_1=\"50001\"", "port_1=\"50001\" port_2=\"50002\" port_3=\"50003\" port_4=\"50004\"");
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, data);
        }

        public void Dispose()
        {
            // The domains' channels are closed with them, so the next test can publish the same ones.
            domains.ForEach(AppDomain.Unload);
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, LoginFixture.DataFolder);
            Directory.Delete(data, true);
        }

        private void Edit(string file, string from, string to)
        {
            string path = Path.Combine(data, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        [Fact]
        public void AStartedWindowGetsItsSettingsAndTablesThenFinish()
        {
            ControlSide control = Create<ControlSide>("control");
            control.Start();
            WindowSide window = Create<WindowSide>("window");
            window.Start(1);
            Assert.True(window.SendStartNotice());
            EventObj[] got = window.WaitFor(3);

            EventObj load = got[0];
            Assert.Equal(new object[] { clsCommon.PROTOCOL.EventNo.REQ, clsCommon.PROTOCOL.FunctionNo.LoadViewSetting, 1, 50001, "127.0.0.1", "127.0.0.1", 1, false, "OpeLog" },
                new object[] { load.EventNo, load.FunctionNo, load.MonitorWindowNumber, load.StartNotice.PortNo, load.StartNotice.LocalIPAddress,
                    load.StartNotice.ASC970ServerIPAddress, load.StartNotice.UserID, load.IsFace, load.OpeLogFolderPath });
            Assert.Equal(new[] { 1, 2 }, got.Skip(1).Select(e => e.RecRddNotify.xml_unitNumber));

            // A window's other messages go to the host; Finish goes to every started window.
            Assert.True(window.Send(new EventObj { FunctionNo = 18, MonitorWindowNumber = 1 }));
            Assert.Equal(new[] { 18 }, control.Others);
            control.Finish();
            Assert.Equal(clsCommon.PROTOCOL.FunctionNo.Finish, window.Got.Last().FunctionNo);
        }

        [Fact]
        public void WindowsStartingAtOnceEachGetTheirSettingsAndLaterTheChangedTables()
        {
            ControlSide control = Create<ControlSide>("control");
            control.Start();
            WindowSide[] windows = Enumerable.Range(1, 4).Select(n => Create<WindowSide>("window" + n)).ToArray();
            for (int n = 1; n <= 4; n++) windows[n - 1].Start(n);
            // Their start notices leave together, each from a thread of its own.
            Barrier start = new Barrier(windows.Length);
            Thread[] senders = windows.Select(w => new Thread(() => { start.SignalAndWait(); Assert.True(w.SendStartNotice()); })).ToArray();
            Array.ForEach(senders, t => t.Start());
            Array.ForEach(senders, t => t.Join());

            Assert.Equal(new[] { 50001, 50002, 50003, 50004 }, windows.Select(w => w.WaitFor(3).Single(e => e.FunctionNo == clsCommon.PROTOCOL.FunctionNo.LoadViewSetting).StartNotice.PortNo));

            // The server's camera-ID list of unit 1 changes (camera 4's VISVR ID 1 becomes 7): the
            // watch's handler downloads it again and every window gets the new tables.
            Edit(@"01/visvrcameraid.xml", "VISVRCamID=\"1\"", "VISVRCamID=\"7\"");
            Edit("unitinfo.xml", "<Unit UnitID=\"1\" UnitName=\"Unit1\" MainIPA=\"127.0.0.1\" BackupIPA=\"0.0.0.0\" DBUpdateTime=\"20240101000000\"",
                "<Unit UnitID=\"1\" UnitName=\"Unit1\" MainIPA=\"127.0.0.1\" BackupIPA=\"0.0.0.0\" DBUpdateTime=\"20240201000000\"");
            Assert.Equal(0, control.ServerChanged());
            foreach (WindowSide window in windows)
            {
                EventObj[] tables = window.WaitFor(7).Skip(3).ToArray();
                Assert.Equal(new[] { clsCommon.PROTOCOL.FunctionNo.RecRddNotify, clsCommon.PROTOCOL.FunctionNo.RecRddNotify,
                    clsCommon.PROTOCOL.FunctionNo.ASR500CamIDNotify, clsCommon.PROTOCOL.FunctionNo.VISVRCamIDNotify }, tables.Select(e => e.FunctionNo));
                Assert.Equal("7", XMLServerInfo.getVISVRCameraID(1, "127.0.0.1", tables[3].VISVRCamID));
            }
        }

        private T Create<T>(string name)
        {
            AppDomain domain = AppDomain.CreateDomain(name + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
            domains.Add(domain);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        /// <summary>The control program's side, joined as MonitorWindow joins it (the trees aside).</summary>
        public class ControlSide : MarshalByRefObject
        {
            private XMLServerInfo info;
            private ClsMonitorLink link;
            private readonly List<int> others = new List<int>();

            public void Start()
            {
                info = LoginFixture.Login(1);
                Assert.Equal(0, info.isLatest());
                // One video-server camera-ID table for every window, as MonitorWindow keeps it.
                DataTable visvrCamIDs = ClsServerTables.CameraIDs(info, true);
                link = new ClsMonitorLink(window => ClsMonitorLink.ViewSettings(info, window, "127.0.0.1", ClsServerTables.CameraIDs(info, false), visvrCamIDs, null, null, "OpeLog"));
                link.Received += e => { lock (others) others.Add(e.FunctionNo); };
                link.Start("CALRIVEX.monitor.exe", 0);
            }

            /// <summary>What the DB-change watch's handler does: download again, then the tables to the windows.</summary>
            public int ServerChanged()
            {
                int result = info.isLatest();
                if (result == 0)
                {
                    link.SendTables(info, ClsServerTables.CameraIDs(info, false), ClsServerTables.CameraIDs(info, true));
                }
                return result;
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

        /// <summary>Window n's side, as the monitor program joins it: its server, then its client.</summary>
        public class WindowSide : MarshalByRefObject
        {
            private readonly List<EventObj> got = new List<EventObj>();
            private ClsClient client;
            private int number;

            public void Start(int window)
            {
                number = window;
                ClsServer server = new ClsServer();
                server.SendReceiveMessage += e => { lock (got) got.Add(e); };
                server.create_server_channel(ClsMonitorLink.MonitorChannelPrefix + window);
                client = new ClsClient();
                client.make_client_channel();
            }

            public bool SendStartNotice()
            {
                return Send(new EventObj { EventNo = 2, FunctionNo = 1, MonitorWindowNumber = number });
            }

            public bool Send(EventObj message)
            {
                return client.sendmessage(message);
            }

            /// <summary>What arrived once count messages have (or after 10 s).</summary>
            public EventObj[] WaitFor(int count)
            {
                for (int i = 0; i < 100 && Got.Length < count; i++) Thread.Sleep(100);
                return Got;
            }

            public EventObj[] Got
            {
                get { lock (got) return got.ToArray(); }
            }
        }
    }
}

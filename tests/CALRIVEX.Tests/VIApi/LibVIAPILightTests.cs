/*
 * Exercises LibVIAPILight against StandInServer, a video server run in-process on a loopback port.
 * Connect only sets address, port and credentials; Open does the login, and WithOpenLib wraps a
 * test between Open and Close on a fresh server. WithEditedData loads the server's embedded XML
 * data, applies an edit, saves it to a temp file and starts a server on that file, so a test can
 * add motion or change the time zone or the password. Search results are text lines in UTC, and
 * Line builds the expected ones, while the server's data and the per-minute map use server time.
 * Preset and PTZ effects are checked by polling with WaitUntil.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CALRIVEX.Lib.VIApi;
using VIServer;
using Xunit;

namespace CALRIVEX.Tests.VIApi
{
    /// <summary>LibVIAPILight (the camera control panel's video-server client) against the server stand-in.</summary>
    public class LibVIAPILightTests
    {
        /// <summary>
        /// The user name and the default password match the server's built-in data; tests that
        /// change the password in the data pass the new one here.
        /// </summary>
        private static LibVIAPILight Connect(StandInServer server, string password = "admin")
        {
            LibVIAPILight lib = new LibVIAPILight();
            lib.IPAddr = "127.0.0.1";
            lib.Port = (ushort)server.Port;
            lib.UserName = "admin";
            lib.Password = password;
            lib.HttpTimeout = 5;
            return lib;
        }

        /// <summary>Runs test with a LibVIAPILight opened on a fresh server, then closes it.</summary>
        private static void WithOpenLib(Action<LibVIAPILight, StandInServer> test)
        {
            using (StandInServer server = new StandInServer())
            {
                LibVIAPILight lib = Connect(server);
                Assert.Equal(0, lib.Open());
                Assert.True(lib.IsOpened());
                test(lib, server);
                Assert.Equal(0, lib.Close());
                Assert.False(lib.IsOpened());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenFailsWithoutServerOrWithWrongPassword(bool serverRunning)
        {
            using (StandInServer server = new StandInServer())
            {
                // Disposing the server before connecting leaves nothing listening on its port, so
                // Open fails on the connection rather than on the login.
                if (!serverRunning)
                {
                    server.Dispose();
                }
                // With the server running, the wrong password is used instead; both cases must
                // give the same -3.
                LibVIAPILight lib = Connect(server, serverRunning ? "wrong" : "admin");
                lib.HttpTimeout = 2;
                int errorCode = 0;
                // ErrorEnable is set to 1 so the failure also arrives through evError, whose code
                // must match Open's return value.
                lib.ErrorEnable = 1;
                lib.evError += (s, e) => errorCode = e.ErrorCode;
                Assert.Equal(-3, lib.Open());
                Assert.Equal(-3, errorCode);
                Assert.False(lib.IsOpened());
            }
        }

        [Fact]
        public void CameraAndServerInfoComeFromTheServer()
        {
            WithOpenLib((lib, server) =>
            {
                Assert.Equal(2, lib.GetNumCamera());
                // Camera index 0 is the camera with ID 1, on channel 1.
                CameraInfo cam = lib.GetCameraInfo(0);
                Assert.Equal(1, cam.CameraID);
                Assert.Equal("Entrance", cam.CameraName);
                Assert.Equal(1u, cam.Ch);
                Assert.Equal(1, cam.PTZ);
                Assert.Equal("PTZ", cam.Type);
                Assert.Equal(5, lib.GetCameraInfo(1).Format);
                Assert.Equal("Dome camera", lib.GetDeviceInfo(0).DeviceName);
                ServerInfo info = lib.GetServerInfo();
                Assert.Equal("VI-STANDIN", info.ServerName);
                Assert.Equal("00-00-5E-00-53-01", info.ServerSerial);
                Assert.Equal("GMT09:00;540", info.TimeZone);
            });
        }

        [Fact]
        public void SearchGivesTheRecordedSpansAsTextLines()
        {
            WithOpenLib((lib, server) =>
            {
                lib.SearchResultFilterEndTime = 0;
                Assert.Equal(0, lib.Search(new uint[] { 1, 2 }, "2024/01/10U00:00:00", "2024/01/10U12:00:00", 0x104, 0));
                // server time is UTC+9: 18:00:30 there is 09:00:30 UTC; camera 2's span is all motion
                string expected = Line(1, "09:00:30", "09:20:10", "SCH") + Line(1, "09:40:00", "10:00:00", "SCH") + Line(2, "01:00:00", "01:10:00", "VMD");
                Assert.Equal(expected, lib.SearchResult);
            });
            // A server west of UTC keeps the sign of its offset.
            Assert.Equal("2,2024/01/10 15:00:00,2024/01/10 15:10:00,VMD,0,-05:00,0\r\n", WithEditedData(xml => xml.SetAttributeValue("timeZone", "GMT-05:00;-300"), "admin", lib =>
            {
                lib.SearchResultFilterEndTime = 0;
                // Camera 2 records 10:00–10:10 server time: under GMT+9 that is 01:00 UTC, and
                // under GMT-05:00 it is 15:00 UTC, inside this 12:00–18:00 window, which shows the
                // window is in UTC too; the offset field becomes -05:00.
                Assert.Equal(0, lib.Search(new uint[] { 2 }, "2024/01/10U12:00:00", "2024/01/10U18:00:00", 0x104, 0));
                return lib.SearchResult;
            }));
        }

        [Fact]
        public void SearchKeepsRunsWithoutMotionAsScheduleAndGivesEachRunOnce()
        {
            // Camera 1 records 18:00:30-18:20:10 and 18:40-19:00 (server time); motion in the first
            // run, in the gap between them and in the second run, then in the second run only.
            Assert.Equal(Line(1, "09:05:00", "09:06:00", "VMD") + Line(1, "09:50:00", "09:51:00", "VMD"),
                SearchWithMotion("18:05:00", "18:30:00", "18:50:00"));
            // In the first case motion at 18:30 falls in the gap and adds no line, and each run
            // with motion is reported as its motion minute instead of its span; with motion only
            // at 18:50 the first run stays one SCH line for its whole span.
            Assert.Equal(Line(1, "09:00:30", "09:20:10", "SCH") + Line(1, "09:50:00", "09:51:00", "VMD"),
                SearchWithMotion("18:50:00"));
        }

        /// <summary>The search result of camera 1 on a server whose data adds a minute of motion at each time.</summary>
        private static string SearchWithMotion(params string[] motionStarts)
        {
            return WithEditedData(xml =>
            {
                foreach (string start in motionStarts)
                {
                    // Each start is a server-time clock value on the test day, and XAttribute
                    // writes the DateTime in XML dateTime form without an offset.
                    DateTime t = DateTime.Parse("2024-01-10T" + start);
                    xml.Add(new XElement("Motion", new XAttribute("camera", 1), new XAttribute("start", t), new XAttribute("end", t.AddMinutes(1))));
                }
            }, "admin", lib =>
            {
                lib.SearchResultFilterEndTime = 0;
                Assert.Equal(0, lib.Search(new uint[] { 1 }, "2024/01/10U00:00:00", "2024/01/10U12:00:00", 0x104, 0));
                return lib.SearchResult;
            });
        }

        [Fact]
        public void CredentialsWithXmlSpecialCharactersStillGetTheCameras()
        {
            // The password must reach the server intact despite & and <, or Open inside
            // WithEditedData fails and no cameras are counted.
            Assert.Equal(2, WithEditedData(xml => xml.SetAttributeValue("password", "a&b<c"), "a&b<c", lib => lib.GetNumCamera()));
        }

        /// <summary>Runs test with a LibVIAPILight opened with password on a server whose built-in data edit has changed.</summary>
        private static T WithEditedData<T>(Action<XElement> edit, string password, Func<LibVIAPILight, T> test)
        {
            string data = Path.Combine(Path.GetTempPath(), "viserver" + Guid.NewGuid().ToString("N") + ".xml");
            XElement xml;
            // The default data is the VIServer.xml resource embedded in the server's own assembly,
            // so the edits start from the same data the other tests use.
            using (Stream s = typeof(StandInServer).Assembly.GetManifestResourceStream("VIServer.xml"))
            {
                xml = XElement.Load(s);
            }
            edit(xml);
            xml.Save(data);
            try
            {
                // The server reads its data from the temp file given here instead of the embedded
                // resource.
                using (StandInServer server = new StandInServer(data))
                {
                    LibVIAPILight lib = Connect(server, password);
                    Assert.Equal(0, lib.Open());
                    return test(lib);
                }
            }
            finally
            {
                // The temp data file is removed even when Open or the test fails.
                File.Delete(data);
            }
        }

        private static string Line(int cam, string start, string end, string type)
        {
            // Times are clock values on 2024-01-10 written as yyyy/MM/dd HH:mm:ss, so "09:00:30"
            // becomes 2024/01/10 09:00:30.
            Func<string, string> t = s => new DateTime(2024, 1, 10).Add(TimeSpan.Parse(s)).ToString("yyyy/MM/dd HH:mm:ss");
            // The two fields around the offset are fixed at 0, and the offset is fixed at 09:00
            // for the default GMT+9 server.
            return cam + "," + t(start) + "," + t(end) + "," + type + ",0,09:00,0\r\n";
        }

        [Fact]
        public void SearchPerMinuteGivesTheDayMinuteMap()
        {
            WithOpenLib((lib, server) =>
            {
                bool[] minutes = lib.SearchPerMinute(1, "2024/01/10");
                Assert.Equal(1440, minutes.Length);
                int[] recorded = Enumerable.Range(0, 1440).Where(i => minutes[i]).ToArray();
                // The run 18:00:30–18:20:10 touches minutes 18:00 to 18:20, 21 entries from index
                // 1080; the run 18:40–19:00 gives 20 entries from 1120, and the minute starting at
                // 19:00 is not counted.
                Assert.Equal(Enumerable.Range(18 * 60, 21).Concat(Enumerable.Range(18 * 60 + 40, 20)), recorded);
            });
        }

        [Fact]
        public void PresetsAreSetReadAndDeleted()
        {
            WithOpenLib((lib, server) =>
            {
                // Lists each preset as its ID and the PresetInfo's string form, joined by ';', so
                // the whole set is compared at once.
                Func<string> presets = () => string.Join(";", lib.PresetGet(1).Cast<PresetInfo>().Select(p => p.PresetID + "=" + p));
                lib.PresetReg(1, 5, "Gate");
                lib.PresetReg(1, 7, "Door");
                // The list is polled until it matches, as registration may land after PresetReg
                // returns; the failure message shows the last list read.
                Assert.True(VIApiTestHelpers.WaitUntil(() => presets() == "5=Gate;7=Door"), presets());
                lib.PresetDel(1, 5, "Gate");
                Assert.True(VIApiTestHelpers.WaitUntil(() => presets() == "7=Door"), presets());
            });
        }

        [Fact]
        public void PtzCommandAndItsStopReachTheServer()
        {
            WithOpenLib((lib, server) =>
            {
                Assert.Equal(0, lib.PanTilt(1, (int)LibVIAPILight.PTZControl.PanLeft, 30));
                Assert.True(VIApiTestHelpers.WaitUntil(() => server.PtzCommands.Length == 1));
                Assert.Equal(0, lib.PanTilt(1, (int)LibVIAPILight.PTZControl.Stop, 0));
                Assert.True(VIApiTestHelpers.WaitUntil(() => server.PtzCommands.Length == 2));
                // The Stop is sent as the stop form of the last command, cmdPanLeftStop, with
                // speed 0.
                Assert.Equal(new[] { "1,cmdPanLeft,30", "1,cmdPanLeftStop,0" }, server.PtzCommands);
            });
        }

        [Fact]
        public void DownloadWritesTheClip()
        {
            string dir = Path.Combine(Path.GetTempPath(), "viapi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                WithOpenLib((lib, server) =>
                {
                    int lastStatus = -1;
                    // DownloadStatusEnable is set to 1 so status arrives through evDownloadStatus;
                    // the test waits up to 15 s for NoDownload before reading the file.
                    lib.DownloadStatusEnable = 1;
                    lib.evDownloadStatus += (s, e) => lastStatus = e.Status;
                    string file = Path.Combine(dir, "clip.avi");
                    Assert.Equal(0, lib.Download(1, "2024/01/10U09:00:30", "2024/01/10U09:01:00", 0x104, file));
                    Assert.True(VIApiTestHelpers.WaitUntil(() => lastStatus == (int)DownloadStatus.statusValue.NoDownload, 15000));
                    byte[] avi = File.ReadAllBytes(file);
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                    Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                    // Offset 48 holds the AVI main header's total frame count; 09:00:30 to
                    // 09:01:00 spans 30 s, hence 30.
                    Assert.Equal(30, BitConverter.ToInt32(avi, 48)); // one frame per recorded second
                });
            }
            finally
            {
                // The output folder is removed even when the download fails.
                Directory.Delete(dir, true);
            }
        }
    }
}

using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CALRIVEX.control.GUI.LPanel;
using CALRIVEX.Lib.XML;
using VIServer;
using Xunit;

namespace CALRIVEX.Tests.LPanel
{
    /// <summary>
    /// Runs alone: it sets XDG_CONFIG_HOME for a moment (as the XML tests do), and Mono's WinForms
    /// wakes one thread of those running message loops at the same time.
    /// </summary>
    [CollectionDefinition("LPanel one-shot image", DisableParallelization = true)]
    public class OneShotImageCollection
    {
    }

    /// <summary>
    /// ClsOneShotCameraImage fetching the thumbnail of a camera recorded by a video server (model
    /// "VideoInsight"), set up as the monitor-wall layouts set it up, on a UI thread of its own.
    /// The camera list comes from an XMLServerInfo cache written to a temp folder.
    /// </summary>
    [Collection("LPanel one-shot image")]
    public class OneShotCameraImageTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lpanel" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// An XMLServerInfo whose cache (unit 01) lists camera 7 on channel 2 of the video server at
        /// 127.0.0.1:port. Its cache base is Application.UserAppDataPath cut before the product
        /// version (the library's in the test host), so XDG_CONFIG_HOME is named after that version
        /// while it is made (as the XML tests do).
        /// </summary>
        private XMLServerInfo MakeServerInfo(int port)
        {
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            XMLServerInfo info;
            try
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, typeof(XMLServerInfo).Assembly.GetName().Version.ToString()));
                info = new XMLServerInfo { IpAddr = "127.0.0.1", UserID = 1, UnitID = 1 };
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
            info.makePathXMLFiles();
            string list = Path.Combine(info.CacheFilePath, "cache", "127.0.0.1", "00001", "list", "01");
            Directory.CreateDirectory(list);
            File.WriteAllText(Path.Combine(list, "camerainfo.xml"),
                "<CameraList><Camera LogicalID=\"7\" Title=\"Gate\" Model=\"CAM1\" EncModel=\"VideoInsight IP Server\" " +
                "IPA=\"127.0.0.1\" Port=\"" + port + "\" EncCh=\"2\" Username=\"admin\" Password=\"admin\" /></CameraList>");
            File.WriteAllText(Path.Combine(list, "recorderinfo.xml"),
                "<RecorderList><Recorder LogicalID=\"1\" Model=\"VideoInsight IP Server\" IPA=\"127.0.0.1\" Port=\"" + port + "\" " +
                "Username=\"admin\" Password=\"admin\" SWType=\"4\"><VideoChnl CameraLID=\"7\" Chnl=\"2\" /></Recorder></RecorderList>");
            return info;
        }

        /// <summary>The host's tables: no recorder history yet, video-server camera IDs by address and channel.</summary>
        private static ClsOneShotCameraImage MakeOneShot(XMLServerInfo info, int timeout)
        {
            ClsOneShotCameraImage shot = new ClsOneShotCameraImage();
            shot.XML_INFO = info;
            shot.MonitorControlCustomizeSetting = new ClsMonitorControlCustomizeSetting { GetImgTimeoutInterval = timeout };
            DataTable history = new DataTable();
            foreach (string col in new[] { "MainIPA", "MainPort", "BackupIPA", "BackupPort" })
            {
                history.Columns.Add(col, typeof(string));
            }
            history.Columns.Add("StartTime", typeof(long));
            history.Columns.Add("EndTime", typeof(long));
            shot.SetRecorderHistory(history);
            DataTable camIDs = new DataTable();
            camIDs.Columns.Add("IPA", typeof(string));
            camIDs.Columns.Add("Chnl", typeof(int));
            camIDs.Columns.Add("CamID", typeof(string));
            camIDs.Rows.Add("127.0.0.1", 2, "2");
            shot.SetVISVRCamID(camIDs);
            return shot;
        }

        private class Result
        {
            public Size? ImageSize;
            public bool OnRequestThread;
            public bool StillProcessing;
            public long ElapsedMs;
        }

        /// <summary>Asks for camera 7 of unit 1 on a UI thread that runs its messages until the answer.</summary>
        private static Result Fetch(XMLServerInfo info, int timeout)
        {
            Result result = null;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    ClsOneShotCameraImage shot = MakeOneShot(info, timeout);
                    int uiThread = Thread.CurrentThread.ManagedThreadId;
                    Stopwatch sw = Stopwatch.StartNew();
                    shot.OnGotImage += (s, e) =>
                    {
                        result = new Result
                        {
                            ImageSize = shot.GotImage == null ? (Size?)null : shot.GotImage.Size,
                            OnRequestThread = Thread.CurrentThread.ManagedThreadId == uiThread,
                            ElapsedMs = sw.ElapsedMilliseconds,
                        };
                    };
                    shot.GetLiveImage(1, 7);
                    while (result == null && sw.ElapsedMilliseconds < 20000)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Application.DoEvents();
                    if (result != null)
                    {
                        result.StillProcessing = shot.IsProcessing;
                    }
                    shot.Clear();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ui.Join(30000), "the UI thread did not end");
            Assert.Null(error);
            Assert.NotNull(result);
            return result;
        }

        [Fact]
        public void GetsTheThumbnailOfAVideoServerCameraOrNoneAfterTheTimeout()
        {
            using (StandInServer server = new StandInServer())
            {
                Result result = Fetch(MakeServerInfo(server.Port), 5);
                Assert.Equal(new Size(160, 120), result.ImageSize);
                Assert.True(result.OnRequestThread);
                Assert.False(result.StillProcessing);
            }

            // A server that takes the connection and never answers; on a port below 32768, as the
            // video-server client passes ports as a short.
            TcpListener silent = null;
            for (Random rnd = new Random(); silent == null;)
            {
                silent = new TcpListener(IPAddress.Loopback, rnd.Next(20000, 32768));
                try { silent.Start(); }
                catch (SocketException) { silent = null; }
            }
            try
            {
                Result result = Fetch(MakeServerInfo(((IPEndPoint)silent.LocalEndpoint).Port), 1);
                Assert.Null(result.ImageSize);
                Assert.InRange(result.ElapsedMs, 900, 10000);
                Assert.True(result.OnRequestThread);
                Assert.False(result.StillProcessing);
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}

using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CALRIVEX.Lib.VIApi;
using VIServer;
using Xunit;

namespace CALRIVEX.Tests.VIApi
{
    /// <summary>UserVIAPI (the video control of the monitor tiles and of the one-shot camera image) against the server stand-in.</summary>
    public class UserVIAPITests
    {
        /// <summary>Runs test with a UserVIAPI on a form, opened on a fresh server, then closes it.</summary>
        private static void WithOpenView(Action<UserVIAPI, StandInServer> test)
        {
            // The usings dispose in reverse order: the host form goes first, then the server, both
            // after Close has been asserted.
            using (StandInServer server = new StandInServer())
            using (UserVIAPIHost host = new UserVIAPIHost())
            {
                UserVIAPI view = host.View;
                view.IPAddr = "127.0.0.1";
                view.Port = (ushort)server.Port;
                view.UserName = "admin";
                view.Password = "admin";
                view.HttpTimeout = 5;
                Assert.Equal(0, view.Open());
                Assert.True(view.IsOpened());
                test(view, server);
                Assert.Equal(0, view.Close());
                Assert.False(view.IsOpened());
            }
        }

        [Fact]
        public void LiveShowsFramesAndSnapShotGivesTheImage()
        {
            WithOpenView((view, server) =>
            {
                Assert.Equal(0, view.StartLive(1));
                // SnapShot needs a decoded frame, so the test first waits until one exists.
                Assert.True(VIApiTestHelpers.WaitUntil(view.IsExistSnapShotImage));
                using (Image img = view.SnapShot())
                using (Bitmap drawn = new Bitmap(new MemoryStream(server.Frame(1, DateTime.Now))))
                {
                    Assert.Equal(new Size(160, 120), img.Size);
                    Assert.Equal(drawn.GetPixel(5, 5), ((Bitmap)img).GetPixel(5, 5)); // camera 1's colour as the server drew it
                }
                Assert.Equal(160, view.ResolutionWidth);
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Live, view.PSAPIPlayStatus);
                // Stopping live sets the play status to Invalid.
                Assert.Equal(0, view.PlayControl((int)UserVIAPI.CommandType.LiveStop, 1));
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Invalid, view.PSAPIPlayStatus);
            });
        }

        [Fact]
        public void PlayAndPlayControlGoOverThePlaybackConnection()
        {
            WithOpenView((view, server) =>
            {
                // Joins the server's playback command log for the failure messages below.
                Func<string> commands = () => string.Join(" ", server.PlaybackCommands);
                // Play takes the camera number and a start time written with "U" between date and
                // time.
                Assert.Equal(0, view.Play(1, "2024/01/10U09:00:40"));
                Assert.True(VIApiTestHelpers.WaitUntil(view.IsExistSnapShotImage));
                // frames carry server time (UTC+9); the control shows UTC
                Assert.StartsWith(new DateTime(2024, 1, 10, 9, 0, 40).ToString("yyyy/MM/dd HH:mm"), view.FrameTime);
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Play, view.PSAPIPlayStatus);

                Assert.Equal(0, view.PlayControl((int)UserVIAPI.CommandType.Pause, 1));
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Pause, view.PSAPIPlayStatus);
                // The status changes as soon as PlayControl returns, but the command reaches the
                // server asynchronously, so its log is polled.
                Assert.True(VIApiTestHelpers.WaitUntil(() => server.PlaybackCommands.Contains("SPCR_PAUSE:1")), commands());

                // one frame forward from the frames kept while paused (the server sends one every 200 ms)
                Func<DateTime> frameTime = () => DateTime.ParseExact(view.FrameTime, "yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
                Thread.Sleep(500); // a frame already decoded may still be shown
                // This is read after the sleep, so the reference is the frame held while paused.
                DateTime paused = frameTime();
                Assert.Equal(0, view.PlayControl((int)UserVIAPI.CommandType.FrameF, 1));
                Assert.True(VIApiTestHelpers.WaitUntil(() => frameTime() != paused));
                // One step advances by exactly one frame interval, not by the time that passed
                // during the pause.
                Assert.Equal(TimeSpan.FromMilliseconds(200), frameTime() - paused);

                // The speed argument 2 reaches the server negated, and the status returns to Play.
                Assert.Equal(0, view.PlayControl((int)UserVIAPI.CommandType.FowardM, 2));
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Play, view.PSAPIPlayStatus);
                Assert.True(VIApiTestHelpers.WaitUntil(() => server.PlaybackCommands.Contains("SPCR_SET_PLAY_SPEED:-2")), commands());
            });
        }

        [Fact]
        public void PlaybackPastTheLastRecordingEndsPlay()
        {
            WithOpenView((view, server) =>
            {
                RecordStatus end = null;
                // Turns on the record status events so the end of data is reported through
                // evRecordStatus.
                view.RecordStatusEnable = 1;
                view.evRecordStatus += (s, e) => end = e;
                view.SearchResultFilterEndTime = 0; // keep the recording's last seconds playable
                // Starting at 09:59:58, the end event reports 09:59:59 as the last recorded time,
                // and the control is left paused rather than stopped.
                Assert.Equal(0, view.Play(1, "2024/01/10U09:59:58"));
                Assert.True(VIApiTestHelpers.WaitUntil(() => end != null));
                Assert.Equal((long)RecordStatus.recTypeValue.end, end.RecType);
                Assert.StartsWith(new DateTime(2024, 1, 10, 9, 59, 59).ToString("yyyy/MM/dd HH:mm:ss"), end.RecTime);
                Assert.Equal((int)PSAPIPlayStatusArgs.StatusValue.Pause, view.PSAPIPlayStatus);
            });
        }
    }
}

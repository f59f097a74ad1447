/*
 * Loads the monitor window's settings from an INI file written to a temp folder. It checks three
 * things: only the [Monitor] section counts, a key matches even in another case and with spaces
 * around "=", and a value that does not parse leaves a default. It then checks that a missing file
 * gives the defaults again.
 */
using System;
using System.IO;
using CALRIVEX.monitor;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>The monitor window's INI settings (ClsIniSettings.LoadSettings at start-up).</summary>
    public class IniSettingsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "moninitest_" + Guid.NewGuid().ToString("N"));

        public IniSettingsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadsTheMonitorSectionOnlyAndDefaultsWithoutAFile()
        {
            string file = Path.Combine(dir, "CALRIVEXmonitor.ini");
            // DispMode=7 sits under [Other] and must be ignored. The line starting with a
            // semicolon is skipped as a comment.
            File.WriteAllLines(file, new[]
            {
                "[Other]", "DispMode=7",
                "[Monitor]", "; comment", "dispmode = 2", "QuickSyncVideo=1", "StreamBasePort=20000",
                "H264ColorRangeMode=abc", "SnapShotFolder=" + dir,
            });
            ClsIniSettings settings = new ClsIniSettings { FilePath = file };

            Assert.True(settings.LoadSettings());
            Assert.Equal(2, settings.DispMode);
            Assert.Equal(1, settings.QuickSyncVideo);
            Assert.Equal(20000, settings.StreamBasePort);
            // "abc" does not parse as a number, so the value stays 0.
            Assert.Equal(0, settings.H264ColorRangeMode);
            Assert.Equal(dir, settings.SnapShotFolder);

            // A missing file gives the defaults again.
            settings.FilePath = Path.Combine(dir, "none.ini");
            // A missing file makes LoadSettings return false and reset the values, so
            // StreamBasePort drops from the 20000 loaded above back to 10000.
            Assert.False(settings.LoadSettings());
            Assert.Equal(10000, settings.StreamBasePort);
        }
    }
}

/*
 * Tests the loading of visibility-enhancement settings from XML and the writing of one log file
 * per monitor window. Each test instance gets its own temporary folder, which Dispose deletes
 * together with everything in it.
 */
using System;
using System.IO;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.WriteLog;
using Xunit;

namespace CALRIVEX.Tests.ImageWindow
{
    public class SettingsAndLogTests : IDisposable
    {
        /// <summary>
        /// The "N" GUID format gives 32 hex digits without hyphens, so folders from separate test
        /// instances never clash.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "imagewindow" + Guid.NewGuid().ToString("N"));

        public SettingsAndLogTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ShippedVisibilityEnhancementSettingsAreRead()
        {
            // FilePath keeps its default here, so these values come from the settings file shipped
            // with the program.
            ClsVisibilityEnhancementSettings settings = new ClsVisibilityEnhancementSettings();

            Assert.True(settings.LoadSettings());
            ClsVisibilityEnhancementSettings.VEParams param = settings.Params;
            Assert.Equal(1, param.DtccEnable);
            Assert.Equal((int)ClsVisibilityEnhancementSettings.EnableFlagType.SetDisable, param.SnowEnable);
            Assert.Equal(2, param.DtccCSize);
            Assert.Equal(1920, param.MaskAreaImageSize.Width);
            Assert.Equal(0, param.MaskArea.Width);
        }

        [Fact]
        public void MissingOrBrokenSettingsGiveDisabledDefaults()
        {
            ClsVisibilityEnhancementSettings settings = new ClsVisibilityEnhancementSettings();
            settings.FilePath = Path.Combine(dir, "ve.xml");
            // The SnowLevel "x" is not a number and falls back to 0, and the missing DtccEnable
            // also reads as 0. The mask fields are still picked up one by one.
            File.WriteAllText(settings.FilePath, "<VisibilityEnhancement><SnowEnable>1</SnowEnable><SnowLevel>x</SnowLevel><MaskX>7</MaskX><MaskHeight>9</MaskHeight></VisibilityEnhancement>");

            Assert.True(settings.LoadSettings());
            Assert.Equal(1, settings.Params.SnowEnable);
            Assert.Equal(0, settings.Params.SnowLevel);
            Assert.Equal(0, settings.Params.DtccEnable);
            Assert.Equal(7, settings.Params.MaskArea.X);
            Assert.Equal(9, settings.Params.MaskArea.Height);

            // An unclosed root element makes LoadSettings fail and resets the values, so
            // SnowEnable drops from 1 back to 0.
            File.WriteAllText(settings.FilePath, "<VisibilityEnhancement>");
            Assert.False(settings.LoadSettings());
            Assert.Equal(0, settings.Params.SnowEnable);

            settings.FilePath = Path.Combine(dir, "none.xml");
            Assert.False(settings.LoadSettings());
        }

        [Fact]
        public void EachMonitorWindowLogsToItsOwnFile()
        {
            // LogDir is static and is set before the loggers are created.
            ClsOutputLog.LogDir = dir;
            ClsOutputLog window2 = new ClsOutputLog(2);
            window2.OutputLog("[CALL][usrViewWpf]viewNum:3 Open DeviceType:[500]");
            window2.OutputLog("[ERROR]PS-API No.1", LogLevel.Err);
            new ClsOutputLog(3).OutputLog("other window", LogLevel.DEBUG);

            Assert.Equal(dir, window2.getToolLogDir());
            string date = DateTime.Now.ToString("yyyyMMdd");
            string[] lines = File.ReadAllLines(Path.Combine(dir, "MonitorLog2_" + date + ".log"));
            // Exactly two lines means window 3's entry went only to its own file. The first line
            // shows that a message given no level is logged as INFO.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" [INFO] [CALL][usrViewWpf]viewNum:3 Open DeviceType:[500]", lines[0]);
            Assert.EndsWith(" [Err] [ERROR]PS-API No.1", lines[1]);
            Assert.Contains("[DEBUG] other window", File.ReadAllText(Path.Combine(dir, "MonitorLog3_" + date + ".log")));
        }
    }
}

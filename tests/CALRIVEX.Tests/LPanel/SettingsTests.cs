using System;
using System.IO;
using System.Text;
using CALRIVEX.control.GUI.LPanel;
using CALRIVEX.Lib.RemoteTransObject;
using Xunit;

namespace CALRIVEX.Tests.LPanel
{
    /// <summary>
    /// The monitor-wall settings (MonitorWallOperation\MonitorControl.ini below the settings folder)
    /// and the cropping settings (one "IP channel" section per camera beside the common [Cropping]
    /// section in the settings folder's own file), kept in a temp folder.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string oldDir = ClsIniFileSettingBase.SettingDir;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lpanel" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            ClsIniFileSettingBase.SettingDir = dir;
        }

        public void Dispose()
        {
            ClsIniFileSettingBase.SettingDir = oldDir;
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        private string IniFile
        {
            get { return Path.Combine(dir, "MonitorWallOperation", "MonitorControl.ini"); }
        }

        [Fact]
        public void MonitorWallDefaultsAreWrittenSavedValuesReadBackAndBadValuesRepaired()
        {
            ClsMonitorControlSettings settings = new ClsMonitorControlSettings();
            Assert.Equal(0, settings.Load());

            // No file: every value is its default, nothing stored counts as a window place, and the
            // defaults are written to a new UTF-16 file.
            Assert.Equal(4, settings.CommonInfo.MaxColumn);
            Assert.False(settings.CommonInfo.IsValidPos);
            Assert.False(settings.CommonInfo.IsValidSize);
            Assert.Equal(32, settings.CustomInfo.LayoutMaxNum);
            Assert.Empty(settings.AreaInfos);
            byte[] head = File.ReadAllBytes(IniFile);
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { head[0], head[1] });
            Assert.Contains("LayoutMaxNum=32", Encoding.Unicode.GetString(head, 2, head.Length - 2));

            // What the monitor-wall window hands back on closing.
            settings.CommonInfo = new ClsMointorControlCommonSetting
            {
                MaxColumn = 6,
                WindowPos = new System.Windows.Point(10, 20),
                WindowSize = new System.Windows.Size(800, 600),
            };
            settings.AreaInfos[3] = new ClsMointorControlAreaSetting();
            settings.AreaInfos[3].LayoutHeadMonitorID.AddRange(new[] { 1, 5 });
            settings.CustomInfo.InfoUpdateInterval = 15;
            settings.CustomInfo.VIAPI_Use2ndStream = "true";
            Assert.Equal(0, settings.Save());

            ClsMonitorControlSettings read = new ClsMonitorControlSettings();
            Assert.Equal(0, read.Load());
            Assert.Equal(6, read.CommonInfo.MaxColumn);
            Assert.True(read.CommonInfo.IsValidPos);
            Assert.Equal(new System.Windows.Point(10, 20), read.CommonInfo.WindowPos);
            Assert.True(read.CommonInfo.IsValidSize);
            Assert.Equal(new System.Windows.Size(800, 600), read.CommonInfo.WindowSize);
            Assert.Equal(new[] { 1, 5 }, read.AreaInfos[3].LayoutHeadMonitorID);
            Assert.Equal(15, read.CustomInfo.InfoUpdateInterval);
            Assert.Equal("true", read.CustomInfo.VIAPI_Use2ndStream);

            // Bad values are replaced by their defaults and written back.
            File.WriteAllText(IniFile,
                "[MonitorControl]\r\nMaxColumn=abc\r\nPosition=5,6\r\nSize=NaN,NaN\r\n" +
                "[Area02]\r\nMonitorID=7,x,9,\r\n" +
                "[Customize]\r\nDragWndOpacity=150\r\nDragWindowWidthCamera=0\r\n",
                new UnicodeEncoding(false, true));
            ClsMonitorControlSettings bad = new ClsMonitorControlSettings();
            Assert.Equal(0, bad.Load());
            Assert.Equal(4, bad.CommonInfo.MaxColumn);
            Assert.True(bad.CommonInfo.IsValidPos);
            // A size that does not parse (as an automatic window size is saved) is no stored size.
            Assert.False(bad.CommonInfo.IsValidSize);
            Assert.Equal(new[] { 7, 9 }, bad.AreaInfos[2].LayoutHeadMonitorID);
            Assert.Equal(100, bad.CustomInfo.DragWndOpacity);
            Assert.Equal(320, bad.CustomInfo.DragWndWid_Cam);
            ClsMonitorControlSettings repaired = new ClsMonitorControlSettings();
            repaired.Load();
            Assert.Equal(4, repaired.CommonInfo.MaxColumn);
            Assert.Equal(100, repaired.CustomInfo.DragWndOpacity);
        }

        private static ClsCroppingInfo NewInfo(int mode)
        {
            ClsCroppingInfo info = new ClsCroppingInfo { CropFlag = true, CropMode = mode };
            info.CroppingInfoInitialize(1920, 1080);
            return info;
        }

        [Fact]
        public void CroppingSettingsAreSavedAndReadPerCameraSection()
        {
            // The common settings come first with their defaults, in the same file.
            ClsCroppingCommonSettings common = new ClsCroppingCommonSettings();
            Assert.Equal(0, common.Load());
            Assert.Equal(400, common.Info.DefaultWidth);

            ClsCroppingSettings settings = new ClsCroppingSettings();
            settings.Infos["192.168.0.10 1"] = NewInfo((int)ClsCroppingInfo.CropModeType.Crop5C);
            settings.Infos["192.168.0.11 2"] = NewInfo((int)ClsCroppingInfo.CropModeType.Crop1);
            Assert.Equal(0, settings.Save(string.Empty, string.Empty, ClsCroppingSettings.SaveTargetType.All));

            // One area of one camera moved, as the cropping setup stores it.
            settings.Infos["192.168.0.10 1"].Crop5C_ID3.X = 100;
            settings.Infos["192.168.0.11 2"].Crop1_ID1.X = 100;
            Assert.Equal(0, settings.Save("192.168.0.10", "1", ClsCroppingSettings.SaveTargetType.Crop5C_ID3));

            ClsCroppingSettings read = new ClsCroppingSettings();
            Assert.Equal(0, read.Load());
            Assert.Equal(new[] { "192.168.0.10 1", "192.168.0.11 2" }, read.Infos.Keys);
            ClsCroppingInfo first = read.Infos["192.168.0.10 1"];
            Assert.True(first.CropFlag);
            Assert.Equal((int)ClsCroppingInfo.CropModeType.Crop5C, first.CropMode);
            Assert.Equal(settings.Infos["192.168.0.10 1"].Crop5C_ID3.GetString(), first.Crop5C_ID3.GetString());
            Assert.Equal(settings.Infos["192.168.0.10 1"].Layout5C_ID0.GetLayoutString(), first.Layout5C_ID0.GetLayoutString());
            // The other camera's section was not part of that save.
            Assert.Equal(NewInfo(5).Crop1_ID1.X, read.Infos["192.168.0.11 2"].Crop1_ID1.X);
            Assert.Equal((int)ClsCroppingInfo.CropModeType.Crop1, read.Infos["192.168.0.11 2"].CropMode);

            ClsCroppingCommonSettings commonRead = new ClsCroppingCommonSettings();
            Assert.Equal(0, commonRead.Load());
            Assert.Equal("FFFF0000", commonRead.Info.CropBorderBrush);
        }
    }
}

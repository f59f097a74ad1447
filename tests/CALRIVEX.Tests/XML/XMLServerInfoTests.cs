/*
 * Logs in once through a local configuration-server data folder, shares that login with every test
 * of the class through the xUnit class fixture, and checks the XML cache it fills. CacheFile finds
 * files in that cache under the fixture's temp folder. Tests that must not reach the server point
 * the data-folder variable at a folder that does not exist and put it back in a finally block. The
 * fixture's Dispose then restores the registry values and environment variables and removes the
 * temp folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.XML;
using Microsoft.Win32;
using Xunit;

namespace CALRIVEX.Tests.XML
{
    /// <summary>
    /// Logs in once through the configuration-server stand-in (its shipped data folder) into a cache
    /// under a temp folder. The cache base is Application.UserAppDataPath cut before
    /// Application.ProductVersion. Under Mono the first follows XDG_CONFIG_HOME; in the test host,
    /// which has no entry assembly, the version is the library's and is not in that path, so
    /// XDG_CONFIG_HOME is named after it and the cut leaves the temp folder. The registry values
    /// the login and the tests touch are put back afterwards.
    /// </summary>
    public class LoginFixture : IDisposable
    {
        /// <summary>
        /// Registry subkeys under HKEY_LOCAL_MACHINE whose values are saved when the fixture is
        /// built and put back by Dispose.
        /// </summary>
        private const string SystemKey = @"SOFTWARE\Lorvolin\ASM970\System";
        private const string LicenceKey = @"SOFTWARE\Lorvolin\ASM970\FaceMatching";
        /// <summary>
        /// Field initializers run before the constructor body sets XDG_CONFIG_HOME, so these fields
        /// hold the values from before the test run; null means the variable or registry value was
        /// absent.
        /// </summary>
        private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly bool hadSystemKey = Registry.LocalMachine.OpenSubKey(SystemKey) != null;
        private readonly object oldMonitorEnabled = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + SystemKey, "Monitor Enabled", null);
        private readonly object oldLicence = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + LicenceKey, "ASE903", null);

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each run gets its own folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "xmltest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Progress values in the order the percentchange events arrive during the fixture's
        /// isLatest call.
        /// </summary>
        public readonly List<int> Progress = new List<int>();
        public readonly XMLServerInfo Info;
        public readonly int Result;

        public LoginFixture()
        {
            string version = typeof(XMLServerInfo).Assembly.GetName().Version.ToString();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, version));
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, DataFolder);
            Info = Login(1);
            // The handler is attached before isLatest, so the download's progress events are
            // caught; attaching it after that call would leave the list empty.
            Info.percentchange += (s, e) => Progress.Add(e.persent);
            Result = Info.isLatest();
        }

        /// <summary>
        /// The data folder that ships next to the test assembly; tests that redirect the
        /// data-folder variable set it back to this path.
        /// </summary>
        public static string DataFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASC970ServerData"); }
        }

        /// <summary>
        /// Only sets the connection fields and the cache paths; the login itself is isLatest, which
        /// callers run. A fresh instance for the same user reads what an earlier instance wrote to
        /// the cache.
        /// </summary>
        public static XMLServerInfo Login(int userID)
        {
            XMLServerInfo info = new XMLServerInfo { IpAddr = "127.0.0.1", PortNo = 50000, ControllerID = 1, UserID = userID };
            info.makePathXMLFiles();
            return info;
        }

        public void Dispose()
        {
            Restore(SystemKey, "Monitor Enabled", oldMonitorEnabled);
            // If the System key did not exist before the run, the whole key is removed; false
            // stops it throwing when the key is already gone.
            if (!hadSystemKey)
                Registry.LocalMachine.DeleteSubKeyTree(SystemKey, false);
            Restore(LicenceKey, "ASE903", oldLicence);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            // The data-folder variable is cleared, not restored, because its earlier value was
            // never saved.
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, null);
            Directory.Delete(Dir, true);
            // The map download's zip folders under the system temp folder (emptied by the download).
            foreach (string unit in new[] { "01", "02" })
            {
                // A non-recursive delete removes only empty folders. DirectoryNotFoundException
                // derives from IOException, so folders that are missing or not empty are both
                // passed over.
                try { Directory.Delete(Path.Combine(Path.GetTempPath(), unit)); } catch (IOException) { }
            }
        }

        /// <summary>
        /// A non-null value is written with SetValue, which creates the key if needed; a null value
        /// deletes the named value, and only if the key exists.
        /// </summary>
        public static void Restore(string subKey, string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey, true))
            {
                if (value != null)
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + subKey, name, value);
                else if (key != null)
                    key.DeleteValue(name, false);
            }
        }
    }

    public class XMLServerInfoTests : IClassFixture<LoginFixture>
    {
        private readonly LoginFixture login;

        public XMLServerInfoTests(LoginFixture login)
        {
            this.login = login;
        }

        private string CacheFile(string relative)
        {
            return Directory.GetFiles(login.Dir, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => f.Replace('\\', '/').EndsWith("/cache/127.0.0.1/" + relative));
        }

        [Fact]
        public void LoginDownloadFillsTheCacheAndReportsProgress()
        {
            Assert.Equal(0, login.Result);
            // One event per quarter of the download, ending at 100.
            Assert.Equal(new[] { 25, 50, 75, 100 }, login.Progress);
            Assert.Equal(new short[] { 1, 2 }, login.Info.UnitIdList);
            Assert.Equal("Control1", login.Info.ControllerName);
            Assert.NotNull(CacheFile("00001/list/01/controllerinfo.xml"));
            Assert.NotNull(CacheFile("00001/list/02/recorderinfo.xml"));
            Assert.NotNull(CacheFile("00001/map/01/map001.bmp"));
            Assert.NotNull(CacheFile("operatorinfo.xml"));
        }

        [Fact]
        public void StructureListsComeFromTheCache()
        {
            // The server's data is moved away: every answer below must come from the cache.
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, Path.Combine(login.Dir, "none"));
            try
            {
                XMLServerInfo info = login.Info;
                Assert.Equal(new[] { "1", "2" }, Ids(info, XMLServerInfo.TABLE_TYPE.StructureInfo_Unit, 1, "Unit", "UnitID"));
                Assert.Equal(new[] { "1", "2", "4", "5" }, Ids(info, XMLServerInfo.TABLE_TYPE.StructureInfo_Camera, 1, "Camera", "LogicalID"));
                Assert.Equal(new[] { "3" }, Ids(info, XMLServerInfo.TABLE_TYPE.StructureInfo_Camera, 2, "Camera", "LogicalID"));
                Assert.Equal(new[] { "2" }, Ids(info, XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 2, "Recorder", "LogicalID"));
                Assert.Equal(new[] { "1", "2" }, Ids(info, XMLServerInfo.TABLE_TYPE.StructureInfo_BackupRecorder, 1, "BackupRecorder", "BackupID"));
                // Unit 0 is not in the unit list, so the request fails with -1.
                Assert.Equal(-1, info.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Unit, 0, 2).ErrorCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, LoginFixture.DataFolder);
            }
        }

        private static string[] Ids(XMLServerInfo info, XMLServerInfo.TABLE_TYPE list, int unitID, string element, string id)
        {
            ResultDat result = info.getStructureList((int)list, 0, unitID);
            Assert.Equal(0, result.ErrorCode);
            // Takes the attribute of each matching descendant in document order; an element
            // without the attribute gives null.
            return XElement.Parse(result.XmlData).Descendants(element).Select(e => (string)e.Attribute(id)).ToArray();
        }

        [Fact]
        public void MulticastAutoStartStreamsOfAModelAreOneBitEach()
        {
            string file = CacheFile("00001/list/01/iprosupportfunc.xml");
            string shipped = File.ReadAllText(file);
            try
            {
                // The shared cache file is overwritten for this test only and restored in finally,
                // because the other tests read the same cache.
                File.WriteAllText(file, "<SupportFunc><IPRO Model=\"CAM3\"><Stream No=\"3\" MulticastAutoStart=\"0\" />" +
                    "<Stream No=\"2\" MulticastAutoStart=\"1\" /><Stream No=\"4\" MulticastAutoStart=\"0\" /></IPRO></SupportFunc>");
                // Only stream 2 has MulticastAutoStart set, yet the expected mask 4 | 8 = 12 has
                // two bits, one bit per stream as the test name says.
                Assert.Equal(4 | 8, login.Info.getIPROSUPPORT["CAM3"]);
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void SavedStylesComeBack()
        {
            // User 2 writes under its own 00002 cache folder, so the fixture's user 1 data is left
            // unchanged.
            XMLServerInfo info = LoginFixture.Login(2);
            MonitorState state = new MonitorState();
            state.ViewDiv[0] = 4;
            state.DispPatern[0] = (short)MonPanel.View4pnCmd.Third;
            state.ViewDiv[1] = 1;
            state.DispPatern[1] = (short)MonPanel.View1pnCmd.CH03;
            state.ViewDiv[2] = 9;
            for (int window = 1; window <= 3; window++)
            {
                // makeFile(state) stores the style for the window set in MonitorWindowNumber, so
                // windows 1 to 3 are written here and window 4 is not.
                info.MonitorWindowNumber = window;
                info.makeFile(state);
            }
            // Open modes 2 and 5 are stored for indexes 0 and 1 and read back by getOpenMode.
            info.makeFile(2, 0);
            info.makeFile(5, 1);

            Assert.Equal(2, info.getOpenMode(0));
            Assert.Equal(5, info.getOpenMode(1));
            MonitorState read = LoginFixture.Login(2).getMonitorState;
            // Window 4 was never written, and it reads back as 1 with pattern 0.
            Assert.Equal(new short[] { 4, 1, 9, 1 }, read.ViewDiv);
            Assert.Equal(new short[] { 2, 3, 0, 0 }, read.DispPatern);

            // A param without a key (an older or hand-edited file) is passed over on read and write.
            string history = CacheFile("00002/history/history.xml");
            XElement doc = XElement.Load(history);
            // Adds a param element that has only a value attribute and no key.
            doc.Add(new XElement("param", new XAttribute("value", "1")));
            doc.Save(history);
            state.ViewDiv[3] = 16;
            info.MonitorWindowNumber = 4;
            info.makeFile(state);
            // Writing window 4 after the keyless param is added still works, and all four values
            // read back.
            Assert.Equal(new short[] { 4, 1, 9, 16 }, LoginFixture.Login(2).getMonitorState.ViewDiv);
        }

        [Fact]
        public void LicenceFlagStaysFalseWithoutAKey()
        {
            // Removes the licence value so the flag is read with no key present.
            LoginFixture.Restore(@"SOFTWARE\Lorvolin\ASM970\FaceMatching", "ASE903", null);
            Assert.False(new XMLServerInfo().IsVisibilityEnhancementLicense);
        }

        [Fact]
        public void LoginOfAnotherOperatorOrControllerIsRefused()
        {
            // Unknown operator 99 and unknown controller 42 both fail the login with -5.
            Assert.Equal(-5, LoginFixture.Login(99).isLatest());
            XMLServerInfo info = LoginFixture.Login(1);
            info.ControllerID = 42;
            Assert.Equal(-5, info.isLatest());
        }

        [Fact]
        public void ServerThatDoesNotAnswerGivesTheLoginError()
        {
            Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, Path.Combine(login.Dir, "none"));
            try
            {
                XMLServerInfo info = LoginFixture.Login(3);
                List<int> progress = new List<int>();
                info.percentchange += (s, e) => progress.Add(e.persent);

                // With no server data the login fails with -5, and progress jumps straight to 100.
                Assert.Equal(-5, info.isLatest());
                Assert.Equal(new[] { 100 }, progress);
            }
            finally
            {
                Environment.SetEnvironmentVariable(ServerInfo.DataFolderVariable, LoginFixture.DataFolder);
            }
        }
    }
}

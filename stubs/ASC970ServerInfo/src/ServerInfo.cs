// Stand-in for the configuration server client (ServerInfo); the server's protocol is not in the tree.
// It answers from a data folder instead of the network: the folder named by the environment variable
// ASC970_SERVER_DATA, else the ASC970ServerData folder beside the program. A missing folder is a server
// that does not answer. The address and port are kept but no connection is made. The login
// (getServerInfomation) answers only for a controller and operator of serverinfo.xml (Client CtrlID,
// Operator OperatorID) and refuses any other.
// Layout: serverinfo.xml, unitinfo.xml and operatorinfo.xml at the top; one folder per unit ("01", ...)
// with that unit's lists under the names of XMLServerInfo's cache, its status files and map\map<NNN>.*.
// The credential and operator-info encryption calls leave the values as they are.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace CALRIVEX.Lib.ASC970ServerInfo
{
    public class ServerInfo
    {
        /// <summary>The environment variable that names the data folder.</summary>
        public const string DataFolderVariable = "ASC970_SERVER_DATA";

        // By StructListName value.
        private static readonly string[] ListFiles = { "unitinfo.xml", "areainfo.xml", "mapinfo.xml",
            "monitorinfo.xml", "camerainfo.xml", "recorderinfo.xml", "tourseqinfo.xml", "alarminfo.xml",
            "iprosupportfunc.xml", "devicehealth.xml", "operatorinfo.xml", "backuprecinfo.xml",
            "latestrecorder.xml", "recorderhistory.xml", "firealarmunit.xml", "facematchingunit.xml",
            "clientlistinfo.xml", "mondevinfo.xml" };
        private static readonly string[] SequenceFiles = { "tourseqinfo.xml", "groupseqinfo.xml", "grouppresetinfo.xml" };
        private static readonly string[] MapExtensions = { ".bmp", ".jpg", ".png" };

        private string m_IpAddress;
        private uint m_PortNo;

        public void SetIpAddress(string ipAddress)
        {
            m_IpAddress = ipAddress;
        }

        public void setPortNo(uint portNo)
        {
            m_PortNo = portNo;
        }

        /// <summary>Controller, unit, operator and client information, with only the Client and Operator asked for.</summary>
        public ResultData getServerInfomation(int ctrlID, int userID, short unitID)
        {
            ResultData result = ReadFile(DataFolder, "serverinfo.xml");
            if (result.ErrorCode != ERROR_CODE970.ERR970_OK)
                return result;
            XElement root = XElement.Parse(result.XmlData);
            root.Elements("Client").Where(c => (int?)c.Attribute("CtrlID") != ctrlID).Remove();
            root.Elements("Operator").Where(o => (int?)o.Attribute("OperatorID") != userID).Remove();
            if (!root.Elements("Client").Any() || !root.Elements("Operator").Any())
                return new ResultData();
            result.XmlData = root.ToString();
            return result;
        }

        /// <summary>
        /// A list. arg is the unit (0 = the own unit), or 0/1/2 (tour, group sequence, group preset)
        /// for TourSequence, or area * 10000 + monitor for MonitorDevice.
        /// </summary>
        public ResultData getStructureList(int list, int arg)
        {
            switch (list)
            {
                case (int)StructListName.Units:
                case (int)StructListName.OperatorInfo:
                    return ReadFile(DataFolder, ListFiles[list]);
                case (int)StructListName.TourSequence:
                    return (arg < 0 || arg >= SequenceFiles.Length) ? new ResultData() : ReadFile(UnitFolder(0), SequenceFiles[arg]);
                case (int)StructListName.MonitorDevice:
                    return FindMonitorDevice(arg);
                default:
                    return (list < 0 || list >= ListFiles.Length) ? new ResultData() : ReadFile(UnitFolder(arg), ListFiles[list]);
            }
        }

        /// <summary>Writes a zip of the unit's map images to zipPath; 0 when written.</summary>
        public int getMapImage(int unitID, string zipPath)
        {
            string unitFolder = UnitFolder(unitID);
            if (unitFolder == null)
                return ERROR_CODE970.ERR970_MAPFAILD;
            if (!Directory.Exists(unitFolder))
                return ERROR_CODE970.ERR970_MAPNOTFOUND;
            try
            {
                File.Delete(zipPath);
                string mapFolder = Path.Combine(unitFolder, "map");
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    if (Directory.Exists(mapFolder))
                    {
                        foreach (string file in Directory.GetFiles(mapFolder)
                            .Where(f => MapExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())))
                        {
                            zip.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                }
                return ERROR_CODE970.ERR970_OK;
            }
            catch (Exception)
            {
                return ERROR_CODE970.ERR970_MAPWRITEFAILD;
            }
        }

        public ResultData getLatestRecorderStatus(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "latestrecorder.xml");
        }

        public ResultData getRecorderHistory(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "recorderhistory.xml");
        }

        public ResultData getBackupRecorder(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "backuprecinfo.xml");
        }

        public ResultData getASR500CameraIDStatus(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "asr500cameraid.xml");
        }

        public ResultData getVISVRCameraIDStatus(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "visvrcameraid.xml");
        }

        public ResultData getHealthCheckStatus(int ctrlID, int userID, short unitID)
        {
            return ReadFile(UnitFolder(unitID), "devicehealth.xml");
        }

        public void EncryptUserAndPasswd(ref ResultData result, string deviceKind)
        {
        }

        public void DecryptUserAndPasswd(ref ResultData result, string deviceKind)
        {
        }

        public void EncryptOpeInfo(ref ResultData result)
        {
        }

        public void DecryptOpeInfo(ref ResultData result)
        {
        }

        /// <summary>The data folder, or null when it does not exist.</summary>
        private static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ASC970ServerData");
                return Directory.Exists(folder) ? folder : null;
            }
        }

        /// <summary>The unit's folder (0 = the unit named in serverinfo.xml), or null.</summary>
        private static string UnitFolder(int unitID)
        {
            string folder = DataFolder;
            if (folder == null)
                return null;
            if (unitID == 0)
            {
                ResultData info = ReadFile(folder, "serverinfo.xml");
                if (info.ErrorCode != ERROR_CODE970.ERR970_OK)
                    return null;
                XElement unit = XElement.Parse(info.XmlData).DescendantsAndSelf("Unit").FirstOrDefault();
                if (unit == null || !int.TryParse((string)unit.Attribute("UnitID"), out unitID))
                    return null;
            }
            return Path.Combine(folder, unitID.ToString("00"));
        }

        private static ResultData ReadFile(string folder, string name)
        {
            ResultData result = new ResultData();
            try
            {
                if (folder != null && File.Exists(Path.Combine(folder, name)))
                {
                    result.XmlData = File.ReadAllText(Path.Combine(folder, name));
                    result.ErrorCode = ERROR_CODE970.ERR970_OK;
                }
            }
            catch (Exception)
            {
                result.ErrorCode = -1;
            }
            return result;
        }

        /// <summary>The own unit's monitor devices whose area * 10000 + LogicalID is monitorID.</summary>
        private static ResultData FindMonitorDevice(int monitorID)
        {
            ResultData result = ReadFile(UnitFolder(0), ListFiles[(int)StructListName.MonitorDevice]);
            if (result.ErrorCode != ERROR_CODE970.ERR970_OK)
                return result;
            XElement root = XElement.Parse(result.XmlData);
            root.Elements("MonDevInfo")
                .Where(d => (int?)d.Attribute("AreaID") * 10000 + (int?)d.Attribute("LogicalID") != monitorID)
                .Remove();
            result.XmlData = root.ToString();
            return result;
        }
    }
}

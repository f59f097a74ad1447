using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Redundant recorders: while a main recorder is down its backup records in its place, and
    /// the control process sends each unit's lists as XML:
    /// main recorders &lt;Recorder LogicalID IPA Port Username Password/&gt;,
    /// backups &lt;BackupRecorder BackupID IPA Port Username Password/&gt;,
    /// the current state &lt;MainRecorder LogicalID RedundantStatus MainIPA MainPort BackupID BackupIPA BackupPort/&gt;
    /// and the history &lt;History RecType RecIDLID LinkedLID StartTime EndTime/&gt;, where RecType 1
    /// is a period (UTC "yyyy/MM/dd HH:mm:ss"; no EndTime while it lasts) in which backup RecIDLID
    /// recorded for main recorder LinkedLID. The lists become the rows of the monitor's tables.
    /// </summary>
    public static class ClsRecRdd
    {
        /// <summary>RecType of a history period recorded by a backup.</summary>
        public const int REC_TYPE_BACKUP = 1;

        /// <summary>
        /// Replaces the unit's rows of the state and history tables and its entries of mainList
        /// ("IP:port" of each main recorder in the state list, to the unit). A list that is not
        /// XML leaves its table without rows of the unit.
        /// </summary>
        public static void UpdateTables(int unit, string mainXml, string statusXml, string historyXml, string backupXml,
            DataTable statusTable, DataTable historyTable, Dictionary<string, int> mainList)
        {
            RemoveUnit(statusTable, unit);
            RemoveUnit(historyTable, unit);
            foreach (string key in new List<string>(mainList.Keys))
            {
                if (mainList[key] == unit)
                {
                    mainList.Remove(key);
                }
            }

            Dictionary<string, XElement> mains = Index(mainXml, "Recorder", "LogicalID");
            Dictionary<string, XElement> backups = Index(backupXml, "BackupRecorder", "BackupID");
            foreach (XElement e in Elements(statusXml, "MainRecorder"))
            {
                string ipa = (string)e.Attribute("MainIPA");
                string port = (string)e.Attribute("MainPort");
                statusTable.Rows.Add((short)unit, (string)e.Attribute("LogicalID"), (short)ToInt((string)e.Attribute("RedundantStatus")),
                    ipa, port, (string)e.Attribute("BackupID"), (string)e.Attribute("BackupIPA"), (string)e.Attribute("BackupPort"));
                if (!string.IsNullOrEmpty(ipa))
                {
                    mainList[ipa + ":" + port] = unit;
                }
            }
            foreach (XElement e in Elements(historyXml, "History"))
            {
                DateTime start;
                if (!ParseTime((string)e.Attribute("StartTime"), out start))
                {
                    continue;
                }
                DateTime end;
                if (!ParseTime((string)e.Attribute("EndTime"), out end))
                {
                    end = DateTime.MaxValue;
                }
                XElement main, backup;
                mains.TryGetValue((string)e.Attribute("LinkedLID") ?? string.Empty, out main);
                backups.TryGetValue((string)e.Attribute("RecIDLID") ?? string.Empty, out backup);
                historyTable.Rows.Add((short)unit, (short)ToInt((string)e.Attribute("RecType")), (string)e.Attribute("RecIDLID"),
                    (string)e.Attribute("LinkedLID"), start, end,
                    Attr(main, "IPA"), Attr(main, "Port"), Attr(main, "Username"), Attr(main, "Password"),
                    Attr(backup, "IPA"), Attr(backup, "Port"), Attr(backup, "Username"), Attr(backup, "Password"));
            }
        }

        /// <summary>The history row of the backup that recorded for the main recorder at the time; null when the main one did.</summary>
        public static DataRow FindBackup(DataTable historyTable, string ipAddress, int port, DateTime time)
        {
            foreach (DataRow row in historyTable.Rows)
            {
                if (IsBackupPeriodOf(row, ipAddress, port) && (DateTime)row["StartTime"] <= time && time < (DateTime)row["EndTime"])
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// The range around the time in which the main recorder holds the recording: from the end
        /// of the backup period before it to the start of the one after it (open ends: Min/MaxValue).
        /// </summary>
        public static void MainRange(DataTable historyTable, string ipAddress, int port, DateTime time, out DateTime from, out DateTime to)
        {
            from = DateTime.MinValue;
            to = DateTime.MaxValue;
            foreach (DataRow row in historyTable.Rows)
            {
                if (!IsBackupPeriodOf(row, ipAddress, port))
                {
                    continue;
                }
                DateTime start = (DateTime)row["StartTime"];
                DateTime end = (DateTime)row["EndTime"];
                if (end <= time && end > from)
                {
                    from = end;
                }
                if (start > time && start < to)
                {
                    to = start;
                }
            }
        }

        /// <summary>
        /// The video-server camera ID of a channel, which the camera-ID table holds under the main
        /// recorder: a main or backup address is first taken to the main address of the history
        /// period that contains the time. The channel itself when the table has none.
        /// </summary>
        public static int GetVISVRCamID(DataTable historyTable, DataTable camIDTable, string ipAddress, int port, int channel, DateTime time)
        {
            string address = ipAddress;
            string portText = port.ToString(CultureInfo.InvariantCulture);
            foreach (DataRow row in historyTable.Rows)
            {
                if (((row["MainIPA"] as string == ipAddress && row["MainPort"] as string == portText) || (row["BackupIPA"] as string == ipAddress && row["BackupPort"] as string == portText))
                    && (DateTime)row["StartTime"] <= time && time <= (DateTime)row["EndTime"])
                {
                    address = row["MainIPA"] as string;
                    break;
                }
            }
            int id;
            return int.TryParse(XMLServerInfo.getVISVRCameraID((short)channel, address, camIDTable), out id) ? id : channel;
        }

        /// <summary>Reads "yyyy/MM/dd HH:mm:ss"; a 'U' may stand between date and time (UTC mark).</summary>
        public static bool ParseTime(string text, out DateTime time)
        {
            time = DateTime.MinValue;
            return !string.IsNullOrEmpty(text)
                && DateTime.TryParseExact(text.Replace('U', ' '), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }

        private static bool IsBackupPeriodOf(DataRow row, string ipAddress, int port)
        {
            return (short)row["RecType"] == REC_TYPE_BACKUP && (row["MainIPA"] as string) == ipAddress
                && (row["MainPort"] as string) == port.ToString(CultureInfo.InvariantCulture);
        }

        private static void RemoveUnit(DataTable table, int unit)
        {
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                if ((short)table.Rows[i]["UnitID"] == unit)
                {
                    table.Rows.RemoveAt(i);
                }
            }
        }

        private static IEnumerable<XElement> Elements(string xml, string name)
        {
            try
            {
                return XElement.Parse(xml).DescendantsAndSelf(name);
            }
            catch (Exception)
            {
                return new XElement[0];
            }
        }

        private static Dictionary<string, XElement> Index(string xml, string name, string idAttribute)
        {
            Dictionary<string, XElement> index = new Dictionary<string, XElement>();
            foreach (XElement e in Elements(xml, name))
            {
                string id = (string)e.Attribute(idAttribute);
                if (id != null)
                {
                    index[id] = e;
                }
            }
            return index;
        }

        private static string Attr(XElement e, string name)
        {
            return e == null ? null : (string)e.Attribute(name);
        }

        private static int ToInt(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}

/*
 * Builds DataTables for the panels from the configuration server's per-unit XML lists: camera-ID
 * tables keyed by address and channel, and a recorder-history table that joins each history entry
 * with the main and backup recorder entries of the same unit. Both public methods walk
 * info.UnitIdList. A unit whose XML is empty or cannot be parsed adds no rows instead of stopping
 * the build. The private helpers parse XML leniently, index elements by an ID attribute, and turn
 * attribute text into short or yyyyMMddHHmmss numbers, using DBNull or a fallback when the text
 * does not parse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control
{
    /// <summary>
    /// The tables the panels take (SetRecorderHistory, SetASR500CamID, SetVISVRCamID), made from the
    /// configuration server's lists of every unit.
    /// </summary>
    public static class ClsServerTables
    {
        /// <summary>Open end of a history period that still lasts.</summary>
        private const long OPEN_END = 99991231235959;

        /// <summary>
        /// The server's video-server (visvr) or ASR500 camera-ID list: IPA, Chnl, VISVRCamID or
        /// ASR500CamID, then the list's other attributes (XMLServerInfo's look-ups read them so).
        /// </summary>
        public static DataTable CameraIDs(XMLServerInfo info, bool visvr)
        {
            DataTable table = new DataTable();
            table.Columns.Add("IPA", typeof(string));
            table.Columns.Add("Chnl", typeof(string));
            // The third column's name follows visvr, so each panel finds the ID column it looks
            // up.
            table.Columns.Add(visvr ? "VISVRCamID" : "ASR500CamID", typeof(string));
            foreach (short unit in info.UnitIdList)
            {
                string xml = visvr ? info.getVISVRCameraID(unit) : info.getASR500CameraID(unit);
                if (string.IsNullOrEmpty(xml))
                {
                    continue;
                }
                DataSet list = new DataSet();
                try
                {
                    // ReadXml infers one table per element type from the list; an XmlException
                    // skips only this unit.
                    list.ReadXml(new StringReader(xml));
                }
                catch (XmlException)
                {
                    continue;
                }
                foreach (DataTable rows in list.Tables)
                {
                    // Only inferred tables that carry an IPA column are merged; other nested
                    // element tables are left out.
                    if (rows.Columns.Contains("IPA"))
                    {
                        // The target has no primary key, so Merge appends rows.
                        // MissingSchemaAction.Add adds any extra list attributes as new columns,
                        // so rows from units lacking a column hold DBNull there.
                        table.Merge(rows, false, MissingSchemaAction.Add);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// The recorder history: each &lt;History RecType RecIDLID LinkedLID StartTime EndTime/&gt;
        /// (RecType 0: main recorder LinkedLID recorded, else backup RecIDLID recorded for it) with the
        /// address, port and credentials of both from the recorder and backup-recorder lists. Times
        /// are UTC yyyyMMddHHmmss numbers, as the panels compare them.
        /// </summary>
        public static DataTable RecorderHistory(XMLServerInfo info)
        {
            DataTable table = new DataTable();
            table.Columns.Add("UnitID", typeof(short));
            table.Columns.Add("RecType", typeof(short));
            table.Columns.Add("RecIDLID", typeof(string));
            table.Columns.Add("LinkedLID", typeof(string));
            table.Columns.Add("StartTime", typeof(long));
            table.Columns.Add("EndTime", typeof(long));
            foreach (string side in new[] { "Main", "Backup" })
            {
                table.Columns.Add(side + "IPA", typeof(string));
                table.Columns.Add(side + "Port", typeof(short));
                table.Columns.Add(side + "Username", typeof(string));
                table.Columns.Add(side + "Password", typeof(string));
            }
            foreach (short unit in info.UnitIdList)
            {
                // Indexed once per unit: LinkedLID finds the main recorder by LogicalID, and
                // RecIDLID finds the backup by BackupID.
                Dictionary<string, XElement> mains = Index(info.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 0, unit).XmlData, "Recorder", "LogicalID");
                Dictionary<string, XElement> backups = Index(info.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_BackupRecorder, 0, unit).XmlData, "BackupRecorder", "BackupID");
                foreach (XElement e in Elements(info.getRecorderHistory(unit), "History"))
                {
                    long start = Time((string)e.Attribute("StartTime"), -1);
                    // An entry without a 14-digit start time is dropped, since the panels could
                    // not place it in time.
                    if (start < 0)
                    {
                        continue;
                    }
                    XElement main, backup;
                    // The empty-string default is needed because TryGetValue throws on a null key;
                    // no match leaves main null.
                    mains.TryGetValue((string)e.Attribute("LinkedLID") ?? string.Empty, out main);
                    backups.TryGetValue((string)e.Attribute("RecIDLID") ?? string.Empty, out backup);
                    DataRow row = table.NewRow();
                    row["UnitID"] = unit;
                    row["RecType"] = Short((string)e.Attribute("RecType"));
                    row["RecIDLID"] = (string)e.Attribute("RecIDLID");
                    row["LinkedLID"] = (string)e.Attribute("LinkedLID");
                    row["StartTime"] = start;
                    // A missing or malformed end becomes OPEN_END, which sorts after any real
                    // time, so the period counts as still running.
                    row["EndTime"] = Time((string)e.Attribute("EndTime"), OPEN_END);
                    SetRecorder(row, "Main", main);
                    SetRecorder(row, "Backup", backup);
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        private static void SetRecorder(DataRow row, string side, XElement recorder)
        {
            // With no matching recorder, that side's four columns stay DBNull.
            if (recorder != null)
            {
                row[side + "IPA"] = (string)recorder.Attribute("IPA");
                row[side + "Port"] = Short((string)recorder.Attribute("Port"));
                row[side + "Username"] = (string)recorder.Attribute("Username");
                row[side + "Password"] = (string)recorder.Attribute("Password");
            }
        }

        /// <summary>The digits of a time ("yyyy/MM/dd HH:mm:ss" gives yyyyMMddHHmmss); fallback when they are not 14.</summary>
        private static long Time(string text, long fallback)
        {
            // Every non-digit is stripped, so separators in any layout are ignored; a date alone
            // yields 8 digits and gives the fallback.
            string digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
            long value;
            return digits.Length == 14 && long.TryParse(digits, out value) ? value : fallback;
        }

        private static object Short(string text)
        {
            short value;
            // Returns a boxed short or DBNull so the result can go straight into a short column;
            // out-of-range text such as "70000" also gives DBNull.
            return short.TryParse(text, out value) ? (object)value : DBNull.Value;
        }

        private static IEnumerable<XElement> Elements(string xml, string name)
        {
            try
            {
                // DescendantsAndSelf lets the root itself match the name.
                return XElement.Parse(xml).DescendantsAndSelf(name).ToList();
            }
            catch (Exception)
            {
                // Any failure, including null xml, yields an empty sequence, so callers see no
                // elements.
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
                    // For duplicate IDs the last element wins; elements without the attribute are
                    // not indexed.
                    index[id] = e;
                }
            }
            return index;
        }
    }
}

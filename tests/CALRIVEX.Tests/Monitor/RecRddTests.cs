/*
 * Feeds redundancy notices, one per recorder unit, into two tables (status and history) and a map
 * of main recorders. It then asks which recorder holds a given play time. History rows of RecType
 * 1 mark periods when the backup recorded for its main recorder. FindBackup returns the row
 * covering a time, MainRange gives the main recorder's gap around a time, and GetVISVRCamID maps a
 * tile on either recorder to the main recorder's camera ID. Each test builds on the tables filled
 * by earlier calls, so the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CALRIVEX.monitor;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>Redundant recorders: the unit lists of RecRddNotify and the recorder a synchronised tile plays from.</summary>
    public class RecRddTests
    {
        private const string Main = "<RecorderList><Recorder LogicalID=\"1\" IPA=\"127.0.0.1\" Port=\"8091\" Username=\"mu\" Password=\"mp\" /></RecorderList>";
        private const string Backup = "<BackupRecorderList><BackupRecorder BackupID=\"1\" IPA=\"127.0.0.2\" Port=\"8092\" Username=\"bu\" Password=\"bp\" /></BackupRecorderList>";
        private const string Status = "<List><MainRecorder LogicalID=\"1\" RedundantStatus=\"1\" MainIPA=\"127.0.0.1\" MainPort=\"8091\" BackupID=\"1\" BackupIPA=\"127.0.0.2\" BackupPort=\"8092\" /></List>";
        /// <summary>
        /// Two backup periods, 10:00–11:00 and an open one from 12:00 with no end time. There is
        /// also one RecType 0 row at 09:00–09:30 that must not count as backup.
        /// </summary>
        private const string History = "<List>"
            + "<History RecType=\"1\" RecIDLID=\"1\" LinkedLID=\"1\" StartTime=\"2020/01/01 10:00:00\" EndTime=\"2020/01/01 11:00:00\" />"
            + "<History RecType=\"1\" RecIDLID=\"1\" LinkedLID=\"1\" StartTime=\"2020/01/01 12:00:00\" />"
            + "<History RecType=\"0\" RecIDLID=\"1\" LinkedLID=\"1\" StartTime=\"2020/01/01 09:00:00\" EndTime=\"2020/01/01 09:30:00\" />"
            + "</List>";

        private readonly DataTable status = new DataTable();
        private readonly DataTable history = new DataTable();
        /// <summary>
        /// Keyed by the main address and port as the status list gives them, so unit 2's edited
        /// status yields 9091. The value is the unit that reported the recorder.
        /// </summary>
        private readonly Dictionary<string, int> mains = new Dictionary<string, int>();

        public RecRddTests()
        {
            // The columns FrmMonitor gives its tables
            status.Columns.Add("UnitID", typeof(short));
            status.Columns.Add("LogicalID", typeof(string));
            status.Columns.Add("RedundantStatus", typeof(short));
            foreach (string c in new[] { "MainIPA", "MainPort", "BackupID", "BackupIPA", "BackupPort" }) status.Columns.Add(c, typeof(string));
            history.Columns.Add("UnitID", typeof(short));
            history.Columns.Add("RecType", typeof(short));
            history.Columns.Add("RecIDLID", typeof(string));
            history.Columns.Add("LinkedLID", typeof(string));
            history.Columns.Add("StartTime", typeof(DateTime));
            history.Columns.Add("EndTime", typeof(DateTime));
            foreach (string c in new[] { "MainIPA", "MainPort", "MainUsername", "MainPassword", "BackupIPA", "BackupPort", "BackupUsername", "BackupPassword" }) history.Columns.Add(c, typeof(string));
        }

        private static DateTime T(string text)
        {
            DateTime t;
            Assert.True(ClsRecRdd.ParseTime(text, out t));
            return t;
        }

        [Fact]
        public void BackupPeriodsDecideTheRecorderOfAPlayTime()
        {
            ClsRecRdd.UpdateTables(1, Main, Status, History, Backup, status, history, mains);

            Assert.Equal(1, mains["127.0.0.1:8091"]);
            Assert.Equal((short)1, status.Rows[0]["RedundantStatus"]);
            // The "U"-separated time parses like the space form. 10:00 is the first period's start
            // and lies inside it, and the row carries the backup's address together with the user
            // name from the backup list.
            DataRow row = ClsRecRdd.FindBackup(history, "127.0.0.1", 8091, T("2020/01/01U10:00:00"));
            Assert.NotNull(row);
            Assert.Equal("127.0.0.2", row["BackupIPA"]);
            Assert.Equal("8092", row["BackupPort"]);
            Assert.Equal("bu", row["BackupUsername"]);
            // 11:00, the period's end, is outside, so periods are half-open. 09:10 falls in the
            // RecType 0 row and finds no backup either.
            Assert.Null(ClsRecRdd.FindBackup(history, "127.0.0.1", 8091, T("2020/01/01 11:00:00")));
            Assert.Null(ClsRecRdd.FindBackup(history, "127.0.0.1", 8091, T("2020/01/01 09:10:00")));
            Assert.NotNull(ClsRecRdd.FindBackup(history, "127.0.0.1", 8091, T("2030/01/01 00:00:00")));

            // The main recorder holds the time between backup periods.
            DateTime from, to;
            // At 11:30 the main recorder's range runs from the end of the previous backup period
            // to the start of the next one.
            ClsRecRdd.MainRange(history, "127.0.0.1", 8091, T("2020/01/01 11:30:00"), out from, out to);
            ClsPlaybackList range = new ClsPlaybackList { fromDateTime = from, toDateTime = to };
            Assert.Equal(T("2020/01/01 11:00:00"), from);
            Assert.Equal(T("2020/01/01 12:00:00"), to);
            // The playback list includes its start and excludes its end, the same boundaries the
            // backup periods use.
            Assert.True(range.Contains(T("2020/01/01 11:00:00")));
            Assert.False(range.Contains(T("2020/01/01 12:00:00")));

            // A new notice replaces only its unit's rows.
            ClsRecRdd.UpdateTables(2, Main, Status.Replace("8091", "9091"), "", Backup, status, history, mains);
            // This notice from unit 1 has an unparsable status and null history. It removes every
            // row of unit 1 and its map entry, leaving only unit 2's status row, and unit 2's
            // empty history adds none.
            ClsRecRdd.UpdateTables(1, Main, "not xml", null, Backup, status, history, mains);
            Assert.Equal(1, status.Rows.Count);
            Assert.Equal(0, history.Rows.Count);
            Assert.False(mains.ContainsKey("127.0.0.1:8091"));
            Assert.Equal(2, mains["127.0.0.1:9091"]);
        }

        [Fact]
        public void VideoServerCameraIDIsThatOfTheMainRecorderOfThePeriod()
        {
            ClsRecRdd.UpdateTables(1, Main, Status, History, Backup, status, history, mains);
            DataTable camIDs = new DataTable();
            foreach (string c in new[] { "IPA", "Chnl", "VISVRCamID" }) camIDs.Columns.Add(c, typeof(string));
            camIDs.Rows.Add("127.0.0.1", "3", "1042");

            // A tile on the backup recorder, and one on the main recorder, while the backup records.
            Assert.Equal(1042, ClsRecRdd.GetVISVRCamID(history, camIDs, "127.0.0.2", 8092, 3, T("2020/01/01 10:30:00")));
            Assert.Equal(1042, ClsRecRdd.GetVISVRCamID(history, camIDs, "127.0.0.1", 8091, 3, T("2020/01/01 10:30:00")));
        }
    }
}

/*
 * Turns one day of a camera's recordings into a list of time intervals. The server's per-minute
 * presence flags are joined into runs, and each run's edges are snapped to recording-file start
 * and end times. Runs lying between files are dropped, motion-detection spans are cut in as type
 * 1, and the result is shifted by the server time-zone offset. download applies the reverse shift
 * before asking the server for a file, and GetDownloadSpan narrows a requested range to the
 * metadata entries it overlaps. myStateChange stores the new MyState and raises play, search or
 * download status events only on real transitions; per-camera events go to EventTargetCameraID[0]
 * or to every monitor in MonitorInfoList. The remaining code restarts the live stream for all
 * monitors, keeps one current monitor, paints subclassed monitor windows on WM_PAINT, releases
 * per-window Direct3D resources and clears a playback flag from a timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Timers;
using Microsoft.Win32;
using System.Linq;

using System.Diagnostics;

namespace CALRIVEX.Lib.VIApi
{
    public partial class UserVIAPI : UserControl
    {
        #region 定数
        //ウィンドウ再描画メッセージ
        private const uint WM_PAINT = 0x000F;
        #endregion

        #region "録画情報"
        /// <summary>
        /// 指定日の録画情報を取得する
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="dt">対象日</param>
        /// <returns>録画区間の一覧(取得失敗時はnull)</returns>
        private List<StartEndDateTimeAndRecType> GetRecordingInfoPerDay(int CameraID, DateTime dt)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay(" + CameraID.ToString() + "," + dt.ToString("yyyy/MM/dd") + ")");
            // resultList is what the caller gets. It is null only when one of the three server
            // queries returns null. It is an empty or partly filled list when an exception is
            // swallowed or when no minute had video.
            List<StartEndDateTimeAndRecType> resultList = new List<StartEndDateTimeAndRecType>();
            // minuteList holds the raw runs of consecutive minutes with video, in day-local server
            // time, before MergeInfo corrects them.
            List<StartEndDateTimeAndRecType> minuteList = new List<StartEndDateTimeAndRecType>();

            try
            {
                // The server expects month, day and year joined by dots with no zero padding, so
                // month 3 and day 5 give "3.5." followed by the four-digit year.
                string day = dt.Month.ToString() + "." + dt.Day.ToString() + "." + dt.Year.ToString();
                VISvr.VideoPerMinute tracker = viServer.GetDateTimeTracker(CameraID, day);
                if (tracker == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetDateTimeTracker is error.");
                    // A missing tracker aborts the whole day with null, which callers can tell
                    // apart from an empty list meaning no recordings.
                    return null;
                }

                //分単位の録画有無から録画区間を作成
                try
                {
                    // item is the run currently open, and prevExist says whether the previous
                    // minute had video. A run opens on a false-to-true change and closes on a
                    // true-to-false change.
                    StartEndDateTimeAndRecType item = null;
                    bool prevExist = false;
                    // 1440 is the number of minutes in a day. Index 0 is 00:00 and index 1439 is
                    // 23:59, so minute / 60 gives the hour and minute % 60 the minute.
                    for (int minute = 0; minute < 1440; minute++)
                    {
                        bool exist = tracker.DoesVideoExist(minute);
                        // Example: if minutes 600 to 629 have video, minute 600 opens a run
                        // starting at 10:00:00.000. Minute 630 closes it at 10:29:59.999, the last
                        // millisecond of minute 629.
                        if (!prevExist)
                        {
                            if (exist)
                            {
                                item = new StartEndDateTimeAndRecType();
                                item.start = new DateTime(dt.Year, dt.Month, dt.Day, minute / 60, minute % 60, 0, 0);
                                // Runs built from minute presence start as type 0. Only MergeInfo
                                // produces type 1 entries, from motion data.
                                item.rectype = 0;
                            }
                        }
                        else if (!exist)
                        {
                            // item cannot be null here, because prevExist true means the previous
                            // minute opened or continued a run.
                            item.end = new DateTime(dt.Year, dt.Month, dt.Day, (minute - 1) / 60, (minute - 1) % 60, 59, 999);
                            minuteList.Add(item);
                            item = null;
                        }
                        prevExist = exist;
                    }
                    // A run still open after minute 1439 is closed at the last millisecond of the
                    // day.
                    if (prevExist && item != null)
                    {
                        item.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
                        minuteList.Add(item);
                        item = null;
                    }
                }
                catch (Exception)
                {
                }

                // Execution reaches here even if the minute scan threw, keeping whatever runs were
                // completed before the exception. The query range runs from local midnight to the
                // next midnight.
                DateTime dayStart = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
                DateTime dayEnd = dayStart.AddDays(1d);
                // Both bounds are sent as DateTime.ToString() text, so their format follows the
                // current culture.
                string startText = dayStart.ToString();
                string endText = dayEnd.ToString();

                DataSet dsRecInfo = viServer.GetRecordingInfo(CameraID, startText, endText);
                if (dsRecInfo == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetRecordingInfo is error.");
                    return null;
                }

                DataSet dsMotionInfo = viServer.GetMotionDetectInfo(CameraID, startText, endText);
                if (dsMotionInfo == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetMotionDetectInfo is error.");
                    return null;
                }

                // MergeInfo appends to resultList. If minuteList is empty it returns at once, and
                // the day's result is an empty list even when file or motion data exist.
                MergeInfo(ref minuteList, ref dsRecInfo, ref dsMotionInfo, ref resultList);
            }
            catch (Exception)
            {
            }

            //サーバーのタイムゾーンからUTCへ変換
            double timeZone = GetServerTimeZone();
            // Every interval is moved back by the server offset in minutes; with an offset of 540,
            // 10:00 becomes 01:00. This also runs after an exception in the try block, so any
            // partial result is converted too.
            foreach (StartEndDateTimeAndRecType item in resultList)
            {
                item.start = item.start.AddMinutes(-timeZone);
                item.end = item.end.AddMinutes(-timeZone);
                Trace.WriteLine("DayRecordData : " + CameraID + " utc[" + item.start.ToString(YYYYMMDDHHMMSSFFF) + "][" + item.end.ToString(YYYYMMDDHHMMSSFFF) + "]");
            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[" + resultList.Count + " items]");
            return resultList;
        }

        /// <summary>
        /// 分単位録画情報、録画ファイル情報、モーションディテクト情報をマージする
        /// </summary>
        private void MergeInfo(ref List<StartEndDateTimeAndRecType> minuteList, ref DataSet dsRecInfo, ref DataSet dsMotionInfo, ref List<StartEndDateTimeAndRecType> resultList)
        {
            // Every later step adjusts or copies minute runs. Without at least one run there is
            // nothing to anchor file or motion times to, and resultList stays untouched.
            if (minuteList.Count <= 0)
            {
                return;
            }

            //録画ファイル情報
            List<StartEndDateTimeAndRecType> recList = new List<StartEndDateTimeAndRecType>();
            // Only the first table is read, and rows missing either StartTime or EndTime are
            // skipped, so recList keeps the server's row order.
            if (dsRecInfo != null && dsRecInfo.Tables.Count > 0)
            {
                foreach (DataRow row in dsRecInfo.Tables[0].Rows)
                {
                    DateTime? startTime = row.Field<DateTime?>("StartTime");
                    DateTime? endTime = row.Field<DateTime?>("EndTime");
                    if (startTime.HasValue && endTime.HasValue)
                    {
                        try
                        {
                            StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                            item.start = startTime.Value;
                            item.end = endTime.Value;
                            recList.Add(item);
                            item = null;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            //モーションディテクト情報
            List<StartEndDateTimeAndRecType> motionList = new List<StartEndDateTimeAndRecType>();
            // Motion rows are read the same way as file rows. The motion pass later assumes they
            // come in ascending time order, matching the minute runs.
            if (dsMotionInfo != null && dsMotionInfo.Tables.Count > 0)
            {
                foreach (DataRow row in dsMotionInfo.Tables[0].Rows)
                {
                    DateTime? startTime = row.Field<DateTime?>("StartTime");
                    DateTime? endTime = row.Field<DateTime?>("EndTime");
                    if (startTime.HasValue && endTime.HasValue)
                    {
                        try
                        {
                            StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                            item.start = startTime.Value;
                            item.end = endTime.Value;
                            motionList.Add(item);
                            item = null;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // These listings go through DebugOutputForRecInfo, whose body is empty, so they
            // produce no output.
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("分単位録画情報");
            foreach (StartEndDateTimeAndRecType item in minuteList)
            {
                DebugOutputForRecInfo(item.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + item.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("録画ファイル情報");
            foreach (StartEndDateTimeAndRecType item in recList)
            {
                DebugOutputForRecInfo(item.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + item.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("モーションディテクト情報");
            foreach (StartEndDateTimeAndRecType item in motionList)
            {
                DebugOutputForRecInfo(item.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + item.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");

            //録画ファイルの開始時刻で補正
            DateTime? prevEnd = null;
            // Forward pass. A file start moves the start of the run containing it only if it is
            // the first file or begins at least 2 whole seconds after the previous file's end.
            // GetDiffSec truncates, so a 1.8 s gap counts as 1 and is treated as continuous
            // recording.
            foreach (StartEndDateTimeAndRecType rec in recList)
            {
                // Example: run 10:00:00.000–10:29:59.999 and a first file starting at
                // 10:00:23.400. The run's start becomes 10:00:23.400 and fAdjustStart is set, so a
                // later file cannot move that start again.
                if (!prevEnd.HasValue || GetDiffSec(rec.start, prevEnd) > 1)
                {
                    AdjustStartEndTime(rec.start, ref minuteList, 0);
                }
                prevEnd = rec.end;
            }

            //録画ファイルの終了時刻で補正
            DateTime? nextStart = null;
            // Walking files from last to first lets nextStart hold the start of the following
            // file, so each file end can be compared with the gap after it.
            recList.Reverse();
            foreach (StartEndDateTimeAndRecType rec in recList)
            {
                // A file whose start equals its end extends the last run to the local clock time
                // now and marks that end as fixed. minuteList is non-empty here because of the
                // check at the top.
                if (rec.start == rec.end)
                {
                    minuteList[minuteList.Count - 1].end = DateTime.Now;
                    minuteList[minuteList.Count - 1].fAdjustEnd = true;
                }
                else if (!nextStart.HasValue || GetDiffSec(nextStart, rec.end) > 1)
                {
                    // A file end moves the end of the run containing it only if it is the last
                    // file or a gap of at least 2 whole seconds follows it.
                    AdjustStartEndTime(rec.end, ref minuteList, 1);
                }
                nextStart = rec.start;
            }
            // The list is restored to chronological order because the next pass pairs each file
            // with the end of the file before it.
            recList.Reverse();

            //録画ファイルの間にある分単位情報を削除
            prevEnd = null;
            // Removes minute runs lying wholly inside a gap between two consecutive files.
            // Example: one file ends 10:29:59 and the next starts 11:00:00, so a run
            // 10:40:00.000–10:44:59.999 is dropped.
            foreach (StartEndDateTimeAndRecType rec in recList)
            {
                if (prevEnd.HasValue && minuteList.Count > 0)
                {
                    // The loop walks backwards so that removing an entry does not shift the
                    // indexes still to be checked.
                    for (int index = minuteList.Count - 1; index >= 0; index--)
                    {
                        if (prevEnd.Value <= minuteList[index].start && minuteList[index].end <= rec.start)
                        {
                            DebugOutputForRecInfo("分単位情報削除 " + minuteList[index].start.ToString() + " - " + minuteList[index].end.ToString());
                            minuteList.Remove(minuteList[index]);
                        }
                    }
                }
                prevEnd = rec.end;
            }

            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("録画ファイル情報で補正後の分単位録画情報");
            foreach (StartEndDateTimeAndRecType item in minuteList)
            {
                DebugOutputForRecInfo(item.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + item.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");

            //モーションディテクト情報を反映
            bool motionAdded = false;
            int nextIndex = 0;
            if (motionList.Count > 0)
            {
                foreach (StartEndDateTimeAndRecType motion in motionList)
                {
                    int startIndex = -1;
                    int endIndex = -1;
                    // Each motion span's ends are located among the runs. If only one end falls
                    // inside a run, both ends use that run's index.
                    startIndex = GetIncludedIndex(motion.start, ref minuteList);
                    endIndex = GetIncludedIndex(motion.end, ref minuteList);
                    if (startIndex < 0 && endIndex >= 0)
                    {
                        startIndex = endIndex;
                    }
                    else if (startIndex >= 0 && endIndex < 0)
                    {
                        endIndex = startIndex;
                    }

                    // A motion span touching no run is ignored and leaves nextIndex unchanged.
                    if (startIndex >= 0 && endIndex >= 0)
                    {
                        // Copies the untouched runs from nextIndex up to just before startIndex
                        // with their type and adjust flags, keeping the result in time order ahead
                        // of the motion entry.
                        for (int index = 0; index < minuteList.Count; index++)
                        {
                            if (startIndex == index)
                            {
                                break;
                            }
                            if (index >= nextIndex && index < startIndex)
                            {
                                motionAdded = true;
                                StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                                item.start = minuteList[index].start;
                                item.end = minuteList[index].end;
                                item.rectype = minuteList[index].rectype;
                                item.fAdjustStart = minuteList[index].fAdjustStart;
                                item.fAdjustEnd = minuteList[index].fAdjustEnd;
                                resultList.Add(item);
                                item = null;
                            }
                        }

                        // Motion inside a single run is clipped to that run, as type 1. Because of
                        // the else-if, only the start is clipped when the start sticks out.
                        // Example: run 10:00–10:29:59.999 and motion 09:59:50–10:05 give
                        // 10:00–10:05 with fAdjustStart true.
                        if (startIndex == endIndex)
                        {
                            motionAdded = true;
                            StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                            item.fAdjustStart = false;
                            item.fAdjustEnd = false;
                            DateTime start = motion.start;
                            DateTime end = motion.end;
                            if (motion.start < minuteList[startIndex].start)
                            {
                                start = minuteList[startIndex].start;
                                item.fAdjustStart = true;
                            }
                            else if (motion.end > minuteList[startIndex].end)
                            {
                                end = minuteList[startIndex].end;
                                item.fAdjustEnd = true;
                            }
                            item.start = start;
                            item.end = end;
                            item.rectype = 1;
                            resultList.Add(item);
                            item = null;
                        }
                        else
                        {
                            // Motion spanning several runs becomes one type 1 entry per run. The
                            // first runs from the motion start to that run's end, the last from
                            // its run's start to the motion end, and the middle ones take whole
                            // runs. Parts of the first and last runs outside the motion span are
                            // not emitted.
                            for (int index = startIndex; index <= endIndex; index++)
                            {
                                motionAdded = true;
                                StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                                if (index == startIndex)
                                {
                                    item.start = motion.start;
                                    item.end = minuteList[index].end;
                                }
                                else if (index == endIndex)
                                {
                                    item.start = minuteList[index].start;
                                    item.end = motion.end;
                                }
                                else
                                {
                                    item.start = minuteList[index].start;
                                    item.end = minuteList[index].end;
                                }
                                item.rectype = 1;
                                item.fAdjustStart = false;
                                item.fAdjustEnd = false;
                                resultList.Add(item);
                                item = null;
                            }
                        }
                    }
                    // Runs up to endIndex are now covered, so copying resumes after them. With no
                    // match, nextIndex keeps its value.
                    nextIndex = endIndex >= 0 ? endIndex + 1 : nextIndex;
                }

                // After the last motion span, the remaining runs are copied as plain entries with
                // their flags cleared.
                if (motionAdded && nextIndex <= minuteList.Count - 1)
                {
                    for (int index = nextIndex; index < minuteList.Count; index++)
                    {
                        StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                        item.start = minuteList[index].start;
                        item.end = minuteList[index].end;
                        item.rectype = minuteList[index].rectype;
                        item.fAdjustStart = false;
                        item.fAdjustEnd = false;
                        resultList.Add(item);
                        item = null;
                    }
                }
            }

            // This also covers motion data that matched no run. The corrected minute runs are then
            // copied unchanged apart from clearing the adjust flags.
            if (!motionAdded)
            {
                for (int index = 0; index < minuteList.Count; index++)
                {
                    StartEndDateTimeAndRecType item = new StartEndDateTimeAndRecType();
                    item.start = minuteList[index].start;
                    item.end = minuteList[index].end;
                    item.rectype = minuteList[index].rectype;
                    item.fAdjustStart = false;
                    item.fAdjustEnd = false;
                    resultList.Add(item);
                    item = null;
                }
            }

            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("最終結果");
            foreach (StartEndDateTimeAndRecType item in resultList)
            {
                DebugOutputForRecInfo(item.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + item.end.ToString("yyyy-MM-dd HH:mm:ss.fff") + " type=" + item.rectype.ToString());
            }
            DebugOutputForRecInfo("-------------------------------------------------------");
        }

        /// <summary>
        /// Every diagnostic message passed here is discarded because the body is empty.
        /// </summary>
        private void DebugOutputForRecInfo(string debugMes)
        {
        }

        /// <summary>
        /// 指定時刻を含む分単位録画情報のインデックスを返す(該当なしは-1)
        /// </summary>
        private int GetIncludedIndex(DateTime sDttm, ref List<StartEndDateTimeAndRecType> minuteList)
        {
            // -1 is returned when no run contains the time. Both run ends count as inside, and the
            // first matching run wins.
            int result = -1;
            for (int index = 0; index < minuteList.Count; index++)
            {
                if (minuteList[index].start <= sDttm && sDttm <= minuteList[index].end)
                {
                    result = index;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 分単位録画情報の開始(kind=0)または終了(kind=1)時刻を補正する
        /// </summary>
        private void AdjustStartEndTime(DateTime adjustDttm, ref List<StartEndDateTimeAndRecType> minuteList, int kind)
        {
            // kind 0 moves a run start; any other value moves a run end. found records whether a
            // run contained adjustDttm.
            bool found = false;
            if (minuteList.Count <= 0)
            {
                return;
            }

            foreach (StartEndDateTimeAndRecType item in minuteList)
            {
                if (kind == 0)
                {
                    // Only the first run containing the time is considered. If its start is
                    // already flagged, the time is still treated as found, so the fallback below
                    // is skipped.
                    if (!(item.start <= adjustDttm) || !(item.end >= adjustDttm))
                    {
                        continue;
                    }
                    if (!item.fAdjustStart)
                    {
                        item.start = adjustDttm;
                        item.fAdjustStart = true;
                    }
                    found = true;
                    break;
                }
                if (item.start <= adjustDttm && item.end >= adjustDttm)
                {
                    if (!item.fAdjustEnd)
                    {
                        item.end = adjustDttm;
                        item.fAdjustEnd = true;
                    }
                    found = true;
                    break;
                }
            }

            // A time that lies in no run changes nothing if it falls in a gap between runs. A
            // start earlier than the first run pulls that run's start back, and an end later than
            // the last run pushes that run's end forward, each only if not already flagged.
            if (!found)
            {
                if (kind == 0)
                {
                    StartEndDateTimeAndRecType first = minuteList[0];
                    // Example: the first run starts 08:00:00.000 and a file starts 07:59:57.200.
                    // That start lies in no run and is earlier, so the first run becomes
                    // 07:59:57.200.
                    if (first.start > adjustDttm && !first.fAdjustStart)
                    {
                        first.start = adjustDttm;
                        first.fAdjustStart = true;
                    }
                }
                else
                {
                    StartEndDateTimeAndRecType last = minuteList[minuteList.Count - 1];
                    if (last.end < adjustDttm && !last.fAdjustEnd)
                    {
                        last.end = adjustDttm;
                        last.fAdjustEnd = true;
                    }
                }
            }
        }

        /// <summary>
        /// 2つの時刻の差を秒で返す(1秒未満の端数は1秒とする)
        /// </summary>
        private int GetDiffSec(DateTime? dtLarge, DateTime? dtSmall)
        {
            int result = 0;
            try
            {
                // A missing value on either side yields 0, which callers treat as no gap.
                if (!dtLarge.HasValue || !dtSmall.HasValue)
                {
                    return 0;
                }
                TimeSpan diff = dtLarge.Value - dtSmall.Value;
                // The cast truncates toward zero. 1.8 s gives 1 and 2.4 s gives 2, and a negative
                // difference gives zero or a negative count.
                result = (int)diff.TotalSeconds;
                // Rounding up to 1 applies only when the difference is under one whole second. 0.3
                // s becomes 1, while 1.3 s stays 1 and 0 s stays 0.
                if (result == 0 && diff.Milliseconds > 0)
                {
                    result = 1;
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion

        #region "ダウンロード"
        private int download(int camera, DateTime start, DateTime end, string filepath)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.download(" + camera.ToString() + "," + start.ToString() + "," + end.ToString() + "," + filepath + ")");
            int ret = 0;
            // start and end are shifted forward by the server offset in minutes, the reverse of
            // the shift in GetRecordingInfoPerDay, so times given in UTC reach the server in its
            // own time.
            double timeZone = GetServerTimeZone();
            start = start.AddMinutes(timeZone);
            end = end.AddMinutes(timeZone);
            // The result is 0 when the server accepts the request. Otherwise it is whatever
            // setEventError returns after raising a DownloadError event.
            bool result = viServer.StartDownload(camera, UserName, Password, IPAddr, Port, start, end, filepath, 0L, false, false);
            if (!result)
            {
                ret = setEventError(ErrorType.DownloadError, "[VISvr.StartDownload]", null);
            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.download  retrun : " + ret.ToString());
            return ret;
        }

        /// <summary>
        /// メタデータからダウンロード範囲を求める
        /// </summary>
        private bool GetDownloadSpan(List<MetaData> list, ref DateTime StartTime, ref DateTime EndTime, uint flag)
        {
            // An empty list returns false and leaves StartTime and EndTime unchanged.
            if (list.Count > 0)
            {
                DateTime spanStart = DateTime.MinValue;
                DateTime spanEnd = DateTime.MinValue;
                foreach (MetaData data in list)
                {
                    bool target = false;
                    // Bit 0x100 of flag selects entries of RecordingType 1 and bit 0x4 selects
                    // RecordingType 0. Both bits together accept both types.
                    if ((flag & 0x100u) > 0u && data.RecordingType == 1)
                    {
                        target = true;
                    }
                    if ((flag & 0x4u) > 0u && data.RecordingType == 0)
                    {
                        target = true;
                    }
                    if (!target)
                    {
                        // Once a span has begun, the first unselected entry ends the scan, so the
                        // span covers one unbroken run of selected entries.
                        if (spanStart != DateTime.MinValue && spanEnd != DateTime.MinValue)
                        {
                            break;
                        }
                        continue;
                    }
                    // An entry counts unless it lies wholly before StartTime or wholly after
                    // EndTime. The span starts at the first counted entry's start and ends at the
                    // last counted entry's end.
                    if (!(data.StartTime < StartTime) || !(data.EndTime < StartTime))
                    {
                        if (!(EndTime < data.StartTime) || !(EndTime < data.EndTime))
                        {
                            if (spanStart == DateTime.MinValue)
                            {
                                spanStart = data.StartTime;
                            }
                            spanEnd = data.EndTime;
                        }
                    }
                }
                // No entry overlapped the request, so the caller's range is left as it was.
                if (spanStart == DateTime.MinValue || spanEnd == DateTime.MinValue)
                {
                    return false;
                }
                // The request is narrowed to its overlap with the span. Example: request
                // 10:00–11:00 and entries 09:50–10:10 and 10:10–10:40 give 10:00–10:40.
                if (StartTime < spanStart)
                {
                    StartTime = spanStart;
                }
                if (spanEnd < EndTime)
                {
                    EndTime = spanEnd;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region "状態遷移"
        private void myStateChange(MyStateType nextSt)
        {
            try
            {
                // MyState is updated before any event is raised, so handlers reading it already
                // see the new state.
                MyStateType prevSt = MyState;
                MyState = nextSt;

                switch (nextSt)
                {
                    case MyStateType.LIVE:
                        // Events fire only when the state really changes into live. Per-camera
                        // events go to EventTargetCameraID[0] when set, otherwise to camera 0 when
                        // there are no monitors, otherwise once per monitor.
                        if (prevSt != MyStateType.LIVE)
                        {
                            setEventPlayStatus(PlayStatusArgs.statusValue.Stop);
                            if (EventTargetCameraID.Count > 0)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Live, EventTargetCameraID[0]);
                            }
                            else if (MonitorInfoList.Count < 1)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Live, 0u);
                            }
                            else
                            {
                                for (int index = 0; index < MonitorInfoList.Count; index++)
                                {
                                    setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Live, MonitorInfoList[index].BaseInfo.CameraID);
                                }
                            }
                        }
                        break;

                    case MyStateType.PLAY_SEARCHING:
                    case MyStateType.PLAY_GOING:
                        // Switching between searching and going while playing raises nothing.
                        // Entering play reports normal or fast playback from Speed (1 is normal)
                        // and Direction (0 is forward).
                        if (prevSt != MyStateType.PLAY_GOING && prevSt != MyStateType.PLAY_SEARCHING)
                        {
                            if (Speed == 1)
                            {
                                if (Direction == 0)
                                {
                                    setEventPlayStatus(PlayStatusArgs.statusValue.Play);
                                }
                                else
                                {
                                    setEventPlayStatus(PlayStatusArgs.statusValue.PlayRev);
                                }
                            }
                            else if (Direction == 0)
                            {
                                setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlay);
                            }
                            else
                            {
                                setEventPlayStatus(PlayStatusArgs.statusValue.HiSpeedPlayRev);
                            }

                            if (EventTargetCameraID.Count > 0)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Play, EventTargetCameraID[0]);
                            }
                            else if (MonitorInfoList.Count < 1)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Play, 0u);
                            }
                            else
                            {
                                for (int index = 0; index < MonitorInfoList.Count; index++)
                                {
                                    setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Play, MonitorInfoList[index].BaseInfo.CameraID);
                                }
                            }
                        }
                        break;

                    case MyStateType.PLAY_PAUSE:
                        // Pause is reported only when coming from an active play state; pausing
                        // from live or stopped raises no event.
                        if (prevSt == MyStateType.PLAY_GOING || prevSt == MyStateType.PLAY_SEARCHING)
                        {
                            setEventPlayStatus(PlayStatusArgs.statusValue.Pause);
                            if (EventTargetCameraID.Count > 0)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, EventTargetCameraID[0]);
                            }
                            else if (MonitorInfoList.Count < 1)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, 0u);
                            }
                            else
                            {
                                for (int index = 0; index < MonitorInfoList.Count; index++)
                                {
                                    setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, MonitorInfoList[index].BaseInfo.CameraID);
                                }
                            }
                        }
                        break;

                    case MyStateType.PLAY_END:
                        // The play status becomes Pause only when leaving active playback, but the
                        // per-camera Pause event is also sent when playback ends while coming from
                        // live.
                        if (prevSt == MyStateType.PLAY_GOING || prevSt == MyStateType.PLAY_SEARCHING)
                        {
                            setEventPlayStatus(PlayStatusArgs.statusValue.Pause);
                        }
                        if (prevSt == MyStateType.LIVE || prevSt == MyStateType.PLAY_GOING || prevSt == MyStateType.PLAY_SEARCHING)
                        {
                            if (EventTargetCameraID.Count > 0)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, EventTargetCameraID[0]);
                            }
                            else if (MonitorInfoList.Count < 1)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, 0u);
                            }
                            else
                            {
                                for (int index = 0; index < MonitorInfoList.Count; index++)
                                {
                                    setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Pause, MonitorInfoList[index].BaseInfo.CameraID);
                                }
                            }
                        }
                        break;

                    case MyStateType.SEARCH_SEARCHING:
                        if (prevSt != MyStateType.SEARCH_SEARCHING)
                        {
                            setEventSearchStatus(SearchStatus.SearchStatusType.Searching);
                        }
                        break;

                    case MyStateType.SEARCH_COMPLETE:
                        if (prevSt == MyStateType.SEARCH_SEARCHING)
                        {
                            setEventSearchStatus(SearchStatus.SearchStatusType.SearchComplete);
                        }
                        break;

                    case MyStateType.DOWNLOAD_DOWNLOADING:
                        if (prevSt != MyStateType.DOWNLOAD_DOWNLOADING)
                        {
                            setEventDownloadStatus(DownloadStatus.statusValue.Downloading, 0);
                        }
                        break;

                    case MyStateType.DOWNLOAD_COMPLETE:
                        if (prevSt == MyStateType.DOWNLOAD_DOWNLOADING)
                        {
                            setEventDownloadStatus(DownloadStatus.statusValue.NoDownload, 0);
                        }
                        break;

                    case MyStateType.NO_OPERATION:
                        // Stop is reported when leaving any play state. Per-camera Invalid events
                        // are also sent when leaving live, but unlike the other cases nothing is
                        // sent when there are neither target IDs nor monitors.
                        if (prevSt == MyStateType.PLAY_GOING || prevSt == MyStateType.PLAY_SEARCHING || prevSt == MyStateType.PLAY_PAUSE
                            || prevSt == MyStateType.PLAY_NEXTFRAME_READY || prevSt == MyStateType.PLAY_PREVFRAME_READY || prevSt == MyStateType.PLAY_END)
                        {
                            setEventPlayStatus(PlayStatusArgs.statusValue.Stop);
                        }
                        if (prevSt == MyStateType.LIVE || prevSt == MyStateType.PLAY_GOING || prevSt == MyStateType.PLAY_SEARCHING
                            || prevSt == MyStateType.PLAY_PAUSE || prevSt == MyStateType.PLAY_NEXTFRAME_READY
                            || prevSt == MyStateType.PLAY_PREVFRAME_READY || prevSt == MyStateType.PLAY_END)
                        {
                            if (EventTargetCameraID.Count > 0)
                            {
                                setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Invalid, EventTargetCameraID[0]);
                            }
                            else if (0 < MonitorInfoList.Count)
                            {
                                for (int index = 0; index < MonitorInfoList.Count; index++)
                                {
                                    setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue.Invalid, MonitorInfoList[index].BaseInfo.CameraID);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception is reported as an error event, and MyState keeps the new value even
                // if some events were not raised.
                setEventError(ErrorType.Exception, ex.ToString(), null);
            }
        }
        #endregion

        #region "ライブ"
        private int LiveStreamAddCamera()
        {
            int ret = 0;
            // Adding a camera does not alter the running stream; it restarts the stream for every
            // camera now in MonitorInfoList.
            ret = ReStartLiveStream();
            return ret;
        }

        private int LiveStreamDelCamera()
        {
            int ret = 0;
            // Removing a camera is handled the same way: a full restart with the remaining
            // monitors.
            ret = ReStartLiveStream();
            return ret;
        }

        /// <summary>
        /// 登録済みモニタのカメラでライブストリームを再開する
        /// </summary>
        private int ReStartLiveStream()
        {
            // The return codes are 0 for success, -1 when there is no server object, -2 when there
            // are no monitors and -3 when starting the stream threw.
            int ret = 0;
            if (viServer == null)
            {
                ret = -1;
            }
            else
            {
                // The stream is stopped before the monitor count is checked, so an empty monitor
                // list leaves live streaming stopped and returns -2.
                StopLiveStream();
                if (MonitorInfoList.Count > 0)
                {
                    try
                    {
                        // One camera ID per monitor, in MonitorInfoList order, so the same camera
                        // can appear twice if two monitors show it.
                        int[] cameraIds = new int[MonitorInfoList.Count];
                        for (int index = 0; index < cameraIds.Length; index++)
                        {
                            cameraIds[index] = (int)MonitorInfoList[index].BaseInfo.CameraID;
                        }
                        viServer.StartLiveStream(cameraIds);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        ret = -3;
                    }
                }
                else
                {
                    ret = -2;
                }
            }
            return ret;
        }

        /// <summary>
        /// カレントモニタが1つだけになるように調整する
        /// </summary>
        private int CurrentMonitorCheck()
        {
            // With monitors present, the first flagged as current keeps the flag and later ones
            // lose it. If none is flagged, the first monitor becomes current. The return value is
            // always 0.
            if (0 < MonitorInfoList.Count)
            {
                int currentCount = 0;
                for (int index = 0; index < MonitorInfoList.Count; index++)
                {
                    if (MonitorInfoList[index].BaseInfo.Current)
                    {
                        currentCount++;
                        if (1 < currentCount)
                        {
                            // The element is copied to a local, changed and stored back, so the
                            // change reaches the entry held in the list.
                            MonitorInfoInternal info = MonitorInfoList[index];
                            info.BaseInfo.Current = false;
                            MonitorInfoList[index] = info;
                        }
                    }
                }
                if (currentCount == 0)
                {
                    MonitorInfoInternal first = MonitorInfoList[0];
                    first.BaseInfo.Current = true;
                    MonitorInfoList[0] = first;
                }
            }
            return 0;
        }
        #endregion

        #region "WinMessage"
        public IntPtr RegisteredMonitorWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // If no registered monitor owns hWnd, info keeps its default values.
            MonitorInfoInternal info = default(MonitorInfoInternal);
            for (int index = 0; index < MonitorInfoList.Count; index++)
            {
                if (MonitorInfoList[index].BaseInfo.WindowHandle == hWnd)
                {
                    info = MonitorInfoList[index];
                    break;
                }
            }

            // Paint messages are handled here and answered with zero without reaching the original
            // procedure. Every other message is passed on to the procedure saved for that window.
            if (msg == WM_PAINT)
            {
                OnPaintForOtherMonitor(info);
                return IntPtr.Zero;
            }
            return UA.CallWindowProc(info.OriginalWndPorc, hWnd, msg, wParam, lParam);
        }

        private void OnPaintForOtherMonitor(MonitorInfoInternal info)
        {
            UA.PAINTSTRUCT paint;
            // BeginPaint and EndPaint bracket the drawing and validate the window's update region,
            // so the window stops receiving repeated WM_PAINT for the same area.
            IntPtr hdc = UA.BeginPaint(info.BaseInfo.WindowHandle, out paint);
            // The stored frame is drawn when the monitor holds one; otherwise a placeholder image
            // is shown.
            if (info.DispImage != IntPtr.Zero)
            {
                ShowImage(hdc, info.BaseInfo.WindowHandle, ref info.DispImage);
            }
            else
            {
                ShowDummyImage(info.BaseInfo.WindowHandle);
            }
            UA.EndPaint(info.BaseInfo.WindowHandle, ref paint);
        }
        #endregion

        #region "DirectX"
        private void ReleaseDirectXGraphics(IntPtr hWnd)
        {
            // An unknown window handle is ignored. A known one has its off-screen surface, device,
            // Direct3D object and present parameters released, and its table entry removed.
            if (DirectXGraphicsInfoTable.ContainsKey(hWnd))
            {
                D3D9Info info = DirectXGraphicsInfoTable[hWnd];
                UA.D3D9.ReleaseDirectXGraphics(ref info.pOffScreen, ref info.pDevice, ref info.pD3D9);
                UA.D3D9.DelD3DPresentParameters(ref info.pD3DPresent);
                DirectXGraphicsInfoTable.Remove(hWnd);
            }
        }

        private void ReleaseDirectXGraphicsAll()
        {
            // Entries are only read inside the loop and the table is cleared afterwards, because
            // removing dictionary entries while enumerating Keys would throw.
            foreach (IntPtr hWnd in DirectXGraphicsInfoTable.Keys)
            {
                D3D9Info info = DirectXGraphicsInfoTable[hWnd];
                UA.D3D9.ReleaseDirectXGraphics(ref info.pOffScreen, ref info.pDevice, ref info.pD3D9);
                UA.D3D9.DelD3DPresentParameters(ref info.pD3DPresent);
            }
            DirectXGraphicsInfoTable.Clear();
        }
        #endregion

        #region "イベント"
        private void OnElapsed_TimerPlaybackNeedSleepClear(object source, ElapsedEventArgs args)
        {
            Trace.WriteLine("PlaybackNeedSleep clear");
            // Resets PlaybackNeedSleep when the timer elapses. Nothing else is touched here.
            PlaybackNeedSleep = false;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose, and the base control
            // is disposed in every case.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

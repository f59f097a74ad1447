/*
 * Draws decoded frames on a background loop, converts mouse and modifier-key state into event
 * codes, and drives recorded-video playback and search through viServer. Searches go through
 * search, which fetches per-day recording ranges and joins touching ones. FilteringSearchResult
 * then trims them to the window and type mask held in MetaDataSearchInfo. searchForSearch turns
 * the result into SearchResult text, while searchForPlay keeps stepping the window until clips
 * turn up. Times are shifted forward by GetServerTimeZone minutes before going to the server and
 * shifted back when results come in. MyState gates the search loops, and MetaDataSearchInfo must
 * hold the wanted window and type before any filtering runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;


namespace CALRIVEX.Lib.VIApi
{
    public partial class UserVIAPI : UserControl
    {
        /// <summary>
        /// Runs until ct is cancelled, redrawing only when areShowImage is signalled. It draws
        /// either the single DispImage into hWnd or, when monitors are registered, each matching
        /// monitor's own image into that monitor's window.
        /// </summary>
        private void ShowImageTask(CancellationToken ct, IntPtr hWnd)
        {
            Trace.WriteLine("UserVIAPI.ShowImageTask Start");

            while (!ct.IsCancellationRequested)
            {
                // The one-second timeout makes the loop recheck cancellation at least once a
                // second even if no frame is ever signalled; after a signal the token is checked
                // again so a stop request that arrives together with a frame skips the draw.
                if (areShowImage.WaitOne(1000))
                {
                    if (ct.IsCancellationRequested)
                        break;

                    if (this.DebuggingShowImageElapsed > 0)
                    {
                        swShowImageElapsed.Restart();
                    }

                    // With no registered monitors the control's own window is used. Otherwise
                    // every monitor whose CameraID equals DispImage_CameraID is drawn, so two
                    // monitors showing the same camera are both refreshed, and a camera with no
                    // monitor draws nothing.
                    if (MonitorInfoList.Count < 1)
                    {
                        IntPtr dc = UserVIAPI.UA.GetDC(hWnd);                                   // [GDI#]이 호출됩니다!! (searching, moving, idle 각각 1회)
                        ShowImage(dc, hWnd, ref DispImage);
                        UserVIAPI.UA.ReleaseDC(hWnd, dc);                                                // [GDI#]이 호출됩니다!! (searching, moving, idle 각각 1회)
                    }
                    else
                    {
                        for (int i = 0; i < MonitorInfoList.Count; i++)
                        {
                            UserVIAPI.MonitorInfoInternal mon = MonitorInfoList[i];
                            if (DispImage_CameraID == mon.BaseInfo.CameraID)
                            {
                                // Each device context taken here is released for the same window
                                // handle right after ShowImage, so none is held across loop
                                // iterations.
                                IntPtr dc = UserVIAPI.UA.GetDC(mon.BaseInfo.WindowHandle);              // [GDI#]이 호출됩니다!! (searching, moving, idle 각각 1회)
                                ShowImage(dc, mon.BaseInfo.WindowHandle, ref mon.DispImage);
                                UserVIAPI.UA.ReleaseDC(mon.BaseInfo.WindowHandle, dc);                       // [GDI#]이 호출됩니다!! (searching, moving, idle 각각 1회)
                            }
                        }
                    }
                    // Clearing the signal after drawing means the next iteration waits for a fresh
                    // signal; a signal raised while this frame was being drawn is cleared as well.
                    areShowImage.Reset();

                    if (this.DebuggingShowImageElapsed > 0)
                    {
                        swShowImageElapsed.Stop();

                        // Draw times pile up as a comma-separated list and are traced once
                        // DebuggingShowImageElapsed frames are collected; with a value of 3 one
                        // trace line such as "12, 15, 11, " is written every third frame. A value
                        // of 0 turns this off.
                        strShowImageElapsed += swShowImageElapsed.ElapsedMilliseconds.ToString();
                        strShowImageElapsed += ", ";
                        cntShowImageElapsed++;

                        if (cntShowImageElapsed >= this.DebuggingShowImageElapsed)
                        {
                            Trace.WriteLine("ShowImage elapsed [ms] : " + strShowImageElapsed);

                            strShowImageElapsed = string.Empty;
                            cntShowImageElapsed = 0;
                        }

                        swShowImageElapsed.Restart();
                    }
                }
            }

            Trace.WriteLine("UserVIAPI.ShowImageTask End");
        }

        /// <summary>
        /// A left or right press with the other button in MouseButtons is reported as the combined
        /// left+right type. If no listed button is pressed, the result is 0.
        /// </summary>
        private Int16 ToMouseEventButtonTypeWithLR(System.Windows.Forms.MouseEventArgs e)
        {
            Int16 res = 0;

            // e.Button is tested in the order left, right, middle, so when it carries several
            // flags the first match decides. Control.MouseButtons is the live button state, which
            // is what reveals the other button being held.
            if ((e.Button & MouseButtons.Left) != 0)
            {
                if ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Right) != 0)
                {
                    res = (Int16)mouseButtonType.MOUSE_EVENT_LEFTTB_RIGHTBT;
                }
                else
                {
                    res = (Int16)mouseButtonType.MOUSE_EVENT_LEFTBT;
                }
            }
            else if ((e.Button & MouseButtons.Right) != 0)
            {
                if ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) != 0)
                {
                    res = (Int16)mouseButtonType.MOUSE_EVENT_LEFTTB_RIGHTBT;
                }
                else
                {
                    res = (Int16)mouseButtonType.MOUSE_EVENT_RIGHTBT;
                }
            }
            else if ((e.Button & MouseButtons.Middle) != 0)
            {
                res = (Int16)mouseButtonType.MOUSE_EVENT_CENTERBT;
            }

            return res;
        }

        /// <summary>
        /// Same order as the method above but without the combined type: with both left and right
        /// flags set the result is the left type, and with none of the three it is 0.
        /// </summary>
        private Int16 ToMouseEventButtonType(System.Windows.Forms.MouseEventArgs e)
        {
            Int16 res = 0;

            if ((e.Button & MouseButtons.Left) != 0)
            {
                res = (Int16)mouseButtonType.MOUSE_EVENT_LEFTBT;
            }
            else if ((e.Button & MouseButtons.Right) != 0)
            {
                res = (Int16)mouseButtonType.MOUSE_EVENT_RIGHTBT;
            }
            else if ((e.Button & MouseButtons.Middle) != 0)
            {
                res = (Int16)mouseButtonType.MOUSE_EVENT_CENTERBT;
            }

            return res;
        }

        private Int16 ToMouseEventShiftType()
        {
            Int16 res = 0;

            // Shift plus Ctrl must be tested first, because either single-key branch below would
            // otherwise claim the combination. Alt is not considered, so Alt alone gives 0.
            if (((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0) && ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) != 0))
            {
                res = (Int16)shiftKeyType.MOUSE_EVENT_SHIFT_CTRLKEY;
            }
            else if ((System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0)
            {
                res = (Int16)shiftKeyType.MOUSE_EVENT_SHIFTKEY;
            }
            else if ((System.Windows.Forms.Control.ModifierKeys & Keys.Control) != 0)
            {
                res = (Int16)shiftKeyType.MOUSE_EVENT_CTRLKEY;
            }

            return res;
        }


        /// <summary> 
        /// 32비트 부호 없는 정수형에서 상위 16비트 값을 추출하여 정수형으로 반환해줌
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        private int HIWORD(int w)
        {
            // The shift is arithmetic, but the mask keeps the result in 0..65535. For example,
            // 0x00030002 gives 3, and -1 gives 65535 rather than -1.
            return ((((int)(w)) >> 16) & 0xffff);
        }

        /// <summary> 
        /// 32비트 부호 없는 정수형에서 하위 16비트 값을 추출하여 정수형으로 반환해줌
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        private int LOWORD(int w)
        {
            // For 0x00030002 the result is 2; like HIWORD, the result is never negative.
            return (((int)(w)) & 0xffff);
        }

        /// <summary>
        /// Maps speed steps 1..5 to the doubling rates 1, 2, 4, 8 and 16, so 3 gives 4. Anything
        /// below 1 is clamped to 1 and anything above 5 to 16.
        /// </summary>
        private int SpeedToPlaySpeedVal(int property)
        {
            int ret = 0;

            if (property < 1)
            {
                ret = 1;
            }
            else if (property == 1)
            {
                ret = 1;
            }
            else if (property == 2)
            {
                ret = 2;
            }
            else if (property == 3)
            {
                ret = 4;
            }
            else if (property == 4)
            {
                ret = 8;
            }
            else if (property == 5)
            {
                ret = 16;
            }
            else
            {
                ret = 16;
            }

            return ret;
        }

        /// <summary> 
        /// 문자열을 DateTime(Local 타입)으로 변환시켜 반환해줌
        /// </summary>
        /// <param name="datetimestring">'U' 유무에 따라 DateTime(UTC)/DateTime(Local) 타입이 결정됨</param>
        /// <returns>    DateTime(Local 타입)값         </returns>
        private DateTime String2DateTimeLocal(string datetimestring)
        {
            bool IsUTC = false;

            // Every "U" in the string is replaced by a space, not just a trailing one, and its
            // presence alone marks the value as UTC. A null string throws here.
            if (datetimestring.IndexOf("U") >= 0)
            {
                IsUTC = true;
                datetimestring = datetimestring.Replace("U", " ");
            }

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read; without a zone in the text the result's Kind is Unspecified.
            DateTime ret = System.DateTime.Parse(datetimestring);

            if (IsUTC)
            {
                // ToLocalTime treats an Unspecified value as UTC, which is what the "U" marker
                // asks for.
                return ret.ToLocalTime();
            }
            else
            {
                return ret;
            }
        }

        /// <summary> 
        /// 문자열을 DateTime(UTC 타입)으로 변환시켜 반환해줌
        /// </summary>
        /// <param name="datetimestring">'U' 유무에 따라 DateTime(UTC)/DateTime(Local) 타입이 결정됨</param>
        /// <returns>    DateTime(UTC 타입)값         </returns>
        private DateTime String2DateTimeUTC(string datetimestring)
        {
            bool IsUTC = false;

            if (datetimestring.IndexOf("U") >= 0)
            {
                IsUTC = true;
                datetimestring = datetimestring.Replace("U", " ");
            }

            DateTime ret = System.DateTime.Parse(datetimestring);

            if (IsUTC)
            {
                return ret;
            }
            else
            {
                // ToUniversalTime treats an Unspecified value as local time, so a string without
                // "U" is read as local and converted.
                return ret.ToUniversalTime();
            }
        }

        /// <summary>
        /// 서버의 시간대(분 단위)를 반환해줌
        /// </summary>
        /// <returns></returns>
        private double GetServerTimeZone()
        {
            // The default is the local base offset in minutes, which leaves daylight saving out.
            // It stays in place when viServerInfo is null, when the info string has fewer than two
            // ';' fields, when the second field is not a number, or when reading throws.
            double timezone = TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
            string[] info;
            double val;

            try
            {
                if (viServerInfo != null)
                {
                    // "GMT01:00;60"
                    info = viServerInfo.TimeZoneInfo.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (info != null && info.Length >= 2)
                    {
                        val = 0;
                        // Only the second ';' field is used, read as minutes, so a string ending
                        // in ";60" yields 60 and ";-540" yields -540.
                        if (double.TryParse(info[1], out val))
                        {
                            timezone = val;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            return timezone;
        }


        /// <summary>
        /// 재생을 위해 카메라의 녹화 구간을 검색
        /// SearchStartDT ~ SearchEndDT 까지 검색을 시작하고 녹화영상이 있을때 까지 검색구간을 반복한다
        /// </summary>
        /// <param name="CameraID">카메라</param>
        /// <param name="PlayStartDT">재생 위치</param>
        /// <param name="SearchStartDT">searching 시작시간</param>
        /// <param name="SearchEndDT">searching 최종 시간</param>
        private void PlaySub(uint CameraID, DateTime PlayStartDT, DateTime SearchStartDT, DateTime SearchEndDT, bool isGoToLast)
        {
            // searchForPlay only loops while MyState is PLAY_SEARCHING, so the caller must already
            // be in that state and have MetaDataSearchInfo set; otherwise the list stays empty and
            // playback ends at once.
            MetaDataList.Clear();

            if (isGoToLast)
            {
                // The extra true makes searchForPlay step its window backward even when Direction
                // is forward, so the search walks toward older time until the newest clip is
                // found.
                this.searchForPlay((int)CameraID, SearchStartDT, SearchEndDT, MetaDataList, MetaDataList_NoEndCut, Direction, Speed, false, true);
            }
            else
            {
                this.searchForPlay((int)CameraID, SearchStartDT, SearchEndDT, MetaDataList, MetaDataList_NoEndCut, Direction, Speed, false);
            }
            if (MetaDataList.Count > 0)
            {
                if (isGoToLast)
                {
                    // Playback starts GoToLastGoBackInterval seconds before the end of the newest
                    // clip found; with an end of 10:00:30 and an interval of 10 it starts at
                    // 10:00:20.
                    DateTime tmp_dt = MetaDataList[MetaDataList.Count - 1].EndTime;
                    PlayStartDT = tmp_dt.AddSeconds(-this.GoToLastGoBackInterval);
                }

                this.PlayNow = PlayStartDT;
                this.FrameTime = this.PlayNow.ToString(this.YYYYMMDDHHMMSSFFF);

                this.NextPlayingEventTime.isValid = false;
                // Clearing the cached next event and resetting this marker to -1 makes the next
                // clip boundary be computed afresh for the new position.
                this.RequireFirstGetNextRecordEventTimeStartEnd = -1;

                this.myStateChange(MyStateType.PLAY_GOING);

                // The stream always starts at speed 1 here, whatever Speed holds. The timer
                // started next is the one StopPlaybackStream stops.
                this.StartPlaybackStream(new int[] { (int)CameraID }, PlayStartDT, 1);

                this.TimerPlaybackNeedSleepClear.Start();
            }
            else
            {
                this.PlayNow = PlayStartDT;
                this.FrameTime = this.PlayNow.ToString(this.YYYYMMDDHHMMSSFFF);

                // With no recording found, the position is still moved to PlayStartDT before end
                // status and PLAY_END are raised, so listeners see where the search gave up.
                this.setEventRecordStatus(RecordStatus.recTypeValue.end, PlayStartDT, DateTime.MinValue);
                myStateChange(MyStateType.PLAY_END);
            }
        }

        /// <summary>시간 Start/restart시리즈 시작</summary>
        private int StartPlaybackStream(int[] CamIDs, DateTime StartDT, float Speed = 1f)
        {
            string ids = "[" + string.Join<int>(",", CamIDs) + "]";
            System.Diagnostics.Trace.WriteLine("Lib_VIAPI.UserVIAPI.StartPlaybackStream(" + ids.ToString() + "," + StartDT.ToString() + "," + Speed + ")");

            int result = 0;

            if (viServer != null)
            {
                // Stopping the frame stopwatch and cancelling any pending frame wait keeps a wait
                // from the previous stream from acting on the new one.
                swFrameToFrame.Stop();
                if (ctsWatingFrameToFrame != null) ctsWatingFrameToFrame.Cancel(true);

                // PlayNow keeps the unshifted time, while only the value sent to the server is
                // moved by the offset.
                PlayNow = StartDT;

                double timezone = this.GetServerTimeZone();
                // With an offset of 60 minutes, a start of 01:00 is sent as 02:00.
                StartDT = StartDT.AddMinutes(timezone);

                result = viServer.StartPlaybackStream(CamIDs, StartDT, Speed);
                // A negative server result is reported as an API error event and also returned to
                // the caller; a null viServer returns 0 with nothing sent.
                if (result < 0)
                {
                    setEventError(ErrorType.APIError, "[VIScr.StartPlaybackStream return(" + result.ToString() + ")]", null);
                }
            }

            return result;
        }

        /// <summary>시간 Start/restart시리즈 시작</summary>
        private int RestartPlaybackStream(int[] CamIDs, DateTime StartDT, float Speed)
        {
            string ids = "[" + string.Join<int>(",", CamIDs) + "]";
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.RestartPlaybackStream(" + ids.ToString() + "," + StartDT.ToString() + "," + Speed.ToString() + ")");

            int result = 0;

            if (viServer != null)
            {
                swFrameToFrame.Stop();
                if (ctsWatingFrameToFrame != null) ctsWatingFrameToFrame.Cancel(true);

                PlayNow = StartDT;

                double timezone = this.GetServerTimeZone();
                // The same offset shift as in StartPlaybackStream is applied, with PlayNow again
                // holding the unshifted time.
                StartDT = StartDT.AddMinutes(timezone);

                viServer.ReStartPlaybackStream(CamIDs, StartDT, Speed, true);
            }

            return result;
        }

        private int RestartPlaybackStreamEx(int[] CamIDs, DateTime StartDT, float Speed)
        {
            // The one-second pause blocks the calling thread whenever PlaybackNeedSleep is set.
            if (this.PlaybackNeedSleep)
            {
                System.Threading.Thread.Sleep(1000);
            }

            return RestartPlaybackStream(CamIDs, StartDT, Speed);
        }

        private void SetPlaybackSpeedEx(float spd)
        {
            if (this.PlaybackNeedSleep)
            {
                System.Threading.Thread.Sleep(1000);
            }

            if (viServer != null)
            {
                // The speed is set to 0 first and then to spd, so the server always receives two
                // changes, even when spd equals the current speed.
                viServer.SetPlaybackSpeed(0.0f);
                viServer.SetPlaybackSpeed(spd);
            }
        }

        private int StopPlaybackStream()
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.StopPlaybackStream()");

            int result = 0;

            if (viServer != null)
            {
                // TimerPlaybackNeedSleepClear, started by PlaySub, is stopped here whether or not
                // viServer exists.
                viServer.StopPlaybackStream();
            }

            if (ctsWatingFrameToFrame != null) ctsWatingFrameToFrame.Cancel(true);

            TimerPlaybackNeedSleepClear.Stop();

            if (ctsWatingFrameToFrame != null) ctsWatingFrameToFrame.Cancel(true);

            return result;
        }

        private int StopLiveStream()
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.StopLiveStream()");

            int result = 0;

            if (viServer != null)
            {
                viServer.StopLiveStream();
            }

            // StopShowImage runs even when viServer is null, so local display is stopped in every
            // case.
            StopShowImage();

            return result;
        }

        private void ShowDummyImage(IntPtr WindowHandle)
        {
            IntPtr dc = UserVIAPI.UA.GetDC(WindowHandle);                                       // [GDI#]이 호출됩니다!! (sync 1회)
            // The bitmap handle from GetHbitmap belongs to the caller, so it is passed to
            // DeleteObject once ShowImage is done, before the device context is released.
            IntPtr bmp = DispImageDummy.GetHbitmap();
            ShowImage(dc, WindowHandle, ref bmp);
            UserVIAPI.UA.DeleteObject(bmp);
            UserVIAPI.UA.ReleaseDC(WindowHandle, dc);                                                    // [GDI#]이 호출됩니다!! (sync 1회)
        }

        /// <summary>
        /// Finds the next clip boundary from now in the playback direction. list must be in
        /// ascending time order, since the first match forward or the last match backward is taken.
        /// For example, with clips 10:00-10:05 and 10:10-10:15, a forward default call at 10:07
        /// returns 10:10 with isStart true, and at 10:03 it returns 10:05 with isStart false.
        /// </summary>
        private RecordSeparatedTime GetNextRecordEventTime(DateTime now, List<MetaData> list, int direction, int startend = CLIP_TYPE_NONE)
        {
            Trace.WriteLine("GetNextRecordEventTime(" + now.ToString(YYYYMMDDHHMMSSFFF) + "," + list.Count + "," + direction + "," + startend + ")");

            foreach (MetaData md in list)
            {
                Trace.WriteLine("GetNextRecordEventTime -- list [camera:" + md.CameraID + ", start:" + md.StartTime.ToString(YYYYMMDDHHMMSSFFF) + ", end:" + md.EndTime.ToString(YYYYMMDDHHMMSSFFF) + "]");
            }

            RecordSeparatedTime ret = new RecordSeparatedTime();
            ret.isValid = true;

            if (direction == DIRECTION_FORWARD)
            {
                foreach (MetaData md in list)
                {
                    if (now <= md.EndTime)
                    {
                        // now is in the gap before this clip: default and CLIP_TYPE_START give the
                        // clip's start, while CLIP_TYPE_END skips ahead to its end.
                        if (now < md.StartTime)
                        {
                            if (startend == CLIP_TYPE_START)
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = true;
                                break;
                            }
                            else if (startend == CLIP_TYPE_END)
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = false;
                                break;
                            }
                            else
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = true;
                                break;
                            }
                        }
                        else
                        {
                            // now is inside this clip: CLIP_TYPE_START returns the clip's own
                            // start, which is at or before now, while END and the default return
                            // its end.
                            if (startend == CLIP_TYPE_START)
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = true;
                                break;
                            }
                            else if (startend == CLIP_TYPE_END)
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = false;
                                break;
                            }
                            else
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // In reverse the list is walked from newest to oldest, and a clip's EndTime is
                // reported with isStart true because backward play enters a clip at its end. With
                // the clips above, a reverse default call at 10:07 returns 10:05 with isStart
                // true.
                foreach (MetaData md in list.Reverse<MetaData>())
                {
                    if (md.StartTime <= now)
                    {
                        if (md.EndTime < now)
                        {
                            if (startend == CLIP_TYPE_START)
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = true;
                                break;
                            }
                            else if (startend == CLIP_TYPE_END)
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = false;
                                break;
                            }
                            else
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = true;
                                break;
                            }
                        }
                        else
                        {
                            // Inside a clip in reverse, the default and CLIP_TYPE_END both return
                            // its start with isStart false, which is where backward play leaves
                            // it, while CLIP_TYPE_START returns its end.
                            if (startend == CLIP_TYPE_START)
                            {
                                ret.dt = md.EndTime;
                                ret.isStart = true;
                                break;
                            }
                            else if (startend == CLIP_TYPE_END)
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = false;
                                break;
                            }
                            else
                            {
                                ret.dt = md.StartTime;
                                ret.isStart = false;
                                break;
                            }
                        }
                    }
                }
            }

            Trace.WriteLine("GetNextRecordEventTime  return:[" + ret.dt.ToString(YYYYMMDDHHMMSSFFF) + ", start:" + ret.isStart + "]");
            return ret;
        }

        /// <summary>
        /// Frame play takes priority over speed, and speed above 1 selects the high-speed
        /// intervals. Reverse intervals are negated so callers can add the value to a window end to
        /// get an earlier start; for example, _RevPlaySearchInterval 3600 gives -3600.
        /// </summary>
        private int GetSearchInterval(int dir, int speed, bool frameplay)
        {
            if (frameplay)
            {
                if (dir == DIRECTION_FORWARD)
                {
                    return _FramePlaySearchInterval;
                }
                else
                {
                    return _FrameRevPlaySearchInterval * -1;
                }
            }
            else
            {
                if (speed > 1)
                {
                    if (dir == DIRECTION_FORWARD)
                    {
                        return _HispeedPlaySearchInterval;
                    }
                    else
                    {
                        return _HispeedRevPlaySearchInterval * -1;
                    }
                }
                else
                {
                    if (dir == DIRECTION_FORWARD)
                    {
                        return _PlaySearchInterval;
                    }
                    else
                    {
                        return _RevPlaySearchInterval * -1;
                    }
                }
            }
        }

        private bool ResultCheckAndNextSearch(int camera, int dir, int speed, DateTime start, List<MetaData> list, List<MetaData> list_noendcut, bool framePlay = false)
        {
            DateTime cur = start;
            DateTime search_start;
            DateTime search_end;

            bool filterResult = false;

            foreach (MetaData md in list)
            {
                // Both ends are inclusive, so a start exactly on a clip's start or end counts as
                // covered and no new search is made.
                if (md.StartTime <= cur && cur <= md.EndTime)
                {
                    filterResult = true;
                    break;
                }
            }

            // The new window begins at start and reaches one interval forward, or ends at start
            // and reaches one interval back. For example, with a forward interval of 600 seconds a
            // start of 10:00 gives 10:00-10:10.
            if (!filterResult)
            {
                if (dir == DIRECTION_FORWARD)
                {
                    search_start = cur;
                    search_end = search_start.AddSeconds(GetSearchInterval(DIRECTION_FORWARD, speed, framePlay));
                }
                else
                {
                    search_end = cur;
                    search_start = search_end.AddSeconds(GetSearchInterval(DIRECTION_REVERSE, speed, framePlay));
                }

                // PLAY_SEARCHING must be set before searchForPlay, whose loop runs only in that
                // state, and MetaDataSearchInfo must hold the new window and type because
                // FilteringSearchResult reads them.
                this.myStateChange(MyStateType.PLAY_SEARCHING);

                this.MetaDataSearchInfo.cameraID = camera;

                this.MetaDataSearchInfo.startTime = search_start;
                this.MetaDataSearchInfo.endTime = search_end;
                this.MetaDataSearchInfo.type = RECORDTYPE_VMD| RECORDTYPE_CONTINUOUS; //16게이지에서는 SmartSearch 지원을 하지 않음. 따라서, RECORDTYPE_SMARTVMD 값을 사용하지 않음. 
                this.MetaDataSearchInfo.syncmode = 0;

                MetaDataList.Clear();

                searchForPlay(camera, search_start, search_end, list, list_noendcut, dir, speed, false);
            }

            // False is returned even when the follow-up search finds clips, so the caller has to
            // inspect list to learn the outcome.
            return filterResult;
        }


        /// <summary>
        /// 서버에 일별 녹화 정보를 요청하여
        /// 녹화 영상이 있는 구간을 ResultList에 설정
        /// </summary>
        /// <param name="CameraID">카메라</param>
        /// <param name="StartDT">검색시작시간</param>
        /// <param name="EndDT">검색종료시간</param>
        /// <param name="ResultList">검색결과</param>
        /// <returns>검색결과 개수 또는 에러값</returns>
        private int search(int CameraID, DateTime StartDT, DateTime EndDT, List<MetaData> ResultList)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.search(" + CameraID.ToString() + "," + StartDT.ToString() + "," + EndDT.ToString() + ",List)");

            int result = 0;

            int resLibet0 = 0;

            // Both bounds are moved into server time, and only their calendar days are used below;
            // clips outside the exact window are removed later by FilteringSearchResult.
            double timezone = this.GetServerTimeZone();
            StartDT = StartDT.AddMinutes(timezone);
            EndDT = EndDT.AddMinutes(timezone);

            DateTime cur = StartDT;

            List<StartEndDateTimeAndRecType> listDateTime = this.GetRecordingInfoPerDay(CameraID, cur);
            if (listDateTime != null)
            {
                // One request is made per calendar day from the start day through the end day. A
                // start at 23:00 on some day and an end at 01:00 two days later fetches three
                // days.
                while (cur < EndDT && (cur.Year != EndDT.Year || cur.Month != EndDT.Month || cur.Day != EndDT.Day))
                {
                    cur = cur.AddDays(1);

                    List<StartEndDateTimeAndRecType> result_tmp = new List<StartEndDateTimeAndRecType>();
                    result_tmp = this.GetRecordingInfoPerDay(CameraID, cur);
                    if (result_tmp != null)
                    {
                        listDateTime.AddRange(result_tmp);
                    }
                    else
                    {
                        // A failed later day stops the loop but keeps the days already gathered,
                        // so ResultList is still filled while the error code is returned.
                        resLibet0 = (int)ReturnInternalError.INTERNAL_NetworkConnection;  //API_ERR_COMMON_WORKER_NO_RESPONSE_OR_TIMEOUT
                        break;
                    }
                }

            }
            else
            {
                listDateTime = new List<StartEndDateTimeAndRecType>();
                resLibet0 = (int)ReturnInternalError.INTERNAL_NetworkConnection;  //resLibet0 = -13 (API_ERR_COMMON_WORKER_NO_RESPONSE_OR_TIMEOUT)
            }


            //merge split data
            List<StartEndDateTimeAndRecType> listTmp2 = listDateTime;
            listDateTime = new List<StartEndDateTimeAndRecType>();
            StartEndDateTimeAndRecType prev = null;
            // Pieces are joined only when one starts exactly 1 ms after the previous one ends.
            // Because prev is the same object already placed in listDateTime, extending prev.end
            // updates the stored entry, and the merged entry keeps the first piece's rectype.
            foreach (StartEndDateTimeAndRecType current in listTmp2)
            {
                if (prev != null)
                {
                    // For example, a piece ending at 23:59:59.999 and the next starting at
                    // 00:00:00.000 become one range, which joins recordings across day boundaries.
                    if (prev.end.AddMilliseconds(1d) == current.start)
                    {
                        prev.end = current.end;
                    }
                    else
                    {
                        listDateTime.Add(current);
                        prev = current;
                    }
                }
                else
                {
                    listDateTime.Add(current);
                    prev = current;
                }
            }


            // ResultList is cleared and refilled even on error, so callers get any partial results
            // alongside a failure code.
            ResultList.Clear();
            foreach (StartEndDateTimeAndRecType se in listDateTime)
            {
                MetaData temp = new MetaData();
                temp.CameraID = CameraID;
                temp.StartTime = se.start;
                temp.EndTime = se.end;
                temp.RecordingType = se.rectype;
                temp.ServerID = 0;
                temp.FileID = 0;
                temp.TotalFrames = 0;
                temp.Flag = false;
                temp.FileManipulationStatus = 0;
                ResultList.Add(temp);
            }

            // The caller gets the number of ranges on success and the internal error code
            // otherwise, so counts and failures come through the same return value.
            if (resLibet0 == 0)
            {
                result = ResultList.Count;
            }
            else
            {
                result = resLibet0;
            }


            Trace.WriteLine("Lib_VIAPI.UserVIAPI.search  return : " + result.ToString());
            return result;
        }

        /// <summary>
        /// 검색을 위해 카메라의 searchForSearch
        /// SearchStartDT ~ SearchEndDT 까지 검색을 시작하고 결과를 SearchResult에 설정한다
        /// </summary>
        /// <param name="CameraIDs">검색하려고 하는 카메라</param>
        /// <param name="SearchStartDT">searchStartDT</param>
        /// <param name="SearchEndDT">searchEndDT</param>
        private int searchForSearch(UInt32[] CameraIDs, DateTime SearchStartDT, DateTime SearchEndDT, List<MetaData> list, List<MetaData> list_noendcut)
        {
            int result = 0;

            // list is cleared first so results for every camera collect into one list, and
            // list_noendcut receives the filtered but uncut copy.
            list.Clear();

            List<MetaData> currentoutput;

            foreach (UInt32 campera in CameraIDs)
            {
                // Leaving the SEARCH_SEARCHING state stops the loop before the next camera;
                // cameras already searched keep their results.
                if (this.MyState != MyStateType.SEARCH_SEARCHING)
                {
                    break;
                }

                currentoutput = new List<MetaData>();
                result = this.search((int)campera, SearchStartDT, SearchEndDT, currentoutput);
                // A negative result stops the remaining cameras, and that camera's partial output
                // is not added.
                if (result < 0) break;

                list.AddRange(currentoutput);
            }

            // Filtering runs on the combined list, so the end cut applies only around the last
            // clip in it, which comes from the last camera searched.
            this.FilteringSearchResult(list, list_noendcut);

            //searching is interrupted.
            if (this.MyState == MyStateType.SEARCH_SEARCHING)
            {
                // A search that finished normally always produces the text; an interrupted one
                // produces it only when EnableCancelSearchResult is not 1 and an empty string
                // otherwise.
                this.SearchResult = this.ConvertResultString(list);
            }
            else
            {
                //순간 검색 중단 이벤트의 이슈로 인해, 검색 결과를 만들지 않도록 하기 위하여 검색 자체 취소 속성값을 두어서 검색 결과를 처리하는 형식으로 한다.
                if (this.EnableCancelSearchResult != 1)
                {
                    this.SearchResult = this.ConvertResultString(list);
                }
                else
                {
                    this.SearchResult = String.Empty;
                }

            }

            // The value returned is from the last camera searched, as a count or an error, and is
            // 0 when no camera was searched.
            return result;
        }

        private int searchForPlay(int CameraID, DateTime SearchStartDT, DateTime SearchEndDT, List<MetaData> list, List<MetaData> list_noendcut, int direction, int speed, bool framePlay, bool isGoToLastFistTime = false)
        {
            // The loop ends when MyState leaves PLAY_SEARCHING, when a window yields clips, or
            // when the window passes the present or the oldest date. On the first pass
            // FilteringSearchResult uses whatever window the caller put into MetaDataSearchInfo.
            while (this.MyState == MyStateType.PLAY_SEARCHING)
            {
                search(CameraID, SearchStartDT, SearchEndDT, list);

                FilteringSearchResult(list, list_noendcut);

                if (list.Count > 0)
                {
                    // The newest clip's end and the oldest clip's start become the anchors for the
                    // next forward and reverse searches.
                    this.searchStart = list[list.Count - 1].EndTime;
                    this.searchStartRev = list[0].StartTime;
                    Trace.WriteLine("searchForPlay  NextSearch:[" + searchStartRev.ToString(YYYYMMDDHHMMSSFFF) + ", " + searchStart.ToString(YYYYMMDDHHMMSSFFF) + "]");

                    return list.Count;
                }

                this.searchStart = SearchEndDT;
                this.searchStartRev = SearchStartDT;

                // Empty windows step forward by one interval each pass unless going to the last
                // recording, which always steps backward.
                if (direction == DIRECTION_FORWARD && !isGoToLastFistTime)
                {
                    // With an interval of 3600, a window of 10:00:00-11:00:00 is followed by
                    // 11:00:01-12:00:01; the 1-second gap keeps the windows from overlapping.
                    SearchStartDT = SearchEndDT.AddSeconds(1);
                    SearchEndDT = SearchStartDT.AddSeconds(GetSearchInterval(DIRECTION_FORWARD, speed, framePlay));
                }
                else
                {
                    // Stepping back from 10:00:00-11:00:00 with an interval of 3600 gives
                    // 08:59:59-09:59:59.
                    SearchEndDT = SearchStartDT.AddSeconds(-1);
                    SearchStartDT = SearchEndDT.AddSeconds(GetSearchInterval(DIRECTION_REVERSE, speed, framePlay));
                }

                // The new window is stored so the next FilteringSearchResult trims against it
                // rather than against the previous window.
                this.MetaDataSearchInfo.startTime = SearchStartDT;
                this.MetaDataSearchInfo.endTime = SearchEndDT;

                // A forward search stops once its next window starts after DateTime.UtcNow; a
                // backward search stops once its window ends before OldestDate.
                if (direction == DIRECTION_FORWARD && !isGoToLastFistTime)
                {
                    if (SearchStartDT > DateTime.UtcNow)
                    {
                        return (int)PlayFlowControl.PLAYFLOW_TOLATERTIME;
                    }
                }
                else
                {
                    if (SearchEndDT < this.OldestDate)
                    {
                        return (int)PlayFlowControl.PLAYFLOW_TOELDERTIME;
                    }
                }
            }

            return (int)PlayFlowControl.PLAYFLOW_SEARCH_CANCELED;
        }

        /// <summary>
        /// Clears list and fills it from the table rows, then converts each clip from server time
        /// back by the offset. The return value is always 0.
        /// </summary>
        private int ConvVideoFilesMetaDataResultToMetaDataList(System.Data.DataTable result, List<MetaData> list)
        {
            int i32res = 0;
            list.Clear();

            if (result != null)
            {
                foreach (System.Data.DataRow row in result.Rows)
                {
                    try
                    {
                        MetaData md = new MetaData();

                        object cell;
                        // A missing column or a cell that fails to cast throws; the exception is
                        // traced and only that row is skipped.
                        cell = row["CameraID"];
                        if (cell != null) md.CameraID = (int)cell;
                        cell = row["ServerID"];
                        if (cell != null) md.ServerID = (int)cell;
                        cell = row["FileID"];
                        if (cell != null) md.FileID = (int)cell;
                        cell = row["TotalFrames"];
                        if (cell != null) md.TotalFrames = (int)cell;
                        cell = row["StartTime"];
                        if (cell != null) md.StartTime = (DateTime)cell;
                        cell = row["EndTime"];
                        if (cell != null) md.EndTime = (DateTime)cell;
                        cell = row["RecordingType"];
                        if (cell != null) md.RecordingType = (int)cell;
                        cell = row["Flag"];
                        if (cell != null) md.Flag = (bool)cell;
                        cell = row["FileManipulationStatus"];
                        if (cell != null) md.FileManipulationStatus = (int)cell;

                        list.Add(md);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                }
            }

            double timezone = this.GetServerTimeZone();
            for (int i = 0; i < list.Count; i++)
            {
                MetaData md = list[i];
                // Subtracting the offset reverses the forward shift used in requests; with an
                // offset of 540, 19:00 becomes 10:00. The copy is written back to list[i] so the
                // change holds even if MetaData is a value type.
                md.StartTime = md.StartTime.AddMinutes(-timezone);
                md.EndTime = md.EndTime.AddMinutes(-timezone);
                list[i] = md;

                Trace.WriteLine("MetaData : " + md.CameraID + "," + md.StartTime.ToString(YYYYMMDDHHMMSSFFF) + "," + md.EndTime.ToString(YYYYMMDDHHMMSSFFF) + "," + md.RecordingType.ToString());
            }

            return i32res;
        }

        /// <summary>
        /// 검색 결과를 검색 구간과 녹화 타입으로 거르고, 마지막 구간의 끝을 잘라냄
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private int FilteringSearchResult(List<MetaData> list, List<MetaData> listBeforeCuttingEnd = null)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult (before count:" + list.Count.ToString() + ")");

            // The window and type mask come from MetaDataSearchInfo, so callers set it before
            // filtering.
            DateTime searchstarttime = this.MetaDataSearchInfo.startTime;
            DateTime searchendtime = this.MetaDataSearchInfo.endTime;

            DateTime s;
            DateTime e;

            //일단 설정된 타임으로 cut하고, 이하 동일 아예 remove
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // Only clips lying entirely before the window start or entirely after its end are
                // dropped; a clip that overlaps an edge stays untrimmed. The walk goes backward so
                // removals do not shift entries not yet visited.
                s = list[i].StartTime;
                e = list[i].EndTime;
                if (s < searchstarttime && e < searchstarttime)
                    list.Remove(list[i]);
                else if (searchendtime < s && searchendtime < e)
                    list.Remove(list[i]);
            }

            for (int i = list.Count - 1; i >= 0; i--)
            {
                bool isAdd = false;

                // A clip is kept if its type matches any flag in the mask: the VMD flag keeps
                // VI_MDSEVERITY clips and the continuous flag keeps VI_CONTINUOUS clips, while any
                // other type is dropped.
                if ((this.MetaDataSearchInfo.type & RECORDTYPE_VMD) > 0)
                {
                    if (list[i].RecordingType == VI_MDSEVERITY)
                        isAdd = true;
                }

                if ((this.MetaDataSearchInfo.type & RECORDTYPE_CONTINUOUS) > 0)
                {
                    if (list[i].RecordingType == VI_CONTINUOUS)
                        isAdd = true;
                }

                if (!isAdd)
                    list.Remove(list[i]);
            }

            // The copy is taken after the window and type filters but before the end cut below.
            if (listBeforeCuttingEnd != null)
            {
                listBeforeCuttingEnd.Clear();
                listBeforeCuttingEnd.AddRange(list);
            }

            //마지막 시간
            if (list.Count > 0)
            {
                // The cut point is _SearchResultFilterEndTime seconds before the newest clip's
                // end. With 60 seconds, a last clip of 10:00:00-10:00:30 and a previous one of
                // 09:50:00-09:59:50, the cut is 09:59:30: the last clip is removed and the
                // previous one ends at 09:59:30.
                DateTime lastTime = list[list.Count - 1].EndTime;
                int subsec = this._SearchResultFilterEndTime * -1;

                lastTime = lastTime.AddSeconds(subsec);
                // The walk relies on time order and stops at the first clip, from the newest back,
                // that already ends at or before the cut point.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (lastTime < list[i].StartTime)
                    {
                        list.RemoveAt(i);       //사용해도 무관하나 실제 사이즈 조정을 위해 RemoveAt을 사용
                    }
                    else if (lastTime < list[i].EndTime)
                    {
                        // A trimmed clip is checked against the window again and removed if it now
                        // lies wholly outside.
                        MetaData tmpMdata = list[i];
                        tmpMdata.EndTime = lastTime;
                        list[i] = tmpMdata;

                        if (tmpMdata.StartTime < searchstarttime && tmpMdata.EndTime < searchstarttime)
                            list.RemoveAt(i);
                        else if (searchendtime < tmpMdata.StartTime && searchendtime < tmpMdata.EndTime)
                            list.RemoveAt(i);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            foreach (MetaData item in list)
            {
                Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult [camera:" + item.CameraID + ", start:" + item.StartTime.ToString(YYYYMMDDHHMMSSFFF) + ", end:" + item.EndTime.ToString(YYYYMMDDHHMMSSFFF) + "]");
            }

            Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult (after result count:" + list.Count.ToString() + ")");

            return 0;
        }

        /// <summary>
        /// Adds one minute to the end of the newest clip and returns the list count, or -1 when
        /// list is null.
        /// </summary>
        private int RestoreFilteredSearchResult(List<MetaData> list)
        {
            if (list == null) return -1;

            if (list.Count > 0)
            {
                MetaData m = list[list.Count - 1];
                m.EndTime = m.EndTime.AddMinutes(1);
                list[list.Count - 1] = m;
            }

            return list.Count;
        }

        /// <summary>
        /// Builds one CRLF-terminated line per clip with seven comma-separated fields: camera,
        /// start, end, type label, a constant 0, the server offset, and a constant 0. An empty list
        /// gives an empty string.
        /// </summary>
        private string ConvertResultString(List<MetaData> list)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.ConvertResultString");

            try
            {
                string oResult = string.Empty;

                foreach (MetaData item in list)
                {
                    oResult += item.CameraID.ToString();
                    oResult += ",";
                    oResult += item.StartTime.ToString(this.YYYYMMDDHHMMSS);
                    oResult += ",";
                    oResult += item.EndTime.ToString(this.YYYYMMDDHHMMSS);
                    oResult += ",";

                    // "VMD" is written only when the clip is a VI_MDSEVERITY clip and the mask
                    // includes VMD; every other clip is labelled "SCH".
                    if (item.RecordingType == VI_MDSEVERITY && (this.MetaDataSearchInfo.type & RECORDTYPE_VMD) > 0)
                    {
                        oResult += "VMD";
                    }
                    else
                    {
                        oResult += "SCH";
                    }

                    oResult += ",";
                    oResult += "0";                     // iTrackAlarmType
                    oResult += ",";

                    try
                    {
                        // The offset is written as hh:mm; for example, 60 gives "01:00". The "hh"
                        // format does not write a sign, so a negative one is preceded by "-":
                        // -540 gives "-09:00".
                        TimeSpan ts = new TimeSpan(0, Convert.ToInt32(this.GetServerTimeZone()), 0);
                        // Convert.ToInt32 rounds a fractional minute offset to the nearest whole
                        // minute, and if formatting fails "00:00" is written instead.
                        oResult += (ts < TimeSpan.Zero ? "-" : "") + ts.ToString(@"hh\:mm");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        oResult += "00:00";
                    }

                    oResult += ",";
                    oResult += "0";                     // Playable
                    oResult += "\r\n";
                }

                return oResult;
            }
            catch (Exception ex)
            {
                // Any failure while building the text raises an exception error event and returns
                // null instead of partial text.
                this.setEventError(ErrorType.Exception, ex.ToString(), EventTargetCameraID.ToArray());
                return null;
            }
        }

        //재생, 검색에 공용으로 사용하는 함수
        /// <summary> 
        /// API 서버에 DayMinuteRecordData 요청하여 리턴
        /// (ViServer 핸들과 해당 카메라의 날짜정보로 DayMinuteRecordData 얻은 후 리턴)
        /// </summary>
        /// <param name="CameraID">카메라</param>
        /// <param name="dt">연월일</param>
        /// <returns> DayMinuteRecordData 리턴 </returns>
        private List<StartEndDateTime> GetDayMinuteRecordInfo(int CameraID, DateTime dt)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetDayMinuteRecordInfo(" + CameraID.ToString() + "," + dt.ToString("yyyy/MM/dd") + ")");


            // The list starts empty and is returned even when the server call fails or throws, so
            // callers receive whatever ranges were completed.
            List<StartEndDateTime> oVideoContextDatadayList = new List<StartEndDateTime>();

            try
            {
                // The date is sent as month.day.year without zero padding, so month 3, day 7 gives
                // "3.7." followed by the year.
                string strDate = dt.Month.ToString() + "." + dt.Day.ToString() + "." + dt.Year.ToString();

                VISvr.VideoPerMinute oResult = viServer.GetDateTimeTracker(CameraID, strDate);
                if (oResult != null)
                {
                    try
                    {
                        StartEndDateTime current = null;
                        bool flag = false;
                        // Each of the 1440 minutes of the day is tested. flag holds the previous
                        // minute's state, so a run opens on the first minute with video and closes
                        // on the first minute without it.
                        for (int i = 0; i < 1440; i++)
                        {
                            bool doesVideoExist = oResult.DoesVideoExist(i);
                            if (!flag)
                            {
                                if (doesVideoExist)
                                {
                                    current = new StartEndDateTime();
                                    // Minute index i maps to hour i / 60 and minute i % 60; for
                                    // example, 605 gives 10:05:00.000.
                                    current.start = new DateTime(dt.Year, dt.Month, dt.Day, i / 60, i % 60, 0, 0);
                                }
                            }
                            else if (!doesVideoExist)
                            {
                                // A run ends at the last covered minute's 59.999 seconds, so
                                // minutes 600 through 605 give 10:00:00.000 to 10:05:59.999.
                                current.end = new DateTime(dt.Year, dt.Month, dt.Day, (i - 1) / 60, (i - 1) % 60, 59, 999);
                                oVideoContextDatadayList.Add(current);
                                current = null;
                            }
                            flag = doesVideoExist;
                        }
                        // A run still open after minute 1439 is closed at 23:59:59.999 of the same
                        // day.
                        if (flag && current != null)
                        {
                            current.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
                            oVideoContextDatadayList.Add(current);
                            current = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions here and in the outer catch are discarded, including one from
                        // a null viServer, so failures show up only as fewer or no ranges.
                        ex.ToString();
                    }
                }
            }
            catch (Exception ex4)
            {
                ex4.ToString();
            }

            // Each range is moved from server time back by the offset; for example, with an offset
            // of 540, 19:00 becomes 10:00.
            double timezone = this.GetServerTimeZone();
            foreach (StartEndDateTime se in oVideoContextDatadayList)
            {
                se.start = se.start.AddMinutes(-timezone);
                se.end = se.end.AddMinutes(-timezone);
                Trace.WriteLine("DayMinuteRecordData : " + CameraID + " utc[" + se.start.ToString(YYYYMMDDHHMMSSFFF) + "][" + se.end.ToString(YYYYMMDDHHMMSSFFF) + "]");

            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetDayMinuteRecordInfo  return[" + oVideoContextDatadayList.Count + " items]");

            return oVideoContextDatadayList;
        }
    }
}

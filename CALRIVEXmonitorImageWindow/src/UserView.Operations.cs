/*
 * Routes playback, image, overlay and capture requests from this view to one of three hosted
 * engines, picked by DeviceType. ASR500 goes to userEvAPI behind windowsFormsHost2, VISVR goes to
 * userViAPI behind windowsFormsHost3, and any other type goes to the UserPsapi control hosted in
 * windowsFormsHost1. Most members return -1 when the chosen host has no child, and they log each
 * forwarded call with viewNum. While getPlayIconState is 0, several ASR500 requests can leave
 * through events instead of the engine, using a handshake in which evCheckMonitorInfoRegisterd
 * handlers set ASR500MulitLiveMonitorInfoRegisterd. The code also places OSD text rows, with retry
 * timers, and recolors the alarm border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Forms.Integration;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.ipropsapi;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Serialization;
using CALRIVEX.Lib.RemoteTransObject;
using System.Globalization;

namespace CALRIVEX.monitor.ImageWindow
{
    public partial class UserView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sends a playback command to the engine for the current DeviceType and returns that
        /// engine's result, or -1 when the matching host has no child. Each branch checks only its
        /// own host. A view whose DeviceType and loaded host disagree therefore gets -1 and no log
        /// entry.
        /// </summary>
        public int PlayControl(int CommandB, int speed, int mode)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null)
                {
                    // With getPlayIconState 0 and an evPlayControl subscriber, the command goes out as an
                    // event and 0 is reported whatever the handler does. Only the UserPsapi engine
                    // receives mode; the other two engines only log it.
                    if (getPlayIconState == 0 && this.evPlayControl != null)
                    {
                        // The raise runs synchronously. An exception from a handler propagates out
                        // of PlayControl before anything is logged.
                        this.evPlayControl(this, new PlayControlArgs(CommandB, speed));
                        iRet = 0;
                    }
                    else
                    {
                        // Reached when getPlayIconState is non-zero or nobody subscribes to
                        // evPlayControl.
                        iRet = this.userEvAPI.PlayControl(CommandB, speed);
                    }
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " ASR500 PlayControl CommandB:[" + CommandB + "]" +
                        " speed:[" + speed + "]" +
                        " mode:[" + mode + "] " +
                        "ret:[" + iRet + "]", LogLevel.CALL);
                }
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null)
                {
                    // VISVR has no event route, so CommandB and speed go straight to userViAPI.
                    iRet = this.userViAPI.PlayControl(CommandB, speed);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " VISVR PlayControl CommandB:[" + CommandB + "]" +
                        " speed:[" + speed + "] " +
                        "mode:[" + mode + "]" +
                        " ret:[" + iRet + "]", LogLevel.CALL);
                }
            }
            else
            {
                // Any DeviceType that is neither ASR500 nor VISVR is treated as a UserPsapi view.
                if (this.windowsFormsHost1.Child != null)
                {
                    // The cast assumes windowsFormsHost1 holds a UserPsapi, and any other child
                    // type makes it throw InvalidCastException. Every UserPsapi call in this file
                    // relies on the same assumption.
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).PlayControl(CommandB, speed, mode);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " PlayControl CommandB:[" + CommandB + "]" +
                        " speed:[" + speed + "]" +
                        " mode:[" + mode + "] " +
                        "ret:[" + iRet + "]", LogLevel.CALL);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Seeks playback to a time given as a date part and a time part separated by one space.
        /// Both parts are rewritten to invariant separators and joined with "U" before the string
        /// goes to the engine. Returns -1 when the matching host has no child. The same rewrite is
        /// repeated in all three branches, so a change to the expected format has to be made in
        /// each of them.
        /// </summary>
        public int PlayControlByTime(string timeDate, int mode)
        {
            int iRet = -1;

            #region ASR500
            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null)
                {
                    // isDst is fixed at 0, and in this branch it is only logged, as mode is.
                    int isDst = 0;

                    {
                        // Only the first two pieces are used below. Input without a space makes
                        // dateList[1] throw IndexOutOfRangeException, and anything after a second
                        // space is dropped.
                        String[] dateList = timeDate.Split(' ');
                        DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;
                        // Separators of the current thread's culture are mapped to the invariant
                        // ones, '/' for dates and ':' for times. For example, under a culture
                        // whose time separator is '.', a time part of 10.15.30 becomes 10:15:30.
                        // Cultures that already use the invariant separators skip the Replace
                        // calls.
                        if (dtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                        {
                            dateList[0] = dateList[0].Replace(dtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                        }
                        if (dtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                        {
                            dateList[1] = dateList[1].Replace(dtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                        }
                        // The joined result contains no space. The log entry after the engine call
                        // shows this rewritten string, not the caller's input.
                        timeDate = dateList[0] + "U" + dateList[1];
                    }

                    /* Add ASR500 Start */
                    ReadRegDataSetPlayInterval();
                    /* Add ASR500 End */

                    iRet = this.userEvAPI.PlayControlByTime(timeDate);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " PlayControlByTime timeDate:[" + timeDate + "]" +
                        " isDst:[" + isDst + "]" +
                        " mode:[" + mode + "] " +
                        "ret:[" + iRet + "]", LogLevel.CALL);
                }
            }
            #endregion ASR500
            #region VISVR
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null)
                {
                    int isDst = 0;

                    {
                        String[] dateList = timeDate.Split(' ');
                        DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;
                        if (dtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                        {
                            dateList[0] = dateList[0].Replace(dtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                        }
                        if (dtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                        {
                            dateList[1] = dateList[1].Replace(dtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                        }
                        timeDate = dateList[0] + "U" + dateList[1];
                    }

                    // VIReadRegDataPlayInterval is called on every seek, right before the engine
                    // call, as ReadRegDataSetPlayInterval is in the ASR500 branch.
                    VIReadRegDataPlayInterval();

                    iRet = this.userViAPI.PlayControlByTime(timeDate);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " PlayControlByTime timeDate:[" + timeDate + "]" +
                        " isDst:[" + isDst + "]" +
                        " mode:[" + mode + "] " +
                        "ret:[" + iRet + "]", LogLevel.CALL);
                }
            }
            #endregion
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    // Here both isDst and mode are passed to UserPsapi, with isDst always 0.
                    int isDst = 0;

                    /* Add No.36 Start */
                    {
                        String[] dateList = timeDate.Split(' ');
                        DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;
                        if (dtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                        {
                            dateList[0] = dateList[0].Replace(dtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                        }
                        if (dtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                        {
                            dateList[1] = dateList[1].Replace(dtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                        }
                        timeDate = dateList[0] + "U" + dateList[1];
                    }
                    /* Add No.36 End */

                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).PlayControlByTime(timeDate, isDst, mode);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " PlayControlByTime timeDate:[" + timeDate + "]" +
                        " isDst:[" + isDst + "]" +
                        " mode:[" + mode + "] " +
                        "ret:[" + iRet + "]", LogLevel.CALL);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Reads the current play status from the active engine, or returns -1 when its host has no
        /// child. The getter has side effects: it writes a log entry and, for ASR500, calls
        /// MonitorInfoUpdate first.
        /// </summary>
        public int GetPlayStatus
        {
            get
            {
                int iRet = -1;

                if (this.DeviceType == UserView.DeviceType_ASR500)
                {
                    if (this.windowsFormsHost2.Child != null)
                    {
                        // MonitorInfoUpdate is called before ASR500MonitorInfo is read. The VISVR
                        // branch below reads VISVRMonitorInfo without such a call.
                        MonitorInfoUpdate();

                        // When the stored monitor info holds this engine's window handle, the
                        // status comes from the ASR500PlayStatus field of this view. Otherwise it
                        // is read from the engine's PSAPIPlayStatus.
                        if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                        {
                            iRet = ASR500PlayStatus;
                        }
                        else
                        {
                            iRet = userEvAPI.PSAPIPlayStatus;
                        }

                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " GetPlayStatus ret[" + iRet + "]", LogLevel.CALL);
                    }
                }
                else if (this.DeviceType == UserView.DeviceType_VISVR)
                {
                    if (this.windowsFormsHost3.Child != null)
                    {
                        // Same choice as the ASR500 branch, using VISVRMonitorInfo and
                        // VISVRPlayStatus.
                        if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                        {
                            iRet = VISVRPlayStatus;
                        }
                        else
                        {
                            iRet = userViAPI.PSAPIPlayStatus;
                        }

                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " GetPlayStatus ret[" + iRet + "]", LogLevel.CALL);
                    }
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        // UserPsapi exposes the status directly, with no monitor-info comparison.
                        iRet = ((UserPsapi)this.windowsFormsHost1.Child).GetPlayStatus;
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " GetPlayStatus ret[" + iRet + "]", LogLevel.CALL);
                    }
                }

                return iRet;
            }
        }

        /// <summary>
        /// Reads the playback speed from the active engine, or returns -1 when its host has no
        /// child. Every successful read is logged.
        /// </summary>
        public int GetPlaySpeed
        {
            get
            {
                int iRet = -1;

                if (this.DeviceType == UserView.DeviceType_ASR500)
                {
                    if (this.windowsFormsHost2.Child != null)
                    {
                        iRet = this.userEvAPI.Speed;
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " ASR500 Speed ret[" + iRet + "]", LogLevel.CALL);
                    }
                }
                else if (this.DeviceType == UserView.DeviceType_VISVR)
                {
                    if (this.windowsFormsHost3.Child != null)
                    {
                        iRet = this.userViAPI.Speed;
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " VISVR Speed ret[" + iRet + "]", LogLevel.CALL);
                    }
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        iRet = ((UserPsapi)this.windowsFormsHost1.Child).GetPlaySpeed;
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " GetPlaySpeed ret[" + iRet + "]", LogLevel.CALL);
                    }
                }

                return iRet;
            }
        }

        /// <summary>
        /// Clears the displayed image on the active engine. It returns nothing, so a caller cannot
        /// tell whether the host was missing and nothing happened.
        /// </summary>
        public void ClearImage()
        {
            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null)
                {
                    // The event route is tried only while getPlayIconState is 0 and evClearImage has a
                    // subscriber. In every other case the engine gets the call.
                    if (getPlayIconState == 0 && this.evClearImage != null)
                    {
                        // The flag is cleared before evCheckMonitorInfoRegisterd is raised, so only a handler running
                        // during this raise can set it. A value left over from an earlier call
                        // therefore cannot route this request. Events run synchronously, so the
                        // flag is final by the time it is checked below.
                        ASR500MulitLiveMonitorInfoRegisterd = false;

                        if (this.evCheckMonitorInfoRegisterd != null)
                        {
                            this.evCheckMonitorInfoRegisterd(this, new EventArgs());
                        }

                        // If a handler claimed the request, evClearImage receives the clear in place of the
                        // engine. Otherwise the engine is cleared directly.
                        if (ASR500MulitLiveMonitorInfoRegisterd)
                        {
                            this.evClearImage(this, new EventArgs());
                        }
                        else
                        {
                            this.userEvAPI.ClearImage();
                        }
                    }
                    else
                    {
                        this.userEvAPI.ClearImage();
                    }
                    // The same log line is written whichever route the clear took.
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " ASR500 ClearImage", LogLevel.CALL);
                }
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.ClearImage();
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " VISVR ClearImage", LogLevel.CALL);
                }
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)this.windowsFormsHost1.Child).ClearImage();
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " ClearImage", LogLevel.CALL);
                }
            }
        }

        /// <summary>
        /// Sends a title command to the VISVR and UserPsapi hosts regardless of DeviceType, and
        /// windowsFormsHost2 is never used. When both hosts have children, both are called and the
        /// UserPsapi result is returned because that call runs last. The log entry is written even
        /// when neither host has a child, showing ret -1.
        /// </summary>
        public int TitleOperation(int id, int command, string text, int xPosition, int yPosition, int align, string font, int fontSize, int foreColor, int borderColor, int style)
        {
            int iRet = -1;

            if (this.windowsFormsHost3.Child != null)
            {
                iRet = this.userViAPI.TitleOperation(id, command, text, xPosition, yPosition, align, font, fontSize, foreColor, borderColor, style);
            }

            if (this.windowsFormsHost1.Child != null)
            {
                iRet = ((UserPsapi)this.windowsFormsHost1.Child).TitleOperation(id, command, text, xPosition, yPosition, align, font, fontSize, foreColor, borderColor, style);
            }

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                " DeviceType:" + DeviceType +
                " TitleOperation id:[" + id + "]" +
                " command:[" + command + "]" +
                " text: [" + text + "]" +
                " xPosition: [" + xPosition + "]" +
                " yPosition: [" + yPosition + "]" +
                " align: [" + align + "]" +
                " font:[" + font + "]" +
                " fontSize:[" + fontSize + "]" +
                " foreColor:[" + foreColor + "]" +
                " boderColor:[" + borderColor + "]" +
                " style:[" + style + "]" +
                " ret:[" + iRet + "]", LogLevel.CALL);

            return iRet;
        }

        /// <summary>
        /// Only windowsFormsHost1 is consulted. When it has no child, null is returned and nothing
        /// is logged.
        /// </summary>
        public string GetTitle(int id)
        {
            string sRet = null;

            if (this.windowsFormsHost1.Child != null)
            {
                sRet = ((UserPsapi)this.windowsFormsHost1.Child).GetTitle(id);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " GetTitle id:[" + id + "] ret:[" + sRet + "]", LogLevel.CALL);
            }

            return sRet;
        }

        /// <summary>
        /// ASR500 and VISVR views report 0 without calling anything or logging, so 0 does not show
        /// that a box was drawn. Other views forward to UserPsapi, or get -1 when there is no
        /// child.
        /// </summary>
        public int BoxOperation(int id, int command, int color, int size, int xTopLeft, int yTopLeft, int xBottomRight, int yBottomRight)
        {
            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return 0;
            }

            int iRet = -1;

            if (this.windowsFormsHost1.Child != null)
            {
                iRet = ((UserPsapi)this.windowsFormsHost1.Child).BoxOperation(id, command, color, size, xTopLeft, yTopLeft, xBottomRight, yBottomRight);
                // Values are formatted with the invariant culture here, unlike the implicit
                // int-to-string conversion used by most other log lines in this file.
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString(CultureInfo.InvariantCulture) + 
                    " BoxOperation id:[" + id.ToString(CultureInfo.InvariantCulture) + "]" + 
                    " command:[" + command.ToString(CultureInfo.InvariantCulture) + "]" +
                    " color: [" + color.ToString(CultureInfo.InvariantCulture) + "]" +
                    " size: [" + size.ToString(CultureInfo.InvariantCulture) + "]" +
                    " xTopLeft: [" + xTopLeft.ToString(CultureInfo.InvariantCulture) + "]" +
                    " yTopLeft: [" + yTopLeft.ToString(CultureInfo.InvariantCulture) + "]" +
                    " xBottomRight:[" + xBottomRight.ToString(CultureInfo.InvariantCulture) + "]" +
                    " yBottomRight:[" + yBottomRight.ToString(CultureInfo.InvariantCulture) + "]" +
                    " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
            }

            return iRet;
        }

        /// <summary>
        /// Works only through windowsFormsHost1 and ignores DeviceType, returning -1 when that host
        /// has no child.
        /// </summary>
        public int DigitalZoomMove(int x, int y)
        {
            int iRet = -1;

            if (this.windowsFormsHost1.Child != null)
            {
                iRet = ((UserPsapi)this.windowsFormsHost1.Child).DigitalZoomMove(x, y);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " DigitalZoomMove ret[" + iRet + "]", LogLevel.CALL);
            }

            return iRet;
        }

        /// <summary>
        /// Same pattern as BoxOperation: 0 for ASR500 and VISVR with no engine call, otherwise the
        /// UserPsapi result, or -1 when there is no child.
        /// </summary>
        public int SetIntelligentView(int type, int command)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return 0;
            }

            if (this.windowsFormsHost1.Child != null)
            {
                iRet = ((UserPsapi)this.windowsFormsHost1.Child).SetIntelligentView(type, command);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " SetIntelligentView ret:[" + iRet + "]", LogLevel.CALL);
            }

            return iRet;
        }

        /// <summary>
        /// ASR500 and VISVR return the engine result directly, without checking their host for a
        /// child and without logging. Only the UserPsapi branch logs, and it logs at the ERROR
        /// level whatever iRet is.
        /// </summary>
        public int MultiSyncPause()
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return this.userEvAPI.MultiSyncPause();
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return this.userViAPI.MultiSyncPause();
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).MultiSyncPause();
                    lOutLog.OutputLog("[CALL][usrViewWpf]MultiSyncPause viewNum:" + this.viewNum +
                        " Ret[" + iRet + "]", LogLevel.ERROR);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Passes syncTime through untouched, unlike PlayControlByTime, which rewrites separators.
        /// The ASR500 and VISVR branches skip the host check and the log, as in MultiSyncPause.
        /// </summary>
        public int MultiSyncTime(string syncTime, int isDst)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return this.userEvAPI.MultiSyncTime(syncTime, isDst);
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return this.userViAPI.MultiSyncTime(syncTime, isDst);
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).MultiSyncTime(syncTime, isDst);
                    lOutLog.OutputLog("[CALL][usrViewWpf]MultiSyncTime viewNum:" + this.viewNum +
                        " syncTime[" + syncTime + "] isDst[" + isDst + "] Ret[" + iRet + "]", LogLevel.ERROR);
                }
            }

            return iRet;
        }

        /// <summary>
        /// ASR500 and VISVR report 0 without sending anything. For UserPsapi the command's result
        /// is returned and logged at the ERROR level.
        /// </summary>
        public int AudioSend(int command)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return 0;
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).AudioSend(command);
                    lOutLog.OutputLog("[CALL][usrViewWpf]AudioSend viewNum:" + this.viewNum +
                    " command:[" + command + "] ret:[" + iRet + "]", LogLevel.ERROR);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Returns the picture position for the active engine. The ASR500 and VISVR branches return
        /// straight from the engine without checking their host or logging. Only the UserPsapi
        /// branch is host-checked and logged, and it gives -1 when there is no child.
        /// </summary>
        public int GetPicturePosition
        {
            get
            {
                int iRet = -1;

                if (this.DeviceType == UserView.DeviceType_ASR500)
                {
                    if (getPlayIconState == 0 && this.evGetPicturePosition != null)
                    {
                        // This uses the same claim handshake as ClearImage. When evGetPicturePosition takes the
                        // request the getter returns 0, not a position read from the engine.
                        ASR500MulitLiveMonitorInfoRegisterd = false;
                        if (this.evCheckMonitorInfoRegisterd != null)
                        {
                            this.evCheckMonitorInfoRegisterd(this, new EventArgs());
                        }

                        if (ASR500MulitLiveMonitorInfoRegisterd)
                        {
                            this.evGetPicturePosition(this, new EventArgs());
                            return 0;
                        }
                        else
                        {
                            // No handler claimed the request, so the engine's own position is
                            // returned.
                            return this.userEvAPI.GetPicturePosition();
                        }
                    }
                    else
                    {
                        return this.userEvAPI.GetPicturePosition();
                    }
                }
                else if (this.DeviceType == UserView.DeviceType_VISVR)
                {
                    return this.userViAPI.GetPicturePosition();
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        iRet = ((UserPsapi)this.windowsFormsHost1.Child).GetPicturePosition;
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                        " GetPicturePosition ret:[" + iRet + "]", LogLevel.CALL);
                    }
                }

                return iRet;
            }
        }

        /// <summary>
        /// Starts multicast or internet-mode streaming on the UserPsapi host for one view. It
        /// returns 0 without acting when HlsState is non-zero or the view is ASR500 or VISVR. The
        /// result is setMultiAutoStMode's return value when that call is made and 0 otherwise, and
        /// setInternetModeCam's result is only logged.
        /// </summary>
        public int SetMultiAutoStModeAndInetModeCAM()
        {
            int iRet = 0;
            bool bResult = false;

            if (this.HlsState != 0)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return 0;
            }

            // マルチキャスト
            if (this.viewNum != 0)
            {
                // Multicast needs all of the following: viewNum not 0, StreamFormat not 0,
                // MultiCastAS not 0, and a non-empty Model that is a key in IPROSUPPORT. Failing
                // any of them leaves bResult false, which lets the internet-mode step below run.
                if (StreamFormat != 0)
                {
                    if (this.m_MultiCastAutoStart.MultiCastAS != 0)
                    {
                        if (!string.IsNullOrEmpty(Model))
                        {
                            if (this.m_MultiCastAutoStart.IPROSUPPORT.ContainsKey(Model) == true)
                            {
                                // マルチキャストを設定
                                int IPROSUPPORT = this.m_MultiCastAutoStart.IPROSUPPORT[Model];

                                // IPROSUPPORT is tested as a bit mask against bit StreamNumber-1.
                                // For example, a mask of 5 (binary 101) with StreamNumber 3 tests
                                // 5 & 4 = 4, so multicast is set. StreamNumber 2 tests 5 & 2 = 0
                                // and is skipped. StreamNumber 0 gives Math.Pow(2, -1) = 0.5,
                                // which casts to 0, so the test always fails.
                                if ((IPROSUPPORT & (int)Math.Pow(2, (StreamNumber - 1))) != 0)
                                {
                                    // 使用エンコードは IPRO対応
                                    if (windowsFormsHost1.Child != null)
                                    {
                                        iRet = ((UserPsapi)windowsFormsHost1.Child).setMultiAutoStMode(1, 1, StreamFormat, StreamNumber);
                                        // bResult is set once the call is made, whatever it
                                        // returns. A failed multicast call therefore still keeps
                                        // internet mode from being tried.
                                        bResult = true;
                                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                                            " setMultiAutoStMode channel:[1] command:[1]" +
                                            " streamType:[" + StreamFormat + "] streamNumber:[" + StreamNumber + "]" +
                                            " ret:[" + iRet + "]", LogLevel.CALL);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A model listed in uniMultiExceptModel yields 1 and is kept out of internet mode. A
            // null list yields -1.
            int uniMultiExceptFlag = checkUniMultiMode();

            // Internet mode is the fallback. It runs only when multicast was not started,
            // InternetMode is exactly 1 and the exclusion check does not return 1.
            if (bResult == false && this.InternetMode == 1 && uniMultiExceptFlag != 1)
            {
                int iRet2 = ((UserPsapi)this.windowsFormsHost1.Child).setInternetModeCam(1, 1, StreamFormat, StreamNumber);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " setInternetModeCam channel:[1] command:[1]" +
                    " streamType:[" + StreamFormat + "] streamNumber:[" + StreamNumber + "]" +
                    " ret:[" + iRet2 + "]", LogLevel.CALL);
            }

            return iRet;
        }

        /// <summary>
        /// InternetモードがREC可能なカメラか
        /// </summary>
        /// <returns></returns>
        private int checkInetModeRec()
        {
            // Returns 1 only when the list exists and contains Model. A missing list and an
            // unlisted model both give -1, and 0 is never returned, so callers test against 1.
            if (inetModeSupportRec == null)
            {
                return -1;
            }

            if (inetModeSupportRec.Contains(Model))
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// ユニキャストマルチキャスト対応不可のカメラかチェックする
        /// </summary>
        /// <returns></returns>
        private int checkUniMultiMode()
        {
            // Same contract as checkInetModeRec, applied to uniMultiExceptModel: 1 means the model
            // is excluded, and -1 covers both a missing list and an unlisted model.
            if (uniMultiExceptModel == null)
            {
                return -1;
            }

            if (uniMultiExceptModel.Contains(Model))
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Saves the current image under fileName and returns the engine result. It returns -1
        /// without logging when fileName is null or empty or the host has no child. ASR500 and
        /// VISVR are sent the same SaveImage call here as from SaveBitmapImage, and only UserPsapi
        /// gets a JPEG-specific call.
        /// </summary>
        public int SaveJpegImage(string fileName)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    if (getPlayIconState == 0 && this.evSaveImage != null)
                    {
                        // This uses the same claim handshake as ClearImage. A claimed save reports
                        // 0 as soon as evSaveImage is raised, whatever its handler does with the file.
                        ASR500MulitLiveMonitorInfoRegisterd = false;
                        if (this.evCheckMonitorInfoRegisterd != null)
                        {
                            this.evCheckMonitorInfoRegisterd(this, new EventArgs());
                        }

                        if (ASR500MulitLiveMonitorInfoRegisterd)
                        {
                            this.evSaveImage(this, new EventArgsString(fileName));
                            iRet = 0;
                        }
                        else
                        {
                            iRet = this.userEvAPI.SaveImage(fileName);
                        }
                    }
                    else
                    {
                        iRet = this.userEvAPI.SaveImage(fileName);
                    }
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveImage fileName:[" + fileName + "]" + 
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    iRet = this.userViAPI.SaveImage(fileName);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveImage fileName:[" + fileName + "]" + 
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }
            else
            {
                if (this.windowsFormsHost1.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).SaveJpegImage(fileName);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveJpegImage fileName:[" + fileName + "]" +
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Matches SaveJpegImage in every branch except the UserPsapi one, which calls
        /// SaveBitmapImage. The ASR500 and VISVR log lines still say SaveImage.
        /// </summary>
        public int SaveBitmapImage(string fileName)
        {
            int iRet = -1;

            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    if (getPlayIconState == 0 && this.evSaveImage != null)
                    {
                        // The claim flag is cleared before evCheckMonitorInfoRegisterd is raised,
                        // as in ClearImage. Only a handler of this raise can therefore send the
                        // save to evSaveImage, and a save sent there reports 0.
                        ASR500MulitLiveMonitorInfoRegisterd = false;
                        if (this.evCheckMonitorInfoRegisterd != null)
                        {
                            this.evCheckMonitorInfoRegisterd(this, new EventArgs());
                        }

                        if (ASR500MulitLiveMonitorInfoRegisterd)
                        {
                            this.evSaveImage(this, new EventArgsString(fileName));
                            iRet = 0;
                        }
                        else
                        {
                            iRet = this.userEvAPI.SaveImage(fileName);
                        }
                    }
                    else
                    {
                        iRet = this.userEvAPI.SaveImage(fileName);
                    }
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveImage fileName:[" + fileName + "]" + 
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    iRet = this.userViAPI.SaveImage(fileName);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveImage fileName:[" + fileName + "]" + 
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }
            else
            {
                if (this.windowsFormsHost1.Child != null && !string.IsNullOrEmpty(fileName))
                {
                    iRet = ((UserPsapi)this.windowsFormsHost1.Child).SaveBitmapImage(fileName);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                        " SaveBitmapImage fileName:[" + fileName + "]" +
                        " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
                }
            }

            return iRet;
        }

        /// <summary>
        /// ASR500 and VISVR report 0 without setting anything. Otherwise the UserPsapi result for
        /// id, resolution and maxframe is returned, or -1 when there is no child.
        /// </summary>
        public int SetH264DecMaxRate(int id, int resolution, int maxframe)
        {
            if (this.DeviceType == UserView.DeviceType_ASR500)
            {
                return 0;
            }
            else if (this.DeviceType == UserView.DeviceType_VISVR)
            {
                return 0;
            }

            int iRet = -1;

            if (this.windowsFormsHost1.Child != null)
            {
                iRet = ((UserPsapi)this.windowsFormsHost1.Child).SetH264DecMaxRate(id, resolution, maxframe);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + 
                    " SetH264DecMaxRate id:[" + id.ToString(CultureInfo.InvariantCulture) + "] resolution:[" + resolution.ToString(CultureInfo.InvariantCulture) + "] maxframe:[" + maxframe.ToString(CultureInfo.InvariantCulture) + "]" +
                    " ret:[" + iRet.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.CALL);
            }

            return iRet;
        }

        // TextInfo/ScreenID/Camera Title OSD設定

        // id:設定項目(tinfoIdTextInfo=1, tinfoIdScreenID=2, tinfoIdCameraTitle=3)
        // string str:設定文字列

        public void setOSDonView(int Id, string str)
        {
            // Writes one OSD text row on the UserPsapi picture. If the engine reports error -1003,
            // the text is handed to that row's retry timer. Any Id other than 1 or 2 uses the
            // camera-title timer and retry count.
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " setOSDonView Id[" + Id + "] str[" + str + "]", LogLevel.CALL);

            GetTitle(Id);

            int iRet;
            int wError;
            OSDInfo osdInfo;

            // Cancel Current Timer
            switch (Id)
            {
                case 1:
                    if (this.TextInfoOSDTimer.IsEnabled == true)
                    {
                        this.TextInfoOSDTimer.Stop();
                    }
                    break;
                case 2:
                    if (this.ScreenIDOSDTimer.IsEnabled == true)
                    {
                        this.ScreenIDOSDTimer.Stop();
                    }
                    break;
                default:
                    if (this.CameraTitleOSDTimer.IsEnabled == true)
                    {
                        this.CameraTitleOSDTimer.Stop();
                    }
                    break;
            }

            // The row's timer has already been stopped even when windowsFormsHost1 has no child.
            // In that case a pending retry is dropped and nothing new is shown.
            if (this.windowsFormsHost1.Child != null)
            {
                // Rows are stacked up from the bottom edge, each 5 + osdFontSize pixels high, with
                // Id 3 lowest. For example, with ActualHeight 480 and osdFontSize 20, Id 1 gets
                // 480 - 25*3 = 405, Id 2 gets 430 and Id 3 gets 455. The cast to int drops any
                // fractional part of the height.
                int yPos = (int)this.windowsFormsHost1.ActualHeight - (5 + this.osdFontSize) * (4 - Id);
                // When the view is too short for the row, yPos is negative and the row is neither
                // drawn nor retried. For example, height 60 with osdFontSize 20 gives 60 - 75 =
                // -15 for Id 1.
                if (yPos >= 0)
                {
                    // TitleOperation also reaches windowsFormsHost3 when it has a child, but the
                    // result used here is the UserPsapi one.
                    iRet = TitleOperation(Id, 1, str, 0, yPos,
                        0,
                        "Arial", this.osdFontSize, 16777215, 0, 0);

                    if (iRet != 0)
                    {
                        // Keeps the part of iRet above 10000000 as thousands plus its last three
                        // digits, dropping the digits in between, with C# integer division and
                        // remainder truncating toward zero. For example, -10001003 gives -1 * 1000
                        // + -3 = -1003 and schedules a retry, while a plain -1003 gives 0 + -3 =
                        // -3 and does not.
                        wError = iRet / 10000000 * 1000 + iRet % 1000;
                        // Only this code starts a retry: the row's retry count is set to 1, and
                        // its timer carries yPos and the text in Tag. Any other failure leaves the
                        // row unwritten, its timer stopped and its retry count unchanged.
                        if (wError == -1003)
                        {
                            osdInfo = new OSDInfo();
                            osdInfo.yPos = yPos;
                            osdInfo.text = str;
                            switch (Id)
                            {
                                case 1:
                                    nTextInfoRetryCount = 1;
                                    this.TextInfoOSDTimer.Tag = osdInfo;
                                    this.TextInfoOSDTimer.Start();
                                    break;
                                case 2:
                                    nScreenIDRetryCount = 1;
                                    this.ScreenIDOSDTimer.Tag = osdInfo;
                                    this.ScreenIDOSDTimer.Start();
                                    break;
                                default:
                                    nCameraTitleRetryCount = 1;
                                    this.CameraTitleOSDTimer.Tag = osdInfo;
                                    this.CameraTitleOSDTimer.Start();
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A successful write resets the row's retry count to 0.
                        switch (Id)
                        {
                            case 1:
                                nTextInfoRetryCount = 0;
                                break;
                            case 2:
                                nScreenIDRetryCount = 0;
                                break;
                            default:
                                nCameraTitleRetryCount = 0;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recolors the alarm border from a color string. Any failure, including a null str or a
        /// string ColorConverter cannot parse, is caught and logged, and the border keeps its
        /// previous color.
        /// </summary>
        public void AlarmColorChange(string str)
        {
            try
            {
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum +
                    " AlarmColorChange str[" + str + "]", LogLevel.CALL);

                if (str.Contains("%23"))
                {
                    // '#'はURLだと使用できない文字から変換して保持する
                    // 本来であれば'#'も丸め込んで使いたいけれど
                    // ASmixerで使用している'#'はカットされてしまう（それを回避するには、[file://]や[B64:]防ぐ必要あり）ため、悩みに悩んでこんな仕様に
                    str = str.Replace("%23", "#");
                }

                System.Windows.Media.Color color = new System.Windows.Media.Color();
                // 今回は'#'を付けてもらった値のみを使用する
                System.Windows.Media.ColorConverter cc = new System.Windows.Media.ColorConverter();
                // ColorConverter.ConvertFrom accepts forms such as #RRGGBB or #AARRGGBB. After the
                // %23 rewrite, an input of %23FF0000 arrives here as #FF0000.
                color = (System.Windows.Media.Color)cc.ConvertFrom(str);

                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush();
                brush.Color = color;
                // A new brush is assigned on every call instead of changing the Color of the
                // existing one.
                this.UsrView.AlarmBorder.BorderBrush = brush;
                brush = null;
                cc = null;
            }
            catch (Exception e)
            {
                lOutLog.OutputLog("[ERROR][usrViewWpf]viewNum:" + this.viewNum + " AlarmColorChange:" + e.Message, LogLevel.ERROR);
            }
        }
    }
}

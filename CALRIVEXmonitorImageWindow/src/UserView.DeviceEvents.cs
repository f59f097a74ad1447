/*
 * Turns callbacks from the playback library and from the ASR500 and VISVR device APIs into this
 * view's own events, and opens the face thumbnail list and the context popup. Each device-specific
 * handler first checks the dispatcher: off the UI thread it re-posts itself, and on the UI thread
 * it converts its argument into the common OnErrorArgs, OnStatusArgs or OnRecordStatusArg type and
 * calls the shared handler. The shared handlers filter, remap or reformat the data and then raise
 * MyOnError, MyUserViewPlayStatus, MyUserRecordStates or MyUserViewImageRefresh. State shared
 * across calls includes _colTrackResult, which FaceThumbnailListShow consumes and empties, and
 * m_frmTlw, whose window is replaced rather than stacked. It also includes
 * _OccuredChangeResolution, the audio mark visibilities and the mouse-down fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.WriteLog;
using Lib_FaceTracking;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Video display window view.
    /// </summary>
    public partial class UserView : UserControl, IDisposable
    {
        /// <summary>
        /// Show People Thumbnail List.
        /// </summary>
        public void FaceThumbnailListShow()
        {
            // When _colTrackResult is null nothing happens at all, and an already open thumbnail
            // window is left as it is.
            if (_colTrackResult != null)
            {
                // These six collections are filled in step, so index i in each of them describes
                // the same kept face, and they are handed together to ThumbnailListWindow.
                Collection<byte[]> colFaceThumbnail = new Collection<byte[]>();
                Collection<float> colFaceThumbnailScore = new Collection<float>();
                Collection<int> colFaceDetectPositionX = new Collection<int>();
                Collection<int> colFaceDetectPositionY = new Collection<int>();
                Collection<int> colFaceDetectPositionW = new Collection<int>();
                Collection<int> colFaceDetectPositionH = new Collection<int>();

                float dblScore = 0;
                // The ImageConverter turns the value returned by dispThumb.GetData() into a byte
                // array, which is the form ThumbnailListWindow and the later
                // FaceThumbOperateEventHandler callback receive.
                System.Drawing.ImageConverter ic = new System.Drawing.ImageConverter();
                foreach (var face in _colTrackResult)
                {
                    dblScore = DetectResultAsm.GetDetectScore(face);
                    // Faces scoring below _faceImageThreshold are skipped. They are not added to
                    // the list, and they are disposed before moving on.
                    if (dblScore < _faceImageThreshold)
                    {
                        ((DetectResult_ex)face).Dispose();
                        continue;
                    }
                    // The comparison with the threshold is strict, so a face whose score equals
                    // _faceImageThreshold is kept. A kept face's thumbnail and position are read
                    // before that face is disposed.
                    byte[] img_arr = (byte[])ic.ConvertTo(((DetectResult_ex)face).dispThumb.GetData(), typeof(byte[]));
                    colFaceThumbnail.Add(img_arr);
                    colFaceThumbnailScore.Add(dblScore);
                    colFaceDetectPositionX.Add(face.GetFacePosX());
                    colFaceDetectPositionY.Add(face.GetFacePosY());
                    colFaceDetectPositionW.Add(face.GetFacePosW());
                    colFaceDetectPositionH.Add(face.GetFacePosH());
                    ((DetectResult_ex)face).Dispose();
                }
                // Every tracked result has been disposed by this point, whether it was kept or
                // skipped, so the collection is emptied and the next call only sees new results.
                _colTrackResult.Clear();

                // Any previous list window is closed before the check for kept faces. A call with
                // no face above the threshold therefore leaves no list window open.
                if (m_frmTlw != null)
                {
                    m_frmTlw.Close();
                    m_frmTlw = null;
                }

                if (colFaceThumbnail.Count > 0)
                {
                    m_frmTlw = new ThumbnailListWindow(colFaceThumbnail, colFaceThumbnailScore, colFaceDetectPositionX, colFaceDetectPositionY, colFaceDetectPositionW, colFaceDetectPositionH, _isFaceReg, _faceSearchMode);
                    // イベントハンドラを追加する
                    m_frmTlw.UCSetFaceImageCall += new UCSetFaceImageCallDelegate(m_frmTlw_UCSetFaceImageCall);

                    // Owner is set so that CenterOwner can place the window over the window that
                    // hosts this view.
                    m_frmTlw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    m_frmTlw.Owner = Window.GetWindow(this);
                    m_frmTlw.Show();
                    // Switching Topmost on and off at once brings the new window to the front
                    // without leaving it always on top.
                    m_frmTlw.Topmost = true;
                    m_frmTlw.Topmost = false;
                }
            }
        }

        /// <summary>
        /// This forwards the face selection from the list window to the FaceThumbOperateEventHandler subscriber with its
        /// arguments unchanged. It returns true whether or not anyone is subscribed.
        /// </summary>
        private bool m_frmTlw_UCSetFaceImageCall(byte[] imageSource, int opeNo, int x, int y, int w, int h)
        {
            // The thumbnail bytes and the x, y, w and h values are the ones ThumbnailListWindow
            // passes back from the collections built in FaceThumbnailListShow.
            if (FaceThumbOperateEventHandler != null)
            {
                FaceThumbOperateEventHandler(imageSource, opeNo, x, y, w, h);
            }

            return true;
        }

        #region Event Handler

        /// <summary>
        /// This wraps an error into an EventObj with EventNo 1 and raises it through MyOnError. errorCode
        /// is the value shown to the user, and errorCodeFull keeps the raw code from the device.
        /// </summary>
        private void sendMyOnError(int errorCode, string errorDescription,int errorCodeFull)
        {
            EventObj eventObjAsm = new EventObj();
            eventObjAsm.EventNo = 1;
            eventObjAsm.ErrorNotice = new clsErrorNotification();
            eventObjAsm.ErrorNotice.OccurredError = 0;
            eventObjAsm.ErrorNotice.ErrorCode = errorCode;
            eventObjAsm.ErrorNotice.ErrorMes = errorDescription;
            eventObjAsm.ErrorNotice.ErrorCodeFull = errorCodeFull;
            // With no subscriber the error is dropped here. The callers have already written it to
            // the log.
            if (MyOnError != null)
            {
                MyOnError(this, eventObjAsm);
            }

            eventObjAsm = null;
        }
        #region PS-API Event
        private void psapi_OnError(object sender, OnErrorArgs data)
        {
            // The device type of this view, not the sender, decides which of the three branches
            // below handles the error.
            lOutLog.OutputLog("[EVENT][usrViewWpf]viewNum:" + viewNum.ToString() + " psapi_OnError DeviceType:[" + this.DeviceType.ToString() + "]", LogLevel.Info);
            if (data != null)
            {
                lOutLog.OutputLog("[Error][UserView]viewNum:" + viewNum.ToString() + " psapi_OnError ErrorCode:[" + data.errorCode.ToString() + "] ErrorDescription:" + data.description, LogLevel.Err);
                // In the ASR500 branch, codes whose decimal text is nine characters long are
                // logged and dropped; the minus sign counts, so -12345678 is dropped just as
                // 123456789 is. The codes -17, -5 and -4 are dropped silently. Every other code
                // reaches MyOnError, with the raw code as both the shown code and the full code.
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    // discard unnecessary error.
                    if (data.errorCode.ToString().Length == 9)
                    {
                        lOutLog.OutputLog("[IGNORE] ASR500: psapi error", LogLevel.Err);
                        return;
                    }

                    switch (data.errorCode)
                    {
                        case -17:
                        case -5:
                        case -4:
                            return;
                    }

                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString() + " GetType ASR500 -> sendMyOnError call", LogLevel.Err);
                    sendMyOnError(data.errorCode, data.description, data.errorCode);
                    return;
                }
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    //discard unnecessary error
                    if (data.errorCode.ToString().Length == 9)
                    {
                        lOutLog.OutputLog("[IGNORE] VI: psapi error", LogLevel.Err);
                        return;
                    }

                    // These are the same exclusions as in the ASR500 branch. Codes that pass them
                    // are likewise forwarded raw.
                    switch (data.errorCode)
                    {
                        case -17:
                        case -5:
                        case -4:
                            return;
                    }
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString() + " GetType VISVR -> sendMyOnError call", LogLevel.Err);
                    sendMyOnError(data.errorCode, data.description, data.errorCode);
                    return;
                }
                else
                {
                    //BUG:M0013417 START-
                    if (data.errorCode == -32246706 || data.errorCode == -32246710)
                    {
                        // Either of these two raw codes ends the handling here, with no derived
                        // key and no event.
                        data = null;
                        return;
                    }
                    //BUG:M0013417 END-

                    int keyErrorCode = (data.errorCode / 10000000 * 1000) + (data.errorCode % 1000);

                    // keyErrorCode keeps the part above 10^7 times 1000 plus the last three
                    // digits, using C# truncating division and a remainder that takes the
                    // dividend's sign. For example, -23000306 gives -2 * 1000 + -306 = -2306, and
                    // -23150315 gives -2315. The four middle digits are dropped, so different raw
                    // codes can share one key.
                    if (!ErrorList.Contains(keyErrorCode))
                    {
                        // An audio-state code never raises MyOnError. Only -2315 and -2316 change
                        // anything, and only when the normal receive or send mark is currently
                        // visible; it is then swapped for its error mark.
                        if (AudioStateErrorList.Contains(keyErrorCode))
                        {
                            switch (keyErrorCode)
                            {
                                case -2315:
                                    if (AudioRcvMarkVisible == Visibility.Visible)
                                    {
                                        AudioRcvMarkVisible = Visibility.Hidden;
                                        AudioRcvErrorMarkVisible = Visibility.Visible;
                                    }
                                    break;
                                case -2316:
                                    if (AudioSndMarkVisible == Visibility.Visible)
                                    {
                                        AudioSndMarkVisible = Visibility.Hidden;
                                        AudioSndErrorMarkVisible = Visibility.Visible;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // The derived key goes out as the shown code, and the raw device code
                            // is kept as ErrorCodeFull.
                            sendMyOnError(keyErrorCode, data.description, data.errorCode);
                        }
                    }
                    else
                    {
                        //BUG:M0013413 START-
                        if (keyErrorCode == -2306 ||
                            keyErrorCode == -2307)
                        {
                            // A key in ErrorList never reaches MyOnError. Of those keys, only
                            // -2306, -2307 and -2239 have an effect; -2306 and -2307 mark the
                            // connection as down and clear the displayed image.
                            ConnectFlg = false;
                            ClearImage();
                        }
                        //BUG:M0013413 END-
                        if (keyErrorCode == -2239)
                        {
                            // The first -2239 only sets the flag. Every later one raises MyOccuredChangeResolution, until
                            // something else resets _OccuredChangeResolution.
                            if (this._OccuredChangeResolution)
                            {
                                if (this.MyOccuredChangeResolution != null)
                                {
                                    this.MyOccuredChangeResolution(this, new EventArgs());
                                }
                            }
                            else
                            {
                                this._OccuredChangeResolution = true;
                            }
                        }
                    }
                }
            }
            data = null;
        }

        private void ASR500_OnError(object sender, CALRIVEX.Lib.EvApi.ErrorArgs data)
        {
            if (data != null)
            {
                lOutLog.OutputLog("###ASR500_OnError viewNum:" + viewNum.ToString() + " ErrorCode:" +
                    data.ErrorCode.ToString() + ",ErrorDescription:" + data.Description, LogLevel.Err);
                
                // While the sync mark is visible, the converted error is always queued
                // asynchronously to psapi_OnError, even when this already runs on the UI thread,
                // so the device callback returns without waiting.
                if (this.getSyncMarkVisible == Visibility.Visible)
                {
                    lOutLog.OutputLog("### ASR500_OnError: ViewNum:" + viewNum.ToString() + ", getSyncMarkVisible == Visibility.Visible", LogLevel.Err);
                    this.Dispatcher.BeginInvoke(new Action<object, OnErrorArgs>(this.psapi_OnError), new object[] { sender, new OnErrorArgs(data.ErrorCode, data.Description) });

                    return;
                }
                else if (this.Dispatcher.CheckAccess())
                {
                    // On the UI thread, with no sync mark shown, the error is handled at once. The
                    // device error code and description are copied into an OnErrorArgs.
                    lOutLog.OutputLog("### ASR500_OnError: ViewNum:" + viewNum.ToString() + ", getSyncMarkVisible != Visibility.Visible", LogLevel.Err);
                    this.psapi_OnError(sender, new OnErrorArgs(data.ErrorCode, data.Description));
                }
                else
                {
                    lOutLog.OutputLog("### ASR500_OnError: from another thread" + viewNum.ToString(), LogLevel.Err);
                    // The original ErrorArgs is re-queued to this same method. The sync-mark check
                    // is then evaluated again on the UI thread before any conversion takes place.
                    this.Dispatcher.BeginInvoke(new Action<object, CALRIVEX.Lib.EvApi.ErrorArgs>(this.ASR500_OnError), new object[] { sender, data});
                }
            }
            data = null;
        }

        private void VISVR_OnError(object sender, CALRIVEX.Lib.VIApi.ErrorArgs data)
        {
            if (data != null)
            {
                lOutLog.OutputLog("###VISVR_OnError viewNum:" + viewNum.ToString() + " ErrorCode:" +
                    data.ErrorCode.ToString() + ",ErrorDescription:" + data.Description, LogLevel.Err);

                // This follows the same dispatch rules as ASR500_OnError, using the VISVR
                // ErrorArgs type.
                if (this.getSyncMarkVisible == Visibility.Visible)
                {
                    lOutLog.OutputLog("### VISVR_OnError: ViewNum:" + viewNum.ToString() + ", getSyncMarkVisible == Visibility.Visible", LogLevel.Err);
                    this.Dispatcher.BeginInvoke(new Action<object, OnErrorArgs>(this.psapi_OnError), new object[] { sender, new OnErrorArgs(data.ErrorCode, data.Description) });
                    return;
                }
                else if (this.Dispatcher.CheckAccess())
                {
                    lOutLog.OutputLog("### VISVR_OnError: ViewNum:" + viewNum.ToString() + ", getSyncMarkVisible != Visibility.Visible", LogLevel.Err);
                    this.psapi_OnError(sender, new OnErrorArgs(data.ErrorCode, data.Description));
                }
                else
                {
                    lOutLog.OutputLog("### VISVR_OnError: from another thread" + viewNum.ToString(), LogLevel.Err);
                    this.Dispatcher.BeginInvoke(new Action<object, CALRIVEX.Lib.VIApi.ErrorArgs>(this.VISVR_OnError), new object[] { sender, data });
                }
            }
            data = null;
        }

        private void UserView_OnPlayStatus(object sender, OnStatusArgs data)
        {
            lOutLog.OutputLog("[EVENT][UserView]ViewNum:" + viewNum.ToString() + " psapi_OnPlayStatus Status:[" + data.status.ToString() + "]", LogLevel.Info);
            // Subscribers are called synchronously on the current thread. Both device handlers
            // call this only from the UI thread, passing this view as the sender.
            if (MyUserViewPlayStatus != null)
            {
                MyUserViewPlayStatus(this, data);
            }
            data = null;
        }

        private void ASR500_OnPlayStatus(object sender, CALRIVEX.Lib.EvApi.PSAPIPlayStatusArgs data)
        {
            lOutLog.OutputLog("[EVENT]### ASR500_OnPlayStatus ViewNum:" + this.viewNum.ToString() + ",PSAPIPlayStatus:" + data.Status.ToString(), LogLevel.Info);

            // An off-thread call is marshalled with Invoke rather than BeginInvoke, so the device
            // thread blocks until subscribers have seen the status.
            if (this.Dispatcher.CheckAccess())
            {
                lOutLog.OutputLog("###ASR500_OnPlayStatus:", LogLevel.Info);
                OnStatusArgs e = new OnStatusArgs();
                // The zero-based camera index becomes a one-based channel, so CameraIndex 0 is
                // reported as channel 1.
                e.channel = (int)data.CameraIndex + 1;
                e.status = data.Status;
                this.UserView_OnPlayStatus(this, e);
            }
            else
            {
                lOutLog.OutputLog("###ASR500_OnPlayStatus: from another Thread", LogLevel.Info);
                this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.PSAPIPlayStatusArgs>(this.ASR500_OnPlayStatus), new object[] { sender, data });
            }
        }

        private void VISVR_OnPlayStatus(object sender, CALRIVEX.Lib.VIApi.PSAPIPlayStatusArgs data)
        {
            lOutLog.OutputLog("[EVENT]### VISVR_OnPlayStatus ViewNum:" + this.viewNum.ToString() + ",PSAPIPlayStatus:" + data.Status.ToString(), LogLevel.Info);

            if (this.Dispatcher.CheckAccess())
            {
                lOutLog.OutputLog("###VISVR_OnPlayStatus:", LogLevel.Info);
                OnStatusArgs e = new OnStatusArgs();
                // This is the same conversion as in ASR500_OnPlayStatus, giving a one-based
                // channel for the VISVR index.
                e.channel = (int)data.CameraIndex + 1;
                e.status = data.Status;
                this.UserView_OnPlayStatus(this, e);
            }
            else
            {
                lOutLog.OutputLog("###VISVR_OnPlayStatus: from another Thread", LogLevel.Info);
                this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.PSAPIPlayStatusArgs>(this.VISVR_OnPlayStatus), new object[] { sender, data });
            }
        }

        /// <summary>
        /// The device times are converted before the status is passed on through MyUserRecordStates. A status whose
        /// time fails to parse is not passed on. A status with no time at all is passed on
        /// unchanged.
        /// </summary>
        private void UserView_OnRecordStatus(object sender, OnRecordStatusArg data)
        {
            // ret becomes false only when both times parse and lie 13 seconds or less apart in the
            // direction the play icon state expects. In that case the status is swallowed.
            bool ret = true;
            lOutLog.OutputLog("[EVENT][UserView]viewNum:" + viewNum.ToString() + " UserView_OnRecordStatus data.recType[" + data.recType.ToString() + "]" +
                "data.timeDate[" + data.timeDate + "]data.nextRecTime[" + data.nextRecTime +"]"+
                "TimeZone:" + TimeZonePSAPI.ToString(), LogLevel.Err);

            if (!string.IsNullOrEmpty(data.timeDate))
            {
                DateTime ldate;
                if (DateTime.TryParse(data.timeDate, out ldate))
                {
                    // Both times are shifted back by TimeZonePSAPI minutes, and by one more hour
                    // when their DST flag is 1. For example, with an offset of 540, "2020/01/02
                    // 10:00:00" becomes 01:00:00, or 00:00:00 with DST.
                    ldate -= TimeSpan.FromMinutes(this.TimeZonePSAPI);
                    if (data.isDst == 1)
                    {
                        ldate -= TimeSpan.FromHours(1);
                    }

                    if (!string.IsNullOrEmpty(data.nextRecTime))
                    {
                        DateTime ldateNext;
                        if (DateTime.TryParse(data.nextRecTime, out ldateNext))
                        {
                            ldateNext -= TimeSpan.FromMinutes(this.TimeZonePSAPI);
                            if (data.isDstNext == 1)
                            {
                                ldateNext -= TimeSpan.FromHours(1);
                            }

                            // Only play icon states 1, 4, 2 and 5 compare the two times. For any
                            // other state both strings are passed on exactly as the device sent
                            // them.
                            switch (this.getPlayIconState)
                            {
                                case 1:   //fword
                                case 4:   //rword variable...
                                    // States 1 and 4 expect the next record time to lie after the
                                    // current one. If it lies before, only nextRecTime is cleared,
                                    // and timeDate keeps its original text.
                                    if (ldate > ldateNext)
                                    {
                                        data.nextRecTime = null;
                                    }
                                    else
                                    {
                                    TimeSpan lspan = ldateNext - ldate;
                                    // For example, 10:00:00 and 10:00:13 are 13 seconds apart, so
                                    // the status is dropped. With 10:00:14 instead, it is passed
                                    // on with both strings rewritten.
                                    if (lspan.TotalSeconds <= 13.0)
                                    {
                                        ret = false;
                                    }
                                    else
                                    {
                                        // The '/' and ':' in this custom format are replaced by
                                        // the current culture's separators, so the text is split
                                        // at its single space into a date part and a time part
                                        // before being normalised below.
                                        string lstr1 = ldate.ToString("yyyy/MM/dd HH:mm:ss");
                                        string lstr2 = ldateNext.ToString("yyyy/MM/dd HH:mm:ss");

                                        string[] larray = lstr1.Split((char)' ');
                                        string[] larrayNext = lstr2.Split((char)' ');

                                            DateTimeFormatInfo ldtfi = DateTimeFormatInfo.CurrentInfo;
                                            // For example, a culture whose date separator is '.'
                                            // produces "2020.01.02". This turns it back into
                                            // invariant '/' separators, so MyUserRecordStates receives the same
                                            // text in any culture.
                                            if (ldtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                            {
                                                larray[0] = larray[0].Replace(ldtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                                larrayNext[0] = larrayNext[0].Replace(ldtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                            }
                                            if (ldtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                            {
                                                larray[1] = larray[1].Replace(ldtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                                larrayNext[1] = larrayNext[1].Replace(ldtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                            }
                                        data.timeDate = String.Join(" ", larray);
                                        data.nextRecTime = String.Join(" ", larrayNext);
                                        larray = null;
                                        larrayNext = null;
                                    }
                                    }
                                    break;
                                case 2:   //rewind
                                case 5:   //bword variable...
                                    // States 2 and 5 mirror the forward case. Here the next record
                                    // time must lie before the current one, and the gap is
                                    // measured as current minus next.
                                    if (ldateNext > ldate)
                                    {
                                        data.nextRecTime = null;
                                    }
                                    else
                                    {
                                    TimeSpan lspan = ldate - ldateNext;
                                    if (lspan.TotalSeconds <= 13.0)
                                    {
                                        ret = false;
                                    }
                                    else
                                    {
                                        // The formatting and separator normalisation are the same
                                        // as in the forward branch.
                                        string lstr1 = ldate.ToString("yyyy/MM/dd HH:mm:ss");
                                        string lstr2 = ldateNext.ToString("yyyy/MM/dd HH:mm:ss");

                                        string[] larray = lstr1.Split((char)' ');
                                        string[] larrayNext = lstr2.Split((char)' ');

                                            DateTimeFormatInfo ldtfi = DateTimeFormatInfo.CurrentInfo;
                                            if (ldtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                            {
                                                larray[0] = larray[0].Replace(ldtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                                larrayNext[0] = larrayNext[0].Replace(ldtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                            }
                                            if (ldtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                            {
                                                larray[1] = larray[1].Replace(ldtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                                larrayNext[1] = larrayNext[1].Replace(ldtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                            }
                                        data.timeDate = String.Join(" ", larray);
                                        data.nextRecTime = String.Join(" ", larrayNext);
                                            larray = null;
                                            larrayNext = null;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // When nextRecTime fails to parse, ret stays true. The status is then
                            // passed on with both strings unchanged and the shifted times
                            // discarded.
                            lOutLog.OutputLog("[ERROR]DateTime.TryParse(data.nextRecTime, out ldateNext))", LogLevel.Err);
                        }
                    }
                    else
                    {
                        // With no next time, nextRecTime is normalised to null and timeDate keeps
                        // its original text.
                        data.nextRecTime = null;
                    }

                    if (ret)
                    {
                        if (MyUserRecordStates != null)
                        { 
                            MyUserRecordStates(this, data);
                        }
                    }
                }
                else
                {
                    lOutLog.OutputLog("[Error][UserView]viewNum:" + viewNum.ToString() + " UserView_OnRecordStatus data.timeDate:notTime(TimeConvertError)", LogLevel.Err);
                }
            }
            else
            {
                // A status without timeDate skips every conversion, including the clearing of
                // nextRecTime.
                if (MyUserRecordStates != null)
                {
                    MyUserRecordStates(this, data);
                }
            }
            data = null;
        }

        private void ASR500_OnRecordStatus(object sender, CALRIVEX.Lib.EvApi.RecordStatus data0)
        {
            if (this.Dispatcher.CheckAccess())
            {
                lOutLog.OutputLog("[EVENT]### ASR500_OnRecordStatus: RecType:" +
                    data0.RecType + ",RecTime:" + data0.RecTime + ",IsDst:" + data0.IsDst + ",NextRecTime:" + data0.NextRecTime + ",IsDstNext:" + data0.IsDstNext, LogLevel.Info);

                // The enum and flag fields are cast to int to build the common OnRecordStatusArg,
                // which UserView_OnRecordStatus may change before subscribers receive it.
                this.UserView_OnRecordStatus(this, new OnRecordStatusArg((int)data0.RecType, data0.RecTime, (int)data0.IsDst, data0.NextRecTime, (int)data0.IsDstNext));
            }
            else
            {
                lOutLog.OutputLog("### ASR500_OnRecordStatus: from another thread", LogLevel.Info);
                // This is marshaled synchronously, so the device thread waits until the time
                // conversion and the MyUserRecordStates event have finished.
                this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.EvApi.RecordStatus>(this.ASR500_OnRecordStatus), new object[] { sender, data0 });
            }
        }

        private void VISVR_OnRecordStatus(object sender, CALRIVEX.Lib.VIApi.RecordStatus data0)
        {
            if (this.Dispatcher.CheckAccess())
            {
                lOutLog.OutputLog("[EVENT]### VISVR_OnRecordStatus: RecType:" +
                    data0.RecType + ",RecTime:" + data0.RecTime + ",IsDst:" + data0.IsDst + ",NextRecTime:" + data0.NextRecTime + ",IsDstNext:" + data0.IsDstNext, LogLevel.Info);

                // This is the same conversion as the ASR500 record status, taken from the VISVR
                // RecordStatus type.
                this.UserView_OnRecordStatus(this, new OnRecordStatusArg((int)data0.RecType, data0.RecTime, (int)data0.IsDst, data0.NextRecTime, (int)data0.IsDstNext));
            }
            else
            {
                lOutLog.OutputLog("### VISVR_OnRecordStatus: from another thread", LogLevel.Info);
                // Invoke is used here too, so the VISVR thread waits for the conversion and the
                // subscribers.
                this.Dispatcher.Invoke(new Action<object, CALRIVEX.Lib.VIApi.RecordStatus>(this.VISVR_OnRecordStatus), new object[] { sender, data0 });
            }
        }

        private void UserView_OnImageRefresh(object sender, NONEArgs data)
        {
            lOutLog.OutputLog("[EVENT][UserView]viewNum:" + viewNum.ToString() + " psapi_OnImageRefresh", LogLevel.Info);
            // These flags are reset before notifying, so the MyUserViewImageRefresh handler sees the refreshed state.
            OnImageRefreshEnable = 0;
            _InhibitGetBitmapImage = false;
            if (MyUserViewImageRefresh != null)
            {
                System.Diagnostics.Trace.WriteLine("[EVENT][UserView]viewNum:" + viewNum.ToString() + " psapi_OnImageRefresh : BeginInvoke call(MyUserViewImageRefresh).");
                // The refresh event is queued asynchronously with a new NONEArgs rather than the
                // received one, so this callback returns before subscribers run.
                this.Dispatcher.BeginInvoke(MyUserViewImageRefresh, this, new NONEArgs());
            }
        }

        private void UserView_MouseDown(object sender, OnMouseArgs e)
        {
            lOutLog.OutputLog("[EVENT][★★MouseDown!!]" + doubleClickTime.ToString(),LogLevel.Err);

            if (e != null)
            {
                // Button value 2 opens the context popup and returns, so that press never updates
                // PushedMouseButton, MouseDownPoint or blnMouseBottunDown.
                if (e.button == 2)
                {
                    try
                    {
                        if (MyUserViewRButtonClicked != null)
                        {
                            // MyUserViewRButtonClicked receives a fresh copy of the mouse
                            // arguments and runs before the popup is built.
                            OnMouseArgs mouseArgs = new OnMouseArgs(e.button, e.shift, e.x, e.y);
                            MyUserViewRButtonClicked(this, mouseArgs);
                            mouseArgs = null;
                        }

                        // Any exception while the popup is built or placed is only logged. The
                        // method still returns without recording a mouse-down state.
                        var popw = new PopupWindow();

                        // マウスのスクリーン座標
                        string sPointX;
                        string sPointY;
                        sPointX = System.Windows.Forms.Cursor.Position.X.ToString();
                        sPointY = System.Windows.Forms.Cursor.Position.Y.ToString();

                        System.Drawing.Rectangle ScreenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                        //サブモニターがあるかどうか確認
                        foreach (System.Windows.Forms.Screen item in System.Windows.Forms.Screen.AllScreens)
                        {
                            // The last screen in AllScreens whose bounds contain the cursor, edges
                            // included, is used. If no screen matches, the primary screen's bounds
                            // stay.
                            if (int.Parse(sPointX) >= item.Bounds.Left
                             && int.Parse(sPointX) <= item.Bounds.Left + item.Bounds.Width
                             && int.Parse(sPointY) >= item.Bounds.Top
                             && int.Parse(sPointY) <= item.Bounds.Top + item.Bounds.Height)
                            {
                                ScreenBounds = item.Bounds;
                            }
                        }

                        //右端判定
                        if (int.Parse(sPointX) + popw.Width >= ScreenBounds.Left + ScreenBounds.Width)
                        {
                            // The popup is pulled back so that it ends at the screen's right edge.
                            // For example, with a screen spanning 0 to 1920, cursor x 1800 and
                            // width 300, 2100 >= 1920 gives Left = 1620.
                            popw.Left = ScreenBounds.Left + ScreenBounds.Width - popw.Width;
                        }
                        else
                        {
                            popw.Left = int.Parse(sPointX);
                        }
                        //下判定
                        if (int.Parse(sPointY) + popw.Height >= ScreenBounds.Top + ScreenBounds.Height)
                        {
                            popw.Top = ScreenBounds.Top + ScreenBounds.Height - popw.Height;
                        }
                        else
                        {
                            popw.Top = int.Parse(sPointY);
                        }

                        lOutLog.OutputLog("### PopupWindow:Left:" + sPointX.ToString() + "Top:" + sPointY.ToString(), LogLevel.Err);
                        // Face menu entries are only considered for view 0 and for devices other
                        // than ASR500 and VISVR. The know-who entry additionally needs
                        // IsFaceKnowWho.
                        if (_isFace == true && viewNum == 0 && DeviceType != DeviceType_ASR500 && DeviceType != DeviceType_VISVR)
                        {
                            // The cursor position is stored in client coordinates of the hosted
                            // Windows Forms control before the visibility checks are made.
                            m_posFaceSelect = System.Windows.Forms.Cursor.Position;
                            m_posFaceSelect = windowsFormsHost1.Child.PointToClient(m_posFaceSelect);

                            popw.setFaceVisibility(GetSelectedFaceInfo());
                            popw.setIntelliViewVisibility(true);
                            popw.setFaceFilterVisibility(GetSelectedFaceInfo());
                            popw.setKnowWhoFilterVisibility(IsFaceKnowWho ? GetSelectedFaceInfo() : false);
                        }
                        else
                        {
                            popw.setFaceVisibility(false);
                            popw.setIntelliViewVisibility(false);
                            popw.setFaceFilterVisibility(false);
                            popw.setKnowWhoFilterVisibility(false);
                        }
                        // The fisheye and visibility enhancement entries appear only in monitor
                        // window 1, and then only when their flag or license is set.
                        if (_isFisheye && monitorWindowNumber == 1)
                        {
                            popw.setFisheyeVisibility(true);
                        }
                        else
                        {
                            popw.setFisheyeVisibility(false);
                        }
                        if (_isVisibilityEnhancementLicense && monitorWindowNumber == 1)
                        {
                            popw.setVisibilityEnhancementVisibility(true);
                        }
                        else
                        {
                            popw.setVisibilityEnhancementVisibility(false);
                        }
                        // The popup is placed twice: first with its declared Width and Height,
                        // then, after Show has laid it out, again with ActualWidth and
                        // ActualHeight, so its rendered size is used for the edge clamping.
                        popw.Show();
                        popw.popupActionHandler += new EventHandler(popw_OnAction);
                        popw.popupCloseHandler += new EventHandler(popw_OnClose);

                        //右端判定
                        if (int.Parse(sPointX) + popw.ActualWidth >= ScreenBounds.Left + ScreenBounds.Width)
                        {
                            popw.Left = ScreenBounds.Left + ScreenBounds.Width - popw.ActualWidth;
                        }
                        else
                        {
                            popw.Left = int.Parse(sPointX);
                        }
                        //下判定
                        if (int.Parse(sPointY) + popw.ActualHeight >= ScreenBounds.Top + ScreenBounds.Height)
                        {
                            popw.Top = ScreenBounds.Top + ScreenBounds.Height - popw.ActualHeight;
                        }
                        else
                        {
                            popw.Top = int.Parse(sPointY);
                        }

                        // In any monitor window other than 1, the playback, audio and intelli
                        // items are disabled and their labels greyed. In window 1 they are
                        // explicitly re-enabled and shown white.
                        if (monitorWindowNumber != 1)
                        {
                            popw.playStop.IsEnabled = false;
                            popw.AudioRecOn.IsEnabled = false;
                            popw.AudioRecOff.IsEnabled = false;
                            popw.AudioSendOn.IsEnabled = false;
                            popw.AudioSendOff.IsEnabled = false;
                            popw.IntelliOn.IsEnabled = false;
                            popw.IntelliOff.IsEnabled = false;
                            popw.lblPlaybackController.Foreground = Brushes.Gray;
                            popw.lblAudioTrans.Foreground = Brushes.Gray;
                            popw.lblAudioRecep.Foreground = Brushes.Gray;
                            popw.lblIntelliView.Foreground = Brushes.Gray;
                        }
                        else
                        {
                            popw.playStop.IsEnabled = true;
                            popw.AudioRecOn.IsEnabled = true;
                            popw.AudioRecOff.IsEnabled = true;
                            popw.AudioSendOn.IsEnabled = true;
                            popw.AudioSendOff.IsEnabled = true;
                            popw.IntelliOn.IsEnabled = true;
                            popw.IntelliOff.IsEnabled = true;
                            popw.lblPlaybackController.Foreground = Brushes.White;
                            popw.lblAudioTrans.Foreground = Brushes.White;
                            popw.lblAudioRecep.Foreground = Brushes.White;
                            popw.lblIntelliView.Foreground = Brushes.White;
                        }
                    }
                    catch (Exception ex)
                    {
                        lOutLog.OutputLog("[ERROR]UserView_MouseDown[" + ex.Message + "] stackTrace[" + ex.StackTrace + "]", LogLevel.Err);
                    }

                    return;
                }

                this.lOutLog.OutputLog("[CALL][UserView]viewNum:" + this.viewNum.ToString(CultureInfo.InvariantCulture) +
                    " UserView_MouseDown Button[" + e.button.ToString(CultureInfo.InvariantCulture) +
                    "] Shift[" + e.shift.ToString(CultureInfo.InvariantCulture) +
                    "] x[" + e.x.ToString(CultureInfo.InvariantCulture) +
                    "] y[" + e.y.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.Err);

                // For any button other than 2, the press is stored for later handling. The
                // coordinates are cast to short, so values outside -32768 to 32767 wrap around.
                this.PushedMouseButton = e.button;
                this.MouseDownPoint.PosX = (short)e.x;
                this.MouseDownPoint.PosY = (short)e.y;

                this.blnMouseBottunDown = true;
            }
        }
        #endregion PS-API Event
        #endregion Event Handler
    }
}

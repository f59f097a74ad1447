/*
 * Handles the image tile's play-state display, audio channel checks, mask and drag-zoom box
 * clearing, and face detection and tracking on the bitmap of the hosted UserPsapi control. Methods
 * that touch title or window elements run directly on the UI thread, or go through a synchronous
 * Dispatcher.Invoke at Render priority. FaceDetectInitialize creates the collections, timer and
 * stopwatch the face methods use. FaceDetect draws boxes and fills _colDetectResult,
 * GetSelectedFaceInfo hit-tests the click point m_posFaceSelect against them, and GetFaceTrack
 * keeps the chosen face as _colTrackResult[0]. StartFaceTrack then arms tmrFaceTrack_Tick, which
 * keeps detecting until _faceTrackDuration ends, closes FaceDetectWindow and raises
 * FaceTrackingEndEvent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RemoteTransObject;
using Lib_FaceTracking;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// UserView.xaml の相互作用ロジック
    /// </summary>
    /// 
    public partial class UserView : UserControl
    {
        /// <summary>
        /// 再生時間画面タイマー設定
        /// </summary>
        /// <param name="Enabled">True：有効；false：無効</param>
        public void playTimerEnabled(bool Enabled)
        {
            // Both branches do the same work: run it directly on the UI thread, otherwise block
            // the caller until the dispatcher has run it. When enabling, setPlayTime runs before
            // the time label is shown and playtimer starts, so the first visible value is current
            // rather than stale.
            if (this.Dispatcher.CheckAccess())
            {
                if (Enabled)
                {
                    this.setPlayTime();
                    this.UsrViewTitle.strTimeDate_Visible = Visibility.Visible;
                    this.playtimer.Start();
                }
                else
                {
                    this.UsrViewTitle.strTimeDate_Visible = Visibility.Hidden;
                    this.playtimer.Stop();
                }
            }
            else
            {
                // Invoke is synchronous, so the caller returns only after the visibility and timer
                // state have changed.
                this.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
                {
                    if (Enabled)
                    {
                        this.setPlayTime();
                        this.UsrViewTitle.strTimeDate_Visible = Visibility.Visible;
                        this.playtimer.Start();
                    }
                    else
                    {
                        this.UsrViewTitle.strTimeDate_Visible = Visibility.Hidden;
                        this.playtimer.Stop();
                    }
                }));
            }
        }
        /// <summary>
        /// Applies a play state to the title bar, marshaled to the title's dispatcher when called
        /// from another thread. A repeated state is ignored unless it is 4 or 5. When the tile is
        /// paused in face mode, the state change also starts face detection.
        /// </summary>
        public void setPlayIconState(int state, int step = 0)
        {
            if (this.UsrViewTitle.Dispatcher.CheckAccess())
            {
                // States 4 and 5 are reapplied even when unchanged, so a new step still reaches
                // setPlayState. Example: PlayStatus 2 and state 2 returns at once, while state 4
                // sent twice is applied both times.
                if ((state != 4) && (state != 5) && 
                        (state == this.UsrViewTitle.PlayStatus))
                {
                    return;
                }

                this.UsrViewTitle.setPlayState(state, step);
                // Paused in face mode, the face tile (tile 1) looks for faces in its picture.
                if (state == 3 && this._isFace && this.viewNum == 0) this.FaceDetect();
            }
            else
            {
                this.UsrViewTitle.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
                {
                    if ((state != 4) && (state != 5) &&
                            (state == this.UsrViewTitle.PlayStatus))
                    {
                        return;
                    }
                    this.UsrViewTitle.setPlayState(state, step);
                    if (state == 3 && this._isFace && this.viewNum == 0) this.FaceDetect();
                }));
            }
        }
        /// <summary>
        /// 速度による判断用
        /// </summary>
        public void setPlayConfirmStart()
        {
            // Arms playConfirmTimer. Its tick reports the play status once, after the timer's
            // interval has passed.
            this.playConfirmTimer.Start();
        }
        private void playConfirmTimer_Tick(object sender, EventArgs e)
        {
            // Only a DispatcherTimer sender is handled. The timer stops itself first, so each
            // setPlayConfirmStart leads to a single MyPlayStatusConfirm call carrying the value of
            // GetPlayStatus at that moment.
            var timer = sender as System.Windows.Threading.DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
                int iSpeed = GetPlayStatus;
                if (this.MyPlayStatusConfirm != null)
                {
                    this.MyPlayStatusConfirm(this, iSpeed);
                }
            }
        }
        /// <summary>
        /// MultiView同期表示:同期マーク可視判定
        /// </summary>
        public Visibility getSyncMarkVisible
        {
            get
            {
                // Reads the title's sync mark visibility directly, without any dispatcher
                // marshaling.
                return this.UsrViewTitle.Sync_Mark_Visible;
            }
        }

        /// <summary>
        /// MultiView同期表示:同期マーク表示設定
        /// </summary>
        /// <param name="Visible">Visibility.Hidden,Visibility.Visible</param>
        public void setSyncMarkVisible(Visibility Visible)
        {
            // The call is logged on the calling thread before any marshaling, so the log records
            // every request, including repeats.
            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " setSyncMarkVisible Visible[" + Visible + "]", Lib.WriteLog.LogLevel.INFO);
            if (this.UsrViewTitle.Dispatcher.CheckAccess())
            {
                this.UsrViewTitle.Sync_Mark_Visible = Visible;
            }
            else
            {            
                this.UsrViewTitle.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
                {
                    this.UsrViewTitle.Sync_Mark_Visible = Visible;
                }));
            }
        }
        /// <summary>
        /// 音声受信中判定
        /// </summary>
        public bool checkAudioRecep()
        {
            // Looks for the first AudioRecep key that contains Model; its value holds one
            // character per channel, indexed by DispCH - 1. Example: value "1011" with DispCH 2
            // reads index 1, which is '0', so the result is true. An empty Model, or DispCH 0,
            // returns false.
            bool RetVal = false;
            if (string.IsNullOrEmpty(Model) == false)
            {
                foreach (string key in AudioRecep.Keys)
                {
                    if (string.IsNullOrEmpty(key) == false && key.Contains(Model) == true)
                    {
                        char[] ary = AudioRecep[key].ToCharArray();
                        // The loop breaks only when the channel index is in range, so a matching
                        // key whose string is too short is passed over and the next matching key
                        // is tried.
                        if (((DispCH - 1) > -1) && ((DispCH - 1) < ary.Length))
                        {
                            if (ary[DispCH - 1].Equals('0'))
                            {
                                RetVal = true;
                            }
                            break;
                        }
                    }
                }
            }
            return RetVal;
        }

        /// <summary>
        /// 音声送信中判定
        /// </summary>
        public bool checkAudioTrans()
        {
            bool RetVal = false;
            if (string.IsNullOrEmpty(Model) == false)
            {
                // Only device types 2 and 3 are checked against AudioTrans; every other type
                // returns false. The per-channel lookup works the same way as in checkAudioRecep.
                switch (DeviceType)
                {
                    case 2:
                    case 3:
                        //音声送信可否確認
                        foreach (string key in AudioTrans.Keys)
                        {
                            if ((string.IsNullOrEmpty(key) == false) && (key.Contains(Model) == true))
                            {
                                char[] ary = AudioTrans[key].ToCharArray();
                                if (((DispCH - 1) > -1) && ((DispCH - 1) < ary.Length))
                                {
                                    if (ary[DispCH - 1].Equals('0'))
                                    {
                                        RetVal = true;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return RetVal;
        }

        //マスキングをクリアする
        public void OpeClearPrivacyMask()
        {
            // The parameterless form also clears the image when MaskShow is set.
            OpeClearPrivacyMask(true);
        }
        public void OpeClearPrivacyMask(bool blnClearImage)
        {
            int sRet = -1;

            // The image is cleared only when asked and a mask is shown; the mask boxes below are
            // handled either way.
            if (blnClearImage && MaskShow)
                ClearImage();

            // Keys are read by index with ElementAt rather than with foreach, so no enumerator is
            // held across the write to MaskVisible[i].
            for (int iCnt = 0; iCnt < MaskVisible.Keys.Count; iCnt++)
            {
                int i = MaskVisible.Keys.ElementAt<int>(iCnt);
                if (MaskVisible[i])
                {
                    // A second argument of 0 with zero coordinates is the same removal call used
                    // elsewhere in this class. Only a return value of 0 marks the mask hidden, so
                    // a mask whose removal failed keeps its visible flag.
                    sRet = BoxOperation(i, 0, 0, 0, 0, 0, 0, 0);
                    if (sRet == 0)
                    {
                        MaskVisible[i] = false;
                    }
                    else
                    {
                        // Folds the return value into a short code from its top part and its last
                        // three digits. Example: -10000003 gives -1 * 1000 + (-3) = -1003. On that
                        // code the method arms MaskHiddenTimer with a retry count of 1 and
                        // returns, leaving any remaining masks untouched for now.
                        int nErrer = sRet / 10000000 * 1000 + sRet % 1000;
                        if (-1003 == nErrer)
                        {
                            nMaskHiddenRetryCount = 1;
                            MaskHiddenTimer.Start();
                            return;
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// ドラッグズーム表示解除
        /// </summary>
        public void opeClearDragzoom()
        {
            // Box 1 is the drag-zoom frame. Its flags are reset only when removal returns 0, so
            // after a failed removal the frame still counts as visible.
            if (this.Box1IsVisible)
            {
                // 枠削除後ドラッグ選択開始不可
                int sRet = BoxOperation(1, 0, 0, 0, 0, 0, 0, 0);
                if (sRet == 0)
                {
                    this.Box1IsVisible = false;
                    this.blnMouseBottunDown = false;
                }
            }
        }

        /// <summary>
        /// 顔探索モードに必要なinit処理
        /// </summary>
        /// <param name="isFaceReg">顔探索モードの場合はtrue</param>
        public void FaceDetectInitialize(bool isFaceReg)
        {
            // Each parameter is given its default and then checked against its range, with the
            // default put back on failure. The ranges are: frame count 1 to
            // MAX_SELECT_FRAME_NUMBER, interval 200 to 1000 ms, duration at least 1000 ms,
            // threshold at least 0.
            this._faceSelectFrameNumber = 8;
            if (this._faceSelectFrameNumber < 1 || this._faceSelectFrameNumber > MAX_SELECT_FRAME_NUMBER)
                this._faceSelectFrameNumber = 8;

            this._faceTrackInterval = 200;
            if (this._faceTrackInterval < 200 || this._faceTrackInterval > 1000)
                this._faceTrackInterval = 200;

            this._faceTrackDuration = 5000;
            if (this._faceTrackDuration < 1000)
                this._faceTrackDuration = 5000;

            this._faceImageThreshold = 0;
            if (this._faceImageThreshold < 0)
                this._faceImageThreshold = 0;

            // Each call replaces the collections, dropping references to any results they held
            // without disposing them.
            this._colDetectResult = new System.Collections.ObjectModel.Collection<DetectResultAsm>();
            this._colShapeNumber = new System.Collections.ObjectModel.Collection<int>();
            this._colTrackResult = new System.Collections.ObjectModel.Collection<DetectResultAsm>();
            // This is a Windows Forms timer, so its Tick runs through the message loop of the
            // thread that owns it, not on a pool thread. It is left stopped until StartFaceTrack
            // sets its interval.
            this._timerFaceTrack = new System.Windows.Forms.Timer();
            this._timerFaceTrack.Tick += new EventHandler(this.tmrFaceTrack_Tick);
            this._timerFaceTrack.Stop();
            this._stopWatch = new System.Diagnostics.Stopwatch();
            this._stopWatch.Reset();

            // _isFace is what lets setPlayIconState start FaceDetect when the tile is paused.
            this._isFace = true;
            this._isFaceReg = isFaceReg;
        }

        /// <summary>
        /// 魚眼目補正に必要なinit処理
        /// </summary>
        /// <param name="isFisheye">魚眼目補正の場合はtrue</param>
        public void FisheyeInitialize(bool isFisheye)
        {
            this._isFisheye = isFisheye;
        }

        /// <summary>
        /// 暗所補正に必要なinit処理
        /// </summary>
        /// <param name="isVELicense">暗所補正ライセンスがある場合はtrue</param>
        /// <param name="isVEAutority">暗所補正権限がある場合はtrue</param>
        public void VisibilityEnhancementInitialize(bool isVELicense, bool isVEAutority) {
            this._isVisibilityEnhancementLicense = isVELicense;
            this._isVisibilityEnhancementAuthority = isVEAutority;
        }
        /// <summary>
        /// Runs one tracking step. The timer is stopped at entry and re-armed only at the end, so
        /// steps never overlap. elapsedMilliseconds comes from _stopWatch, which StartFaceTrack
        /// starts. Once it reaches _faceTrackDuration, for example 5000 ms, detection is skipped
        /// and the end block below runs instead.
        /// </summary>
        private void tmrFaceTrack_Tick(object sender, System.EventArgs e)
        {
            this._timerFaceTrack.Stop();
            var elapsedMilliseconds = this._stopWatch.ElapsedMilliseconds;
            var errorDetect = false;

            // This local stopwatch times only this tick's detection work, so that time can be
            // taken out of the next interval.
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();

            if (elapsedMilliseconds < this._faceTrackDuration)
            {
                var detectResultAsm = new DetectResultAsm[MCT_MAX_DETECT_NUM];
                for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                    detectResultAsm[i] = new DetectResultAsm();
                
                var containerAsm = new CMCTImageContainerAsm();

                int trackingCount = 0;
                // Detection runs on the bitmap the hosted control is currently showing, so each
                // tick samples the latest frame.
                var exec = this._multiCameraTracking.ExecDetectWrap(((UserPsapi)windowsFormsHost1.Child).getBitmapImage(), 1, ref containerAsm, ref detectResultAsm, ref trackingCount);
                if (!exec)
                {
                    lOutLog.OutputLog(string.Format("[CALL][tmrFaceTrack_Tick]viewNum:{0} ExecDetectWrap ERROR"
                        , viewNum.ToString()), Lib.WriteLog.LogLevel.INFO);
                    errorDetect = true;
                }

                int trackingPosition = -1;
                // _colTrackResult[0] is the face chosen in GetFaceTrack and must exist before
                // tracking starts. Every result sharing its trackingID is appended;
                // trackingPosition ends up holding the index of the last match.
                for (int i = 0; i < trackingCount; i++)
                {
                    if (this._colTrackResult[0].trackingID == detectResultAsm[i].trackingID)
                    {
                        trackingPosition = i;
                        this._colTrackResult.Add(detectResultAsm[i]);
                    }
                    else
                    {
                        lOutLog.OutputLog(string.Format("[CALL][tmrFaceTrack_Tick]viewNum:{0} Not Same TracK ID OrgTrackingID=[{1}] trackingID=[{2}]"
                            , viewNum.ToString()
                            , this._colTrackResult[0].trackingID.ToString()
                            , detectResultAsm[i].trackingID.ToString())
                            , Lib.WriteLog.LogLevel.INFO);
                    }
                }

                // _stopWatch stops running when ClearFaceFrame resets it, for example on cancel
                // from the window, and that stops re-arming. The next interval is
                // _faceTrackInterval minus this tick's work time, but never less than
                // MIN_TIMER_INTERVAL. Example: with an interval of 200 and 50 ms of work, where 50
                // is within 200 - MIN_TIMER_INTERVAL, the next tick comes 150 ms later.
                if (this._stopWatch.IsRunning && !errorDetect)
                {
                    if (stopwatch.ElapsedMilliseconds <= this._faceTrackInterval - MIN_TIMER_INTERVAL) {
                        this._timerFaceTrack.Interval = (int)(this._faceTrackInterval - stopwatch.ElapsedMilliseconds);
                    } else {
                        this._timerFaceTrack.Interval = MIN_TIMER_INTERVAL;
                    }
                    this._timerFaceTrack.Start();
                }

                // Every detection slot except the one at trackingPosition is disposed, along with
                // the image container.
                for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                {
                    if (trackingPosition != i)
                        detectResultAsm[i].Dispose();
                }

                containerAsm.Dispose();
            }

            // Tracking ends when the duration has passed or detection failed. The Closed handler
            // is detached before the window closes, so _faceDetectWindow_Closed does not run and
            // _colTrackResult stays intact for FaceThumbnailListShow. The end event is raised with
            // null sender and arguments.
            if (elapsedMilliseconds >= this._faceTrackDuration || errorDetect) {
                this._stopWatch.Reset();
                if (this._faceDetectWindow != null) {
                    if (this._faceDetectWindow.Dispatcher.CheckAccess()) {
                        this._faceDetectWindow.Closed -= _faceDetectWindow_Closed;
                        this._faceDetectWindow.Close();
                        this._faceDetectWindow = null;
                    } else {
                        this._faceDetectWindow.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
                        {
                            this._faceDetectWindow.Closed -= _faceDetectWindow_Closed;
                            this._faceDetectWindow.Close();
                            this._faceDetectWindow = null;
                        }));
                    }
                }

                this.FaceThumbnailListShow();

                if (FaceTrackingEndEvent != null) {
                    FaceTrackingEndEvent(null, null);
                }
            }

            stopwatch.Stop();
        }

        /// <summary>
        /// 顔検出処理
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool FaceDetect()
        {
            // Detection runs only when DigitalZoom equals MIN_TIMER_INTERVAL, no error mark is
            // visible and the icon state is 3. Otherwise nothing is done and true is still
            // returned. A false result comes only from a failed Init or a failed detection.
            if (this.DigitalZoom == MIN_TIMER_INTERVAL && this.ErrorMarkVisible != System.Windows.Visibility.Visible && this.getPlayIconState == 3)
            {
                if (this._multiCameraTracking != null)
                {
                    // Any earlier tracker is disposed, with a forced collection, before a fresh
                    // one is created and initialized for this frame. GetFaceTrack and
                    // tmrFaceTrack_Tick later reuse the tracker kept here.
                    this._multiCameraTracking.Dispose();
                    GC.Collect();
                }

                this._multiCameraTracking = new CMultiCameraTrackingAsm();

                var bResult = this._multiCameraTracking.Init();
                if (!bResult)
                {
                    return false;
                }

                var detectResultAsm = new DetectResultAsm[MCT_MAX_DETECT_NUM];
                for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                    detectResultAsm[i] = new DetectResultAsm();
                var containerAsm = new CMCTImageContainerAsm();
                var trackingCount = 0;
                var exec = this._multiCameraTracking.ExecDetectWrap(((UserPsapi)windowsFormsHost1.Child).getBitmapImage(), 1, ref containerAsm, ref detectResultAsm, ref trackingCount);
                if (!exec)
                {
                    for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                    {
                        detectResultAsm[i].Dispose();
                    }
                    containerAsm.Dispose();
                    return false;
                }
                // At most _faceSelectFrameNumber faces get a box. dispRect holds x, y, width and
                // height, which are turned into corners before mapping to the control. Example:
                // {100,50,40,60} becomes (100,50)-(140,110). Face i is drawn as box i + 1, and i +
                // 2 is recorded in _colShapeNumber.
                for (int i = 0; i < trackingCount && i < this._faceSelectFrameNumber; i++)
                {
                    int imageWidth = containerAsm.GetWidth();
                    int imageHeight = containerAsm.GetHeight();

                    lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} FaceDetect rect1[{1}] rect2[{2}] rect3[{3}] rect4[{4}]", viewNum.ToString(), detectResultAsm[i].dispRect[0].ToString(), detectResultAsm[i].dispRect[1].ToString(), detectResultAsm[i].dispRect[2].ToString(), detectResultAsm[i].dispRect[3].ToString()), Lib.WriteLog.LogLevel.INFO);
                    int[] boxAdjust = this.RectCompensation(detectResultAsm[i].dispRect[0], detectResultAsm[i].dispRect[1], detectResultAsm[i].dispRect[0] + detectResultAsm[i].dispRect[2], detectResultAsm[i].dispRect[1] + detectResultAsm[i].dispRect[3], imageWidth, imageHeight);
                    BoxOperation(i + 1, 1, FACE_DETECT_BORDER, 3, boxAdjust[0], boxAdjust[1], boxAdjust[2], boxAdjust[3]);

                    this._colShapeNumber.Add(i + 2);
                    this._colDetectResult.Add(detectResultAsm[i]);
                }

                // Slots from trackingCount upward held no detection and are disposed here. The
                // kept results stay alive in _colDetectResult.
                for (int i = trackingCount; i < MCT_MAX_DETECT_NUM; i++)
                {
                    detectResultAsm[i].Dispose();
                }

                containerAsm.Dispose();
            }
            return true;
        }
        /// <summary>
        /// マスキング再描画
        /// </summary>
        public void FaceDetect_ReWrite()
        {
            // Redraws every stored face box at freshly mapped coordinates, for example after the
            // control's size changes. Each box is removed and then drawn again with the same
            // numbering as FaceDetect (1, 2, ...). The mapping uses the hosted control's
            // ImageResolutionWidth and Height.
            int flg = 0;
            lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} FaceDetect_ReWrite Count[{1}]", viewNum.ToString(), this._colDetectResult.Count), Lib.WriteLog.LogLevel.INFO);
            foreach (var cd in this._colDetectResult)
            {
                int imageWidth = ((UserPsapi)windowsFormsHost1.Child).ImageResolutionWidth;
                int imageHeight = ((UserPsapi)windowsFormsHost1.Child).ImageResolutionHeight;
                lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} FaceDetect_ReWrite rect1[{1}] rect2[{2}] rect3[{3}] rect4[{4}]", viewNum.ToString(), cd.dispRect[0].ToString(), cd.dispRect[1].ToString(), cd.dispRect[2].ToString(), cd.dispRect[3].ToString()), Lib.WriteLog.LogLevel.INFO);
                int[] boxAdjust = this.RectCompensation(cd.dispRect[0], cd.dispRect[1], cd.dispRect[0] + cd.dispRect[2], cd.dispRect[1] + cd.dispRect[3], imageWidth, imageHeight);
                BoxOperation(flg + 1, 0, 0, 0, 0, 0, 0, 0);
                BoxOperation(flg + 1, 1, FACE_DETECT_BORDER, 3, boxAdjust[0], boxAdjust[1], boxAdjust[2], boxAdjust[3]);
                flg++;
            }

        }

        /// <summary>
        /// Maps an image-pixel rectangle (x1,y1)-(x2,y2) to windowsFormsHost1 coordinates, after
        /// clamping negative inputs to 0. The result is ordered x1, y1, x2, y2. If an exception
        /// occurs it is logged, and the array is returned with whatever entries were already set,
        /// the rest left at 0.
        /// </summary>
        private int[] RectCompensation(int x1, int y1, int x2, int y2, int imgW, int imgH)
        {
            if (x1 < 0)
            {
                x1 = 0;
            }
            if (x2 < 0)
            {
                x2 = 0;
            }
            if (y1 < 0)
            {
                y1 = 0;
            }
            if (y2 < 0)
            {
                y2 = 0;
            }
            int[] rectSts = new int[4];

            var ucW = this.windowsFormsHost1.ActualWidth;
            var ucH = this.windowsFormsHost1.ActualHeight;

            this.lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} RectCompensation ucW[{1}] ucH[{2}] imgW[{3}] imgH[{4}]"
                                          , this.viewNum.ToString()
                                          , ucW.ToString()
                                          , ucH.ToString()
                                          , imgW.ToString()
                                          , imgH.ToString())
                                   , Lib.WriteLog.LogLevel.INFO);

            try
            {

                Position displaySize = new Position();
                // In fit mode 0 the image keeps its aspect ratio. magH is the image height when
                // scaled to the full control width, and it decides whether the image fills the
                // control, has bars above and below, or has bars left and right.
                if (((UserPsapi)windowsFormsHost1.Child).PictureFitMode == 0)
                {
                    displaySize = new Position();

                    var sp = 0;

                    var magRatio = ucW;

                    var magH = (double)(imgH * magRatio / imgW);

                    if (magH == this.windowsFormsHost1.ActualHeight)
                    {
                        displaySize.PosX = (Int32)ucW;
                        displaySize.PosY = (Int32)ucH;

                        rectSts[0] = this.getMaskPosition(x1, imgW, displaySize.PosX);
                        rectSts[1] = this.getMaskPosition(y1, imgH, displaySize.PosY);

                        rectSts[2] = this.getMaskPosition(x2, imgW, displaySize.PosX);
                        rectSts[3] = this.getMaskPosition(y2, imgH, displaySize.PosY);
                    }
                    else if (magH < this.windowsFormsHost1.ActualHeight)
                    {
                        displaySize.PosX = (Int32)ucW;
                        displaySize.PosY = (Int32)magH;

                        sp = ((Int32)ucH - displaySize.PosY) / 2;

                        rectSts[0] = this.getMaskPosition(x1, imgW, displaySize.PosX);
                        rectSts[1] = this.getMaskPosition(y1, imgH, displaySize.PosY) + sp;
                        if (rectSts[1] < 0)
                        {
                            rectSts[1] = 0;
                        }

                        rectSts[2] = this.getMaskPosition(x2, imgW, displaySize.PosX);

                        rectSts[3] = this.getMaskPosition(y2, imgH, displaySize.PosY) + sp;
                        if (rectSts[3] < 0)
                        {
                            rectSts[3] = 0;
                        }
                    }
                    else
                    {
                        // Bars left and right: the image fills the height, its displayed width is
                        // imgW * ucH / imgH, and half the leftover width is added to each x.
                        displaySize.PosY = (Int32)ucH;

                        displaySize.PosX = (Int32)(imgW * (ucH / imgH));

                        sp = ((Int32)ucW - displaySize.PosX) / 2;

                        rectSts[0] = this.getMaskPosition(x1, imgW, displaySize.PosX) + sp;
                        if (rectSts[0] < 0)
                        {
                            rectSts[0] = 0;
                        }

                        rectSts[1] = this.getMaskPosition(y1, imgH, displaySize.PosY);

                        rectSts[2] = this.getMaskPosition(x2, imgW, displaySize.PosX) + sp;
                        if (rectSts[2] < 0)
                        {
                            rectSts[2] = 0;
                        }
                        rectSts[3] = this.getMaskPosition(y2, imgH, displaySize.PosY);
                    }
                }
                else
                {
                    // Other fit modes stretch the image, so x and y are scaled separately by
                    // control size over image size, with no offset.
                    rectSts[0] = (Int32)(x1 * (ucW / imgW));
                    rectSts[1] = (Int32)(y1 * (ucH / imgH));

                    rectSts[2] = (Int32)(x2 * (ucW / imgW));
                    rectSts[3] = (Int32)(y2 * (ucH / imgH));
                }
            }
            catch (Exception ex)
            {
                this.lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} Error={1}"
                                                      , this.viewNum.ToString()
                                                      , ex.ToString())
                                                    , Lib.WriteLog.LogLevel.INFO);
            }

            this.lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} RectCompensation x1[{1}] y1[{2}] x2[{3}] y2[{4}]"
                                          , this.viewNum.ToString()
                                          , rectSts[0].ToString()
                                          , rectSts[1].ToString()
                                          , rectSts[2].ToString()
                                          , rectSts[3].ToString())
                                   , Lib.WriteLog.LogLevel.INFO);

            return rectSts;

        }

        /// <summary>
        /// 顔検出情報取得、存在しない場合はfalse
        /// </summary>
        /// <returns></returns>
        public bool GetSelectedFaceInfo()
        {
            // Checks only whether the click point lies on a detected face; the found result is not
            // used.
            var detectResult = new DetectResultAsm();
            return GetSelectedFaceInfo(ref detectResult);
        }

        /// <summary>
        /// 顔検出情報取得、存在しない場合はfalse
        /// </summary>
        /// <param name="detectResult">取得した顔検出情報を格納</param>
        /// <returns></returns>
        public bool GetSelectedFaceInfo(ref DetectResultAsm detectResult)
        {
            var result = false;
            // Only a GetImageResolution of 0 allows the check; any other value returns false. The
            // click point m_posFaceSelect is compared, edges included, against each box mapped
            // with RectCompensation. The first box in detection order that contains it is the
            // result.
            if (((UserPsapi)windowsFormsHost1.Child).GetImageResolution == 0)
            {
                int imageWidth = ((UserPsapi)windowsFormsHost1.Child).ImageResolutionWidth;
                int imageHeight = ((UserPsapi)windowsFormsHost1.Child).ImageResolutionHeight;

                int posX = this.m_posFaceSelect.X;
                int posY = this.m_posFaceSelect.Y;
                for (int i = 0; i < this._colDetectResult.Count; i++)
                {
                    lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} GetSelectedFaceInfo rect1[{1}] rect2[{2}] rect3[{3}] rect4[{4}]", viewNum.ToString(), _colDetectResult[i].dispRect[0].ToString(), _colDetectResult[i].dispRect[1].ToString(), _colDetectResult[i].dispRect[2].ToString(), _colDetectResult[i].dispRect[3].ToString()), Lib.WriteLog.LogLevel.INFO);
                    int[] boxAdjust = this.RectCompensation(_colDetectResult[i].dispRect[0], _colDetectResult[i].dispRect[1], _colDetectResult[i].dispRect[0] + _colDetectResult[i].dispRect[2], _colDetectResult[i].dispRect[1] + _colDetectResult[i].dispRect[3], imageWidth, imageHeight);
                    lOutLog.OutputLog(string.Format("[CALL][usrViewWpf]viewNum:{0} RectCompensation click_x[{1}] click_y[{2}]", viewNum.ToString(), posX.ToString(), posY.ToString()), Lib.WriteLog.LogLevel.INFO);
                    if (boxAdjust[0] <= posX && boxAdjust[2] >= posX
                    && boxAdjust[1] <= posY && boxAdjust[3] >= posY)
                    {
                        detectResult = _colDetectResult[i];
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 検出したDetectResultとシェイプを破棄する
        /// </summary>
        private void ClearFaceFrame()
        {
            // Stopping the timer and resetting _stopWatch together keep a pending tick from
            // re-arming. This method also serves as the window's FaceTrackCancel delegate.
            if (this._timerFaceTrack.Enabled)
            {
                this._timerFaceTrack.Stop();
            }
            this._stopWatch.Reset();

            for (int i = 0; i < this._colDetectResult.Count; i++)
            {
                // A failed box removal is ignored, so every result is still disposed and both
                // collections end up empty.
                try
                {
                    BoxOperation(i + 1, 0, 0, 0, 0, 0, 0, 0);
                }
                catch { }
                this._colDetectResult[i].Dispose();
            }
            this._colShapeNumber.Clear();
            this._colDetectResult.Clear();
        }

		/// <summary>
		/// 検出したすべてのDetectResultとシェイプを破棄する
		/// </summary>
		/// <remarks>電源OFF/ライブモード時"全てのフレームを消す"為の処理を行う</remarks>
		public void ClearAllFaceFrame()
		{
			// The ASR500 and VISVR device types are left untouched.
			if (this.DeviceType == DeviceType_ASR500) { return; }
            if (this.DeviceType == DeviceType_VISVR) { return; }

			// StartFaceTrack sets m_blnStartFace, so the first call after tracking starts only
			// clears the flag and keeps frames and window; a later call does the clearing. Here
			// the Closed handler stays attached, so closing the window also runs
			// _faceDetectWindow_Closed, which disposes the tracking results.
			if( ! m_blnStartFace)
			{
				if (this._timerFaceTrack.Enabled)
				    this._timerFaceTrack.Stop();

				this._stopWatch.Reset();

				if (this._faceDetectWindow != null) {
					if (this._faceDetectWindow.Dispatcher.CheckAccess()) {
						this._faceDetectWindow.Close();
						this._faceDetectWindow = null;
					} else {
						this._faceDetectWindow.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
						{
							this._faceDetectWindow.Close();
							this._faceDetectWindow = null;
						}));
					}
				}

				// FaceFrame削除処理
				for (int i = 0; i < this._colDetectResult.Count; i++)
				{
					BoxOperation(i + 1, 0, 0, 0, 0, 0, 0, 0);
					this._colDetectResult[i].Dispose();
				}
				this._colShapeNumber.Clear();
				this._colDetectResult.Clear();
			}
			else
			{
				m_blnStartFace = false;
			}
		}

        /// <summary>
        /// 顔トラッキング情報取得
        /// </summary>
        /// <returns>取得失敗の場合はfalse</returns>
        public bool GetFaceTrack()
        {
            // Re-detects on the current frame with the tracker from FaceDetect and selects the
            // face under the click point. When the click hits a face, that face becomes the only
            // entry of _colTrackResult and all other results are disposed. When it misses, false
            // is returned and the new detections stay in _colDetectResult.
            try
            {
                this.ClearFaceFrame();
            }
            catch { }

            var detectResultAsm = new DetectResultAsm[MCT_MAX_DETECT_NUM];
            for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                detectResultAsm[i] = new DetectResultAsm();
            var containerAsm = new CMCTImageContainerAsm();
            var trackingCount = 0;
            var exec = this._multiCameraTracking.ExecDetectWrap(((UserPsapi)windowsFormsHost1.Child).getBitmapImage(), 1, ref containerAsm, ref detectResultAsm, ref trackingCount);
            if (!exec)
            {
                for (int i = 0; i < MCT_MAX_DETECT_NUM; i++)
                {
                    detectResultAsm[i].Dispose();
                }
                containerAsm.Dispose();
                return false;
            }

            // The detections are stored first so that GetSelectedFaceInfo can hit-test them
            // against the click point.
            for (int i = 0; i < trackingCount && i < this._faceSelectFrameNumber; i++)
                this._colDetectResult.Add(detectResultAsm[i]);

            var result = new DetectResultAsm();
            if (this.GetSelectedFaceInfo(ref result))
            {
                for (int i = trackingCount; i < MCT_MAX_DETECT_NUM; i++)
                {
                    detectResultAsm[i].Dispose();
                }
                foreach (var cd in this._colDetectResult)
                {
                    // Comparing references keeps the chosen result alive while the others are
                    // disposed; it then moves from _colDetectResult to _colTrackResult.
                    if (result != cd)
                        cd.Dispose();
                }
                this._colDetectResult.Clear();

                containerAsm.Dispose();

                this._colTrackResult.Clear();
                this._colTrackResult.Add(result);
            }
            else
            {
                for (int i = trackingCount; i < MCT_MAX_DETECT_NUM; i++)
                {
                    detectResultAsm[i].Dispose();
                }
                containerAsm.Dispose();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 顔トラッキング情報取得
        /// </summary>
        /// <param name="image">顔画像</param>
        /// <param name="x">追跡退避位置X</param>
        /// <param name="y">追跡退避位置Y</param>
        /// <param name="w">追跡退避サイズW</param>
        /// <param name="h">追跡退避サイズH</param>
        /// <returns></returns>
        public bool GetFaceTrack(ref byte[] image, ref int x, ref int y, ref int w, ref int h)
        {
            // On success this returns the tracked face's thumbnail, converted to bytes with
            // ImageConverter, and its position and size. On failure the ref arguments are left
            // unchanged.
            var result = false;
            if (this.GetFaceTrack())
            {
                System.Drawing.ImageConverter cv = new System.Drawing.ImageConverter();

                result = true;
                image = (byte[])cv.ConvertTo(this._colTrackResult[0].dispThumb.GetData(), typeof(byte[]));
                x = this._colTrackResult[0].GetFacePosX();
                y = this._colTrackResult[0].GetFacePosY();
                w = this._colTrackResult[0].GetFacePosW();
                h = this._colTrackResult[0].GetFacePosH();

            }
            return result;
        }

        /// <summary>
        /// 顔トラッキング開始
        /// </summary>
        /// <returns>失敗の場合はfalse</returns>
        public bool StartFaceTrack(int mode)
        {
            // A face is selected only when none is held yet, so a face chosen earlier is reused.
            // The timer's first tick comes after one _faceTrackInterval, and the restarted
            // stopwatch measures _faceTrackDuration from now.
            if (this.m_frmTlw != null) {
                this.m_frmTlw.Close();
                this.m_frmTlw = null;
            }

            if (this._colTrackResult.Count <= 0)
            {
                if (!this.GetFaceTrack())
                {
                    return false;
                }
            }

            this._faceSearchMode = mode;

            this._timerFaceTrack.Interval = this._faceTrackInterval;
            this._timerFaceTrack.Start();
            this._stopWatch.Reset();
            this._stopWatch.Start();

            // Any open window is closed with its Closed handler detached first, so the selected
            // track result survives being replaced.
            if (this._faceDetectWindow != null)
            {
                if (this._faceDetectWindow.Dispatcher.CheckAccess())
                {
                    this._faceDetectWindow.Closed -= _faceDetectWindow_Closed;
                    this._faceDetectWindow.Close();
                    this._faceDetectWindow = null;
                }
                else
                {
                    this._faceDetectWindow.Dispatcher.Invoke(DispatcherPriority.Render, (System.Action)(() =>
                    {
                        this._faceDetectWindow.Closed -= _faceDetectWindow_Closed;
                        this._faceDetectWindow.Close();
                        this._faceDetectWindow = null;
                    }));
                }
                this._faceDetectWindow = null;
            }
            // The new window's cancel calls ClearFaceFrame, which stops tracking, and closing it
            // through its Closed handler disposes the track results.
            this._faceDetectWindow = new FaceDetectWindow();
            this._faceDetectWindow.FaceTrackCancel = new FaceTrackCancelDelegate(this.ClearFaceFrame);
            this._faceDetectWindow.Closed += _faceDetectWindow_Closed;
            this._faceDetectWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this._faceDetectWindow.Owner = System.Windows.Window.GetWindow(this);
            this._faceDetectWindow.Show();
            // Setting Topmost to true and then back to false raises the window to the front once,
            // without keeping it above other windows.
            this._faceDetectWindow.Topmost = true;
            this._faceDetectWindow.Topmost = false;
            // Makes the next ClearAllFaceFrame call skip clearing, as described there.
            m_blnStartFace = true;
            return true;
        }

        /// <summary>
        /// 顔トラッキング中止
        /// </summary>
        private void _faceDetectWindow_Closed(object sender, System.EventArgs e)
        {
            // Disposes and empties the track results when the window closes through a path that
            // still has this handler attached, so the next StartFaceTrack must select a face
            // again.
            this._faceDetectWindow = null;
            foreach (var trackResult in this._colTrackResult)
            {
                trackResult.Dispose();
            }
            this._colTrackResult.Clear();
        }
    }
}

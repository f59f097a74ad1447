/*
 * Hosts three video controls in one WPF view: a PSAPI control in windowsFormsHost1, a UserEvAPI
 * control in windowsFormsHost2 and a UserVIAPI control in windowsFormsHost3. The constructor
 * builds the timers and the background worker. setPSAPIInstance must run before Open: it creates
 * the three controls and hooks their events, and if it throws, a 500 ms retry timer reruns it.
 * Open picks one control by DeviceType, shows it, resolves the host name, checks HlsState and
 * opens that control. A 100 ms timer separates single clicks from double clicks. Dispose(true)
 * stops the timers, unhooks the handlers and disposes the hosted controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Threading;
using CALRIVEX.monitor.WriteLog;
using System.Windows.Threading;
using System.Collections.Generic;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.InformationBar;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.VIApi;
using System.Data;
using CALRIVEX.Lib.RegistryAccess;
using System.ComponentModel;
using CALRIVEX.Lib.WriteLog;
using System.Runtime.CompilerServices;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Interaction logic for UserView.xaml
    /// </summary>
    public partial class UserView : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Monitor info for the UserEvAPI control in windowsFormsHost2. It is created with the
        /// view, so it is not null before a control exists. The matching play status starts at -1.
        /// </summary>
        public CALRIVEX.Lib.EvApi.UserEvAPI.MonitorInfo ASR500MonitorInfo = new CALRIVEX.Lib.EvApi.UserEvAPI.MonitorInfo();
        public int ASR500PlayStatus = -1;

        /// <summary>
        /// Monitor info for the UserVIAPI control in windowsFormsHost3, set up the same way as the
        /// ASR500 pair above. Its play status also starts at -1.
        /// </summary>
        public CALRIVEX.Lib.VIApi.UserVIAPI.MonitorInfo VISVRMonitorInfo = new CALRIVEX.Lib.VIApi.UserVIAPI.MonitorInfo();
        public int VISVRPlayStatus = -1;

        private int _FisheyeImageMode = 12;
        private int _JpegImageType = 1;
        private int _QuadPTZSelectArea = -1;

        // でエラー情報（-2239はメモリ確保エラー、-2201は分割画像不正エラー）
        List<int> ErrorList = new List<int> { 
            -2239, -2201, -2306, -2310, -2281, -2283, -1003, -2238,
            -2289, -2240, -2307, -2255, -2735, -3644, -2715, -2309,
            -2733, -2355
        };
        // 音声エラー情報 
        List<int> AudioStateErrorList = new List<int>
        {
            -2315,-2316,-2317,-2318
        };

        // iNetモードをサポートしている機種リスト
        List<string> inetModeSupportRec = new List<string> { "WJ-ND400", "WJ-NV200", "WJ-HD716:NW Port", "WJ-HD616:NW Port", "WJ-HD716", "WJ-HD616" };

        // ユニキャスト通信機能が機能しない機種リスト
        List<string> uniMultiExceptModel = new List<string>
        {
            "WV-SFN611L", 
            "WV-SFN631L",
            "WV-SFV611L", 
            "WV-SFV631L",
            "WV-SFR611L", 
            "WV-SFR631L",
            "WV-SPN611", 
            "WV-SPN631", 
            // WV-SFN3 ではユニキャスト通信機能が機能しない
            "WV-SFN310",
            "WV-SFN311",
            "WV-SFV310",
            "WV-SFV311",
            "WV-SFR310",
            "WV-SFR311",
            "H.264 4Stream Box/Dome"
        };

        //シングル、ダブルクリック判定用Point
        Lib.RemoteTransObject.Position MouseDownPoint = new Lib.RemoteTransObject.Position();
        /// <summary>
        /// The constructor sets this timer to 100 ms. Each tick adds 100 to doubleClickTime, so the
        /// interval and that step must change together.
        /// </summary>
        DispatcherTimer doubleClickTimer = new DispatcherTimer();
        /// <summary>
        /// Set back to true each time the double-click wait ends.
        /// </summary>
        bool isFirstClick = true;      //ダブルクリック初回フラグ
        /// <summary>
        /// The system double-click time in milliseconds, read once when the view is built. For
        /// example, with 500 the timer ticks at 100, 200, 300, 400 and 500, and stops at the fifth
        /// tick because 500 &gt;= 500.
        /// </summary>
        int doubleClickInterval = System.Windows.Forms.SystemInformation.DoubleClickTime;

        /// <summary>
        /// Open uses this resolver in all three device branches before it assigns IPAddr to a
        /// control.
        /// </summary>
        ClsResolveHostName libResolveHost = new ClsResolveHostName();

        /// <summary>
        /// monWinNum defaults to 0. The whole body is in one try, so an exception skips the rest of
        /// the steps. Timers and fields after the failing step stay unassigned, and the error is
        /// only logged.
        /// </summary>
        public UserView(int monWinNum = 0)
        {
            try
            {
                // The window number is stored first because ClsOutputLog is built from it, and the
                // catch below needs lOutLog.
                this.monitorWindowNumber = monWinNum;
                this.lOutLog = new ClsOutputLog(this.monitorWindowNumber);
                InitializeComponent();
                AlarmBorder.Visibility = Visibility.Hidden;
                // The worker's DoWork and RunWorkerCompleted handlers are hooked here and unhooked
                // in Dispose before the worker is disposed.
                bgw = new System.ComponentModel.BackgroundWorker();
                bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_DoWork);
                bgw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
                this.ViewPSAPISet = new ClsPSAPISetting();
                this.m_MultiCastAutoStart = new Lib.RemoteTransObject.clsMultiCastAutoStart();

                // One-second play timer. Dispose stops it without checking IsEnabled.
                playtimer = new DispatcherTimer();
                playtimer.Interval = TimeSpan.FromMilliseconds(1000);
                playtimer.Tick += new EventHandler(playtimer_Tick);

                // The confirm timer and the OSD timers below all tick every 500 ms. They are only
                // created and hooked here, not started.
                playConfirmTimer = new DispatcherTimer();
                playConfirmTimer.Interval = TimeSpan.FromMilliseconds(500);
                playConfirmTimer.Tick += new EventHandler(playConfirmTimer_Tick);

                TextInfoOSDTimer = new DispatcherTimer();
                TextInfoOSDTimer.Interval = TimeSpan.FromMilliseconds(500);
                TextInfoOSDTimer.Tick += new EventHandler(TextInfoOSDTimer_Tick);

                ScreenIDOSDTimer = new DispatcherTimer();
                ScreenIDOSDTimer.Interval = TimeSpan.FromMilliseconds(500);
                ScreenIDOSDTimer.Tick += new EventHandler(ScreenIDOSDTimer_Tick);

                CameraTitleOSDTimer = new DispatcherTimer();
                CameraTitleOSDTimer.Interval = TimeSpan.FromMilliseconds(500);
                CameraTitleOSDTimer.Tick += new EventHandler(CameraTitleOSDTimer_Tick);

                // 指定秒削除されていないUserVIAPIインスタンス内のコントロールの再試行用
                RetrySetPSAITimer = new DispatcherTimer();
                // Started only from the catch in setPSAPIInstance. Its tick stops it and reruns
                // that method.
                RetrySetPSAITimer.Interval = TimeSpan.FromMilliseconds(500);
                RetrySetPSAITimer.Tick += new EventHandler(RetrySetPSAITimer_Tick);

                MaskHiddenTimer = new DispatcherTimer();
                MaskHiddenTimer.Interval = TimeSpan.FromMilliseconds(500);
                MaskHiddenTimer.Tick += new EventHandler(MaskHiddenTimer_Tick);

                // Both flags start false for every new view.
                SyncConnect = false;
                NowSetting = false;
                MaskData = new List<MaskingData>();
                MaskVisible = new Dictionary<int, bool>();

                mAspectRate = new Position();
                // 100 ms, matching the +100 step in doubleClickTimer_Tick.
                doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);
                // Starts the elapsed count at 0 so the first click is measured from zero.
                doubleClickTime = 0;

                blackPicture = true;
                new PopupWindow();
                IsFaceKnowWho = false;

            }
            catch (Exception e)
            {
                // Logged under the DBG_USERVIEW level with the message and stack trace; the view
                // is still returned to the caller.
                lOutLog.OutputLog("[ERROR]UserView message[" + e.Message + "] stackTrace[" + e.StackTrace + "]", Lib.WriteLog.LogLevel.DBG_USERVIEW);
            }
        }

        /// <summary>
        /// PSAPIインスタンス作成
        /// </summary>
        public void setPSAPIInstance()
        {
            try
            {
                // Creates all three controls, even though Open shows only one of them, so
                // switching DeviceType later needs no rebuild.
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " setPSAPIInstance");

                ClsRegAccess RegAccess = new ClsRegAccess();

                // A retry after a failure puts a new control here, replacing whatever child the
                // failed attempt left.
                this.windowsFormsHost1.Child = new CALRIVEX.Lib.ipropsapi.UserPsapi();
                this.userEvAPI = new CALRIVEX.Lib.EvApi.UserEvAPI();
                // The EvAPI and VIAPI hosts copy host1's margin and start hidden, so only host1
                // shows until Open switches with ASR500Visible or VISVRVisible.
                this.windowsFormsHost2.Child = userEvAPI;
                this.windowsFormsHost2.Margin = this.windowsFormsHost1.Margin;
                this.windowsFormsHost2.Visibility = System.Windows.Visibility.Hidden;
                this.userViAPI = new CALRIVEX.Lib.VIApi.UserVIAPI();
                this.windowsFormsHost3.Child = userViAPI;
                this.windowsFormsHost3.Margin = this.windowsFormsHost1.Margin;
                this.windowsFormsHost3.Visibility = System.Windows.Visibility.Hidden;

                // Each debug value is read from the registry with a default of 0 when it is
                // absent.
                userViAPI.DebuggingDispImageSetInterval = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "DispImageSetInterval", 0);
                userViAPI.DebuggingDoubleBufferSwitchingInterval = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "DoubleBufferSwitchingInterval", 0);
                userViAPI.DebuggingDurationKeyFrameToKeyFrame = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "DurationKeyFrameToKeyFrame", 0);
                userViAPI.DebuggingFrameRecvInterval = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "FrameRecvInterval", 0);
                userViAPI.DebuggingFrameTimeDiffAndSleep = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "FrameTimeDiffAndSleep", 0);
                userViAPI.DebuggingOnNewFrameInterval = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "OnNewFrameInterval", 0);
                userViAPI.DebuggingOnNewFrameTimeStamp = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "OnNewFrameTimeStamp", 0);
                userViAPI.DebuggingPlay = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "Play", 0);
                userViAPI.DebuggingShowImageCallInterval = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "ShowImageCallInterval", 0);
                userViAPI.DebuggingShowImageElapsed = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "ShowImageElapsed", 0);
                userViAPI.DebuggingSleepingTime = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Debug", "SleepingTime", 0);

                // From here to HttpTimeout the view's own properties are set after the controls
                // exist, because they apply to the controls just created.
                MulticastAutoConf = 1;

                //Error発生時イベント発生ON
                OnErrorEnable = 1;
                //Play状態変化イベント発生ON
                OnPlayStatusEnable = 1;
                //MouseUp発生時のイベント発生ON
                MouseUpEnable = 1;
                //MouseWheel発生時のイベント発生ON
                MouseWheelEnable = 1;
                //MouseDown発生時のイベント発生ON
                MouseDownEnable = 1;
                //MouseMove発生時のイベント発生ON
                MouseMoveEnable = 1;
                //Dbl記発生時のイベント発生ON
                DblClickEnable = 1;

                HttpTimeout = 5;

                //PSAPI
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseUp += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(psapi_MouseUp);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnError += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnErrorArgs>(psapi_OnError);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnPlayStatus += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnStatusArgs>(UserView_OnPlayStatus);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnRecordStatus += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnRecordStatusArg>(UserView_OnRecordStatus);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseWheel += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseWArgs>(UserView_MouseWheel);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseDown += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_MouseDown);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseMove += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_MouseMove);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DblClick += new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_DblClick);
                ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnImageRefresh += new System.EventHandler<CALRIVEX.Lib.ipropsapi.NONEArgs>(UserView_OnImageRefresh);

                //Mouse系のみしか使わないが実装は残しておく
                userEvAPI.evMouseUp += new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseUp);
                //Event発生時のイベント発生ON
                //Errorは ASR-500非対応だが、実装は残しておく
                userEvAPI.evError += new System.EventHandler<CALRIVEX.Lib.EvApi.ErrorArgs>(ASR500_OnError);
                //Play状態変化イベント発生ON
                //Playは ASR-500非対応だが、実装は残しておく
                userEvAPI.evPSAPIPlayStatus += new System.EventHandler<CALRIVEX.Lib.EvApi.PSAPIPlayStatusArgs>(ASR500_OnPlayStatus);
                //Record状態変化イベント発生ON
                userEvAPI.evRecordStatus += new System.EventHandler<CALRIVEX.Lib.EvApi.RecordStatus>(ASR500_OnRecordStatus);
                //MouseWheel発生時のイベント発生ON
                userEvAPI.evMouseWheel += new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseWheel);
                //MouseDown発生時のイベント発生ON
                //MouseDownは、ASR-500非対応だが、実装は残しておく
                userEvAPI.evMouseDown += new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseDown);
                //MoiseDblClick発生時のイベント発生ON
                userEvAPI.evMouseDblclick += new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_DblClick);

                // The seven VIAPI handlers hooked here are the same seven removed in Dispose under
                // the windowsFormsHost3 check.
                userViAPI.evMouseUp += new System.EventHandler<Lib.VIApi.MouseArgs>(VISVR_MouseUp);
                userViAPI.evError += new System.EventHandler<Lib.VIApi.ErrorArgs>(VISVR_OnError);
                userViAPI.evPSAPIPlayStatus += new System.EventHandler<Lib.VIApi.PSAPIPlayStatusArgs>(VISVR_OnPlayStatus);
                userViAPI.evRecordStatus += new System.EventHandler<Lib.VIApi.RecordStatus>(VISVR_OnRecordStatus);
                userViAPI.evMouseWheel += new System.EventHandler<Lib.VIApi.MouseArgs>(VISVR_MouseWheel);
                userViAPI.evMouseDown += new System.EventHandler<Lib.VIApi.MouseArgs>(VISVR_MouseDown);
                userViAPI.evMouseDblclick += new System.EventHandler<Lib.VIApi.MouseArgs>(VISVR_DblClick);

                userEvAPI.GapClearImage = 1;

                // Only view number 0 gets audio receive enabled with mute 1; every other view gets
                // 0 for both.
                if (this.viewNum == 0)
                {
                    this.AudioRcvEnable = 1;
                    this.AudioRcvMute = 1;
                }
                else
                {
                    this.AudioRcvEnable = 0;
                    this.AudioRcvMute = 0;
                }

                //デジタルズーム倍率計算用モード
                DigitalZoomMode = RegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "DigitalZoomMode", 0, 0, 1);
                // DigitalZoomMode is read with default 0, and the last two arguments bound it to
                // 0..1.
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " DigitalZoomMode:[" + DigitalZoomMode.ToString() + "]");

                ResourceReductionMode = 1;

                // Drops the local registry helper once all reads are done.
                RegAccess = null;
            }
            catch (Exception e)
            {
                // Any exception in the setup above lands here. The retry timer then reruns the
                // whole method 500 ms later, and it keeps doing so while the method keeps failing.
                lOutLog.OutputLog("[ERROR]UserView setPSAPIInstance ExceptionMessage[" + e.Message + "] stackTrace[" + e.StackTrace + "]", Lib.WriteLog.LogLevel.DBG_USERVIEW);

                //描画系コントロールのインスタンス再確保要求
                RetrySetPSAITimer.Start();
            }

        }

        /// <summary>
        /// ダブルクリックチェック
        /// </summary>
        private void doubleClickTimer_Tick(Object sender, EventArgs e)
        {
            //クリックしたらタイマー開始時間更新、ダブルクリック有効間隔カウント開始
            lOutLog.OutputLog("[EVENT][BeforedoubleClickTime]" + doubleClickTime.ToString(), Lib.WriteLog.LogLevel.DBG_USERVIEW);
            // Adds the tick interval. With the 100 ms timer, doubleClickTime tracks the time since
            // the first click in 100 ms steps.
            doubleClickTime = doubleClickTime + 100;
            lOutLog.OutputLog("[doubleClickTime]" + doubleClickTime.ToString(), Lib.WriteLog.LogLevel.DBG_USERVIEW);
            lOutLog.OutputLog("[doubleClickInterval]" + doubleClickInterval.ToString(), Lib.WriteLog.LogLevel.DBG_USERVIEW);

            //IWからのダブルクリック有効時間を超えたら、ダブルクリックイベント取ってない
            if (doubleClickTime >= (doubleClickInterval))
            {
                // Stopped before handling the click so no further tick adds to the count while the
                // click is processed.
                doubleClickTimer.Stop();
                // isDoubleClick is read here and cleared below. If it was set during the wait, the
                // press counts as part of a double click and is only logged.
                if (!isDoubleClick)
                {
                    lOutLog.OutputLog("!!!!!!!!!!!!!!!!!!SingleClick!!!!!!!!!!!!!!!!", Lib.WriteLog.LogLevel.DBG_USERVIEW);

                    // Only PushedMouseButton 1 triggers an action; any other value falls through
                    // to the reset below.
                    if (PushedMouseButton == 1)
                    {
                        // With no zoom box shown, the click is passed on as MyUserViewClicked. With a box
                        // shown, the click ends the box instead. The box is hidden only when
                        // BoxOperation returns 0, but MyDragZoom is raised whatever it returns.
                        if (!this.Box1IsVisible)
                        {
                            if (MyUserViewClicked != null) MyUserViewClicked(this, this.eTemp);
                        }
                        else
                        {
                            int ret = BoxOperation(1, 0, 0, 0, 0, 0, 0, 0);
                            if (ret == 0)
                            {
                                this.Box1IsVisible = false;
                            }
                            // This local eTemp is a new ClsDragZoom built from the stored press
                            // args in the field this.eTemp.
                            ClsDragZoom eTemp = opeGetPositoion(this.eTemp);
                            if (MyDragZoom != null) MyDragZoom(this, eTemp);
                        }

                    }

                    // The stored press data is cleared so the next press starts fresh.
                    // eTemp becomes null here, so anything that needs it must run above
                    // this line.
                    PushedMouseButton = 0;
                    MouseDownPoint.PosX = 0;
                    MouseDownPoint.PosY = 0;
                    blnMouseBottunDown = false;
                    this.eTemp = null;
                }
                else
                {
                    lOutLog.OutputLog("!!!!!!!!!!!!!!!!!!DoubleClick!!!!!!!!!!!!!!!!", Lib.WriteLog.LogLevel.DBG_USERVIEW);
                }
                //初回状態へ
                isFirstClick = true;

                // With both flags and the count reset, the next click starts a new
                // 0..doubleClickInterval wait.
                isDoubleClick = false;
                doubleClickTime = 0;
            }
        }

        /// <summary>
        /// ASR500のCami情報テーブル受け取り
        /// </summary>
        /// <param name="dt"></param>
        public void updateASR500CamID(DataTable dt)
        {
            // The old table is dropped, and a copy of dt is stored, so later changes to the
            // caller's table do not reach nowASR500CamID. A null dt throws at Copy() after the old
            // table is already gone.
            if (nowASR500CamID != null)
            {
                nowASR500CamID = null;
            }
            nowASR500CamID = dt.Copy();
        }

        // 指定秒削除されていないUserVIAPIインスタンス内のコントロールの再試行用
        private void RetrySetPSAITimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each Start gives one rerun. If setPSAPIInstance fails again, its
            // catch starts the timer again.
            RetrySetPSAITimer.Stop();

            // A DispatcherTimer ticks on its dispatcher's thread, so CheckAccess is normally true
            // here. The Invoke branch runs the method on the UI thread otherwise.
            if (this.Dispatcher.CheckAccess())
            {
                setPSAPIInstance();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { setPSAPIInstance(); }));
            }
        }

        /// <summary>
        /// Does work only when disposing is true. The timer fields are set to null, so a second
        /// call throws NullReferenceException at the first IsEnabled check. lOutLog is cleared
        /// before the hosted controls are torn down, so nothing in that teardown can log.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // 各タイマーの停止、クラスインスタンスのイベントハンドラの登録解除
                if(this.TextInfoOSDTimer.IsEnabled)
                {
                    this.TextInfoOSDTimer.Stop();
                }

                if (this.ScreenIDOSDTimer.IsEnabled)
                {
                    this.ScreenIDOSDTimer.Stop();
                }

                if (this.CameraTitleOSDTimer.IsEnabled)
                {
                    this.CameraTitleOSDTimer.Stop();
                }

                if (this.MaskHiddenTimer.IsEnabled)
                {
                    this.MaskHiddenTimer.Stop();
                }

                // -= with a new delegate still removes the handler, because delegates compare
                // equal by target and method.
                this.TextInfoOSDTimer.Tick -= new EventHandler(TextInfoOSDTimer_Tick);
                TextInfoOSDTimer = null;

                this.ScreenIDOSDTimer.Tick -= new EventHandler(ScreenIDOSDTimer_Tick);
                ScreenIDOSDTimer = null;

                this.CameraTitleOSDTimer.Tick -= new EventHandler(CameraTitleOSDTimer_Tick);
                CameraTitleOSDTimer = null;

                this.MaskHiddenTimer.Tick -= new EventHandler(MaskHiddenTimer_Tick);
                MaskHiddenTimer = null;

                bgw.DoWork -= new System.ComponentModel.DoWorkEventHandler(bgw_DoWork);
                bgw.RunWorkerCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
                // The worker is unhooked first, then disposed and cleared.
                bgw.Dispose();
                bgw = null;

                if(this.playConfirmTimer.IsEnabled)
                {
                    this.playConfirmTimer.Stop();
                }
                this.playConfirmTimer.Tick -= new EventHandler(playConfirmTimer_Tick);
                playConfirmTimer = null;

                // DispatcherTimer.Stop on a stopped timer does nothing, so no IsEnabled check is
                // needed here.
                this.playtimer.Stop();
                this.playtimer.Tick -= new EventHandler(playtimer_Tick);
                playtimer = null;

                if (this.RetrySetPSAITimer.IsEnabled)
                {
                    this.RetrySetPSAITimer.Stop();
                }
                this.RetrySetPSAITimer.Tick -= new EventHandler(RetrySetPSAITimer_Tick);
                RetrySetPSAITimer = null;

                // The double-click timer is stopped and unhooked, but the field keeps its object.
                this.doubleClickTimer.Stop();
                this.doubleClickTimer.Tick -= new EventHandler(doubleClickTimer_Tick);

                // The cast to object makes this a plain reference check, so an overloaded == on
                // the type is not used.
                if( (object)this.libResolveHost != null )
                {
                    this.libResolveHost = null;
                }

                // ログクラスの解放は最後尾に 上に配置した場合に解放している途中で別スレッドからログ出力されて死ぬ可能性有り
                if ((object)this.lOutLog != null)
                {
                    // Cleared before the host controls are disposed, which means the handlers
                    // removed below can no longer log through this field.
                    this.lOutLog = null;
                }

                // ここから各psapi等のデストラクタ処理
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnError -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnErrorArgs>(psapi_OnError);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnPlayStatus -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnStatusArgs>(UserView_OnPlayStatus);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseUp -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(psapi_MouseUp);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnRecordStatus -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnRecordStatusArg>(UserView_OnRecordStatus);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseWheel -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseWArgs>(UserView_MouseWheel);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DblClick -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_DblClick);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseDown -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_MouseDown);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseMove -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.OnMouseArgs>(UserView_MouseMove);
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).OnImageRefresh -= new System.EventHandler<CALRIVEX.Lib.ipropsapi.NONEArgs>(UserView_OnImageRefresh);
                    // Dispose runs only after all nine PSAPI handlers are removed; the child is
                    // then detached from the host.
                    this.windowsFormsHost1.Child.Dispose();
                    this.windowsFormsHost1.Child = null;
                }

                // windowsFormsHost2.Child is the userEvAPI object set in setPSAPIInstance, so it
                // gets Dispose twice: once through the Component cast and once through the host
                // child.
                if (this.windowsFormsHost2.Child != null)
                {
                    userEvAPI.evMouseUp -= new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseUp);
                    userEvAPI.evError -= new System.EventHandler<CALRIVEX.Lib.EvApi.ErrorArgs>(ASR500_OnError);
                    userEvAPI.evPSAPIPlayStatus -= new System.EventHandler<CALRIVEX.Lib.EvApi.PSAPIPlayStatusArgs>(ASR500_OnPlayStatus);
                    userEvAPI.evRecordStatus -= new System.EventHandler<CALRIVEX.Lib.EvApi.RecordStatus>(ASR500_OnRecordStatus);
                    userEvAPI.evMouseWheel -= new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseWheel);
                    userEvAPI.evMouseDown -= new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_MouseDown);
                    userEvAPI.evMouseDblclick -= new System.EventHandler<CALRIVEX.Lib.EvApi.MouseArgs>(ASR500_DblClick);

                    ((System.ComponentModel.Component)this.userEvAPI).Dispose();
                    this.windowsFormsHost2.Child.Dispose();
                    this.windowsFormsHost2.Child = null;
                }

                // Same teardown for the VIAPI control: unhook its seven handlers, dispose it, then
                // detach it from windowsFormsHost3.
                if (this.windowsFormsHost3.Child != null)
                {
                    userViAPI.evMouseUp -= new System.EventHandler<CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseUp);
                    userViAPI.evError -= new System.EventHandler<CALRIVEX.Lib.VIApi.ErrorArgs>(VISVR_OnError);
                    userViAPI.evPSAPIPlayStatus -= new System.EventHandler<CALRIVEX.Lib.VIApi.PSAPIPlayStatusArgs>(VISVR_OnPlayStatus);
                    userViAPI.evRecordStatus -= new System.EventHandler<CALRIVEX.Lib.VIApi.RecordStatus>(VISVR_OnRecordStatus);
                    userViAPI.evMouseWheel -= new System.EventHandler<CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseWheel);
                    userViAPI.evMouseDown -= new System.EventHandler<CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_MouseDown);
                    userViAPI.evMouseDblclick -= new System.EventHandler<CALRIVEX.Lib.VIApi.MouseArgs>(VISVR_DblClick);

                    ((System.ComponentModel.Component)this.userViAPI).Dispose();
                    this.windowsFormsHost3.Child.Dispose();
                    this.windowsFormsHost3.Child = null;
                }

                // SelectAreaFrameDispUpdateTimerがアクティブな場合、破棄する
                if (SelectAreaFrameDispUpdateTimer != null)
                {
                    // This timer is created outside this method and may be null, hence the null
                    // check before stopping and unhooking it.
                    if (SelectAreaFrameDispUpdateTimer.IsEnabled)
                    {
                        SelectAreaFrameDispUpdateTimer.Stop();
                    }
                    SelectAreaFrameDispUpdateTimer.Tick -= new EventHandler(SelectAreaFrameDispUpdateTimer_Tick);
                    SelectAreaFrameDispUpdateTimer = null;
                }
            }
        }

        /// <summary>
        /// Returns -99 when the host name cannot be resolved or HlsState is not 0. It returns -1
        /// when the chosen host has no child, as before setPSAPIInstance has run. Otherwise it
        /// returns the control's own Open result. Example: DeviceType_VISVR with an empty
        /// windowsFormsHost3 returns -1 with no visibility change.
        /// </summary>
        public int Open()
        {
            // -1 is what returns when the branch's host child is null. The error logs below also
            // print this -1, because ret is not set before the control's Open.
            int ret = -1;
            string strTempIPAddress;

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " Open DeviceType:[" + this.DeviceType + "]");

            // Any DeviceType other than the ASR500 and VISVR constants goes to the PSAPI control
            // in windowsFormsHost1.
            if( this.DeviceType == DeviceType_ASR500 )
            {
                // 表示するハンドルが有効である事
                if (windowsFormsHost2.Child != null)
                {
                    //画面切り替え
                    VISVRVisible(false);
                    // The other control is hidden first so that only one video control is visible
                    // at a time.
                    ASR500Visible(true);

                    // Cleared before the call fills it through ref.
                    strTempIPAddress = string.Empty;
                    if (!this.libResolveHost.ResolveHostName(IPAddr, 5000, ref strTempIPAddress))
                    {
                        lOutLog.OutputLog("ASR500: usrViewWpf viewNum:" + viewNum + ",Open ResolveHostName: Error:" + ret);
                        userEvAPI.IPAddr = "0.0.0.0";
                        return -99;
                    }

                    userEvAPI.IPAddr = strTempIPAddress;
                    lOutLog.OutputLog("ASR500: Open ResolveHostName: Set IPAddr:" + strTempIPAddress + "Host:" + IPAddr);


                    // The health check comes after the IPAddr assignment, so the control keeps the
                    // resolved address even when -99 is returned.
                    if (HlsState != 0)
                    {
                        lOutLog.OutputLog("### ASR500:[usrViewWpf]viewNum:" + this.viewNum + " Open ERROR: Health Check State NG ret:" + ret);
                        return -99;
                    }

                    // The control's Open code is passed back unchanged.
                    ret = userEvAPI.Open();
                    lOutLog.OutputLog("ASR500 Opened:" + viewNum + ", ViewNum:" + viewNum + ", Chnl:" + DispCH + ", Ret" + ret);
                }
            }
            else if(this.DeviceType == DeviceType_VISVR)
            {
                // 表示するハンドルが有効である事
                if (windowsFormsHost3.Child != null)
                {
                    //画面切り替え
                    ASR500Visible(false);
                    // VIAPI branch: same order as ASR500, which is switch visibility, resolve, set
                    // IPAddr, health check, then open.
                    VISVRVisible(true);

                    strTempIPAddress = string.Empty;
                    if (!this.libResolveHost.ResolveHostName(IPAddr, 5000, ref strTempIPAddress))
                    {
                        lOutLog.OutputLog("VISVR: usrViewWpf viewNum:" + viewNum + ",Open ResolveHostName: Error:" + ret);
                        userViAPI.IPAddr = "0.0.0.0";
                        return -99;
                    }

                    userViAPI.IPAddr = strTempIPAddress;
                    lOutLog.OutputLog("VISVR: Open ResolveHostName: Set IPAddr:" + strTempIPAddress + "Host:" + IPAddr);


                    if (HlsState != 0)
                    {
                        lOutLog.OutputLog("### VISVR:[usrViewWpf]viewNum:" + this.viewNum + " Open ERROR: Health Check State NG ret:" + ret);
                        return -99;
                    }

                    // The VIAPI control's own return code becomes the result.
                    ret = userViAPI.Open();

                    lOutLog.OutputLog("VISVR Opened:" + viewNum + ", ViewNum:" + viewNum + ", Chnl:" + DispCH + ", Ret" + ret);
                }

            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    //画面切り替え
                    ASR500Visible(false);
                    // Both the EvAPI and VIAPI hosts are hidden, leaving host1's PSAPI control as
                    // the only one shown.
                    VISVRVisible(false);

                    strTempIPAddress = string.Empty;
                    if (!this.libResolveHost.ResolveHostName(IPAddr, 5000, ref strTempIPAddress))
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " Open ResolveHostName: Error ret[" + ret + "]");
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).IPAddr = "0.0.0.0";
                        // Same -99 as the other branches, after host1's control is set to 0.0.0.0.
                        return -99;
                    }

                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).IPAddr = strTempIPAddress;
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " Open ResolveHostName: Set IPAddr = [" + strTempIPAddress + "] (Host=" + IPAddr + ")");


                    if (HlsState != 0)
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " Open ERROR: Health Check State NG ret[" + ret + "]");
                        return -99;
                    }

                    // Reached only when the address is resolved and HlsState is 0.
                    ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).Open();
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum + " Open ret[" + ret + "]");

                }
            }
            // -1 here means the chosen host had no child, since every other path returns earlier
            // or sets ret from Open.
            return ret;
        }
    }
}

/*
 * Sets up one monitor window of a multi-window viewer and relays each video view's playback
 * reports into the window's shared state. The constructor takes the window number from the last
 * command-line argument and records the log folder in the registry under that number. It then
 * loads language, format, timing and font settings, creates the timers, bookkeeping tables and one
 * UserView per slot, and notifies the server through a client channel, exiting the process if that
 * notice or any setup step fails. Views later raise playback events that update their icons, the
 * CGI play state and the sync-play lists, and schedule visibility-enhancement restarts on the
 * dispatcher.
 */
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.OperationLog;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.monitor.WriteLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using WinForms = System.Windows.Forms;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// Two-element arrays; they are not read or written in the constructor or the handlers
        /// below.
        /// </summary>
        private double[] NE_DIV_Height_Array = new double[2];

        private double[] NE_DIV_Width_Array = new double[2];

        /// <summary>
        /// Keyed by string with an int value; not touched by the code below.
        /// </summary>
        private Dictionary<string, int> SyncPlayManageIPAddr = new Dictionary<string, int>();
        private Dictionary<string, string> MaskTable = new Dictionary<string, string>();

        private Dictionary<string, int> LiveHDRManageIPA = new Dictionary<string, int>();
        private Dictionary<string, int> LiveHDRManageUID = new Dictionary<string, int>();

        /// <summary>
        /// Four slots each; nothing below fills these resolution and stream tables.
        /// </summary>
        private int[] m_JpegResolution = new int[4];
        private int[] m_Mpeg4Resolution = new int[4];
        private int[] m_H264Resolution = new int[4];
        private int[] m_H264StreamNo = new int[4];

        /// <summary>
        /// One font size per split layout, filled in the constructor in the order DIV1, DIV4, DIV9,
        /// DIV16 (indexes 0 to 3).
        /// </summary>
        private int[] _intOsdFontSize = new int[4];

        /// <summary>
        /// Views waiting in sync play; a view leaves this list when it reports status 1 while its
        /// sync mark is visible and it has no nextDateDic entry.
        /// </summary>
        private List<int> OnSyncPlayViewList = new List<int>();

        /// <summary>
        /// Views that have reported playing during sync play; the add is guarded so a view number
        /// appears at most once.
        /// </summary>
        private List<int> SyncPlayReadyViewList = new List<int>();

        /// <summary>
        /// Keyed by view number; while a view has an entry here, its play reports do not move it
        /// between the two sync lists.
        /// </summary>
        private Dictionary<int, string> nextDateDic = new Dictionary<int, string>();

        /// <summary>
        /// Starts at -1, which lies outside the zero-based view numbers 0 to MAX_COUNT_VIEW-1 given
        /// to the views in the constructor.
        /// </summary>
        private int NowSelectViewNum = -1;

        /// <summary>
        /// Error codes grouped as audio-state errors; they are kept as given.
        /// </summary>
        private List<int> AudioStateError = new List<int> { -2319, -2320 };

        private ClsVisibilityEnhancementSettings VESettings = new ClsVisibilityEnhancementSettings();
        private ClsIniSettings IniSettings = new ClsIniSettings();

        /// <summary>
        /// Twelve error codes that make up the visibility-enhancement error set.
        /// </summary>
        private List<int> VEErrorCode = new List<int>
        {
            -2385, -2386, -2387, -2388,
            -2389, -2390, -2391, -2392,
            -2393, -2394, -2395, -2396 //ASR500_Dewarping.h参照
        };
        /// <summary>
        /// A subset of VEErrorCode: both values also appear in the list above.
        /// </summary>
        private List<int> VEFatalErrorCode = new List<int>
        {
            -2385, -2392
        };
        /// <summary>
        /// Detail codes that go with the fatal error set; they are kept as given.
        /// </summary>
        private List<int> VEFatalErrorCodeDetail = new List<int>
        {
            50, 52, 51
        };

        // FlexiPTZのクロッピングエラーコード (FlexiPTZ関連 参考:ASR500_Dewarping.h)
        private List<int> CroppingErrorCode = new List<int>
        {
            -2779, -2780, -2781, -2782,
            -2783, -2784, -2785, -2786,
            -2787
        };

        /// <summary>
        /// Correction and crop state for one source, held in FisheyeCropInfo under a string key.
        /// </summary>
        class ImageCorrectCropInfo
        {
            /// <summary>
            /// Starts false, so a new entry counts as non-fisheye until it is set; the other fields
            /// start at their type defaults.
            /// </summary>
            public bool isFisheye = false;
            public Int2PSTypes.VACORRECTTYPE curType;// VA/VF
            public Int2PSTypes.CORRECTTYPE correctType;
            /// <summary>
            /// A System.Drawing point with float X and Y values.
            /// </summary>
            public PointF Rotation;
            public bool isCrop;
        }
        private Dictionary<string, ImageCorrectCropInfo> FisheyeCropInfo = new Dictionary<string, ImageCorrectCropInfo>();

        /// <summary>
        /// The steps run in a fixed order: window number and logging first, so the catch block can
        /// log; settings and culture next, because views copy m_CaltureName and the formats;
        /// InitializeComponent before any use of MonitorGrid; and views built before
        /// setPSAPIInstance and the server notice.
        /// </summary>
        public FrmMonitor()
        {
            //*************************************************************************************
            //                                  コマンドラインより ウィンドウ番号設定
            //*************************************************************************************
            String[] cmdMonitorArgument = Environment.GetCommandLineArgs();

            // Environment.GetCommandLineArgs puts the executable path at index 0, so this is the
            // index of the last element.
            int total_args = cmdMonitorArgument.Length - 1;
            //コマンドラインのウィンドウ番号を取得
            MonitorWindowNumber = (int.TryParse(cmdMonitorArgument[total_args], out int windowIndex) ? windowIndex : 0) + 1;
            OutputLog = new ClsOutputLog(MonitorWindowNumber);
            OutputLog.OutputLog("/////MonitorWindowNumber:" + MonitorWindowNumber.ToString(),
                CALRIVEX.Lib.WriteLog.LogLevel.INFO);
            //*************************************************************************************
            //                          環境依存ログファイル出力先取得 レジストリ書込み
            //*************************************************************************************
            if (false == String.IsNullOrEmpty(OutputLog.getToolLogDir()))
            {
                ClsRegAccess RegistAccess = new ClsRegAccess();
                if (false == String.IsNullOrEmpty(OutputLog.getToolLogDir()))
                {
                    // Windows 2, 3 and 4 each get their own value name; window 1 and any other
                    // number (for example 5) write the unsuffixed "MonitorLogDir".
                    switch (MonitorWindowNumber)
                    {
                        case 2:
                            {
                                RegistAccess.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", "MonitorLogDir_2", OutputLog.getToolLogDir());
                                break;
                            }
                        case 3:
                            {
                                RegistAccess.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", "MonitorLogDir_3", OutputLog.getToolLogDir());
                                break;
                            }
                        case 4:
                            {
                                RegistAccess.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", "MonitorLogDir_4", OutputLog.getToolLogDir());
                                break;
                            }
                        default:
                            {
                                RegistAccess.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", "MonitorLogDir", OutputLog.getToolLogDir());
                                break;
                            }
                    }
                }
                // Only the local reference is cleared; the registry values have already been
                // written.
                RegistAccess = null;
            }
            //*************************************************************************************
            //                                   言語対応
            //*************************************************************************************
            try
            {
                // Uncaught例外
                Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);

                //言語対応
                ClsRegAccess RegCalture = new ClsRegAccess();
                int mLanguage = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Language", 0, 0, 3);
                // The culture below is built from m_CaltureName, read after ChgCalutureName has
                // been called with the registry language value.
                ChgCalutureName(mLanguage);
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    CultureInfo.CreateSpecificCulture(m_CaltureName);
                // The UI culture is set to match, so the resource lookups that follow, such as the
                // window title, use the same language; this has to happen before those lookups.
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                m_DayFormat = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Day Format", 0, 0, 4);
                m_TimeFormat = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Time Format", 0, 0, 1);

                // Only window 1 reads SmoothFastPlayback; the other windows keep whatever value
                // mSmoothFastPlay already holds.
                if (MonitorWindowNumber == 1)
                {
                    //SmoothFastPlaybackタイムアウト(msec)
                    mSmoothFastPlay = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "SmoothFastPlayback", 0, 1, 16);
                }
                //ASR500SmoothLiveタイムアウト(sec)
                mSmoothFastLive = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "ASR500SmoothLive", 9, 0, 16);

                //デコーダバッファ数
                mDecBufferNum = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "DecBufferNum", 0, 0, 20);

                // Read as seconds; a value of zero or below means no restart timer is created at
                // all.
                int restartPlayLiveTimerInterval = RegCalture.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "RestartPlayLiveTimerInterval", 0, -1, 31622400);

                // Both settings objects are loaded here, before any view is created or started.
                VESettings.LoadSettings();
                IniSettings.LoadSettings();
				
                string subKey = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\OsdFontSize";
                // The four slots match the split layouts 1, 4, 9 and 16; the two small layouts
                // pass 20 and the two large ones 11 as their first number.
                _intOsdFontSize[0] = RegCalture.getRegData(subKey, "DIV1", 20, 10, 200);
                _intOsdFontSize[1] = RegCalture.getRegData(subKey, "DIV4", 20, 10, 200);
                _intOsdFontSize[2] = RegCalture.getRegData(subKey, "DIV9", 11, 10, 200);
                _intOsdFontSize[3] = RegCalture.getRegData(subKey, "DIV16", 11, 10, 200);

                RegCalture = null;
                //言語対応
                //*************************************************************************************
                //                        メンバ変数初期化
                //*************************************************************************************
                InitializeComponent();
                this.Topmost = false;
                Btn_SnapshotIsEnable = false;
                this.Title = CALRIVEX.monitor.Properties.Resources.msg0000;
                // Of the timers made here, only RetryTimer, chkMonStatusTimer and
                // RestartPlayLiveTimer are started in the constructor; the others are created with
                // intervals of 1 s (chkMonStatusTimer 10 s) and are not started here.
                this.processTimer = new DispatcherTimer();
                this.processTimer.Interval = TimeSpan.FromMilliseconds(1000);
                this.processTimer.Tick += new EventHandler(processTimer_Tick);
                this.RetryTimer = new DispatcherTimer();
                this.RetryTimer.Interval = TimeSpan.FromMilliseconds(this.Retry_TIMER_INTERVAL);
                this.RetryTimer.Tick += new EventHandler(this.RetryTimer_Tick);
                this.chkMonStatusTimer = new DispatcherTimer();
                this.chkMonStatusTimer.Interval = TimeSpan.FromMilliseconds(10000);
                this.chkMonStatusTimer.Tick += new EventHandler(this.chkMonTimer_Tick);
                this.NoticeMonitorTimer = new DispatcherTimer();
                this.NoticeMonitorTimer.Tick += new EventHandler(NoticeMonitorTimer_Tick);
                this.NoticeMonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
                this.SyncPlayTimer = new DispatcherTimer();
                this.SyncPlayTimer.Tick += new EventHandler(this.SyncPlayTimer_Tick);
                this.SyncPlayTimer.Interval = TimeSpan.FromMilliseconds(1000);
                this.RecRddControlTimer = new DispatcherTimer();
                this.RecRddControlTimer.Tick += new EventHandler(this.RecRddControlTimer_Tick);
                this.RecRddControlTimer.Interval = TimeSpan.FromMilliseconds(1000);
                // RestartPlayLiveTimer stays null when the interval is not positive, and the start
                // step below checks for null to match.
                if (0 < restartPlayLiveTimerInterval)
                {
                    this.RestartPlayLiveTimer = new DispatcherTimer();
                    this.RestartPlayLiveTimer.Tick += new EventHandler(this.RestartPlayLiveTimer_Tick);
                    this.RestartPlayLiveTimer.Interval = TimeSpan.FromSeconds(restartPlayLiveTimerInterval);
                }

                //Viewコントロール表示情報
                UsrViewVisible = new int[MAX_COUNT_VIEW];
                //Viewコントロール接続中情報
                UsrViewConnecting = new int[MAX_COUNT_VIEW];
                //同期再生実行中情報
                UsrViewSync = new int[MAX_COUNT_VIEW];
                //Viewコントロール再生中情報
                UsrViewPlayState = new int[MAX_COUNT_VIEW];
                //トータルステップ
                UserViewPlayStep = new int[MAX_COUNT_VIEW];
                //Tour実行情報
                UsrViewTourStatus = new int[MAX_COUNT_VIEW];
                //mpeg4ポート番号
                _mpeg4PortNumber = new int[MAX_COUNT_VIEW];
                // ポート番号を初期化する。
                initializeMpeg4H264Port();
                OutputLog.OutputLog("[CALL]FrmMonitor", CALRIVEX.Lib.WriteLog.LogLevel.DEBUG);
                _HlsChkIPAPortList = new Dictionary<int, string>();
                _HlsChkRecStatusList = new Dictionary<string, int>();
                _MainRecorderList = new Dictionary<string, int>();

                // Holds the recording redundancy history; each row has a time range plus the
                // address, port and credentials of a main unit and a backup unit.
                _RecRddHistoryTable = new DataTable();
                _RecRddHistoryTable.Columns.Add("UnitID", typeof(System.Int16));
                _RecRddHistoryTable.Columns.Add("RecType", typeof(System.Int16));
                _RecRddHistoryTable.Columns.Add("RecIDLID", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("LinkedLID", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("StartTime", typeof(System.DateTime));
                _RecRddHistoryTable.Columns.Add("EndTime", typeof(System.DateTime));
                _RecRddHistoryTable.Columns.Add("MainIPA", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("MainPort", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("MainUsername", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("MainPassword", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("BackupIPA", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("BackupPort", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("BackupUsername", typeof(System.String));
                _RecRddHistoryTable.Columns.Add("BackupPassword", typeof(System.String));

                //↓↓↓↓↓_RecRddStatusTableデータテーブル列生成↓↓↓↓↓//
                _RecRddStatusTable = new DataTable();
                _RecRddStatusTable.Columns.Add("UnitID", typeof(System.Int16));
                _RecRddStatusTable.Columns.Add("LogicalID", typeof(System.String));
                _RecRddStatusTable.Columns.Add("RedundantStatus", typeof(System.Int16));
                _RecRddStatusTable.Columns.Add("MainIPA", typeof(System.String));
                _RecRddStatusTable.Columns.Add("MainPort", typeof(System.String));
                _RecRddStatusTable.Columns.Add("BackupID", typeof(System.String));
                _RecRddStatusTable.Columns.Add("BackupIPA", typeof(System.String));
                _RecRddStatusTable.Columns.Add("BackupPort", typeof(System.String));
                //↑↑↑↑↑_RecRddStatusTableデータテーブル列生成↑↑↑↑↑//
                _RecRddPlaybackList = new List<ClsPlaybackList>();
                // One playback window for each view, so list indexes line up with view numbers.
                for (int counter = 0; counter < MAX_COUNT_VIEW; counter++)
                {
                    ClsPlaybackList list = new ClsPlaybackList();

                    list.fromDateTime = default(DateTime);
                    list.toDateTime = default(DateTime);
                    // The values finally left are DateTime.MinValue to DateTime.MaxValue, a range
                    // with no limit on either side.
                    list.fromDateTime = DateTime.MinValue;
                    list.toDateTime = DateTime.MaxValue;
                    _RecRddPlaybackList.Add(list);
                }
                /////////////////////////////////////////////////////////////////////////
                //                               Monitorタスク作成
                /////////////////////////////////////////////////////////////////////////
                mc = new ClsClient();
                mc.MonitorWindowNumber = MonitorWindowNumber;

                mc.make_client_channel();
                string[] cmdArgument = Environment.GetCommandLineArgs();
                // The first argument after the executable goes to ms_Setup; with a single
                // argument, that same value also sets the window number above (for example
                // "app.exe 2" passes "2" here and gives window 3).
                if (1 < cmdArgument.Length)
                {
                    ms_Setup(cmdArgument[1]);
                }

                cmdArgument = null;

                // userviewの値を入れる
                UserViewCtrls = new List<UserView>();
                // Views are named UserView1 to UserViewN for display, while viewNum is zero-based;
                // the handlers below use viewNum as the index into UserViewCtrls and the per-view
                // arrays.
                for (int usrcnt = 0; usrcnt < MAX_COUNT_VIEW; usrcnt++)
                {
                    UserView uv = new UserView(MonitorWindowNumber);
                    uv.Name = "UserView" + (usrcnt + 1);
                    uv.viewNum = usrcnt;
                    //Userview側Errorコード受信
                    uv.MyOnError += new CALRIVEX.monitor.ImageWindow.MyRecvHandler(this.FrmMonitor_MyOnError);
                    //Userview側シングルクリックタイミング
                    uv.MyUserViewClicked += new EventHandler<OnMouseArgs>(this.FrmMonitor_MyUserViewClicked);
                    //Userview側右クリックタイミング
                    uv.MyUserViewRButtonClicked += new EventHandler<OnMouseArgs>(this.FrmMonitor_MyUserViewRButtonClicked);
                    //Userview側ダブルクリックタイミング
                    uv.MyUserDblClicked += new EventHandler<OnMouseArgs>(this.FrmMonitor_MyUserViewDblClicked);
                    //ユーザービューインフォバークリックイベント
                    uv.OnInforBarClick += new EventHandler<RoutedEventArgs>(FrmMonitor_OnInforBarClick);
                    //ライブ停止イベント
                    uv.OnStopLive += new EventHandler(FrmMonitor_OnStopLive);
                    //オシレータから再生状態を取得してCGIDecoderにレポート
                    uv.MyUserViewPlayStatus += new EventHandler<OnStatusArgs>(View_MyUserViewPlayStatus);
                    //オシレータから記録状態を取得してCGIDecoderにレポート
                    uv.MyUserRecordStates += new EventHandler<OnRecordStatusArg>(View_MyUserRecordStates);
                    //コンテキストメニュ表示イベント
                    uv.MyPopupMenu += new MyPopupMenuHandler(View_MyPopupMenuEvent);
                    //マウスホイールイベント
                    uv.MyUserViewMouseWheel += new EventHandler<OnMouseWArgs>(FrmMonitor_MyUserViewMouseWheel);
                    //Playコンファーム
                    uv.MyPlayStatusConfirm += new MyPlayStatusConfirmHandler(View_MyPlayStatusConfirm);
                    //自動操作機能（トラッキングなど）からの映像削除の要求に応える(ズーム枠の消去)
                    uv.MyDragZoom += new EventHandler<ClsDragZoom>(View_MyDragZoom);
                    // Face tracking and image refresh events go to this window's handlers, like
                    // the mouse and status events above.
                    uv.FaceTrackingEndEvent += new EventHandler(View_FaceTrackingEndEvent);
                    uv.FaceThumbOperateEventHandler += new UCSetFaceImageCallDelegate(View_FaceThumbOperateEventHandler);
                    uv.MyUserViewImageRefresh += new EventHandler<NONEArgs>(FrmMonitor_MyUserViewImageRefresh);
                    //寄せ上げ
                    uv.VerticalAlignment = VerticalAlignment.Top;
                    uv.HorizontalAlignment = HorizontalAlignment.Left;
                    uv.SettingDisp = false;
                    // Each view starts disconnected, with the default channel and this window's
                    // culture and date/time formats.
                    uv.DispCH = DEFAULT_DISP_CH;
                    uv.ConnectFlg = false;
                    uv.BeforeConnectFlg = false;
                    uv.m_CaltureName = m_CaltureName;
                    uv.m_DayFormat = m_DayFormat;
                    uv.m_TimeFormat = m_TimeFormat;
                    // Every view starts at font size 20, whatever the per-layout sizes loaded into
                    // _intOsdFontSize.
                    uv.osdFontSize = 20;

                    // Sized from the grid's ActualWidth and ActualHeight as they stand at
                    // construction time.
                    uv.Width = MonitorGrid.ActualWidth;
                    uv.Height = MonitorGrid.ActualHeight;

                    // Streaming requests raised by a view (live, play control, save, clear, mute
                    // and others) come back to this window through these handlers.
                    uv.evPlayLive += new EventHandler<EventArgs>(ASR500_PlayLive);
                    uv.evPlayControl += new EventHandler<PlayControlArgs>(ASR500_PlayControl);
                    uv.evMonitorInfoUpdate += new EventHandler<EventArgs>(ASR500_MonitorInfoUpdate);
                    uv.evGetPicturePosition += new EventHandler<EventArgs>(ASR500_GetPicturePosition);
                    uv.evSaveImage += new EventHandler<EventArgsString>(ASR500_SaveImage);
                    uv.evClearImage += new EventHandler<EventArgs>(ASR500_ClearImage);
                    uv.evCheckMonitorInfoRegisterd += new EventHandler<EventArgs>(ASR500_CheckMonitorInfoRegisterd);
                    uv.evMute += new EventHandler<EventArgs>(ASR500_Mute);
                    uv.MyOccuredChangeResolution += new EventHandler<EventArgs>(FrmMonitor_MyOccuredChangeResolution);

                    // Each view is kept both in UserViewCtrls, for access by index, and in the
                    // grid, for display.
                    UserViewCtrls.Add(uv);
                    MonitorGrid.Children.Add(uv);
                }
                // ASR500MultiLiveインスタンスの初期設定
                ASR500MultiLiveCtrls = new Dictionary<string, UserEvAPI>();
                // The loop variable types every grid child as a UserView; setPSAPIInstance runs
                // only after all views exist.
                foreach (UserView uv in MonitorGrid.Children)
                {
                    //ライブストリーミング         
                    uv.setPSAPIInstance();
                }
                readRegistFirst();
                opeStartServer();

                // サーバへ通知する
                EventObj eobj = new EventObj();
                eobj.EventNo = (int)EventType.EVENT_TYPE.EVENT_TYPE_MONITOR_WINDOW_NUMBER;
                eobj.FunctionNo = (int)EventType.MONITOR_WINDOW_NUMBER.MONITOR_WINDOW_NUMBER_INITIALIZE;
                eobj.IniFileDirPath = GetIniFileDirPath();
                eobj.MonitorWindowNumber = MonitorWindowNumber;
                // The initialize notice carries the window number and the INI folder; if
                // sendmessage returns false, the process exits with code -1 and no timer is
                // started.
                bool setflag = mc.sendmessage(eobj);
                if (setflag == false)
                {
                    OutputLog.OutputLog("Monitor_Start_Error", CALRIVEX.Lib.WriteLog.LogLevel.INFO);
                    System.Environment.Exit(-1);
                }
                eobj = null;

                // Timers start only after a successful notice, so their ticks never run for a
                // window the server has not accepted.
                RetryTimer.Start();
                chkMonStatusTimer.Start();
                if (RestartPlayLiveTimer != null)
                {
                    RestartPlayLiveTimer.Start();
                }

                new PlaybackController();
            }
            catch (System.Exception ex)
            {
                OutputLog.OutputLog(ex.Message, CALRIVEX.Lib.WriteLog.LogLevel.INFO);
                System.Environment.Exit(-1);
            }

            // Runs outside the try, so an exception here is not caught by the exit handler above.
            GetOSVersion();
        }
        /// <summary>
        /// Field initializers run before the constructor body in C#, so this array exists already
        /// when the constructor runs, even though it is declared after it.
        /// </summary>
        private int[] _osVersion = new int[3];

        //Player側から再生状態取得
        private void View_MyUserViewPlayStatus(Object sender, OnStatusArgs data)
        {
            OutputLog.OutputLog("[EVENT]View_MyUserViewPlayStatus", CALRIVEX.Lib.WriteLog.LogLevel.INFO);
            // Events from senders that are not UserView are ignored.
            UserView pUserView = sender as UserView;
            // キャストしてnullじゃない場合
            if (null != pUserView)
            {
                Action act = null;
                // viewNum is copied into a local, which the queued action below captures.
                int viewNum = pUserView.viewNum;
                OutputLog.OutputLog("playStatus in MonitorWindow vieNum[" + viewNum + "] data.Status[" + data.status + "]",
                    CALRIVEX.Lib.WriteLog.LogLevel.INFO);
                // Any status other than -1 hides an error mark and marks the view connected; only
                // status 1 goes on to the play-state updates.
                if (data.status != -1)
                {
                    if (Visibility.Visible == pUserView.ErrorMarkVisible)
                    {
                        pUserView.ErrorMarkVisible = Visibility.Hidden;
                    }
                    pUserView.ConnectFlg = true;
                    // Status 1: the play icon is set to state 3 and the CGI play state for this
                    // view becomes CGI_PLAY.
                    if (1 == data.status)
                    {
                        //再生状態
                        pUserView.setPlayIconState(3);
                        CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[(int)CGILib.PlayStatus.CGI_PLAY]);

                        //sync play timer+
                        if (Visibility.Visible == pUserView.getSyncMarkVisible && !nextDateDic.ContainsKey(pUserView.viewNum))
                        {
                            if (OnSyncPlayViewList.Contains(pUserView.viewNum))
                            {
                                OnSyncPlayViewList.Remove(pUserView.viewNum);
                                OutputLog.OutputLog("Remove viewNum[" + pUserView.viewNum.ToString() + "] to OnSyncPlayList", CALRIVEX.Lib.WriteLog.LogLevel.INFO);
                            }
                            if (!SyncPlayReadyViewList.Contains(pUserView.viewNum))
                            {
                                SyncPlayReadyViewList.Add(pUserView.viewNum);
                                OutputLog.OutputLog("Add viewNum[" + pUserView.viewNum.ToString() + "] from SyncPlayReadyList", CALRIVEX.Lib.WriteLog.LogLevel.INFO);
                            }
                        }
                        //sync play timer-
                        if (act == null)
                        {
                            // The action restarts visibility enhancement for the view and then
                            // re-applies its current crop style by reading it and setting it
                            // again.
                            act = () =>
                            {
                                VEStart(viewNum, true);
                                UserViewCtrls[viewNum].SetFCropStyle(UserViewCtrls[viewNum].GetFCropStyle());
                                return;
                            };
                        }
                        // BeginInvoke queues the action on the dispatcher, so it runs after this
                        // handler returns rather than inside it.
                        this.Dispatcher.BeginInvoke(act, new Object[] { });
                    }
                }
            }

        }
        /// <summary>
        /// UserViewの再生提示給プログラムでの状態検知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="state"></param>
        private void View_MyPlayStatusConfirm(Object sender, int state)
        {
            // Handles a play confirmation from a view; senders that are not UserView are ignored.
            UserView pUserView = sender as UserView;
            // キャストしてnullじゃない場合
            if (null != pUserView)
            {
                // Only state 1 is acted on: the same icon and CGI_PLAY update as a status-1 play
                // report, but without clearing the error mark, touching the sync lists or
                // restarting visibility enhancement.
                if (state == 1)
                {
                    pUserView.setPlayIconState(3);
                    CgiDecoeder.setPlayState(pUserView.viewNum, CgiDecoeder.CGIPLAYStatus[(int)CGILib.PlayStatus.CGI_PLAY]);
                }
            }
        }
    }

}

/*
 * Connects a Windows Forms control to a video server through a VISvr session and shows the decoded
 * frames it delivers. Open builds the VISvr, copies the held settings into it and subscribes
 * OnNewFrame, OnServerDisconnect and OnPlaybackReachedEnd. Close unsubscribes them and stops both
 * streams. OnNewFrame turns each frame into a GDI bitmap handle. In live state it adds the handle
 * to the back half of the FrameBuffers pair and starts the display tasks on the UI thread if they
 * are not running. In playback it waits out the frame-time gap, scaled by Speed, swaps the handle
 * into DispImage under CritDispImage and asks for a repaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CALRIVEX.Lib.VIApi
{
    /// <summary>
    /// Main piece of the video control: fields, events, properties, Open/Close and the frame
    /// handler that feeds the display logic of the other UserVIAPI files.
    /// </summary>
    public partial class UserVIAPI : UserControl
    {
        /// <summary>The SDK's Win32/graphics wrapper, reachable as UserVIAPI.UA.</summary>
        private class UA : Videoinsight.LIB.UA
        {
        }

        #region 定数・列挙
        private const int CLIP_TYPE_NONE = -1;
        private const int CLIP_TYPE_START = 0;
        private const int CLIP_TYPE_END = 1;
        /// <summary>
        /// Values of Direction. CheckPlayingEventTime uses them to decide whether the next record
        /// boundary lies after the play position (forward) or before it (reverse).
        /// </summary>
        private const int DIRECTION_FORWARD = 0;
        private const int DIRECTION_REVERSE = 1;
        private const int VI_CONTINUOUS = 0;
        private const int VI_MDSEVERITY = 1;
        private const uint RECORDTYPE_CONTINUOUS = 0x4;
        private const uint RECORDTYPE_VMD = 0x100;
        /// <summary>
        /// The millisecond form puts a colon, not a dot, before the three millisecond digits;
        /// OnNewFrame writes FrameTime in this form.
        /// </summary>
        private readonly string YYYYMMDDHHMMSS = "yyyy/MM/dd HH:mm:ss";
        private readonly string YYYYMMDDHHMMSSFFF = "yyyy/MM/dd HH:mm:ss:fff";

        private enum ErrorReportStatus { E_TRUE = 1 }
        private enum MouseReportStatus { MOUSE_REPORT_TRUE = 1 }
        private enum PlayStatusReportStatus { E_TRUE = 1 }
        private enum PSAPIPlayStatusReportStatus { E_TRUE = 1 }
        private enum RecordStatusReportStatus { E_TRUE = 1 }
        private enum DownloadStatusReportStatus { STATUS_TRUE = 1 }
        private enum AlarmEventReportStatus { E_TRUE = 1 }
        private enum SearchStatusReportStatus { E_TRUE = 1 }
        private enum MouseStateType { MOUSE_LEFT_PRESSED = 1, MOUSE_RIGHT_PRESSED = 2, MOUSE_BOTH_PRESSED = 3, MOUSE_MIDDLE_PRESSED = 4 }
        private enum mouseButtonType { MOUSE_EVENT_LEFTBT = 1, MOUSE_EVENT_RIGHTBT = 2, MOUSE_EVENT_LEFTTB_RIGHTBT = 3, MOUSE_EVENT_CENTERBT = 4 }
        private enum shiftKeyType { MOUSE_EVENT_SHIFTKEY = 1, MOUSE_EVENT_CTRLKEY = 2, MOUSE_EVENT_SHIFT_CTRLKEY = 3 }
        private enum ReturnInternalError { INTERNAL_NetworkConnection = -13 }
        private enum PlayFlowControl { PLAYFLOW_TOLATERTIME = -1, PLAYFLOW_TOELDERTIME = -2, PLAYFLOW_SEARCH_CANCELED = -3 }

        /// <summary>PlayControl commands.</summary>
        public enum CommandType { Stop = 0, LiveStop = 1, Pause, FowardP, FowardM, FrameF, FrameR, XFowardP, XFowardM }
        #endregion

        #region イベント
        /// <summary>
        /// Each public event below adds and removes its handlers on one of these fields, which
        /// stays null until a handler is added.
        /// </summary>
        private EventHandler<ErrorArgs> cu;
        /// <summary>
        /// cv backs evMouseDown, cw evMouseUp, da evMouseDblclick and db evMouseWheel.
        /// </summary>
        private EventHandler<MouseArgs> cv, cw, cz, da, db, dc;
        private EventHandler<PlayStatusArgs> dd;
        private EventHandler<PSAPIPlayStatusArgs> de;
        private EventHandler<RecordStatus> df;
        private EventHandler<DownloadStatus> dg;
        private EventHandler<AlarmType> dh;
        private EventHandler<SearchStatus> di;

        public event EventHandler<ErrorArgs> evError { add { cu += value; } remove { cu -= value; } }
        public event EventHandler<MouseArgs> evMouseDown { add { cv += value; } remove { cv -= value; } }
        public event EventHandler<MouseArgs> evMouseUp { add { cw += value; } remove { cw -= value; } }
        public event EventHandler<MouseArgs> evMouseDblclick { add { da += value; } remove { da -= value; } }
        public event EventHandler<MouseArgs> evMouseWheel { add { db += value; } remove { db -= value; } }
        public event EventHandler<PSAPIPlayStatusArgs> evPSAPIPlayStatus { add { de += value; } remove { de -= value; } }
        public event EventHandler<RecordStatus> evRecordStatus { add { df += value; } remove { df -= value; } }
        #endregion

        #region フィールド
        private IContainer components = null;
        /// <summary>
        /// Null means closed. Open assigns it only after every step has succeeded, Close sets it
        /// back to null, and the setters below push a value to it only while it is set.
        /// </summary>
        private VISvr viServer = null;
        /// <summary>
        /// Filled by GetServerInformation during Open and cleared by Close.
        /// </summary>
        private Videoinsight.LIB.ServerInformation viServerInfo = null;
        /// <summary>
        /// ClearImage deletes the bitmap handle of each entry and then writes the entry back to the
        /// list.
        /// </summary>
        private List<MonitorInfoInternal> MonitorInfoList = new List<MonitorInfoInternal>();
        /// <summary>
        /// PlayControlByTime plays the first entry, error events pass the whole list, and Close
        /// empties it.
        /// </summary>
        private List<uint> EventTargetCameraID = new List<uint>();
        /// <summary>
        /// OnNewFrame reads this once per frame and drops frames unless it is LIVE or one of the
        /// playing states that IsPlaying lists.
        /// </summary>
        private MyStateType MyState = MyStateType.NO_OPERATION;
        /// <summary>
        /// UserName and Password are kept only in encoded form; their getters decode on each read,
        /// which is how Open receives them.
        /// </summary>
        private MyBase64str b64conv = new MyBase64str("utf-8");
        private string _IPAddr = "";
        private ushort _Port = 4011;
        private string _UserName = "";
        private string _Password = "";
        private int _HttpTimeout = 30;

        // 検索・再生
        private List<MetaData> MetaDataList = new List<MetaData>();
        private List<MetaData> MetaDataList_NoEndCut = new List<MetaData>();
        private SearchInfo MetaDataSearchInfo = default(SearchInfo);
        /// <summary>
        /// Cached next record boundary. CheckPlayingEventTime recomputes it whenever isValid is
        /// false and advances it each time a boundary is crossed.
        /// </summary>
        private RecordSeparatedTime NextPlayingEventTime = default(RecordSeparatedTime);
        /// <summary>
        /// UTC time of the last playback frame shown. OnPlaybackReachedEnd reports it as the end
        /// time.
        /// </summary>
        private DateTime PlayNow = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue means no sync time is set; MultiSyncPause resets it to that and
        /// MultiSyncTime sets it.
        /// </summary>
        private DateTime MultiSyncTimeDateTime = DateTime.MinValue;
        private DateTime OldestDate = new DateTime(2015, 12, 1, 0, 0, 0, DateTimeKind.Utc);
        private DateTime searchStart, searchStartRev;
        /// <summary>
        /// Frame time of the previous playback frame. With swFrameToFrame it sets how long
        /// OnNewFrame waits before showing the next frame; MinValue skips the wait.
        /// </summary>
        private DateTime prevPlayFrameTime = DateTime.MinValue;
        private string SearchResult = string.Empty;
        private int EnableCancelSearchResult = 0;
        private int Direction = DIRECTION_FORWARD;
        private int RequireFirstGetNextRecordEventTimeStartEnd = -1;
        private int _PlaySearchInterval = 86400, _RevPlaySearchInterval = 86400;
        private int _HispeedPlaySearchInterval = 86400, _HispeedRevPlaySearchInterval = 86400;
        private int _FramePlaySearchInterval = 86400, _FrameRevPlaySearchInterval = 86400;
        private int _SearchResultFilterEndTime = 60;
        private int PlayStatus = (int)PlayStatusArgs.statusValue.Stop;
        private bool SkipNewFrameForPause = false;
        private bool PlaybackNeedSleep = true;
        private bool PlaybackFrameControled = false;
        /// <summary>
        /// Set by MultiSyncPause to mark that the next play command follows a sync pause.
        /// </summary>
        private bool CalledMultiSyncPause = false;

        // 表示
        private IntPtr MyHWND = IntPtr.Zero;
        /// <summary>
        /// GDI bitmap handle of the playback image on screen. Only OnNewFrame and ClearImage
        /// replace it, always under CritDispImage, and they delete the old handle when they do.
        /// </summary>
        private IntPtr DispImage = IntPtr.Zero;
        /// <summary>
        /// Black 64x48 image built in the constructor.
        /// </summary>
        private Bitmap DispImageDummy;
        private DateTime LastDispTime = DateTime.MinValue;
        private int DispImage_CameraID = 0;
        private string _FrameTime = string.Empty;
        private int _DispMode = (int)DispModeType.Direct3D9;
        /// <summary>
        /// 0 keeps the image's aspect ratio in GetPicturePosition; any other value uses the whole
        /// client area.
        /// </summary>
        private int _PictureFitMode = 0;
        private int _ResolutionWidth = 0, _ResolutionHeight = 0;
        private int _PicturePosTopX = 0, _PicturePosTopY = 0, _PicturePosBottomX = 0, _PicturePosBottomY = 0;
        private AutoResetEvent areShowImage = new AutoResetEvent(false);
        /// <summary>
        /// Double buffer of live frames. OnNewFrame adds to index (FrameBuffersAccessibleIdx + 1) %
        /// 2 under lockObjFrameBuffersSwitch, so with the index at 0 new frames go into buffer 1.
        /// </summary>
        private List<FrameInfo>[] FrameBuffers = new List<FrameInfo>[] { new List<FrameInfo>(), new List<FrameInfo>() };
        private int FrameBuffersAccessibleIdx = 0;
        private object lockObjFrameBuffersSwitch = new object();
        private object lockObjDrawingDirectX = new object();
        private Dictionary<IntPtr, D3D9Info> DirectXGraphicsInfoTable = new Dictionary<IntPtr, D3D9Info>();
        private Dictionary<int, TitleOperaionInfo> TitleOperationInfoTable = new Dictionary<int, TitleOperaionInfo>();
        /// <summary>
        /// Guards DispImage and the DispImage of each MonitorInfoList entry, so that a handle is
        /// never read while it is being deleted or replaced.
        /// </summary>
        private UA.CRITICAL_SECTION CritDispImage = new UA.CRITICAL_SECTION();
        private bool d3dlost = false;
        /// <summary>
        /// 1 while a start of the display tasks is queued on the UI thread. StartShowImageIfStopped
        /// sets it with Interlocked.Exchange and the queued action clears it.
        /// </summary>
        private int showImageStarting = 0;

        // タスク・タイマー
        private CancellationTokenSource ctsShowImageManageTask, ctsShowImageTask, ctsWatingFrameToFrame;
        /// <summary>
        /// Measures the time since the last playback frame was shown; OnNewFrame subtracts it from
        /// the wait for the next frame.
        /// </summary>
        private Stopwatch swFrameToFrame = new Stopwatch();
        /// <summary>
        /// One-shot 3-second timer; the constructor wires its Elapsed event to
        /// OnElapsed_TimerPlaybackNeedSleepClear.
        /// </summary>
        private System.Timers.Timer TimerPlaybackNeedSleepClear = new System.Timers.Timer(3000) { AutoReset = false };

        // 受け渡すだけの設定値
        private bool _HardwareDecoding = true, _EnableRecvFrmBuffering = false, _Use2ndStream = false;
        private int _ImageSamplingSkip = 0, _PlaybackFrameCacheMaxNum = 10;
        #endregion

        #region デバッグ出力
        /// <summary>
        /// The Debugging* values are copied to the VISvr at Open (frame-receive and key-frame
        /// ones); the Stopwatch, string and counter fields below belong with them.
        /// </summary>
        public int DebuggingDispImageSetInterval = 0;
        public int DebuggingDoubleBufferSwitchingInterval = 0;
        public int DebuggingDurationKeyFrameToKeyFrame = 0;
        public int DebuggingFrameRecvInterval = 0;
        public int DebuggingFrameTimeDiffAndSleep = 0;
        public int DebuggingOnNewFrameInterval = 0;
        public int DebuggingOnNewFrameTimeStamp = 0;
        public int DebuggingPlay = 0;
        public int DebuggingShowImageCallInterval = 0;
        public int DebuggingShowImageElapsed = 0;
        public int DebuggingSleepingTime = 0;
        private Stopwatch swShowImage = new Stopwatch(), swShowImageElapsed = new Stopwatch(), swSleepingTime = new Stopwatch(), swDispImageSetInterval = new Stopwatch();
        private string strShowImage = string.Empty, strShowImageElapsed = string.Empty, strSleepingTime = string.Empty, strDispImageSetInterval = string.Empty, strFrameTimeDiffAndSleep = string.Empty;
        private int cntShowImage = 0, cntShowImageElapsed = 0, cntSleepingTime = 0, cntDispImageSetInterval = 0, cntFrameTimeDiffAndSleep = 0;
        #endregion

        #region プロパティー
        public string IPAddr { get { return _IPAddr; } set { _IPAddr = value; } }
        public ushort Port { get { return _Port; } set { _Port = value; } }
        /// <summary>
        /// Setting stores the Base64 form of the value, and getting decodes it again.
        /// </summary>
        public string UserName { get { return b64conv.Decode(_UserName); } set { _UserName = b64conv.Encode(value); } }
        public string Password { get { return b64conv.Decode(_Password); } set { _Password = b64conv.Encode(value); } }

        /// <summary>サーバー接続のタイムアウト値（秒単位）</summary>
        public int HttpTimeout
        {
            get { return _HttpTimeout; }
            // The value is in seconds, while VISvr takes milliseconds: 30 becomes a WaitTimeout of
            // 30000. It also applies to a session that is already open.
            set { _HttpTimeout = value; if (viServer != null) viServer.WaitTimeout = value * 1000; }
        }

        /// <summary>
        /// Switches for the individual control events; they are held here as ints.
        /// </summary>
        public int ErrorEnable { get; set; }
        public int MouseDownEnable { get; set; }
        public int MouseUpEnable { get; set; }
        public int MouseMoveEnable { get; set; }
        public int MouseWheelEnable { get; set; }
        public int ClickEnable { get; set; }
        public int DblclickEnable { get; set; }
        public int PlayStatusEnable { get; set; }
        public int PSAPIPlayStatusEnable { get; set; }
        public int RecordStatusEnable { get; set; }
        public int DownloadStatusEnable { get; set; }
        public int AlarmEnable { get; set; }
        public int SearchStatusEnable { get; set; }

        /// <summary>最後に表示したフレームの時刻（再生中は UTC）</summary>
        public string FrameTime { get { return _FrameTime; } set { _FrameTime = value; } }
        /// <summary>
        /// Starts as Invalid until a play status has been set.
        /// </summary>
        public int PSAPIPlayStatus { get; private set; } = (int)PSAPIPlayStatusArgs.StatusValue.Invalid;
        /// <summary>
        /// Playback pacing divides the frame-time gap by SpeedToPlaySpeedVal(Speed); 1 is the
        /// starting value.
        /// </summary>
        public int Speed { get; private set; } = 1;
        public int ResolutionWidth { get { return _ResolutionWidth; } }
        public int ResolutionHeight { get { return _ResolutionHeight; } }
        public int PicturePosTopX { get { return _PicturePosTopX; } }
        public int PicturePosTopY { get { return _PicturePosTopY; } }
        public int PicturePosBottomX { get { return _PicturePosBottomX; } }
        public int PicturePosBottomY { get { return _PicturePosBottomY; } }
        /// <summary>
        /// Read by GetPicturePosition: 0 letterboxes the image, any other value fills the control.
        /// </summary>
        public int PictureFitMode { get { return _PictureFitMode; } set { _PictureFitMode = value; } }

        /// <summary>描画方式（DispModeType の値）</summary>
        public int DispMode { get { return _DispMode; } set { _DispMode = value; } }

        public bool HardwareDecoding
        {
            get { return _HardwareDecoding; }
            // Takes effect on an open session at once; otherwise Open applies it. The four
            // properties that follow work the same way.
            set { _HardwareDecoding = value; if (viServer != null) viServer.UseHWCodec = value; }
        }
        public bool EnableRecvFrmBuffering
        {
            get { return _EnableRecvFrmBuffering; }
            set { _EnableRecvFrmBuffering = value; if (viServer != null) viServer.EnableRecvFrmBuffering = value; }
        }
        public bool Use2ndStream
        {
            get { return _Use2ndStream; }
            set { _Use2ndStream = value; if (viServer != null) viServer.Use2ndStream = value; }
        }
        public int ImageSamplingSkip
        {
            get { return _ImageSamplingSkip; }
            set { _ImageSamplingSkip = value; if (viServer != null) viServer.ImageSamplingSkip = value; }
        }
        public int PlaybackFrameCacheMaxNum
        {
            get { return _PlaybackFrameCacheMaxNum; }
            set { _PlaybackFrameCacheMaxNum = value; if (viServer != null) viServer.PlaybackFrameCacheMaxNum = value; }
        }

        /// <summary>
        /// Search intervals for each play mode, each 86400 by default.
        /// </summary>
        public int PlaySearchInterval { get { return _PlaySearchInterval; } set { _PlaySearchInterval = value; } }
        public int RevPlaySearchInterval { get { return _RevPlaySearchInterval; } set { _RevPlaySearchInterval = value; } }
        public int HispeedPlaySearchInterval { get { return _HispeedPlaySearchInterval; } set { _HispeedPlaySearchInterval = value; } }
        public int HispeedRevPlaySearchInterval { get { return _HispeedRevPlaySearchInterval; } set { _HispeedRevPlaySearchInterval = value; } }
        public int FramePlaySearchInterval { get { return _FramePlaySearchInterval; } set { _FramePlaySearchInterval = value; } }
        public int FrameRevPlaySearchInterval { get { return _FrameRevPlaySearchInterval; } set { _FrameRevPlaySearchInterval = value; } }
        public int SearchResultFilterEndTime { get { return _SearchResultFilterEndTime; } set { _SearchResultFilterEndTime = value; } }
        /// <summary>最新録画へ移動する時、録画末尾から戻る秒数</summary>
        public int GoToLastGoBackInterval { get; set; } = 10;

        // 値を保持するのみの設定
        public int BufferNum { get; set; }
        /// <summary>
        /// These values are only stored; nothing here passes them to the session.
        /// </summary>
        public int FastLiveMode { get; set; }
        public int FastPlayMode { get; set; }
        public int SleepMilliseconds { get; set; }
        public int AutoLowRateModeTime { get; set; }
        public int SetFrameFullrateTimerIntervalReversePlay { get; set; }
        public int GapClearImage { get; set; }
        public int SkipRecordGap { get; set; }
        public int AudioRcvEnable { get; set; }
        public int Volume { get; set; }
        public int Mute { get; set; }
        #endregion

        public UserVIAPI()
        {
            InitializeComponent();
            // The dummy image is cleared to black, because a new Bitmap starts out with all-zero
            // pixels.
            DispImageDummy = new Bitmap(64, 48, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(DispImageDummy))
            {
                g.Clear(Color.Black);
            }
            // The timer is wired once here, so its handler keeps working across Open and Close.
            TimerPlaybackNeedSleepClear.Elapsed += OnElapsed_TimerPlaybackNeedSleepClear;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The handle is cached so that the display tasks get it as a plain value captured on
            // the UI thread.
            MyHWND = this.Handle;
        }

        #region 接続
        /// <summary>
        /// サーバーに接続する（ログインとカメラ一覧の取得が終わるまで待つ）
        /// </summary>
        /// <returns>0：正常、負：エラー</returns>
        public int Open()
        {
            // Runs on the UI thread and blocks the calling thread until it finishes; the int
            // result comes back boxed through Invoke.
            if (InvokeRequired)
            {
                return (int)Invoke(new Func<int>(Open));
            }
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.Open()");
            // A second Open without a Close in between is reported as AlreadyOpened and leaves the
            // current session untouched.
            if (viServer != null)
            {
                return setEventError(ErrorType.AlreadyOpened, "", null);
            }
            try
            {
                // The timeout is passed in milliseconds, as HttpTimeout * 1000.
                VISvr svr = new VISvr(IPAddr, (short)Port, UserName, Password, true, HttpTimeout * 1000);
                // No metadata after construction means the login or the camera list failed, and
                // that is reported as an open error.
                if (svr.Metadata == null)
                {
                    return setEventError(ErrorType.OpenError, "[" + IPAddr + ":" + Port + "]", null);
                }
                // The settings are copied now because their setters skipped the push while
                // viServer was null.
                svr.WaitTimeout = HttpTimeout * 1000;
                svr.UseHWCodec = _HardwareDecoding;
                svr.EnableRecvFrmBuffering = _EnableRecvFrmBuffering;
                svr.Use2ndStream = _Use2ndStream;
                svr.ImageSamplingSkip = _ImageSamplingSkip;
                svr.PlaybackFrameCacheMaxNum = _PlaybackFrameCacheMaxNum;
                svr.DebuggingFrameRecvInterval = DebuggingFrameRecvInterval;
                svr.DebuggingDurationKeyFrameToKeyFrame = DebuggingDurationKeyFrameToKeyFrame;
                // The handlers are subscribed before viServer is set. OnNewFrame ignores frames
                // until MyState becomes LIVE or a playing state.
                svr.OnNewFrame += OnNewFrame;
                svr.OnServerDisconnect += OnServerDisconnect;
                svr.OnPlaybackReachedEnd += OnPlaybackReachedEnd;
                viServerInfo = svr.GetServerInformation();
                // Assigned last, so any failure above leaves the control closed and IsOpened
                // false.
                viServer = svr;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                // Any exception during setup is logged and turned into an OpenError carrying the
                // address and port.
                return setEventError(ErrorType.OpenError, "[" + IPAddr + ":" + Port + "]", null);
            }
            return 0;
        }

        /// <summary>
        /// 切断（ライブ・再生を止めてサーバーを手放す）
        /// </summary>
        public int Close()
        {
            if (InvokeRequired)
            {
                return (int)Invoke(new Func<int>(Close));
            }
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.Close()");
            if (viServer == null)
            {
                return setEventError(ErrorType.NotOpenedYet, "[Close]", null);
            }
            // Unsubscribing first means no new frame or end notice comes in while the streams are
            // being stopped.
            viServer.OnNewFrame -= OnNewFrame;
            viServer.OnServerDisconnect -= OnServerDisconnect;
            viServer.OnPlaybackReachedEnd -= OnPlaybackReachedEnd;
            // Both stops run while viServer is still set, before it is cleared below.
            StopLiveStream();
            StopPlaybackStream();
            myStateChange(MyStateType.NO_OPERATION);
            // Once cleared, PlayControlByTime reports a parameter error until a camera is chosen
            // again.
            EventTargetCameraID.Clear();
            viServer = null;
            viServerInfo = null;
            return 0;
        }

        public bool IsOpened()
        {
            return viServer != null;
        }
        #endregion

        #region 画像
        /// <summary>表示画像を消してダミー画像を表示する</summary>
        public void ClearImage()
        {
            // The handles are deleted under the lock so OnNewFrame cannot swap in a new one
            // halfway through.
            UA.EnterCriticalSection(ref CritDispImage);
            try
            {
                UA.DeleteObject(DispImage);
                DispImage = IntPtr.Zero;
                // The image of each registered monitor is cleared along with the control's own
                // image.
                for (int i = 0; i < MonitorInfoList.Count; i++)
                {
                    MonitorInfoInternal info = MonitorInfoList[i];
                    UA.DeleteObject(info.DispImage);
                    info.DispImage = IntPtr.Zero;
                    MonitorInfoList[i] = info;
                }
            }
            finally
            {
                UA.LeaveCriticalSection(ref CritDispImage);
            }
            // The repaint is requested after the lock is left, so painting can take the lock
            // itself.
            RequestRepaint();
        }

        /// <summary>表示中の画像の複製。画像が無ければ null。</summary>
        public Image SnapShot()
        {
            UA.EnterCriticalSection(ref CritDispImage);
            try
            {
                // FromHbitmap makes a separate GDI+ bitmap, so the caller owns and disposes the
                // result while DispImage stays valid.
                return DispImage == IntPtr.Zero ? null : Image.FromHbitmap(DispImage);
            }
            finally
            {
                UA.LeaveCriticalSection(ref CritDispImage);
            }
        }

        public bool IsExistSnapShotImage()
        {
            return DispImage != IntPtr.Zero;
        }

        /// <summary>表示中の画像を保存する（拡張子 .jpg/.jpeg/.png で形式を選び、それ以外は BMP）</summary>
        public int SaveImage(string fileName)
        {
            Image img = SnapShot();
            if (img == null)
            {
                return setEventError(ErrorType.APIError, "[SaveImage] no image.", EventTargetCameraID.ToArray());
            }
            try
            {
                // The extension is lowercased, so "A.JPG" saves as JPEG; any other extension, such
                // as ".gif", saves as BMP under the given name. A null name makes ToLowerInvariant
                // throw, and that is reported as an Exception error.
                string ext = Path.GetExtension(fileName).ToLowerInvariant();
                ImageFormat format = (ext == ".jpg" || ext == ".jpeg") ? ImageFormat.Jpeg : (ext == ".png" ? ImageFormat.Png : ImageFormat.Bmp);
                img.Save(fileName, format);
            }
            catch (Exception ex)
            {
                return setEventError(ErrorType.Exception, ex.ToString(), EventTargetCameraID.ToArray());
            }
            finally
            {
                // The copy from SnapShot is disposed on both the success path and the error path.
                img.Dispose();
            }
            return 0;
        }

        /// <summary>画像の表示位置を PicturePos* に求める。0：正常、-1：画像無し</summary>
        public int GetPicturePosition()
        {
            // Width and height stay 0 until OnNewFrame has shown a playback frame, so until then
            // the result is -1.
            if (_ResolutionWidth <= 0 || _ResolutionHeight <= 0)
            {
                return -1;
            }
            // Without aspect fitting the picture fills the client area: a 640x480 client gives top
            // (0,0) and bottom (640,480).
            int x = 0, y = 0, w = ClientSize.Width, h = ClientSize.Height;
            if (_PictureFitMode == 0)
            {
                CalcKeepRatioPosSize(_ResolutionWidth, _ResolutionHeight, ClientSize.Width, ClientSize.Height, out x, out y, out w, out h);
            }
            _PicturePosTopX = x;
            _PicturePosTopY = y;
            // Bottom is top plus size, so it is one past the last pixel of the picture.
            _PicturePosBottomX = x + w;
            _PicturePosBottomY = y + h;
            return 0;
        }

        /// <summary>
        /// 表示文字の登録（command 0 で消去、それ以外で表示）。モニタ登録中はカレントモニタの表示文字。
        /// </summary>
        public int TitleOperation(int id, int command, string text, int xPosition, int yPosition, int align, string font, int fontSize, int foreColor, int borderColor, int style)
        {
            // A null table means there is no table to write to, as the ParameterError below
            // reports when no current monitor is set.
            Dictionary<int, TitleOperaionInfo> table = GetTitleOperationInfo();
            if (table == null)
            {
                return setEventError(ErrorType.ParameterError, "no current monitor.", null);
            }
            if (command == 0)
            {
                // Command 0 removes the title; an id that is not present is ignored and no error
                // is raised.
                table.Remove(id);
            }
            else
            {
                // Any other command replaces the entry with the same id. Null text or font is
                // stored as an empty string.
                table[id] = new TitleOperaionInfo
                {
                    command = command, text = text ?? string.Empty, xPosition = xPosition, yPosition = yPosition, align = align,
                    font = font ?? string.Empty, fontSize = fontSize, foreColor = foreColor, borderColor = borderColor, style = style
                };
            }
            RequestRepaint();
            return 0;
        }

        private void RequestRepaint()
        {
            // Without a window handle there is nothing to paint, and BeginInvoke could not post
            // anyway.
            if (!IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                // BeginInvoke is used so that frame threads never wait for the UI thread.
                BeginInvoke(new Action(Invalidate));
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>ライブ表示タスクが止まっていれば UI スレッドで起動する</summary>
        private void StartShowImageIfStopped()
        {
            // Returns early if the tasks are already started, there is no handle yet, or a start
            // is already queued. The Interlocked exchange lets only one of several concurrent
            // frame callbacks queue the start.
            if (ctsShowImageManageTask != null || !IsHandleCreated || Interlocked.Exchange(ref showImageStarting, 1) == 1)
            {
                return;
            }
            BeginInvoke(new Action(() =>
            {
                showImageStarting = 0;
                // Checked again on the UI thread, because the state may have left LIVE or the
                // tasks may have started while the action was queued.
                if (ctsShowImageManageTask != null || MyState != MyStateType.LIVE)
                {
                    return;
                }
                // Each task gets its token source in a local, so it keeps its own token even after
                // these fields are replaced.
                CancellationTokenSource ctsManage = ctsShowImageManageTask = new CancellationTokenSource();
                CancellationTokenSource ctsShow = ctsShowImageTask = new CancellationTokenSource();
                IntPtr hWnd = MyHWND;
                // LongRunning gives each display loop its own thread instead of a pool thread.
                Task.Factory.StartNew(() => ShowImageManageTask(ctsManage.Token, hWnd), ctsManage.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                Task.Factory.StartNew(() => ShowImageTask(ctsShow.Token, hWnd), ctsShow.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }));
        }
        #endregion

        #region 再生
        /// <summary>指定時刻から再生し直す（現在の対象カメラ）</summary>
        public int PlayControlByTime(string time)
        {
            if (InvokeRequired)
            {
                return (int)Invoke(new Func<string, int>(PlayControlByTime), new object[] { time });
            }
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.PlayControlByTime(" + time + ")");
            if (viServer == null)
            {
                return setEventError(ErrorType.NotOpenedYet, "[PlayControlByTime]", null);
            }
            // With no target camera or an empty time, nothing is played and a ParameterError is
            // raised.
            if (EventTargetCameraID.Count < 1 || string.IsNullOrEmpty(time))
            {
                return setEventError(ErrorType.ParameterError, "[PlayControlByTime] no camera or time.", null);
            }
            // Only the first target camera is replayed from the given time.
            return Play(EventTargetCameraID[0], time);
        }

        /// <summary>同期再生の待機：再生を一時停止し、次の PlayControl を同期時刻からの再生にする</summary>
        public int MultiSyncPause()
        {
            if (InvokeRequired)
            {
                return (int)Invoke(new Func<int>(MultiSyncPause));
            }
            if (viServer == null)
            {
                return setEventError(ErrorType.NotOpenedYet, "[MultiSyncPause]", null);
            }
            // Only active playback is paused. In any other state only the sync fields below
            // change.
            if (MyState == MyStateType.PLAY_GOING || MyState == MyStateType.PLAY_SEARCHING)
            {
                viServer.Pause();
                myStateChange(MyStateType.PLAY_PAUSE);
            }
            // The old sync time is cleared, so a later MultiSyncTime has to set a new one.
            MultiSyncTimeDateTime = DateTime.MinValue;
            CalledMultiSyncPause = true;
            return 0;
        }

        /// <summary>同期再生の時刻（"U" 付きは UTC）を設定する</summary>
        public int MultiSyncTime(string syncTime, int isDst)
        {
            try
            {
                // A time that String2DateTimeUTC rejects is reported as a ParameterError with the
                // exception's message.
                MultiSyncTimeDateTime = String2DateTimeUTC(syncTime);
            }
            catch (Exception ex)
            {
                return setEventError(ErrorType.ParameterError, ex.Message, null);
            }
            return 0;
        }

        private static bool IsPlaying(MyStateType st)
        {
            // LIVE and NO_OPERATION are not playing states; every PLAY_* state listed here is.
            return st == MyStateType.PLAY_SEARCHING || st == MyStateType.PLAY_GOING || st == MyStateType.PLAY_PAUSE || st == MyStateType.PLAY_END
                || st == MyStateType.PLAY_JUMPSEARCH || st == MyStateType.PLAY_NEXTFRAME_READY || st == MyStateType.PLAY_PREVFRAME_READY;
        }

        /// <summary>再生位置が録画の境目を越えたら録画ステータス（開始・終了）を通知する</summary>
        private void CheckPlayingEventTime(DateTime now)
        {
            // The boundary is looked up only when none is cached, so most frames cost just the
            // comparison below.
            if (!NextPlayingEventTime.isValid)
            {
                NextPlayingEventTime = GetNextRecordEventTime(now, MetaDataList, Direction);
            }
            RecordSeparatedTime cur = NextPlayingEventTime;
            // MinValue means there is no further boundary. Otherwise it waits while the position
            // has not reached the boundary: now < boundary going forward, boundary < now going
            // backward.
            if (cur.dt == DateTime.MinValue || (Direction == DIRECTION_FORWARD ? now < cur.dt : cur.dt < now))
            {
                return;
            }
            // The search restarts 1 ms past the boundary just crossed, in the play direction, so
            // the same boundary is not found again.
            NextPlayingEventTime = GetNextRecordEventTime(cur.dt.AddMilliseconds(Direction == DIRECTION_FORWARD ? 1 : -1), MetaDataList, Direction);
            // Reports whether the crossed boundary starts or ends a recording, along with its time
            // and the time of the next boundary.
            setEventRecordStatus(cur.isStart ? RecordStatus.recTypeValue.start : RecordStatus.recTypeValue.end, cur.dt, NextPlayingEventTime.dt);
        }
        #endregion

        #region VISvr イベント
        /// <summary>
        /// 復号済みフレーム（24bit、行は4バイト境界）の受信。ライブは表示タスクのバッファへ、
        /// 再生はフレーム時刻の間隔を空けて直接表示する。
        /// </summary>
        private void OnNewFrame(IntPtr frame, int length, int width, int height, int cameraID, DateTime frameTime)
        {
            // The state is read once, so the checks and the branch below all see the same value.
            MyStateType st = MyState;
            if (st != MyStateType.LIVE && !IsPlaying(st))
            {
                return;
            }
            IntPtr hBmp;
            // Mono's System.Drawing reads a buffer handed to Bitmap(.., scan0) as 32-bit pixels (colours rotated, nothing
            // drawn), so the rows are copied into the bitmap's own pixels, whose rows are padded to 4 bytes as well
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                // The length uses the padded row stride: a 3-pixel row of 9 bytes is padded to 12,
                // so a 3x2 frame copies 24 bytes.
                byte[] pixels = new byte[VIDecodingSession.GetStride(width, PixelFormat.Format24bppRgb) * height];
                // Marshal.Copy has no pointer-to-pointer form, so the frame goes through a managed
                // array into the locked bitmap bits.
                Marshal.Copy(frame, pixels, 0, pixels.Length);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                bmp.UnlockBits(data);
                // GetHbitmap creates a separate GDI bitmap, so the Bitmap can be disposed at the
                // end of the using block while the handle lives on.
                hBmp = bmp.GetHbitmap();
            }

            if (st == MyStateType.LIVE)
            {
                lock (lockObjFrameBuffersSwitch)
                {
                    // New frames go into the back buffer under the switch lock, so the display
                    // side can swap the two buffers without losing a frame.
                    FrameBuffers[(FrameBuffersAccessibleIdx + 1) % 2].Add(new FrameInfo { frame = hBmp, width = width, height = height, cameraID = cameraID, frameTime = frameTime });
                }
                // A live frame that arrives while the display tasks are stopped starts them.
                StartShowImageIfStopped();
                return;
            }

            // 再生：サーバー時刻を UTC に戻す
            DateTime utc = frameTime.AddMinutes(-GetServerTimeZone());
            // There is no wait for the first frame, or right after prevPlayFrameTime is reset.
            if (swFrameToFrame.IsRunning && prevPlayFrameTime != DateTime.MinValue)
            {
                // Wait = frame-time gap / speed value - time already spent. Frames 100 ms apart at
                // speed value 1, with 30 ms elapsed, wait 70 ms. Abs covers reverse play, where
                // the gap is negative.
                int wait = (int)(Math.Abs((utc - prevPlayFrameTime).TotalMilliseconds) / SpeedToPlaySpeedVal(Speed) - swFrameToFrame.ElapsedMilliseconds);
                // Waits of 2000 ms or more are skipped, so a gap in the recording shows the next
                // frame at once.
                if (0 < wait && wait <= 2000)
                {
                    // The source is kept in a field so another thread can cut the wait short.
                    // Cancelling makes Wait throw AggregateException, which is swallowed so the
                    // frame is still shown.
                    CancellationTokenSource cts = ctsWatingFrameToFrame = new CancellationTokenSource();
                    try
                    {
                        Task.Delay(wait, cts.Token).Wait();
                    }
                    catch (AggregateException)
                    {
                    }
                }
            }
            // The stopwatch restarts after the wait, so the next gap is measured from this frame's
            // display.
            swFrameToFrame.Restart();
            prevPlayFrameTime = utc;

            UA.EnterCriticalSection(ref CritDispImage);
            try
            {
                // The old handle is deleted as the new one takes its place, so exactly one
                // playback image handle is kept.
                UA.DeleteObject(DispImage);
                DispImage = hBmp;
            }
            finally
            {
                UA.LeaveCriticalSection(ref CritDispImage);
            }
            PlayNow = utc;
            _FrameTime = utc.ToString(YYYYMMDDHHMMSSFFF);
            _ResolutionWidth = width;
            _ResolutionHeight = height;
            DispImage_CameraID = cameraID;
            LastDispTime = DateTime.UtcNow;
            // Each frame may cross a record boundary, so the check runs on every playback frame.
            CheckPlayingEventTime(utc);
            RequestRepaint();
        }

        private void OnServerDisconnect(VISvr.DisconnectSituation ds)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.OnServerDisconnect[" + ds.ToString() + "]");
            // The error is raised on the thread that reported the disconnect, with the server
            // address and the target cameras.
            setEventError(ErrorType.ServerDisconnect, "[" + IPAddr + ":" + Port + "]", EventTargetCameraID.ToArray());
        }

        private void OnPlaybackReachedEnd()
        {
            if (InvokeRequired)
            {
                // Posted without waiting, so the server's thread can go on.
                BeginInvoke(new Action(OnPlaybackReachedEnd));
                return;
            }
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.OnPlaybackReachedEnd()");
            // The end is reported only while playback is going or searching. A paused or already
            // ended play gets no second end notice.
            if (MyState == MyStateType.PLAY_GOING || MyState == MyStateType.PLAY_SEARCHING)
            {
                // The end time is the last shown frame; MinValue says there is no next boundary.
                setEventRecordStatus(RecordStatus.recTypeValue.end, PlayNow, DateTime.MinValue);
                myStateChange(MyStateType.PLAY_END);
            }
        }
        #endregion

        #region マウス
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Each override calls the base first, so ordinary Control event handlers still fire,
            // then raises the matching API event through its setEvent* method.
            base.OnMouseDown(e);
            setEventMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            setEventMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            setEventMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            setEventMouseWheel(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            setEventClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            setEventDblClk(e);
        }
        #endregion
    }
}

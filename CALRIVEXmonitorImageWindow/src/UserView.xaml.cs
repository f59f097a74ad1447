/*
 * Declares the state of a WPF user control that shows one camera view: timer values, device type
 * codes, range limits for face tracking, privacy-mask visibility, OSD and retry timers, and the
 * events the view raises to its host. Most members are plain stored fields and auto-properties;
 * the only logic is in a few read-only properties. MaskShow summarises the per-mask visibility
 * map, IsFaceWorking reports whether a face-detect window exists, and bgwIsBusy passes on the
 * background worker's busy flag. The class also implements IDisposable and embeds Windows Forms
 * content through WindowsFormsHost controls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.monitor.InformationBar;
using CALRIVEX.Lib.Common;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.VIApi;
using System.Net.Sockets;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Resources;
using CALRIVEX.Lib.RegistryAccess;
using Lib_FaceTracking;
using System.Drawing;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using System.Runtime.Remoting.Contexts;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Data;

using System.Windows.Forms.Integration;


namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// ユーザビュー
    /// </summary>
    public partial class UserView : UserControl, IDisposable
    {

        #region 定数
        private const int TIMER_INTERVAL = 1000;

        /// <summary>
        /// Device type codes; _DeviceType starts at DeviceType_ASR500 (500), so a view counts as
        /// that device until it is set to DeviceType_VISVR (600).
        /// </summary>
        public const int DeviceType_ASR500 = 500;
        public const int DeviceType_VISVR = 600;

        private const int TIMER_RESOLVEHOST_VAL = 5000;
        #endregion

        #region 定数
        /// <summary>
        /// Each MIN/MAX/DEFAULT group bounds one face-tracking setting. Frame selection runs from 1
        /// to 15 with a default of 8. The track interval runs from 200 to 1000, and its default
        /// equals the minimum. The track duration has only a lower bound of 1000, with a default of
        /// 5000. The image threshold has a minimum and a default of 0.
        /// </summary>
        private const int MIN_SELECT_FRAME_NUMBER = 1;
        private const int MAX_SELECT_FRAME_NUMBER = 15;
        private const int DEFAULT_SELECT_FRAME_NUMBER = 8;
        private const int MIN_FACE_TRACK_INTERVAL = 200;
        private const int MAX_FACE_TRACK_INTERVAL = 1000;
        private const int DEFAULT_FACE_TRACK_INTERVAL = 200;
        private const int MIN_FACE_TRACK_DURATION = 1000;
        private const int DEFAULT_FACE_TRACK_DURATION = 5000;
        private const int MIN_FACE_IMAGE_THRESHOLD = 0;
        private const int DEFAULT_FACE_IMAGE_THRESHOLD = 0;
        private const int MIN_TIMER_INTERVAL = 10;
        private const int MCT_MAX_DETECT_NUM = 256;
        private const int FACE_DETECT_BORDER = 8388608;
        private const int SelectAreaColor = 31999;
        #endregion
        private const int RETRYTIMER_INTERVAL = 1000;

        /// <summary>
        /// Fixed model name strings for the fisheye four-stream and 4K cropping models.
        /// </summary>
        private const String ModelStr_Fisheye4Stream = "Fisheye:4 Stream";
        private const String ModelStr_4KCropping = "4K:Cropping";

        /// 設定表示フラグ trueの時テレメトリを受け取らない
        private bool _SettingDisp = false;

        /// テレメトリ黒画面表示
        private bool _SettingBlackDisp = false;

        /// Camera CH No
        private Int32 _CH = 0;

        /// Connect Flag
        private bool _Connect = false;

        /// <summary>
        /// Reads bgw.IsBusy directly, so bgw must be assigned before this is queried; the field
        /// starts as null.
        /// </summary>
        public bool bgwIsBusy { get { return bgw.IsBusy; } }

        public String strTitle { get; set; }
        public String strScreenID { get; set; }
        public String strCamTitle { get; set; }

        public int osdFontSize { get; set; }

        private ClsPSAPISetting l_ViewPSAPISet;

        /// <summary>
        /// Plain pass-through to l_ViewPSAPISet with no validation, so null is stored as given.
        /// </summary>
        public ClsPSAPISetting ViewPSAPISet
        {
            get { return l_ViewPSAPISet; }
            set { l_ViewPSAPISet = value; }
        }
        public int m_DayFormat { get; set; }
        public int m_TimeFormat { get; set; }
        public String m_CaltureName { get; set; }

        /// <summary>
        /// Time of recording
        /// </summary>
        private string m_RecoderTime = "";

        public int viewNum { get; set; }

        public String SpecialPlayTime { get; set; }

        public bool SyncConnect { get; set; }

        public bool NowSetting { get; set; }

        public CALRIVEX.Lib.RemoteTransObject.clsMultiCastAutoStart m_MultiCastAutoStart { get; set; }

        public String Model { get; set; }

        public Dictionary<string, string> AudioRecep { get; set; }
        public Dictionary<string, string> AudioTrans { get; set; }

        public List<ClsPrivacyMask> PrivacyMaskInView { get; set; }

        /// <summary>
        /// Reference resolution: 640 wide, with 480 high for 4:3 (640/480) and 360 high for 16:9
        /// (640/360).
        /// </summary>
        private static int StdResX
        {
            get { return 640; }
        }

        public static int StdResYNormal
        {
            get { return 480; }
        }

        public static int StdResYWide
        {
            get { return 360; }
        }

        /// <summary>
        /// True as soon as any entry in MaskVisible is true, for example {1:false, 2:true} gives
        /// true; an empty map gives false. MaskVisible must be assigned first because it starts
        /// unset.
        /// </summary>
        public bool MaskShow
        {
            get
            {
                foreach (bool visible in MaskVisible.Values)
                {
                    if (visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int INetMode { get; set; }

        public int HlsState { get; set; }

        public bool blackPicture { get; set; }

        public int curVISVRCamID { get; set; }

        private ClsOutputLog lOutLog;

        BackgroundWorker bgw = null;

        UserEvAPI userEvAPI;
        UserVIAPI userViAPI;

        DispatcherTimer playtimer;
        DispatcherTimer playConfirmTimer;

        /// Time zone
        private int TimeZonePSAPI;

        DispatcherTimer TextInfoOSDTimer;
        DispatcherTimer ScreenIDOSDTimer;
        DispatcherTimer CameraTitleOSDTimer;
        DispatcherTimer MaskHiddenTimer;

        /// <summary>
        /// Retry counters, one for each OSD timer and for the mask-hidden timer above, kept as
        /// separate fields so each timer counts its own attempts.
        /// </summary>
        int nTextInfoRetryCount;
        int nScreenIDRetryCount;
        int nCameraTitleRetryCount;
        int nMaskHiddenRetryCount;

        DispatcherTimer RetrySetPSAITimer;

        short PushedMouseButton;
        private bool Box1IsVisible;

        /// <summary>
        /// Mask data list and a visibility map keyed by int; MaskShow reads only the map, not the
        /// list.
        /// </summary>
        private List<MaskingData> MaskData;

        private Dictionary<int, bool> MaskVisible;

        private Position mAspectRate;

        public List<string> IproForDragzoom;

        /// <summary>
        /// Mouse state kept between events: button-down flag, double-click flag and time, and the
        /// last mouse arguments.
        /// </summary>
        private bool blnMouseBottunDown = false;
        private bool isDoubleClick = false;
        private int doubleClickTime = 0;
        private OnMouseArgs eTemp;
        private String _strHostName;
    
        /// <summary>
        /// ASR-500の場合のカメラ情報を格納するテーブル
        /// </summary>
        public DataTable nowASR500CamID;

        /// <summary>
        /// MonitorView.WindowNumber 
        /// Winformsﾓﾆﾀ画面のWindowNumber
        /// UserView_SizeChanged()にてEmbedded.WindowNumberを呼び出すとエラーが発生する為、この対策(_MonitorWindowNumberを取得する)
        /// Winformsﾓﾆﾀ画面ﾌﾙｽｸﾘｰﾝ表示する際に正しく表示されない(画面左上に移動する)ため、取得対策も実施(_MonitorWindowNumberを更新する)
        /// </summary>
        private int monitorWindowNumber = 0;

        /// <summary>
        /// Only the frame-selection count starts at its default of 8. The interval, duration and
        /// threshold start at 0, which puts interval and duration below their minimums of 200 and
        /// 1000 until they are assigned.
        /// </summary>
        private int _faceSelectFrameNumber = DEFAULT_SELECT_FRAME_NUMBER;
        private int _faceTrackInterval = 0;
        private int _faceTrackDuration = 0;
        private int _faceImageThreshold = 0;

        /// <summary>
        /// Face tracking engine and its result collections, all null until created.
        /// </summary>
        private CMultiCameraTrackingAsm _multiCameraTracking = null;
        private Collection<DetectResultAsm> _colDetectResult = null;
        private Collection<int> _colShapeNumber = null;
        private Collection<DetectResultAsm> _colTrackResult = null;

        public event EventHandler FaceTrackingEndEvent;
        /// <summary>
        /// A Windows Forms timer, unlike the DispatcherTimers used for playback and OSD.
        /// </summary>
        private System.Windows.Forms.Timer _timerFaceTrack = null;          //12.7.3



        public event UCSetFaceImageCallDelegate FaceThumbOperateEventHandler;


        /// <summary>
        /// Created with the control but not started here; it measures nothing until Start is
        /// called.
        /// </summary>
        private System.Diagnostics.Stopwatch _stopWatch = new System.Diagnostics.Stopwatch();

        private FaceDetectWindow _faceDetectWindow = null;      //12.7.3
        private bool _isFace = false;
        private bool _isFaceReg = false;        //12.7.3　テレメ経由で登録状態の取得追加（2011/7/5）
        private int _faceSearchMode = 0;


        private ThumbnailListWindow m_frmTlw;

        private System.Drawing.Point m_posFaceSelect;

        /// <summary>
        /// 末端PTZカメラがマスクビュー側に切り替わっていない場合true、切り替わっている場合はfalse
        /// </summary>
        private bool _isFisheye = false;


        /// <summary>
        /// Reports only whether _faceDetectWindow holds a reference; a window that exists but is
        /// hidden still counts as working.
        /// </summary>
        public bool IsFaceWorking
        {
            get
            {
                bool retVal = false;

                if (_faceDetectWindow != null)
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        public bool IsFaceKnowWho { get; set; }

        /// <summary>
        /// 視認性高度化ライセンスのふ
        /// </summary>
        private bool _isVisibilityEnhancementLicense = false;

        /// <summary>
        /// 視認性高度化権限のふ
        /// </summary>
        private bool _isVisibilityEnhancementAuthority = false;


        /// <summary>
        /// Flag named to inhibit bitmap image retrieval; it starts false.
        /// </summary>
        private bool _InhibitGetBitmapImage = false;


        /// <summary>
        /// Events raised to the host for play status, errors, mouse clicks, wheel, drag zoom, popup
        /// menus, recording state, image refresh and resolution changes.
        /// </summary>
        public event EventHandler<OnStatusArgs> MyUserViewPlayStatus;

        public event MyRecvHandler MyOnError;

        //+ユーザーがビューを左クリックした時のみ
        public event EventHandler<OnMouseArgs> MyUserViewClicked;

        public event EventHandler<OnMouseArgs> MyUserViewRButtonClicked;

        public event EventHandler<System.Windows.RoutedEventArgs> OnInforBarClick;

        public event EventHandler OnStopLive;

        public event EventHandler<OnRecordStatusArg> MyUserRecordStates;

        public event MyPlayStatusConfirmHandler MyPlayStatusConfirm;

        public event EventHandler<OnMouseArgs> MyUserDblClicked;
        public event EventHandler<OnMouseWArgs> MyUserViewMouseWheel;

        // Drag Zoom 時に必要な値をRecvViewに送る
        public event EventHandler<ClsDragZoom> MyDragZoom;


        public event MyPopupMenuHandler MyPopupMenu;
        

        public event EventHandler<NONEArgs> MyUserViewImageRefresh;
        public event EventHandler<EventArgs> MyOccuredChangeResolution;

        /// <summary>
        /// 解像度を変更した場合trueに設定する
        /// </summary>
        private bool _OccuredChangeResolution = false;

		bool m_blnStartFace = false;

        /// <summary>
        /// Defaults to the ASR500 code, 500.
        /// </summary>
        private int _DeviceType = (int)UserView.DeviceType_ASR500;  //ASR-500(15.3.17)

        private int _SelectState;

        public bool ASR500MulitLiveMonitorInfoRegisterd;


        /// <summary>
        /// 範囲選択枠表示状態 true：表示中 false：非表示中
        /// </summary>
        private bool _QuadPTZSelectAreaVisible = false;

        // 解像度切替時に末端PTZカメラのマスク切り替え待ち
        private DispatcherTimer SelectAreaFrameDispUpdateTimer = null;
        /// <summary>
        /// Counts attempts of SelectAreaFrameDispUpdateTimer while the view waits for the PTZ mask
        /// to switch after a resolution change.
        /// </summary>
        private int SelectAreaFrameDispUpdateRetryCount = 0;

        /// <summary>
        /// Installation method starts as Other until it is set.
        /// </summary>
        private InstallationMethodType _InstallationMethod = InstallationMethodType.Other;

        private bool _contentLoaded;
        /// <summary>
        /// Named elements of the view's layout, including three WindowsFormsHost controls for
        /// placing Windows Forms content inside WPF.
        /// </summary>
        internal UserView UsrView;
        internal Border viewBorder;
        internal Border AlarmBorder;
        internal Button Dummy_Button;
        internal Grid InformationBar;
        internal UserViewTitle UsrViewTitle;
        internal Grid ImageWindow;
        internal WindowsFormsHost windowsFormsHost1;
        internal WindowsFormsHost windowsFormsHost2;
        internal WindowsFormsHost windowsFormsHost3;
  
    }


}

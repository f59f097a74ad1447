using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Threading;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.monitor.WriteLog;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: the window's state, its constants and the numbers it exchanges.
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        #region constants
        /// <summary>Tiles of the window.</summary>
        private const int MAX_COUNT_VIEW = ClsMonitorLayout.ViewCount;
        /// <summary>Camera channel of a tile before one is assigned (channels count from 1).</summary>
        private const int DEFAULT_DISP_CH = 1;
        private const int DeviceType_ASR500 = UserView.DeviceType_ASR500;
        private const int DeviceType_VISVR = UserView.DeviceType_VISVR;
        /// <summary>Interval (ms) of the timer that restarts failed live tiles.</summary>
        private readonly int Retry_TIMER_INTERVAL = 10000;

        // Commands of synchronised playback (clsSyncPlayCmdNotification.PlayCmd)
        private const string STR_PLAY = "PLAY";
        private const string STR_PAUSE = "PAUSE";
        private const string STR_BPLAY = "BPLAY";
        private const string STR_FF = "FF";
        private const string STR_REW = "REW";
        private const string STR_NEXTFRAME = "NEXTFRAME";
        private const string STR_PREVFRAME = "PREVFRAME";
        private const string STR_GOTODATE = "GOTODATE";
        // Values of the CGI ASMCTRL SYNCPLAY parameter
        private const string STR_SYNC_START = "start";
        private const string STR_SYNC_STOP = "stop";
        /// <summary>Channel mask of a recorder in synchronised playback: one '0'/'1' per channel.</summary>
        private readonly string STR_SYNC_PLAYMASK = new string('0', 64);
        /// <summary>The frame time text of a tile ("yyyy/MM/dd HH:mm:ss"); only its length is used.</summary>
        private const string TIME_FORMAT_TEXT = "yyyy/MM/dd HH:mm:ss";
        #endregion

        #region enums
        /// <summary>Start-up message to the control process (EventNo / FunctionNo; 1 is an error event).</summary>
        private static class EventType
        {
            public enum EVENT_TYPE { EVENT_TYPE_MONITOR_WINDOW_NUMBER = 2 }
            public enum MONITOR_WINDOW_NUMBER { MONITOR_WINDOW_NUMBER_INITIALIZE = 1 }
        }

        /// <summary>Index into ClsCGIDecode.CGIPLAYStatus.</summary>
        private static class CGILib
        {
            public enum PlayStatus { CGI_PLAY = 1 }
        }

        /// <summary>Play icon of a tile (UserView.getPlayIconState); also the CGIPLAYStatus index.</summary>
        private enum ENUM_PLAYICON { STOP = 0, NORMAL = 1, REVERSE = 2, PAUSE = 3, FOWARDSTEP = 4, REVERSESTEP = 5 }
        /// <summary>Commands of UserView.PlayControl.</summary>
        private enum ENUM_PSAPI { STOP = 0, PAUSE = 3, FOWORD = 4, REVERSE = 5 }
        private enum ENUM_PLAY { PLAY = 0 }
        private enum ENUM_PLAY_STATUS { NULL = 0, RECORD = 1 }
        private enum ENUM_SPECIAL_PLAY_STATUS { NULL = 0 }
        /// <summary>Reconnect delay that PlayControl reports for a live tile that must reconnect.</summary>
        private enum ENUM_DISCONNECT_TIME { LIVE = -1 }
        private enum ENUM_OnRecordStatus { NORMAL = 0 }
        /// <summary>Short error codes of PlayControl (code / 10000000 * 1000 + code % 1000).</summary>
        private enum RESPONCE_ERRPR { RESPONCE_SUECESS = 0, CONNECT_ERROR = -2001 }
        private enum PlayCmd { Stop = 0, Pause = 1 }
        private enum CmdOption { Api = 1 }
        private enum PlayCmdTarget { NONE = 0 }
        private enum PlayState { Live = 0 }
        private enum ConnState { Offline = 0 }
        private enum DeviceType { VBVi = 0, VBXi = 1, VBXiR = 4 }
        /// <summary>How the recorders of a synchronised group are connected.</summary>
        private enum SyncConnectState { HDR = 1, NDR, NDRHDR }

        /// <summary>Function numbers (below 100) the window sends to the control process for synchronised playback.</summary>
        private enum ENUM_CGI_MONITOR_SYNC_PLAY_O { TVIEW_STOP = 33, SyncPlayRequest = 34 }

        /// <summary>
        /// Function numbers of the playback controller's buttons, sent to the control process, which
        /// answers with a SyncPlayCmdNotice; PlayBackController_Close (18) also tells it that the
        /// window's synchronised playback has stopped.
        /// </summary>
        public enum PlaybackControllerButtonticular
        {
            PlayBackController_Close = 18,
            PlayBackController_Play = 20,
            PlayBackController_Pause = 21,
            PlayBackController_BPlay = 22,
            PlayBackController_FF = 23,
            PlayBackController_REW = 24,
            PlayBackController_NextFrame = 25,
            PlayBackController_PrevFrame = 26,
        }
        #endregion

        #region fields
        private int MonitorWindowNumber;
        private ClsOutputLog OutputLog;
        private ClsClient mc;
        private ClsServer ms;
        private ClsCGIDecode CgiDecoeder;
        private List<UserView> UserViewCtrls;

        private DispatcherTimer processTimer;
        private DispatcherTimer RetryTimer;
        private DispatcherTimer chkMonStatusTimer;
        private DispatcherTimer NoticeMonitorTimer;
        private DispatcherTimer SyncPlayTimer;
        private DispatcherTimer RecRddControlTimer;
        private DispatcherTimer RestartPlayLiveTimer;

        private int[] UsrViewVisible;
        private int[] UsrViewConnecting;
        private int[] UsrViewSync;
        private int[] UsrViewPlayState;
        private int[] UserViewPlayStep;
        private int[] UsrViewTourStatus;
        private int[] _mpeg4PortNumber;

        // Health status: the recorder line ("IP:port") each tile plays from, and the state of each line
        private Dictionary<int, string> _HlsChkIPAPortList;
        private Dictionary<string, int> _HlsChkRecStatusList;
        // Redundant recorders: main recorder "IP:port" to "unit/logical ID", and the unit tables
        private Dictionary<string, int> _MainRecorderList;
        private DataTable _RecRddHistoryTable;
        private DataTable _RecRddStatusTable;
        private List<ClsPlaybackList> _RecRddPlaybackList;
        private Dictionary<string, UserEvAPI> ASR500MultiLiveCtrls;

        private string m_CaltureName;
        private int m_DayFormat;
        private int m_TimeFormat;
        private int mSmoothFastPlay;
        private int mSmoothFastLive;
        private int mDecBufferNum;
        private SyncConnectState nSyncConnectState;

        /// <summary>True while the control process drives the window (LoadViewSetting to Finish).</summary>
        private bool flgUseMonToCon;
        /// <summary>True from a tile selection sent to the control process until its answer.</summary>
        private bool flgNoticeMonSelect;
        private bool playbackControllerStart;
        /// <summary>Privacy masks are shown in playback too (registry Monitor\PrivacyMaskOnPlay).</summary>
        private bool blnPrivacyMaskOnPlay;
        private bool _isFace;
        private bool _isFisheye;
        private bool _isVisibilityEnhancementLicense;
        private bool _isVisibilityEnhancementAuthority;
        private int UserID;

        private DataTable ASR500CamID;
        private DataTable VISVRCamID;
        private List<ClsImageInfo> ImageInfoList;
        private Dictionary<string, ClsCroppingInfo> CroppingInfos;
        private ClsCroppingCommonSettingBase CroppingCommonInfo;

        private DIV Now_Div_Id = DIV.DIV_1;
        private int Now_Disp_Pattern = 1;
        /// <summary>Division and pattern to return to from a maximised tile; null when none is maximised.</summary>
        private int[] maxScreenRestore;

        /// <summary>The first fatal visibility-enhancement error and its detail; 0 while none occurred.</summary>
        private int VEFatalErrorOccurred;
        private int VEFatalErrorOccurredDetail;
        /// <summary>Visibility enhancement chosen per tile in the select window.</summary>
        private bool[] VESelected = new bool[MAX_COUNT_VIEW];
        private VESelectWindow VESelectWindow;
        private FisheyeControl fisheyeControl;
        #endregion
    }
}

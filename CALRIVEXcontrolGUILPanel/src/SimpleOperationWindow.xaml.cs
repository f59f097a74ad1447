/*
 * Runs a WPF window with two tabs: a monitor-control tab whose layouts are filled from server
 * monitor/camera XML, and a cropping tab that shows snapshots and edits cropping areas.
 * Child-control events are relayed out through the window's own events, while the owner pushes
 * data in through properties and Set methods. Two DispatcherTimers are started on Loaded and
 * stopped on Closing: one asks the cropping control to fetch an image, the other refreshes every
 * layout. Layout refreshes read XML on a background task and apply it on the UI thread, and
 * _tasksLayoutUpdate tracks lookups in flight so on-demand refreshes can be skipped. The window
 * size is remembered only while the cropping tab is not forcing size-to-content.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CALRIVEX.control.GUI.LPanel
{
    public partial class SimpleOperationWindow : Window
    {
        #region Event

        /// <summary>
        /// 画像の取得を要求するイベント
        /// </summary>
        public event EventHandler<RequireImageEventArgs> OnRequireImage;

        /// <summary>
        /// 画像のクロッピング設定を通知するイベント
        /// </summary>
        public event EventHandler<CroppingSettingEventArgs> OnNotifyCroppingSetting;

        /// <summary>
        /// Raised when the monitor-control tab signals a separation change; the window only relays
        /// it and keeps the original sender rather than substituting itself.
        /// </summary>
        public event EventHandler OnSeparateChange;

        /// <summary>
        /// モニタ選択を通知するイベント
        /// </summary>
        public event SimpleOperationMointorSelectEventHandler OnMonitorSelect;

        /// <summary>
        /// カメラ選択を通知するイベント
        /// </summary>
        public event SimpleOperationCameraSelectEventHandler OnCameraSelect;

        /// <summary>
        /// Raised from Window_Closing with empty EventArgs, after both timers have been stopped and
        /// before the monitor control is told that the window is closing.
        /// </summary>
        public event EventHandler OnNotifyMonitorControlSetting;
        /// <summary>
        /// Raised on every tick of the layout timer while the window is visible, right after all
        /// layouts have been queued for refresh.
        /// </summary>
        public event EventHandler OnRequireCheckDisplayableCroppingSetting;

        #endregion Event

        #region Delegate

        /// <summary>
        /// Signature of the lookup used by GetGroupInfo; area is passed as a decimal string and lid
        /// as the monitor ID padded to four digits, so area 3, monitor 12 gives "3" and "0012".
        /// Only the title output is used by this class.
        /// </summary>
        public delegate bool GetGroupInfoDelegate(string area, string lid, out List<MonitorItem> items, out string devId, out string title, out string devType, out int homemonitorgroupidx);

        #region MonitorInfo構造体の定義

        /// <summary>
        /// モニタ情報を管理する構造体
        /// </summary>
        public struct MonitorInfo
        {
            /// <summary>
            /// モニタ論理ID
            /// </summary>
            public string LogicalID;

            /// <summary>
            /// モニタタイトル
            /// </summary>
            public string Title;

            /// <summary>
            /// カメラID
            /// </summary>
            public string CameraID;

            /// <summary>
            /// カメラモデル名
            /// </summary>
            public string CameraModel;

            /// <summary>
            /// エリアID
            /// </summary>
            public string AreaID;
        }
        #endregion MonitorInfo構造体の定義

        #region MonDevInfo構造体の定義

        /// <summary>
        /// モニタ情報とカメラリスト情報を管理する構造体
        /// </summary>
        public struct MonDevInfo
        {
            /// <summary>
            /// Model
            /// ※グループマップの場合は無し。個別マップのみ情報を取得できる。
            /// </summary>
            public string Model;

            /// <summary>
            ///DivScreen
            /// </summary>
            public string DivScreen;

            /// <summary>
            ///DivPattern
            /// </summary>
            public string DivPattern;

            /// <summary>
            /// モニタ情報
            /// </summary>
            public List<MonCamInfo> MonCamInfos;
        }
        #endregion MonDevInfo構造体の定義

        #region MonInfo構造体の定義

        /// <summary>
        /// モニタ情報を管理する構造体
        /// </summary>
        public struct MonCamInfo
        {
            /// <summary>
            /// SWタイプ
            /// </summary>
            public string SWType;

            /// <summary>
            /// デバイスID
            /// </summary>
            public string DevId;

            /// <summary>
            /// モニタ論理ID
            /// </summary>
            public string LogicalID;

            /// <summary>
            /// エリアID
            /// </summary>
            public string AreaID;

            /// <summary>
            /// カメラ論理ID
            /// </summary>
            public string CamLogicalID;

            /// <summary>
            /// ビデオの状態
            /// </summary>
            public string VideoState;

            /// <summary>
            /// Filled from the MonDev attribute of a MonCamInfo element in GetMonDevInfo; like the
            /// other string fields, it is null when that attribute is absent.
            /// </summary>
            public string MonDev;

            /// <summary>
            /// モニタリング状態
            /// </summary>
            public string MonState;

            /// <summary>
            /// アラーム状態
            /// </summary>
            public string AlmState;

            /// <summary>
            /// DevIdで入ってくるタイプ
            /// </summary>
            public enum MonDevType : int
            {
                /// <summary>
                /// アラーム
                /// </summary>
                ALM = 0,

                /// <summary>
                /// K
                /// </summary>
                K = 1,

                /// <summary>
                /// S
                /// </summary>
                S = 2,

                /// <summary>
                /// EVT
                /// </summary>
                EVT = 3,

                /// <summary>
                /// GRP
                /// </summary>
                GRP = 4,

                /// <summary>
                /// なし
                /// </summary>
                None = 5
            }

            /// <summary>
            /// ビデオの状態
            /// </summary>
            public enum VideoStateType : int
            {
                /// <summary>
                /// ライブ
                /// </summary>
                LIVE = 0,

                /// <summary>
                /// 再生状態
                /// </summary>
                PLAYBACK,

                /// <summary>
                /// 一時停止状態
                /// </summary>
                PAUSE,

                /// <summary>
                /// 不明
                /// </summary>
                UNKNOWN
            }

            /// <summary>
            /// モニタリング状態
            /// </summary>
            public enum MonStateType : int
            {
                /// <summary>
                /// マルチ録画制御
                /// </summary>
                MTR = 0,

                /// <summary>
                /// マルチ再生制御
                /// </summary>
                MTP,

                /// <summary>
                /// グループ録画制御
                /// </summary>
                GTR,

                /// <summary>
                /// グループ再生制御
                /// </summary>
                GTP,

                /// <summary>
                /// PTZ制御権取得中
                /// </summary>
                GPS,

                /// <summary>
                /// Archive再生中
                /// </summary>
                DVR,

                /// <summary>
                /// パターンなし
                /// </summary>
                NML
            }

            /// <summary>
            /// アラーム状態
            /// </summary>
            public enum AlmStateType : int
            {
                /// <summary>
                /// アラーム状態
                /// </summary>
                ALM = 0,

                /// <summary>
                /// なし
                /// </summary>
                None = 1
            }
        }
        #endregion MonInfo構造体の定義

        #region TabItemFlag 列挙型の定義

        /// <summary>
        /// Bit flags for SetTabItemVisibility; ALL sets every bit, so HasFlag is true for both
        /// MonitorControl and Cropping, while None matches neither.
        /// </summary>
        [Flags]
        public enum TabItemFlag : uint
        {
            None           = 0x00,
            MonitorControl = 0x01,
            Cropping       = 0x02,
            ALL            = 0xffffffff,
        }
        #endregion TabItemFlag 列挙型の定義

        #endregion

        #region Private Members

        #region General

        /// <summary>
        /// Assigned by the owner to supply group titles; while it is null, GetGroupInfo yields an
        /// empty title and layouts are added or refreshed with an empty string.
        /// </summary>
        public GetGroupInfoDelegate GetGroupInfoCall = null;

        /// <summary>
        /// Last value assigned through SelectedMonitorInfo; every layout add or refresh re-applies
        /// its AreaID and LogicalID as the highlighted selection. It starts as the default struct,
        /// with all fields null.
        /// </summary>
        private MonitorInfo _SelectedMonitor;

        /// <summary>
        /// Given a default object so the image timer can read ImageUpdateInterval even before the
        /// owner assigns CroppingCommonInfo.
        /// </summary>
        private CALRIVEX.Lib.RemoteTransObject.ClsCroppingCommonSettingBase _CroppingCommonInfo =
            new CALRIVEX.Lib.RemoteTransObject.ClsCroppingCommonSettingBase();

        /// <summary>
        /// Source of monitor XML for GetMonDevInfo; while it is null, every layout lookup leaves
        /// its MonDevInfo empty.
        /// </summary>
        private CALRIVEX.Lib.XML.XMLServerInfo _ServerInfo      = null;

        /// <summary>
        /// Area last passed to SetMointorControlAreaSetting; -1 means none, and only a non-negative
        /// value makes GetMointorControlAreaSetting report an area that has no layouts.
        /// </summary>
        private int                          _nowMonitorControlArea = -1;

        /// <summary>
        /// Private copies of the tables handed to the Set methods below; the monitor control
        /// receives the caller's table, not these copies.
        /// </summary>
        protected DataTable backupHistory = null;
        protected DataTable ASR500CamID = null;
        protected DataTable VISVRCamID = null;

        /// <summary>
        /// The window reads its InfoUpdateInterval only when the layout timer is first created.
        /// </summary>
        private ClsMonitorControlCustomizeSetting _MonitorControlCustomizeSetting  = null;

        /// <summary>
        /// Created on the first start and set back to null on stop, so a null field means no timer
        /// exists.
        /// </summary>
        private DispatcherTimer                   _tmrImageUpdate                   = null;

        private DispatcherTimer                   _tmrLayoutUpdate      = null;

        /// <summary>
        /// Layout lookups that have been started on a background task; entries are added and
        /// removed only on the UI thread, and a non-zero count makes RequireUpdateLayoutInfo skip
        /// its refresh.
        /// </summary>
        private List<ClsTaskManage>               _tasksLayoutUpdate    = new List<ClsTaskManage>();

        /// <summary>
        /// True while the cropping tab sizes the window to its content, so Window_SizeChanged does
        /// not overwrite the remembered manual size.
        /// </summary>
        private bool                              _AutoWindowSize       = false;                            // Window サイズ自動制御?
        /// <summary>
        /// Size restored when leaving the cropping tab; NaN until Window_SizeChanged first records
        /// a size, and a NaN Width or Height gives automatic sizing in WPF.
        /// </summary>
        private Size                              _windowSize           = new Size(double.NaN, double.NaN); // 画面サイズ 自動制御解除時に記憶した値
        #endregion General

        #endregion

        #region Constructor
        
        /// <summary>
        /// SimpleOperationWindowのデフォルトコンストラクタ
        /// </summary>
        public SimpleOperationWindow()
        {
            // Must run first, because the named child controls subscribed to below are created
            // here.
            InitializeComponent();

            // Cropping-tab requests are relayed outward with this window, not the child control,
            // as sender.
            this.ucCroppingAreaSetup1.OnRequireImage                   += new EventHandler<RequireImageEventArgs>(tabitem_OnRequireImage);
            this.ucCroppingAreaSetup1.OnNotifyCroppingSetting          += new EventHandler<CroppingSettingEventArgs>(tabitem_OnNotifyCroppingSetting);

            // Add-layout and update-layout requests are handled inside this window; separation,
            // monitor and camera selections are relayed to the owner.
            this.ucMonitorControl.RequireAddLayout                     += new EventHandler<MonitorControlAddLayoutEventArgs>(monitorcontrolTabItem_RequireAddLayout);
            this.ucMonitorControl.OnSeparateChange                     += new EventHandler(monitorcontrolTabItem_OnSeparateChange);
            this.ucMonitorControl.OnMonitorSelect                      += new EventHandler<MonitorControlMonSelEventArgs>(monitorcontrolTabItem_OnMonitorSelect);
            this.ucMonitorControl.OnCameraSelect                       += new EventHandler<MonitorControlCamSelEventArgs>(monitorcontrolTabItem_OnCameraSelect);
            this.ucMonitorControl.RequireUpdateLayoutInfo              += new EventHandler(this.monitorcontrolTabItem_RequireUpdateLayoutInfo);
        }

        #endregion
        
        #region Event Handler

        /// <summary>
        /// Window の Loadedイベント(Window 表示时のイベント)に採样め、タイマの开始を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The image timer does one immediate fetch when it starts, while the layout timer
            // waits a full interval before its first refresh.
            StartImageUpdateTimer();

            StartLayoutUpdateTimer();
        }

        /// <summary>
        /// Window の Closingイベント(画面终了时のイベント)に采样め、
        /// タイマ停止処理の実行を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Timers are stopped before anything else so no tick runs while the window is being
            // torn down.
            StopImageUpdateTimer();

            StopLayoutUpdateTimer();

            if (OnNotifyMonitorControlSetting != null)
            {
                OnNotifyMonitorControlSetting(this, new EventArgs());
            }

            // Exceptions from the control's own shutdown are only traced, so closing carries on.
            if ( ucMonitorControl != null )
            {
                try
                {
                    ucMonitorControl.WindowClosing();
                }
                catch (Exception exp)
                {
                    Trace.WriteLine(exp.ToString());
                }
            }
        }

        /// <summary>
        /// 画像クロッピング設定Tabで画像の取得を要求するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tabitem_OnRequireImage(object sender, RequireImageEventArgs e)
        {
            // Relays the request unchanged, with this window as sender.
            if (OnRequireImage != null)
            {
                OnRequireImage(this, e);
            }
        }

        /// <summary>
        /// 画像クロッピング設定Tabでクロッピング設定を通知するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tabitem_OnNotifyCroppingSetting(object sender, CroppingSettingEventArgs e)
        {
            // Relays the cropping setting unchanged, with this window as sender.
            if (OnNotifyCroppingSetting != null)
            {
                OnNotifyCroppingSetting(this, e);
            }
        }

        /// <summary>
        /// モニタコントロールTabでLayoutの追加を要求するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void monitorcontrolTabItem_RequireAddLayout(object sender, MonitorControlAddLayoutEventArgs e)
        {
            try
            {
                // Negative IDs mean no monitor, so nothing is added and no task is started.
                if ( e.AreaID < 0 || e.MonID < 0 )
                {
                    return;
                }

                // The struct variable is captured by both lambdas, so the background task fills it
                // through ref and the continuation reads the same variable after the task has
                // finished.
                MonDevInfo monDevInfo = new MonDevInfo();

                // Registered before the task starts; while it is in the list,
                // RequireUpdateLayoutInfo skips its refresh.
                ClsTaskManage tm = new ClsTaskManage();
                _tasksLayoutUpdate.Add(tm);

                // The XML lookup runs on a pool thread so the UI stays responsive; a failure is
                // only traced and leaves monDevInfo as it was.
                tm.t = Task.Factory.StartNew( () =>
                {
                    try
                    {
                        GetMonDevInfo(e.AreaID, e.MonID, ref monDevInfo);
                    }
                    catch (Exception exp)
                    {
                        Trace.WriteLine(exp.ToString());
                    }
                },  tm.cts.Token).ContinueWith((Task t) =>
                {
                    try
                    {
                        // MonCamInfos stays null when the server info is missing, the XML is empty
                        // or malformed, or no MonDevInfo element exists, so no layout is added in
                        // those cases.
                        if (monDevInfo.MonCamInfos == null)
                        {
                            Trace.WriteLine("SimpleOperationWindow Adding new layout(" + e.AreaID + "," + e.MonID + "), but MonDevInfo have no monitor.");
                            return;
                        }

                        int swtype = 0;

                        foreach (MonCamInfo x in monDevInfo.MonCamInfos)
                        {
                            swtype = 0;

                            // Every entry must have an SWType that parses to 4: "4" or "04"
                            // passes, while null, "", "x" or "3" ends the add for the whole
                            // layout. An empty MonCamInfos list passes this loop.
                            if (string.IsNullOrEmpty(x.SWType) || !int.TryParse(x.SWType, out swtype) || swtype != 4)
                            {
                                Trace.WriteLine("SimpleOperationWindow Adding new layout(" + e.AreaID + "," + e.MonID + "), but SWType is not 4 or Invalid.");
                                return;
                            }
                        }

                        List<MonitorItem> items;
                        string devId;
                        string title;
                        string devType;
                        int homemonitorgroupidx;
                        // Only the title is used; with no GetGroupInfoCall it is an empty string.
                        GetGroupInfo(e.AreaID.ToString(), e.MonID.ToString("D4"), out items, out devId, out title, out devType, out homemonitorgroupidx);

                        // Runs on the UI thread, because the continuation is scheduled on the
                        // synchronization context captured when this handler ran.
                        this.ucMonitorControl.AddLayout(monDevInfo, title);

                        // Re-applies the current selection so the new layout shows the highlighted
                        // monitor.
                        this.ucMonitorControl.UpdateMonitorSelection(_SelectedMonitor.AreaID, _SelectedMonitor.LogicalID);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }

                    _tasksLayoutUpdate.Remove(tm);

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// 監視位置の分離を通知する
        /// </summary>
        private void monitorcontrolTabItem_OnSeparateChange( object sender, EventArgs e )
        {
            // Relays the separation change with the monitor-control tab as sender.
            if (OnSeparateChange != null)
            {
                // 主画面を分離する
                OnSeparateChange(sender, e);
            }
        }

        /// <summary>
        /// モニタコントロールTabでモニタの選択を通知するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void monitorcontrolTabItem_OnMonitorSelect(object sender, MonitorControlMonSelEventArgs e)
        {
            // Passes only the monitor ID from the event args, keeping the monitor-control tab as
            // sender.
            if (OnMonitorSelect != null)
            {
                // 主画面を移動する
                OnMonitorSelect(sender, e.MonID);
            }
        }

        /// <summary>
        /// モニタコントロールTabでカメラの選択を通知するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void monitorcontrolTabItem_OnCameraSelect(object sender, MonitorControlCamSelEventArgs e)
        {
            // Camera selection first moves the main screen to the monitor and then selects the
            // camera, so subscribers see OnMonitorSelect before OnCameraSelect.
            if (OnMonitorSelect != null)
            {
                // 主画面を移動する
                OnMonitorSelect(sender, e.MonID);
            }

            if (OnCameraSelect != null)
            {
                // カメラは主画面で切り替えさせる
                OnCameraSelect(sender, e.CameraLogicalID);
            }
        }

        /// <summary>
        /// モニタコントロールTabでモニタ情報の更新が要求されたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void monitorcontrolTabItem_RequireUpdateLayoutInfo(object sender, EventArgs e)
        {
            // Only the selected layout is refreshed on demand; with no selection nothing happens.
            MonitorControlLayout     l = ucMonitorControl.GetSelectedLayout();

            if (l == null)
            {
                return;
            }

            // Skipped while any layout lookup is pending or the layout reports outstanding image
            // work, so requests do not pile up. Skipped requests are not queued; the next layout
            // timer tick refreshes all layouts regardless of these checks.
            if( _tasksLayoutUpdate.Count > 0 || ( l.GetRestCountUpdateImage() > 0 ) || (l.GetOneShotImageObjProcessing()) )
            {
                Trace.WriteLine("monitorcontrolTabItem_RequireUpdateLayoutInfo : Skip update layout[" + _tasksLayoutUpdate.Count() + "," + l.GetRestCountUpdateImage() + "," + l.GetOneShotImageObjProcessing().ToString() + "]");
                return;
            }

            // Area and MonID from the layout data identify which monitor is looked up again on the
            // server.
            MonitorControlLayoutData ld        = l.GetLayoutData();

            // 選択状態表示用に、MonitorControl情報を更新するタイミングでカメラ情報も更新する。
            UpdateMonitorLayoutInfo(ld.Area, ld.MonID, true);
        }

        #region timer tick event

        /// <summary>
        /// 映像情報取得タイマー発火時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageUpdateTimer_Tick(object sender, EventArgs e)
        {
            Trace.WriteLine("ASM970.control.GUI.LPanel.SimpleOperationWindow.ImageUpdateTimer_Tick");

            try
            {
                // The timer is stopped first so a slow UpdateImage cannot overlap ticks, and it is
                // restarted only while visible. Once the window is hidden the timer stays stopped,
                // and in this class only StartImageUpdateTimer, called from Window_Loaded, starts
                // it again.
                if (_tmrImageUpdate != null)
                {
                    _tmrImageUpdate.Stop();
                }

                if (this.IsVisible)
                {
                    UpdateImage();

                    if (_tmrImageUpdate != null)
                    {
                        // The interval is re-read on each tick, so a newly assigned
                        // CroppingCommonInfo takes effect from the next cycle; the value is taken
                        // as whole seconds.
                        _tmrImageUpdate.Interval = new TimeSpan(0, 0, 0, _CroppingCommonInfo.ImageUpdateInterval);
                        _tmrImageUpdate.Start();
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// モニタ詳細情報取得タイマー発火時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutUpdateTimer_Tick(object sender, EventArgs e)
        {
            Trace.WriteLine("ASM970.control.GUI.LPanel.SimpleOperationWindow.LayoutUpdateTimer_Tick");

            try
            {
                // Same stop, work and restart pattern as the image timer, but the interval set
                // when the timer was created is kept.
                if (_tmrLayoutUpdate != null)
                {
                    _tmrLayoutUpdate.Stop();
                }

                if (this.IsVisible)
                {
                    // Only queues a background refresh per layout, so the cropping check event
                    // below is raised right after queuing, not after the refreshes finish.
                    UpdateMonitorLayoutInfoAll();

                    if (OnRequireCheckDisplayableCroppingSetting != null)
                    {
                        OnRequireCheckDisplayableCroppingSetting(this, new EventArgs());
                    }

                    if (_tmrLayoutUpdate != null)
                    {
                        _tmrLayoutUpdate.Start();
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }
        #endregion timer tick event

        #endregion Event Handler

        #region Public Methods

        #region Property

        /// <summary>
        /// 選択カメラの情報を設定する。
        /// </summary>
        public MonitorInfo SelectedMonitorInfo
        {
            get
            {
                return _SelectedMonitor;
            }
            // Changes are detected by comparing against the previous value before it is
            // overwritten, and a monitor change and a camera change each trigger their own update.
            set
            {
                // Display Indexが, 今までと異なる場合
                bool isMonitorChanged = false;
                if (_SelectedMonitor.LogicalID != value.LogicalID)
                {
                    isMonitorChanged = true;
                }

                // CameraIDが, 今までと異なる場合
                bool isCameraChanged = false;
                if (_SelectedMonitor.CameraID != value.CameraID)
                {
                    isCameraChanged = true;
                }

                _SelectedMonitor = value;

                // 選択したモニタ(カメラ)のLIDをSetupUCへも伝える
                this.ucCroppingAreaSetup1.MonitorLID = _SelectedMonitor.LogicalID;

                // Built from the resource text, the monitor title and its logical ID; it is
                // rebuilt on every set, even when nothing changed.
                Title = Properties.Resources.msg1225 + " - " + _SelectedMonitor.Title + " " + _SelectedMonitor.LogicalID;

                // UpdateImage only fetches while the window is visible and the cropping tab is
                // selected.
                if (isMonitorChanged)
                {
                    //カメラ設定UCの表示を切り替える
                    UpdateImage();
                }

                // Highlights the newly selected monitor in the monitor-control layouts.
                if (isMonitorChanged)
                {
                    //選択状態を表示
                    ucMonitorControl.UpdateMonitorSelection(_SelectedMonitor.AreaID, _SelectedMonitor.LogicalID);
                }

                // A camera change alone updates the camera shown for that monitor without moving
                // the monitor highlight.
                if (isCameraChanged)
                {
                    //選択状態を表示
                    ucMonitorControl.UpdateCamera(_SelectedMonitor.AreaID, _SelectedMonitor.LogicalID, _SelectedMonitor.CameraID);
                }
            }
        }
        /// <summary>
        /// Cropping Setting
        /// </summary>
        public Dictionary<string, CALRIVEX.Lib.RemoteTransObject.ClsCroppingInfo> CroppingInfos
        {
            set
            {
                // Passed straight to the cropping control; the window keeps no copy.
                ucCroppingAreaSetup1.CroppingInfos = value;
            }
        }
        /// <summary>
        /// CroppingSetting共通設定
        /// </summary>
        public CALRIVEX.Lib.RemoteTransObject.ClsCroppingCommonSettingBase CroppingCommonInfo
        {
            set 
            {
                // Also kept here because the image timer reads ImageUpdateInterval from it and
                // SetImage reads the supported resolution from it.
                _CroppingCommonInfo = value;

                // Cropping Setting
                ucCroppingAreaSetup1.CroppingCommonInfo = value;
            }
        }
        /// <summary>
        ///  ServerInfo
        /// </summary>
        public CALRIVEX.Lib.XML.XMLServerInfo ServerInfo
        {
            get
            {
                return _ServerInfo;
            }
            set
            {
                // Stored even when the control is absent, since GetMonDevInfo reads it through the
                // property from the background task.
                _ServerInfo            = value;

                if (ucMonitorControl != null)
                {
                    ucMonitorControl.XML_INFO    = _ServerInfo;
                }
            }
        }
        /// <summary>
        /// MonitorControlCustomizeSetting
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting
        {
            get
            {
                return _MonitorControlCustomizeSetting;
            }
            set
            {
                // Stored here so StartLayoutUpdateTimer can take its interval, and forwarded to
                // the control when present.
                _MonitorControlCustomizeSetting                   = value;

                if (ucMonitorControl != null)
                {
                    ucMonitorControl.MonitorControlCustomizeSetting = value;
                }
            }
        }

        /// <summary>
        /// Held only by the monitor control; get returns null and set does nothing when the control
        /// is absent.
        /// </summary>
        public System.Data.DataTable GlobalCamTable
        {
            get
            {
                if (ucMonitorControl == null)
                {
                    return null;
                }
                return ucMonitorControl.GlobalCamTable;
            }
            set
            {
                if (ucMonitorControl == null)
                {
                    return;
                }
                ucMonitorControl.GlobalCamTable = value;
            }
        }

        #endregion Property

        #region Public Method

        /// <summary>
        /// 表示するImageを設定する。
        /// </summary>
        /// <param name="snap"></param>
        public void SetImage(CALRIVEX.Lib.RemoteTransObject.ClsMonitorImageSnapShot snap)
        {
            // The method acts only while the cropping tab is selected; snapshots that arrive while
            // another tab is shown are ignored.
            byte[] img = snap.SnapShotImage;

            //クロッピング用タブが表示されている場合
            if (this.tabctrl.SelectedItem == this.tabitem_Cropping)
            {
                if (img == null) 
                {
                    //内部でダミー画像を生成し、ダミー画像による表示を行なう
                    System.Drawing.Bitmap tmp = new System.Drawing.Bitmap((int)ucCroppingAreaSetup1.mon_Cropping.img_Disp.ActualWidth,
                                                                          (int)ucCroppingAreaSetup1.mon_Cropping.img_Disp.ActualHeight);
                    System.Drawing.Graphics gra=System.Drawing.Graphics.FromImage(tmp);
                    gra.FillRectangle(System.Drawing.Brushes.Black,gra.VisibleClipBounds);
                    gra.Dispose();
                    gra=null;
                    // The black bitmap is encoded to bytes with ImageConverter so it goes through
                    // the same SetImage path as a real snapshot, and the Graphics and Bitmap are
                    // disposed once converted.
                    System.Drawing.ImageConverter cv=new System.Drawing.ImageConverter();
                    img=(byte[])cv.ConvertTo(tmp,typeof(byte[]));
                    cv=null;

                    //この状況では、OriginalImageSizeは保存されない
                    //ロード区分の判定でサイズが0判定されて、一時的に余計なSTOPCROPが実行される
                    //サイズを代入する
                    snap.ImageHeight=tmp.Height;
                    snap.ImageWidth=tmp.Width;                    
                    
                    tmp.Dispose();
                    tmp=null;
                }

                //元画像のイメージサイズを与える事になる
                ucCroppingAreaSetup1.mon_Cropping.OriginalImageWidth  = snap.ImageWidth;
                ucCroppingAreaSetup1.mon_Cropping.OriginalImageHeight = snap.ImageHeight;
                ucCroppingAreaSetup1.SetImage(img);

                // The resolution check runs only if the control ended up with an image source. An
                // unsupported width and height closes the window and logs at CRITICAL level, and
                // the rest of this method still runs after Close.
                if (this.ucCroppingAreaSetup1.mon_Cropping.img_Disp.Source != null)
                {
                    int imgW = ucCroppingAreaSetup1.mon_Cropping.OriginalImageWidth;
                    int imgH = ucCroppingAreaSetup1.mon_Cropping.OriginalImageHeight;

                    #region Cropping対象外の解像度の場合
                    if (!ClsCroppingFunc.IsSupportCroppingResolution(imgW, imgH,
                                                                     this._CroppingCommonInfo.SuportResolutionWidth, this._CroppingCommonInfo.SuportResolutionHeight))
                    {
                        // Window を閉じる
                        this.Close();

                        // 動作ログに記録する
                        CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog outputLog = new CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog();
                        outputLog.OutputLog("[CALL] Cropping is not support. Resolution[" + imgW + "," + imgH + "]", Lib.WriteLog.LogLevel.CRITICAL);
                    }
                    #endregion Cropping対象外の解像度の場合
                }

                /////////////////////////////////
                // CameraIPAが変更された場合
                if ((ucCroppingAreaSetup1.CameraIPA != snap.CameraIPA) ||
                    (ucCroppingAreaSetup1.CameraCH != snap.CameraCh.ToString()))
                {
                    // カメラ情報がクロピンが設定されているか状態を更新する
                    ucCroppingAreaSetup1.CameraIPA = snap.CameraIPA;
                    // IPA and channel are compared as strings against the cropping control's
                    // values, so the cropping display is refreshed only when the camera behind the
                    // snapshot changes.
                    ucCroppingAreaSetup1.CameraCH  = snap.CameraCh.ToString();
                    ucCroppingAreaSetup1.SetMonCropping();
                }
            }
        }

        /// <summary>
        /// モニタ情報のレイアウトを取得する
        /// </summary>
        public ClsMointorControlCommonSetting GetMointorControlCommonSetting()
        {
            // IsValidPos and IsValidSize are always true here; WindowSize is the last size
            // recorded by Window_SizeChanged, which is not the current size while the cropping tab
            // is open.
            return new ClsMointorControlCommonSetting()
            {
                MaxColumn    = this.ucMonitorControl.LayoutHorizontalMaxCount,
                WindowPos    = new Point(this.Left,this.Top),
                WindowSize   = this._windowSize,
                IsValidPos   = true,
                IsValidSize  = true,
            };
        }

        /// <summary>
        /// モニタ情報のエリアIDを取得する
        /// </summary>
        public List<int> GetMointorControlContainArea()
        {
            // Area IDs come straight from the monitor control's layouts.
            return this.ucMonitorControl.GetLayoutAreaList();
        }

        /// <summary>
        /// モニタエリアの情報を取得する
        /// </summary>
        public Dictionary<int, ClsMointorControlAreaSetting> GetMointorControlAreaSetting()
        {
            // Groups layouts by area, appending each head monitor ID in list order: layouts (1,5),
            // (1,7), (2,3) give {1: [5, 7], 2: [3]}. With no layouts, the current area still gets
            // an empty entry, and if no area was ever set the result is empty.
            Dictionary<int, ClsMointorControlAreaSetting> ret = new Dictionary<int, ClsMointorControlAreaSetting>();
            List<MonitorControlLayoutData>                layoutDataList = this.ucMonitorControl.GetLayoutDataList();

            if (layoutDataList.Count > 0)
            {
                foreach (MonitorControlLayoutData dat in layoutDataList)
                {
                    if (!ret.ContainsKey(dat.Area))
                    {
                        ret[dat.Area] = new ClsMointorControlAreaSetting();
                    }

                    ret[dat.Area].LayoutHeadMonitorID.Add( dat.MonID );
                }
            }
            else if (this._nowMonitorControlArea >= 0)
            {
                ret[this._nowMonitorControlArea] = new ClsMointorControlAreaSetting();
            }

            return ret;
        }

        /// <summary>
        /// モニタ情報のレイアウトを設定する
        /// </summary>
        public void SetMointorControlCommonSetting(ClsMointorControlCommonSetting setting)
        {
            // A null setting leaves the column count, position and size unchanged.
            if (setting != null)
            {
                this.ucMonitorControl.LayoutHorizontalMaxCount = setting.MaxColumn;

                if (setting.IsValidPos)
                {
                    this.Left = setting.WindowPos.X;
                    this.Top      = setting.WindowPos.Y;
                }

                if (setting.IsValidSize)
                {
                    // Only stored here; Width and Height are set from it when
                    // tabctrl_SelectionChanged sees a tab other than cropping.
                    this._windowSize = setting.WindowSize;
                }
            }
        }

        /// <summary>
        /// モニタエリアの情報を設定する
        /// </summary>
        public void SetMointorControlAreaSetting( int area, ClsMointorControlAreaSetting settings)
        {
            // Layouts are removed even when settings is null, which leaves the area empty but
            // remembered for GetMointorControlAreaSetting.
            this._nowMonitorControlArea = area;
            this.ucMonitorControl.RemoveLayoutAll();

            if( settings != null )
            {
                foreach (int lID in settings.LayoutHeadMonitorID)
                {
                    // Layouts are created from IDs alone, and the refresh below then fills them
                    // from the server in the background.
                    this.ucMonitorControl.AddLayout(area, lID);
                }

                UpdateMonitorLayoutInfoAll();

                this.ucMonitorControl.UpdateMonitorSelection(_SelectedMonitor.AreaID, _SelectedMonitor.LogicalID);
            }
        }
        
        public void SetTabItemVisibility(TabItemFlag visibleTarget, Visibility vis)
        {
            if (visibleTarget.HasFlag(TabItemFlag.MonitorControl))
            {
                this.tabitem_MonitorControl.Visibility = Visibility.Visible;
            }
            // Applies vis to the cropping tab; if it is collapsed while selected, selection moves
            // to the monitor-control tab so the window is not left on a hidden tab.
            if (visibleTarget.HasFlag(TabItemFlag.Cropping))
            {
                this.tabitem_Cropping.Visibility = vis;

                //非表示にするとき、表示してたら、表示に切り替える
                if (vis == Visibility.Collapsed && this.tabctrl.SelectedItem == this.tabitem_Cropping)
                {
                    this.tabctrl.SelectedItem = this.tabitem_MonitorControl;
                }
            }
        }

        public void UpdateCroppingSettingDisp()
        {
            // Runs the same refresh that SetImage triggers when the camera changes.
            ucCroppingAreaSetup1.SetMonCropping();
        }

        public void SetRecorderHistory(DataTable dt)
        {
            // A null table clears the stored copy but does not tell the monitor control; otherwise
            // the window keeps its own copy and forwards the caller's table.
            if (dt == null)
            {
                backupHistory = null;
                return;
            }
            if (backupHistory != null)
            {
                backupHistory = null;
            }
            backupHistory = dt.Copy();
            if (ucMonitorControl != null)
            {
                ucMonitorControl.SetRecorderHistory(dt);
            }
        }

        public void SetASR500CamID(DataTable dt)
        {
            // Same null and copy handling as SetRecorderHistory.
            if (dt == null)
            {
                ASR500CamID = null;
                return;
            }
            if (ASR500CamID != null)
            {
                ASR500CamID = null;
            }
            ASR500CamID = dt.Copy();
            if (ucMonitorControl != null)
            {
                ucMonitorControl.SetASR500CamID(dt);
            }
        }

        public void SetVISVRCamID(DataTable dt)
        {
            // Same null and copy handling as SetRecorderHistory.
            if (dt == null)
            {
                VISVRCamID = null;
                return;
            }
            if (VISVRCamID != null)
            {
                VISVRCamID = null;
            }
            VISVRCamID = dt.Copy();
            if (ucMonitorControl != null)
            {
                ucMonitorControl.SetVISVRCamID(dt);
            }
        }

        #endregion Public Method

        #endregion Public Methods

        #region Private Methods

        #region ImageUpdate

        /// <summary>
        /// 映像情報取得タイマ開始処理を行う。タイマオブジェクトが作成されていない場合は作成してから開始する。
        /// </summary>
        private void StartImageUpdateTimer()
        {
            try
            {
                // Timerが作成されてない場合
                if ( _tmrImageUpdate == null )
                {
                    // The Tick handler is attached once here and removed in StopImageUpdateTimer,
                    // which also drops the timer so the next start builds a fresh one.
                    _tmrImageUpdate = new DispatcherTimer();
                    _tmrImageUpdate.Tick     += new EventHandler(ImageUpdateTimer_Tick);
                    _tmrImageUpdate.Interval  = new TimeSpan( 0, 0, 0, _CroppingCommonInfo.ImageUpdateInterval );
                }

                // Timerが動作中でない場合
                if( _tmrImageUpdate.IsEnabled == false )
                {
                    // An immediate fetch, so the first image does not wait a full interval.
                    UpdateImage();
                    _tmrImageUpdate.Start();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// 映像情報取得タイマの停止処理を行う。
        /// タイマハンドラ、タイマ自体のリソース処理も行う。
        /// </summary>
        private void StopImageUpdateTimer()
        {
            // Removing the handler and clearing the field let a later StartImageUpdateTimer
            // rebuild the timer from scratch.
            _tmrImageUpdate.Stop();
            _tmrImageUpdate.Tick -= new EventHandler(ImageUpdateTimer_Tick);
            _tmrImageUpdate       = null;
        }

        /// <summary>
        /// 映像情報取得処理を行う。
        /// </summary>
        private void UpdateImage()
        {
            // No fetch happens while the window is hidden or while another tab is shown.
            if ((this.IsVisible)
             && (this.tabctrl.SelectedItem == this.tabitem_Cropping))
            {
                ucCroppingAreaSetup1.UpdateImage();
            }
        }
        
        #endregion ImageUpdate

        #region LayoutUpdate

        /// <summary>
        /// モニタ詳細情報取得タイマ開始処理を行う。タイマオブジェクトが作成されていない場合は作成してから開始する。
        /// </summary>
        private void StartLayoutUpdateTimer()
        {
            try
            {
                // Timerが作成されてない場合
                if (_tmrLayoutUpdate == null)
                {
                    // Defaults to 30 seconds when no customize setting was assigned before the
                    // first start; a later assignment does not change the interval of an existing
                    // timer.
                    int timer = 30;
                    if (MonitorControlCustomizeSetting != null)
                    {
                        timer = MonitorControlCustomizeSetting.InfoUpdateInterval;
                    }    
                    _tmrLayoutUpdate          = new DispatcherTimer();
                    _tmrLayoutUpdate.Tick    += new EventHandler(LayoutUpdateTimer_Tick);
                    _tmrLayoutUpdate.Interval = new TimeSpan(0, 0, 0, timer);
                }

                // Timerが動作中でない場合
                if (_tmrLayoutUpdate.IsEnabled == false)
                {
                    _tmrLayoutUpdate.Start();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// モニタ詳細情報取得タイマの停止処理を行う。
        /// タイマハンドラ、タイマ自体のリソース処理も行う。
        /// </summary>
        private void StopLayoutUpdateTimer()
        {
            // Same teardown as StopImageUpdateTimer, so StartLayoutUpdateTimer would build a new
            // timer.
            _tmrLayoutUpdate.Stop();
            _tmrLayoutUpdate.Tick -= new EventHandler(LayoutUpdateTimer_Tick);
            _tmrLayoutUpdate = null;
        }

        /// <summary>
        /// モニタレイアウト情報更新処理を行う。
        /// </summary>
        private void UpdateMonitorLayoutInfoAll()
        {
            // Layout data are collected first and processed afterwards; children that are not
            // MonitorControlLayout are skipped.
            List<MonitorControlLayoutData> wkDatas = new List<MonitorControlLayoutData>();

            foreach (UIElement item in this.ucMonitorControl.ufgrd_Layouts.Children)
            {
                MonitorControlLayout   layout = item as MonitorControlLayout;
                if (layout != null)
                {
                    // レイアウト情報取得
                    wkDatas.Add(layout.GetLayoutData());
                }
            }

            // Each entry starts its own background lookup, so several can be in flight at once and
            // all of them count in _tasksLayoutUpdate.
            while (wkDatas.Count > 0)
            {
                MonitorControlLayoutData dat       = wkDatas[0];
                wkDatas.Remove(dat);

                UpdateMonitorLayoutInfo(dat.Area, dat.MonID);
            }
        }

        /// <summary>
        /// モニタレイアウト情報更新処理を行う。
        /// </summary>
        /// <param name="AreaID"></param>
        /// <param name="MonitorLID"></param>
        private void UpdateMonitorLayoutInfo(int AreaID, int MonitorLID, bool withDispImageUpdate = false)
        {
            try
            {
                // Negative IDs mean no monitor, so no lookup is started.
                if (AreaID < 0 || MonitorLID < 0)
                {
                    return;
                }

                // Captured by both lambdas as in monitorcontrolTabItem_RequireAddLayout, but here
                // an empty result is still passed on to the control without checks.
                MonDevInfo mon = new MonDevInfo();

                ClsTaskManage tm = new ClsTaskManage();
                _tasksLayoutUpdate.Add(tm);

                tm.t = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        GetMonDevInfo(AreaID, MonitorLID, ref mon);
                    }
                    catch (Exception exp)
                    {
                        Trace.WriteLine(exp.ToString());
                    }
                }, tm.cts.Token).ContinueWith((Task t) =>
                {
                    try
                    {
                        List<MonitorItem> items;
                        string devId;
                        string title;
                        string devType;
                        int homemonitorgroupidx;
                        // Only the title is used; with no GetGroupInfoCall it is an empty string.
                        GetGroupInfo(AreaID.ToString(), MonitorLID.ToString("D4"), out items, out devId, out title, out devType, out homemonitorgroupidx);
                        // withDispImageUpdate is true only for on-demand refreshes from
                        // RequireUpdateLayoutInfo; timer refreshes pass the default false.
                        ucMonitorControl.UpdateMonitorLayoutInfo(mon, title, withDispImageUpdate);

                        this.ucMonitorControl.UpdateMonitorSelection(_SelectedMonitor.AreaID, _SelectedMonitor.LogicalID);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }

                    // Reached even when the update threw, because the catch above only traces.
                    _tasksLayoutUpdate.Remove(tm);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception exp)
            {
                Trace.WriteLine(exp.ToString());
            }
        }
        #endregion LayoutUpdate

        #region 最新の情報取得&更新処理
        /// <summary>
        /// モニターに関する情報を取得し、戻り値データに設定する。
        /// </summary>
        /// <returns> 処理が正常終了した場合：true</returns>
        private bool GetMonDevInfo(int area, int mon, ref MonDevInfo retInfo)
        {
            Trace.WriteLine(this.GetType().FullName + "(" + area + "," + mon + ",ref retInfo) start");

            // Read through the property from the background task; a null server info returns false
            // and leaves retInfo untouched.
            CALRIVEX.Lib.XML.XMLServerInfo xml = this.ServerInfo;

            if (xml == null)
            {
                return false;
            }

            try
            {
                // Packs the area above four decimal digits: area 3, monitor 12 gives 30012.
                int monID = area * 10000 + mon;

                string monDevInfo = xml.GetMonDevInfo(monID);

                // An empty or null XML string skips parsing and still returns true, with
                // MonCamInfos left as it was.
                if (!string.IsNullOrEmpty(monDevInfo))
                {
                    // XElement.Parse throws on malformed XML, which the outer catch turns into a
                    // false result.
                    var xmlDoc = System.Xml.Linq.XElement.Parse(monDevInfo);
                    // Only the first MonDevInfo element is read; the break below ends the loop
                    // after it.
                    var query = from element in xmlDoc.Descendants("MonDevInfo") select element;

                    foreach (var x in query)
                    {
                        try
                        {
                            retInfo.Model = (string)x.Attribute("Model");
                            retInfo.DivPattern = (string)x.Attribute("DivPattern");
                            retInfo.DivScreen = (string)x.Attribute("DivScreen");

                            // A list passed in by the caller is reused and cleared, so the result
                            // never mixes old and new entries.
                            if (retInfo.MonCamInfos == null)
                            {
                                retInfo.MonCamInfos = new List<MonCamInfo>();
                            }
                            else
                            {
                                retInfo.MonCamInfos.Clear();
                            }

                            var query2 = from element in x.Descendants("MonCamInfo") select element;
                            
                            foreach (var y in query2)
                            {
                                MonCamInfo m = new MonCamInfo();

                                // The XAttribute string cast yields null for a missing attribute
                                // instead of throwing.
                                m.SWType = (string)y.Attribute("SWType");
                                m.DevId = (string)y.Attribute("DevId");
                                m.LogicalID = (string)y.Attribute("LogicalID");
                                m.AreaID = (string)y.Attribute("AreaID");
                                m.CamLogicalID = (string)y.Attribute("CamLogicalID");
                                m.VideoState = (string)y.Attribute("VideoState");
                                m.MonDev = (string)y.Attribute("MonDev");
                                m.MonState = (string)y.Attribute("MonState");
                                m.AlmState = (string)y.Attribute("AlmState");

                                retInfo.MonCamInfos.Add(m);
                            }

                            #region Log Output
                            // Logging failures are only traced and do not fail the lookup.
                            try
                            {
                                string log = this.GetType().FullName + "  MonDevInfo["; 

                                if (retInfo.Model != null)
                                {
                                    log += "Model" + retInfo.Model;
                                }
                                if (retInfo.DivPattern != null)
                                {
                                    log += ",DivPattern:" + retInfo.DivPattern;
                                }
                                if (retInfo.DivScreen != null)
                                {
                                    log += ",DivScreen:" + retInfo.DivScreen;
                                }

                                log += "]";
                                Trace.WriteLine(log);

                                foreach (MonCamInfo dat in retInfo.MonCamInfos)
                                {
                                    log = this.GetType().FullName + "  MonCamInfo[";

                                    if (dat.SWType != null)
                                    {
                                        log += "SWType" + dat.SWType + ",";
                                    }
                                    if (dat.DevId != null)
                                    {
                                        log += ",DevId:" + dat.DevId;
                                    }
                                    if (dat.LogicalID != null)
                                    {
                                        log += ",LogicalID:" + dat.LogicalID;
                                    }
                                    if (dat.AreaID != null)
                                    {
                                        log += ",AreaID:" + dat.AreaID;
                                    }
                                    if (dat.CamLogicalID != null)
                                    {
                                        log += ",CamLogicalID:" + dat.CamLogicalID;
                                    }
                                    if (dat.VideoState != null)
                                    {
                                        log += ",VideoState:" + dat.VideoState;
                                    }
                                    if (dat.MonDev != null)
                                    {
                                        log += ",MonDev:" + dat.MonDev;
                                    }
                                    if (dat.MonState != null)
                                    {
                                        log += ",MonState:" + dat.MonState;
                                    }
                                    if (dat.AlmState != null)
                                    {
                                        log += ",AlmState:" + dat.AlmState;
                                    }
                                    log += "]";
                                    Trace.WriteLine(log);
                                }
                            }
                            catch (Exception exp)
                            {
                                Trace.WriteLine(exp.ToString());
                            }
                            #endregion Log Output

                            break;
                        }
                        catch
                        {
                            // An error while reading the element returns false with retInfo partly
                            // filled.
                            return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            // Callers in this class ignore this result and judge success by whether MonCamInfos is
            // null.
            return true;
        }

        /// <summary>
        /// タブが切り替わった時の処理を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabctrl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.TabControl tcTarget = sender as System.Windows.Controls.TabControl;
            if (tcTarget != null)
            {
                object objContent = null;
                // Only the first newly selected item is checked.
                if (e.AddedItems.Count > 0)
                {
                    objContent = e.AddedItems[0];
                }

                // On entering the cropping tab the flag is set before resizing, so the size
                // changes this causes are not recorded as the user's size; the window then fits
                // its content and cannot be resized.
                if ((objContent != null) && (objContent == this.tabitem_Cropping))
                {
                    _AutoWindowSize = true;
                    this.Width                = double.NaN;
                    this.Height               = double.NaN;
                    this.ResizeMode           = ResizeMode.NoResize;
                    this.SizeToContent        = SizeToContent.WidthAndHeight;
                }
                else
                {
                    // Any other selection restores manual sizing with the remembered size, and a
                    // NaN Width or Height means automatic size in WPF.
                    this.ResizeMode           = ResizeMode.CanResize;
                    this.SizeToContent        = SizeToContent.Manual;
                    this.Width                = this._windowSize.Width;
                    this.Height               = this._windowSize.Height;
                    _AutoWindowSize           = false;
                }
            }
        }

        /// <summary>
        /// ウィンドウのサイズが変更された時の処理を行う。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Records sizes only while manual sizing is active; these are what
            // GetMointorControlCommonSetting reports and what leaving the cropping tab restores.
            if (!_AutoWindowSize)
            {
                this._windowSize.Width = this.ActualWidth;
                this._windowSize.Height = this.ActualHeight;
            }
        }
        #endregion

        #region Werid API

        /// <summary>
        /// Forwards to GetGroupInfoCall when it is set; otherwise fills the outputs with null,
        /// empty strings and -1, and returns false.
        /// </summary>
        private bool GetGroupInfo(string area, string lid, out List<MonitorItem> items, out string devId, out string title, out string devType, out int homemonitorgroupidx)
        {
            if (this.GetGroupInfoCall != null)
            {
                return this.GetGroupInfoCall.Invoke(area, lid, out items, out devId, out title, out devType, out homemonitorgroupidx);
            }

            items = null;
            devId = string.Empty;
            title = string.Empty;
            devType = string.Empty;
            homemonitorgroupidx = -1;
            
            return false;
        }

        #endregion Werid API

        #endregion Private Methods
    }
}

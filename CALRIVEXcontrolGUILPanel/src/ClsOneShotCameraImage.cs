/*
 * Fetches a single still frame from a camera on request and hands it to listeners through
 * OnGotImage. GetLiveImage runs LiveStart on the dispatcher thread captured at construction.
 * LiveStart looks up the camera's address, credentials, model and channel in XML_INFO, resolves
 * the host and stops anything an earlier request left running. It then picks one of three lazily
 * created clients by device type: _viapi or _evapi, polled by a 300 ms timer until a snapshot
 * appears or Timeout runs out, or _psapi, which reports back through its refresh and error events.
 * Each path that finishes a request goes through createOnGotImage, which raises OnGotImage, then
 * disposes GotImage and clears IsProcessing; XML_INFO must be set before GetLiveImage.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Data;

using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.ResolveHost;

using System.Drawing;
using System.Timers;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// One instance serves one request at a time: starting a new request closes whatever the
    /// previous one left open, and GotImage is shared by both timer handlers and the psapi
    /// callbacks.
    /// </summary>
    public class ClsOneShotCameraImage
    {
        /// <summary>
        /// Device type codes returned by getDeviceType. The values 0 to 4 are handed straight to
        /// psapi.DeviceType, while DEVICE_TYPE_ASR500 and DEVICE_TYPE_VISVR only select the evapi
        /// and viapi branches in LiveStart. DEVICE_TYPE_CAM also stands for an empty model string.
        /// </summary>
        const int DEVICE_TYPE_HD3 = 0;
        const int DEVICE_TYPE_NWDR = 1;
        const int DEVICE_TYPE_CAM = 2;
        const int DEVICE_TYPE_ENC = 3;
        const int DEVICE_TYPE_HD6 = 4;
        const int DEVICE_TYPE_ASR500 = 500;                 // DEVELOP-76 Support ASR500
        const int DEVICE_TYPE_VISVR = 600;                  // DEVELOP-273 Support Video Insight VMS
        /// <summary>
        /// Time limit passed to ClsResolveHostName.ResolveHostName in LiveStart; a failed
        /// resolution ends the request with no image.
        /// </summary>
        const int TIMER_RESOLVEHOST_VAL = 5000;             // DEVELOP-11 ClsResolveHostName

        /// <summary>
        /// Substrings searched for in the EncModel attribute by getDeviceType, tested in this
        /// declaration order; the first array with a match decides the type.
        /// </summary>
        private string[] EncoderType = { "GXE5", "NT3" };
        private string[] RecorderType = { "HD6", "HD7" };
        private string[] NDRType = { "ND", "NV" };
        private string[] HD3xxType = { "HD3" };
        private string[] ASRType = { "ASR500" };                 // DEVELOP-76 Support ASR500
        private string[] VISVRType = { "VideoInsight" };         // DEVELOP-273 Support Video Insight VMS

        /// <summary>配信異常によるエラー一覧を保持するリスト</summary>
        /// <remarks>
        /// 撮影NG処理で発生したエラーコードのリストのため、2又は3的視聴のエラー10桁を簡略化した3桁で保持する。<br/>
        /// 変換は、呼出元で行うものとする。
        /// </remarks>
        private List<int> ErrorList = new List<int> {
            -2239,  // 入力データ異常
            -2201,  // 配信サーバとの接続失敗
            -2306,  // 負荷状態：異常
            -2310,  // 配信サーバタイムアウト
            -2281,  // フレームレート超過
            -2283,  // ビットレート超過
            -1003,  // 通信サーバ タイムアウト
            -2238,  // 配信先に接続できません
            -2289,  // 配信が設定できません
            -2240,  // フォーマットが対応しておりません
            -2307,  // 配信先にファイル無し
            -2255,  // 通信中に内部異常発生
            -2735,  // IPL:関数終了異常
            -3644,  // IPL：ポート接続異常
            -2715,  // IPL：パラメータエラー
            -2309,  // 配信先に接続が切れました
            -2733,  // IPL：候補なし
            -2355,  // フォーマットが対応しておりません
        };

        /*  DEVELOP-343 Check Stream(Live) Start     */
        /// <summary>2又は3的視聴のプライバシーキャプチャのオーディオ状態による視聴エラー一覧を保持するリスト</summary>
        /// <remarks>
        /// 取得する配信URLの時点でエラーとなり、返却データ自体存在しないことから、流れるデータ異常エラーとするため、画像更新処理対象のエラーから除く。
        /// </remarks>
        private List<int> AudioStateErrorList = new List<int> {
            -2315,  // 配信先で音声状態異常
            -2316,  // 配信先で音声初期化
            -2317,  // 配信先で音声エラー
            -2318,  // 配信先で音声が停止
        };
        /*  DEVELOP-343 Check Stream(Live) End       */

        private Dispatcher _MyDispatcher;
        public ClsOneShotCameraImage()
        {
            // Captures the dispatcher of the constructing thread; GetLiveImage and the psapi
            // callbacks run their work through it, so the object should be built on the thread
            // that pumps messages for the caller.
            _MyDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 画像入手時の周知イベントハンドラー
        /// </summary>
        public event EventHandler OnGotImage;

        /// <summary>
        /// 入手した画像
        /// </summary>
        public Image GotImage;

        private XMLServerInfo _XML_INFO;
        /// <summary>
        /// Source of the camera structure lists (kinds 0, 4 and 5), the privacy masks and the
        /// unit's own UnitID. LiveStart uses it without a null check, so a missing value ends the
        /// request through its catch with no image.
        /// </summary>
        public XMLServerInfo XML_INFO
        {
            get { return _XML_INFO; }
            set { _XML_INFO = value; }
        }

        /// <summary>Property取得タイムアウト値の取得</summary>
        public int Timeout
        {
            // Value in seconds, taken from GetImgTimeoutInterval and clamped to 1..60, or 5 when
            // no settings object is set; for example 0 becomes 1 and 90 becomes 60. It is each
            // client's HttpTimeout and, times 1000, the millisecond budget of the snapshot polling
            // timers.
            get
            {
                int timeout = 5;
                if (MonitorControlCustomizeSetting != null)
                {
                    timeout = MonitorControlCustomizeSetting.GetImgTimeoutInterval;
                    if (timeout < 1) { timeout = 1; }
                    else if (60 < timeout) { timeout = 60; }
                }
                return timeout;
            }
        }

        private ClsMonitorControlCustomizeSetting _MonitorControlCustomizeSetting = null;   // DEVELOP-38 Draw Customize
        /// <summary>
        /// Optional stream settings read in LiveStart and the source of Timeout; each string
        /// setting is applied only when it parses, otherwise the client keeps its own value.
        /// </summary>
        public ClsMonitorControlCustomizeSetting MonitorControlCustomizeSetting             // DEVELOP-38 Draw Customize
        {
            get { return _MonitorControlCustomizeSetting; }
            set { _MonitorControlCustomizeSetting = value; }
        }

        private DataTable _GlobalCamTable = null;
        /// <summary>
        /// Camera table with UnitID, LogicalID and HlsStatus columns, consulted by
        /// GetHlsStsbyCamLID; while it is null every camera passes that check.
        /// </summary>
        public DataTable GlobalCamTable
        {
            get { return _GlobalCamTable; }
            set { _GlobalCamTable = value; }
        }

        private bool _IsProcessing = false;
        /// <summary>
        /// True from the start of LiveStart until createOnGotImage runs, so it stays true while a
        /// psapi request waits for its events or a timer keeps polling.
        /// </summary>
        public bool IsProcessing
        {
            get { return _IsProcessing; }
        }

        /// <summary>
        /// Loaded from XML_INFO.getPrivacyMask on first use and then kept for the object's
        /// lifetime; Clear does not reset it.
        /// </summary>
        private List<ClsPrivacyMask> privacyMaskList;

        /// <summary>
        /// One polling timer and one accumulated wait in milliseconds per timer-driven client;
        /// LiveStart resets the total each time it starts a new live stream.
        /// </summary>
        private System.Timers.Timer evapi_TimerImageCheck;
        private double evapi_TotalElapsedInterval;
        private System.Timers.Timer viapi_TimerImageCheck;
        private double viapi_TotalElapsedInterval;

        // DEVELOP-107 Support Failover and Restoration Start
        /// <summary>
        /// ASR500 Camera ID 
        /// </summary>
        protected DataTable ASR500CamID;

        /// <summary>
        /// ASR500 Camera ID 設定
        /// </summary>
        /// <param name="dt"></param>
        public void SetASR500CamID(DataTable dt)
        {
            // A null table clears the mapping; otherwise a copy is stored, so later edits to the
            // caller's table do not change lookups in ChannnelToASR500CameraID.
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
        }
        /// <summary>
        /// Video Insight Camera ID 
        /// </summary>
        protected DataTable VISVRCamID;

        /// <summary>
        /// Video Insight Camera ID 設定
        /// </summary>
        /// <param name="dt"></param>
        public void SetVISVRCamID(DataTable dt)
        {
            // A null table clears the mapping; otherwise a copy is stored and later read by
            // RecRdd_GetVISVRCamID through XMLServerInfo.getVISVRCameraID.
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
        }


        /// <summary>
        /// 録画サーバ履歴
        /// </summary>
        protected DataTable backupHistory;

        /// <summary>
        /// 録画サーバ履歴設定
        /// </summary>
        /// <param name="dt"></param>
        public void SetRecorderHistory(DataTable dt)
        {
            // A null table clears the history, which makes RecRdd_GetVISVRCamID return 0;
            // otherwise a copy of the caller's table is stored.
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
        }
        // DEVELOP-107 Support Failover and Restoration End

        /// <summary>
        /// 保持しているリソースを解放する
        /// </summary>
        public void Clear()
        {
            // Each client is detached by moving its field to a local and nulling the field before
            // closing, so isExist_* reports false from here on and a later access through the
            // property builds a new instance. Any exception skips the remaining steps and is only
            // traced. ASR500CamID, VISVRCamID, backupHistory and privacyMaskList are not touched.
            try
            {
                if (_psapi != null)
                {
                    UserPsapi wkPsapi = _psapi;
                    _psapi = null;
                    // Removing with a new delegate instance works because delegate equality
                    // compares target and method, so the handlers added in InitialUserPsapi are
                    // the ones removed.
                    wkPsapi.OnImageRefresh -= new EventHandler<NONEArgs>(psapi_OnImageRefresh);
                    wkPsapi.OnError -= new EventHandler<OnErrorArgs>(psapi_OnError);
                    wkPsapi.Close();
                    wkPsapi.Dispose();
                    wkPsapi = null;
                }
                if (_evapi != null)
                {
                    UserEvAPI wkEvapi = _evapi;
                    _evapi = null;
                    // Close is only called on an open client; Dispose runs either way.
                    if (wkEvapi.IsOpened())
                    {
                        wkEvapi.Close();
                    }
                    wkEvapi.Dispose();
                    wkEvapi = null;
                }
                if (_viapi != null)
                {
                    CALRIVEX.Lib.VIApi.UserVIAPI wkViapi = _viapi;
                    _viapi = null;
                    if (wkViapi.IsOpened())
                    {
                        wkViapi.Close();
                    }
                    wkViapi.Dispose();
                    wkViapi = null;
                }
                if (GotImage != null)
                {
                    Image img = GotImage;
                    GotImage = null;
                    img.Dispose();
                    img = null;
                }
                XML_INFO = null;
                GlobalCamTable = null;
                MonitorControlCustomizeSetting = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        private UserPsapi _psapi;
        /// <summary>
        /// Creates and wires the client on first access; code that must not create one, such as the
        /// stop step in LiveStart, tests isExist_psapi instead.
        /// </summary>
        private UserPsapi psapi
        {
            get
            {
                if (_psapi == null)
                {
                    InitialUserPsapi();
                }
                return _psapi;
            }
        }
        private bool isExist_psapi
        {
            get { return (_psapi != null); }
        }
        private UserEvAPI _evapi;
        private UserEvAPI evapi
        {
            get
            {
                if (_evapi == null)
                {
                    InitialUserEvapi();
                }
                return _evapi;
            }
        }
        private bool isExist_evapi
        {
            get { return (_evapi != null); }
        }

        private CALRIVEX.Lib.VIApi.UserVIAPI _viapi;
        private CALRIVEX.Lib.VIApi.UserVIAPI viapi
        {
            get
            {
                if (_viapi == null)
                {
                    InitialUserViapi();
                }
                return _viapi;
            }
        }
        private bool isExist_viapi
        {
            get { return (_viapi != null); }
        }

        public int GetLiveImage(int unitid, int cameraid)
        {
            // Runs LiveStart on the captured dispatcher thread, directly when already there, else
            // through a synchronous Invoke at Send priority, so the caller blocks only until the
            // request has been started. The result is always 0; the image arrives later through
            // OnGotImage.
            if (_MyDispatcher.CheckAccess())
            {
                LiveStart(unitid, cameraid);
            }
            else
            {
                _MyDispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                {
                    LiveStart(unitid, cameraid);
                }));
            }

            return 0;
        }

        // DEVELOP-107 Support Failover and Restoration Start
        /// <summary>ASR500接続時のカメラIDを取得する</summary>
        /// <param name="asr500">ASR500接続オブジェクト</param>
        /// <param name="channel">チャネル</param>
        /// <param name="ServerAddress">IPアドレス</param>
        /// <returns>リソース</returns>
        private UInt32 ChannnelToASR500CameraID(UserEvAPI asr500, int channel, string ServerAddress)
        {
            // The default index is channel minus one, e.g. channel 1 gives 0, used when no client
            // is given or the lookup finds nothing. Otherwise the string from getASR500CameraID is
            // parsed as an unsigned number and mapped by CameraID2Index; a non-numeric string
            // throws to the caller, whose catch in LiveStart ends the request with no image.
            UInt32 retUInt = (UInt32)(channel - 1);

            if (asr500 == null)
            {
                return retUInt;
            }

            string CameraIpAddress = XMLServerInfo.getASR500CameraID((short)channel, ServerAddress, ASR500CamID);

            if (string.IsNullOrEmpty(CameraIpAddress) == false)
            {
                retUInt = (UInt32)asr500.CameraID2Index(Convert.ToUInt32(CameraIpAddress));
            }

            return retUInt;
        }
        /// <summary>VISVRのカメラIDを取得(Failovering時にIPAを変更して取得するため関数化)</summary>
        /// <param name="strIPA"></param>
        /// <param name="iPort"></param>
        /// <param name="channel"></param>
        /// <param name="searchDateTime"></param>
        /// <returns></returns>
        private int RecRdd_GetVISVRCamID(string strIPA, int iPort, int channel, DateTime searchDateTime)
        {
            // Returns 0 without any camera lookup when backupHistory is null. Otherwise the
            // history picks the address used for the lookup: the first row whose main or backup
            // address and port equal the given ones and whose StartTime..EndTime range contains
            // the search time supplies its MainIPA, else strIPA is kept. Any error is traced and
            // gives 0.
            int camid = 0;
            string useipa = strIPA;

            if (backupHistory == null)
            {
                return camid;
            }

            DataTable RecHistory = backupHistory.Copy();

            try {

                // 録画サーバ履歴から参照するIPAを探す（一致したレコードが複数存在した場合は後のデータを採用）
                if (RecHistory.Rows.Count > 0)
                {
                    long lSearchTime = 0;
                    // The time is compared as a 14-digit yyyyMMddHHmmss number, so the StartTime
                    // and EndTime columns must hold values in that same form for the range test to
                    // work.
                    string StrSearchTime = searchDateTime.ToString("yyyyMMddHHmmss");
                    if (long.TryParse(StrSearchTime, out lSearchTime) == false)
                    {
                        StrSearchTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                        if (long.TryParse(StrSearchTime, out lSearchTime) == false)
                        {
                            return camid;
                        }
                    }

                    // Single quotes are doubled as DataTable filter string literals require; a
                    // null address turns into an empty literal when concatenated.
                    string escIPA = (strIPA == null) ? null : strIPA.Replace("'", "''");

                    string filterstr = "";
                    filterstr += "( ";                                          // ①
                    filterstr += "( ";                                      // ②
                    filterstr += "( (MainIPA = '" + escIPA + "' ) AND ( MainPort = '" + iPort.ToString() + "' ) )";
                    filterstr += " OR ";
                    filterstr += "( (BackupIPA = '" + escIPA + "' ) AND ( BackupPort = '" + iPort.ToString() + "' ) )";
                    filterstr += " )";
                    filterstr += " AND ";                                   // ②
                    // StartTime < 絞り込みたい時間 < EndTime なデータがヒットする
                    filterstr += "( ";                                      // ②
                    filterstr += "(StartTime <= " + lSearchTime.ToString() + ") AND (EndTime >= " + lSearchTime.ToString() + ") ";
                    filterstr += " )";
                    filterstr += " )";                                          // ①

                    // Only the first returned row is used; with no match, or an empty history,
                    // useipa stays strIPA.
                    DataRow[] findrows = RecHistory.Select(filterstr);

                    foreach (DataRow rw in findrows)
                    {
                        useipa = (string)rw["MainIPA"];
                        break;
                    }
                }

                // The chosen address and the channel index into VISVRCamID; an empty result leaves
                // camid at 0, and a non-numeric one throws into the catch below, which also leaves
                // 0.
                string strVISVRCamID = XMLServerInfo.getVISVRCameraID((short)channel, useipa, VISVRCamID);

                if (!string.IsNullOrEmpty(strVISVRCamID))
                {
                    camid = System.Convert.ToInt32(strVISVRCamID);
                }

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("RecRdd_GetVISVRCamID:Error" + e.Message);
            }
            finally
            {
                RecHistory = null;
            }

            return camid;
        }
        // DEVELOP-107 Support Failover and Restoration End

        private void InitialUserPsapi()
        {
            // The field is assigned before subscribing, so the psapi property below returns this
            // instance instead of calling back into this method.
            _psapi = new UserPsapi();
            psapi.OnImageRefresh += new EventHandler<NONEArgs>(psapi_OnImageRefresh);
            psapi.OnError += new EventHandler<OnErrorArgs>(psapi_OnError);
        }

        /// <summary>
        /// Only the first refresh after PlayLive counts: both event flags are switched off at once,
        /// and the rest of the work is queued on the dispatcher thread with BeginInvoke so this
        /// callback returns without waiting.
        /// </summary>
        private void psapi_OnImageRefresh(object sender, NONEArgs data)
        {
            try
            {
                string Me = this.GetType().FullName + ".";
                Me += MethodInfo.GetCurrentMethod().Name + " ";
                Trace.WriteLine(Me);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            psapi.OnImageRefreshEnable = 0;
            psapi.OnErrorEnable = 0;

            _MyDispatcher.BeginInvoke((Action)(() =>
                {
                    psapi_ImageRefreshed();
                }));
        }
        private void psapi_OnError(object sender, OnErrorArgs data)
        {
            try
            {
                string Me = this.GetType().FullName + ".";
                Me += MethodInfo.GetCurrentMethod().Name + " ";
                Me += "[" + data.errorCode.ToString() + "," + data.description + "]";
                Trace.WriteLine(Me);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // DEVELOP-190 Error Code modified.
            if (targetPsapiErrorCode(data))
            {
                // Reached only for errors that targetPsapiErrorCode accepts; rejected ones are
                // just traced above and the request keeps waiting for a refresh. Only error events
                // are switched off here.
                psapi.OnErrorEnable = 0;

                _MyDispatcher.BeginInvoke((Action)(() =>
                {
                    psapi_ErrorOccured(data);
                }));
            }
        }
        // The controls are never shown; their window is made here, on the dispatcher thread, so
        // that the image-check timers (SynchronizingObject) report back on this thread.
        private void InitialUserEvapi()
        {
            _evapi = new UserEvAPI();
            _evapi.CreateControl();
        }
        private void InitialUserViapi()
        {
            _viapi = new CALRIVEX.Lib.VIApi.UserVIAPI();
            _viapi.CreateControl();
        }

        /// <summary>
        /// Creates the timer once and reuses it for later requests; SynchronizingObject makes
        /// Elapsed run on the thread that created the evapi control rather than on a thread-pool
        /// thread.
        /// </summary>
        private void evapi_TimerSetup()
        {
            if (evapi_TimerImageCheck == null)
            {
                evapi_TimerImageCheck = new System.Timers.Timer();
                evapi_TimerImageCheck.Elapsed += new ElapsedEventHandler(evapi_TimerEventImageCheck);
                evapi_TimerImageCheck.Interval = 300;
                evapi_TimerImageCheck.SynchronizingObject = evapi;
            }
        }

        /// <summary>
        /// Same setup as evapi_TimerSetup, bound to the viapi control.
        /// </summary>
        private void viapi_TimerSetup()
        {
            if (viapi_TimerImageCheck == null)
            {
                viapi_TimerImageCheck = new System.Timers.Timer();
                viapi_TimerImageCheck.Elapsed += new ElapsedEventHandler(viapi_TimerEventImageCheck);
                viapi_TimerImageCheck.Interval = 300;
                viapi_TimerImageCheck.SynchronizingObject = viapi;
            }
        }

        /// <summary>
        /// One polling step: the timer is stopped while a snapshot is taken and started again only
        /// to retry. With the 300 ms interval and a 5 s Timeout the total grows 300, 600, and so
        /// on; the 17th tick, at 5100 ms, is the last, so at most 17 snapshots are tried. Then
        /// playback stops with PlayControl(1, 1), the client closes, and createOnGotImage runs even
        /// after an exception.
        /// </summary>
        private void evapi_TimerEventImageCheck(Object obj, EventArgs ea)
        {
            evapi_TimerImageCheck.Stop();

            try
            {
                Image srcimage = evapi.SnapShot();
                if (srcimage == null)
                {
                    GotImage = null;
                }
                else
                {
                    // The snapshot is copied into a new Bitmap and the original disposed, so
                    // GotImage does not depend on the client's own image object.
                    GotImage = new Bitmap(srcimage);
                    srcimage.Dispose();
                    srcimage = null;
                }

                evapi_TotalElapsedInterval += evapi_TimerImageCheck.Interval;

                // Retries only while no image was obtained and budget remains; a found image ends
                // the poll at once whatever the elapsed time.
                if (GotImage == null && evapi_TotalElapsedInterval < (Timeout * 1000))
                {
                    evapi_TimerImageCheck.Start();
                    return;
                }
                evapi.PlayControl(1, 1);
                evapi.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                try
                {
                    if (evapi.IsOpened())
                    {
                        evapi.Close();
                    }
                }
                catch (Exception ce)
                {
                    System.Diagnostics.Trace.WriteLine(ce.ToString());
                }
            }
            try
            {
                createOnGotImage();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        private void viapi_TimerEventImageCheck(Object obj, EventArgs ea)
        {
            viapi_TimerImageCheck.Stop();

            try
            {
                // Unlike the evapi path, a viapi snapshot is fetched only when
                // IsExistSnapShotImage reports one, and the returned image is used as is.
                if (viapi.IsExistSnapShotImage())
                {
                    GotImage = viapi.SnapShot();
                }
                else
                {
                    GotImage = null;
                }

                viapi_TotalElapsedInterval += viapi_TimerImageCheck.Interval;

                if (GotImage == null && viapi_TotalElapsedInterval < (Timeout * 1000))
                {
                    viapi_TimerImageCheck.Start();
                    return;
                }
                viapi.PlayControl(1, 1);
                viapi.Close();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                try
                {
                    if (viapi.IsOpened())
                    {
                        viapi.Close();
                    }
                }
                catch (Exception ce)
                {
                    System.Diagnostics.Trace.WriteLine(ce.ToString());
                }
            }
            try
            {
                createOnGotImage();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// カメラのLIVEを起動する
        /// </summary>
        /// <param name="unitID">Unit ID</param>
        /// <param name="cameraID">Logical Camera ID</param>
        private void LiveStart(int unitID, int cameraID)
        {
            string me = "";
            try
            {
                me = this.GetType().FullName + ".";
                me += MethodInfo.GetCurrentMethod().Name + " ";
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            System.Diagnostics.Trace.WriteLine(me + "(" + unitID + "," + cameraID + ") start");

            try
            {
                // Marks the request busy and drops the previous image. Every early exit below and
                // the catch report completion with GotImage null, while the psapi branch leaves
                // completion to its event handlers.
                _IsProcessing = true;

                if (GotImage != null)
                {
                    try
                    {
                        Image img = GotImage;
                        GotImage = null;
                        img.Dispose();
                        img = null;
                    }
                    catch (Exception imgex)
                    {
                        imgex.ToString();
                    }
                }

                //  HlsStatus fault判定
                if (GetHlsStsbyCamLID((short)unitID, cameraID) != 0) 
                {
                    // Any nonzero HlsStatus for this unit and camera ends the request at once with
                    // no image, before any client is touched.
                    Trace.WriteLine(me + "[end](HlsSta fault)");
                    GotImage = null;
                    createOnGotImage();
                    return;
                }

                // Defaults used when the camera is not found: empty address, port 80 and channel
                // 1; the empty encmodel then yields DEVICE_TYPE_CAM.
                string useipa = "";
                int useport = 80;
                string username = "";
                string password = "";
                string encmodel = "";
                int encch = 1;

                // カメラ情報の取得
                ResultDat resCamInfo = new ResultDat();
                // Structure list 4 of the unit holds Camera elements; the first whose LogicalID
                // equals cameraID supplies the connection data. The int casts throw when Port is
                // missing or either value is not a number, ending the request through the catch.
                resCamInfo = XML_INFO.getStructureList(4, 0, unitID);
                if (resCamInfo.ErrorCode != -1)
                {
                    XElement xmlRoot = XElement.Parse(resCamInfo.XmlData);
                    IEnumerable<XElement> sres = from n in xmlRoot.Descendants("Camera")
                                                 where ((string)n.Attribute("LogicalID")) == cameraID.ToString()
                                                 select n;

                    if (sres.Count() > 0)
                    {
                        XElement camera = sres.First();

                        useipa = (string)camera.Attribute("IPA");
                        useport = (int)camera.Attribute("Port");
                        username = (string)camera.Attribute("Username");
                        password = (string)camera.Attribute("Password");
                        encmodel = (string)camera.Attribute("EncModel");
                        if (!String.IsNullOrEmpty((string)camera.Attribute("EncCh")))
                        {
                            encch = (int)camera.Attribute("EncCh");
                        }

                        camera = null;
                    }
                    sres = null;
                    xmlRoot = null;
                }
                resCamInfo = null;

                // Any other type, including -1 for an unknown model, also searches structure list
                // 5: the first VideoChnl whose CameraLID matches gives its parent's address, port
                // and credentials, overriding the values above, while encmodel, encch and the
                // device type stay as found.
                int iDeviceType = getDeviceType(encmodel);
                // カメラ情報でDeviceType判定できない場合はExDeviceInfo.XMLから取得
                if (iDeviceType != DEVICE_TYPE_CAM && iDeviceType != DEVICE_TYPE_ENC)
                {
                    ResultDat resExCamInfo = new ResultDat();
                    resExCamInfo = XML_INFO.getStructureList(5, 0, unitID);
                    if (resExCamInfo.ErrorCode != -1)
                    {
                        XElement xmlRoot = XElement.Parse(resExCamInfo.XmlData);

                        IEnumerable<XElement> sres = from n in xmlRoot.Descendants("VideoChnl")
                                                     where ((string)n.Attribute("CameraLID")) == cameraID.ToString()
                                                     select n;

                        if (sres.Count() > 0)
                        {
                            XElement camera = sres.First();
                            useipa = (string)camera.Parent.Attribute("IPA");
                            useport = (int)camera.Parent.Attribute("Port");
                            username = (string)camera.Parent.Attribute("Username");
                            password = (string)camera.Parent.Attribute("Password");
                            camera = null;
                        }
                        sres = null;
                        xmlRoot = null;
                    }
                    resExCamInfo = null;
                }

                string resolveIPA = "";
                ClsResolveHostName clsReHost = new ClsResolveHostName();
                    // The configured address may be a host name; only the resolved address reaches
                    // the clients and the mask and camera ID lookups, while the trace below shows
                    // the configured one.
                    if (!clsReHost.ResolveHostName(useipa, TIMER_RESOLVEHOST_VAL, ref resolveIPA))
                {
                    GotImage = null;
                    createOnGotImage();
                    return;
                }

                // Stops what an earlier request left running on each existing client, events and
                // timers before Close, so a late callback or tick does not finish this request
                // with the old stream; isExist_* keeps this step from creating clients that were
                // never used.
                if (isExist_psapi)
                {
                    psapi.OnImageRefreshEnable = 0;
                    psapi.OnErrorEnable = 0;
                    psapi.Close();
                }

                if (isExist_evapi)
                {
                    if (evapi_TimerImageCheck != null)
                    {
                        evapi_TimerImageCheck.Stop();
                    }
                    if (evapi.IsOpened())
                    {
                        evapi.Close();
                    }
                }
                if (isExist_viapi)
                {
                    if (viapi_TimerImageCheck != null)
                    {
                        viapi_TimerImageCheck.Stop();
                    }
                    if (viapi.IsOpened())
                    {
                        viapi.Close();
                    }
                }

                Trace.WriteLine(this.GetType().FullName + "[IPA:" + useipa + ", Port:" + useport + ", EncModel:" + encmodel + ", EncCh:" + encch + ", DeviceType:" + iDeviceType + "]");

                // ipropsapi or evapi setting
                if (iDeviceType == DEVICE_TYPE_VISVR)
                {
                    // Connection data goes to viapi, and the camera ID comes from
                    // RecRdd_GetVISVRCamID with encch as the channel and the current UTC time; the
                    // result is delivered by the viapi polling timer.
                    viapi.IPAddr = resolveIPA;
                    viapi.Port = (ushort)useport;
                    viapi.UserName = username;
                    viapi.Password = password;
                    viapi.HttpTimeout = Timeout;

                    // カメラ切替
                    int iCamid = RecRdd_GetVISVRCamID(resolveIPA, useport, encch, DateTime.UtcNow);

                    #region MonitorControlCustomizeSetting

                    if (MonitorControlCustomizeSetting != null)
                    {
                        int iUse2ndStream = 0;
                        bool bUse2ndStream = false;
                        // VIAPI_Use2ndStream accepts bool text such as true or false, or an
                        // integer where 0 means false and any other number true; any other text
                        // leaves the client's current setting.
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.VIAPI_Use2ndStream))
                        {
                            if (bool.TryParse(MonitorControlCustomizeSetting.VIAPI_Use2ndStream, out bUse2ndStream))
                            {
                                viapi.Use2ndStream = bUse2ndStream;
                            }
                            else if (int.TryParse(MonitorControlCustomizeSetting.VIAPI_Use2ndStream, out iUse2ndStream))
                            {
                                if (iUse2ndStream == 0)
                                    viapi.Use2ndStream = false;
                                else
                                    viapi.Use2ndStream = true;
                            }
                        }
                    }

                    #endregion


                    // A negative Open result ends the request with no image; otherwise StartLive,
                    // the timer setup and the reset of the waiting total follow in that order.
                    if (viapi.Open() < 0)
                    {
                        GotImage = null;
                        createOnGotImage();
                        return;
                    }

                    //画像入手        
                    viapi.StartLive((uint)iCamid);
                    viapi_TimerSetup();
                    viapi_TimerImageCheck.Start();

                    viapi_TotalElapsedInterval = 0;
                }
                else if (iDeviceType == DEVICE_TYPE_ASR500)
                {
                    // This branch opens the client first and maps encch to a camera index
                    // afterwards, since the mapping calls CameraID2Index on the opened client.
                    evapi.IPAddr = resolveIPA;
                    evapi.Port = (ushort)useport;
                    evapi.UserName = username;
                    evapi.Password = password;
                    evapi.HttpTimeout = Timeout;

                    if (evapi.Open() < 0)
                    {
                        GotImage = null;
                        createOnGotImage();
                        return;
                    }

                    // 画像入手
                    uint cameraID2 = ChannnelToASR500CameraID(evapi, encch, resolveIPA);        // DEVELOP-107 Support Failover and Restoration
                    evapi.StartLive(cameraID2);
                    evapi_TimerSetup();
                    evapi_TimerImageCheck.Start();

                    evapi_TotalElapsedInterval = 0;
                }
                else
                {
                    // Every other type, including -1, goes to psapi with the numeric type; privacy
                    // masks and the customized stream settings are applied before Open and
                    // PlayLive.
                    psapi.IPAddr = resolveIPA;
                    psapi.HttpPort = useport;
                    psapi.UserName = username;
                    psapi.Password = password;
                    psapi.DeviceType = iDeviceType;
                    psapi.HttpTimeout = Timeout;

                    // MASK Region Setting
                    psapi_PrivacyMaskSetting(resolveIPA, encch);


                    #region MonitorControlCustomizeSetting

                    // Each PSAPI_* setting is applied only if it parses as an integer; iCustom is
                    // shared, but a failed parse leaves the property untouched.
                    if (MonitorControlCustomizeSetting != null)
                    {
                        int iCustom = 0;
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_StreamFormat))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_StreamFormat, out iCustom))
                            {
                                psapi.StreamFormat = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_StreamNumber))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_StreamNumber, out iCustom))
                            {
                                psapi.StreamNumber = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_JPEGReso))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_JPEGReso, out iCustom))
                            {
                                psapi.JPEGResolution = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_MPEG4Reso))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_MPEG4Reso, out iCustom))
                            {
                                psapi.MPEG4Resolution = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_H264Reso))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_H264Reso, out iCustom))
                            {
                                psapi.H264Resolution = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_MulticastAutoConf))
                        {
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_MulticastAutoConf, out iCustom))
                            {
                                psapi.MulticastAutoConf = iCustom;
                            }
                        }
                        if (!string.IsNullOrEmpty(MonitorControlCustomizeSetting.PSAPI_DecResolutionMode))
                        {
                            // DecResolutionMode keeps the configured value only when StreamFormat
                            // is 3 at this point, which may come from PSAPI_StreamFormat just
                            // above; otherwise it is forced to 0.
                            if (int.TryParse(MonitorControlCustomizeSetting.PSAPI_DecResolutionMode, out iCustom))
                            {
                                //解像度細分化設定が、[H.264フォーマット]の場合に[自動]に設定できる
                                if (psapi.StreamFormat == 3)
                                    psapi.DecResolutionMode = iCustom;
                                else
                                    psapi.DecResolutionMode = 0;    //「入力画像の標準画角」
                            }
                        }


                    }

                    #endregion


                    // DEVICE_TYPE_CAM and DEVICE_TYPE_ENC skip Open here and are also not closed
                    // after the image in psapi_ImageRefreshed and psapi_ErrorOccured; every other
                    // type is opened and closed for each request.
                    if (iDeviceType != DEVICE_TYPE_CAM && iDeviceType != DEVICE_TYPE_ENC)
                    {
                        if (psapi.Open() < 0)
                        {
                            GotImage = null;
                            createOnGotImage();
                            return;
                        }
                    }

                    // Events are enabled just before PlayLive so the first refresh or accepted
                    // error of this stream starts the completion path; psapi_OnImageRefresh turns
                    // them off again.
                    psapi.OnImageRefreshEnable = 1;
                    psapi.OnErrorEnable = 1;
                    psapi.PlayLive(encch, 1);

                }
            }
            catch (Exception ex)
            {
                // Any exception, including XML parse errors and failed casts, ends the request
                // with no image, and createOnGotImage clears IsProcessing.
                Trace.WriteLine(ex.ToString());
                GotImage = null;
                createOnGotImage();
            }

            Trace.WriteLine(me + "[end]");
        }
        /// <summary>
        /// Runs on the dispatcher thread after the first refresh: stops playback with
        /// PlayControl(1, 1, 0), takes the bitmap, closes non-camera devices and then completes the
        /// request even if one of those steps threw.
        /// </summary>
        private void psapi_ImageRefreshed()
        {
            try
            {
                psapi.PlayControl(1, 1, 0);
                GotImage = psapi.getBitmapImage();
                if (psapi.DeviceType != DEVICE_TYPE_CAM && psapi.DeviceType != DEVICE_TYPE_ENC)
                {
                    psapi.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            try
            {
                createOnGotImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Error counterpart of psapi_ImageRefreshed: the same stop and close steps, but GotImage
        /// is set to null so handlers see no image. The data argument is not read.
        /// </summary>
        private void psapi_ErrorOccured(OnErrorArgs data)
        {
            try
            {
                psapi.PlayControl(1, 1, 0);
                GotImage = null;
                if (psapi.DeviceType != DEVICE_TYPE_CAM && psapi.DeviceType != DEVICE_TYPE_ENC)
                {
                    psapi.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            try
            {
                createOnGotImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

        }

        private void psapi_PrivacyMaskSetting(string ipaddr, int ch)
        {
            // Looks for the first cached mask entry whose IPAddress equals the resolved address
            // and whose Channel equals ch.
            if (privacyMaskList == null)
            {
                privacyMaskList = XML_INFO.getPrivacyMask;
            }

            ClsPrivacyMask maskInfo = null;
            foreach (ClsPrivacyMask wkMask in privacyMaskList)
            {
                if (ipaddr.Equals(wkMask.IPAddress)
                    && ch == wkMask.Channel)
                {
                    maskInfo = wkMask;
                    break;
                }
            }

            int posx1, posy1, posx2, posy2;

            // The display area comes from the client's Width and Height; with no mask entry the
            // image fills it and no offset is used.
            int dspW = psapi.Width;
            int dspH = psapi.Height;

            double imgW = dspW;
            double imgH = dspH;

            if (maskInfo != null)
            {
                //アスペクト比により画像幅を決定
                if (maskInfo.AspectRate.PosX >= maskInfo.AspectRate.PosY)
                {
                    imgW = dspW;
                    imgH = imgW * maskInfo.AspectRate.PosY / maskInfo.AspectRate.PosX;
                }
                else
                {
                    imgH = dspH;
                    imgW = imgH * maskInfo.AspectRate.PosX / maskInfo.AspectRate.PosY;
                }
            }

            double offsetX = 0;
            double offsetY = 0;

            // Continuing the example, imgH 360 < 480 gives offsetY (480 - 360) / 2 = 60. A fitted
            // size larger than the display on the other axis, such as 1:1 on 640x480, gets no
            // offset.
            if (imgW == dspW && imgH == dspH)
            {
                //アスペクト比が表示領域とおなじであるためオフセットなし
                offsetX = 0;
                offsetY = 0;
            }
            else if (imgH < dspH)
            {
                //Y位置をオフセットする
                offsetX = 0;
                offsetY = (dspH - imgH) / 2;
            }
            else if (imgW < dspW)
            {
                //X位置をオフセットする
                offsetX = (dspW - imgW) / 2;
                offsetY = 0;
            }

            // Box slots are numbered from 1, one per mask entry in list order.
            int no = 1;

            if (maskInfo != null)
            {
                foreach (MaskingData wkMasking in maskInfo.MaskingDataList)
                {
                    // Mask corners are scaled against the fitted image size and then shifted by
                    // the offset.
                    posx1 = getPositionFromSizeRatio(wkMasking.MaskTop.PosX, maskInfo.AspectRate.PosX, (int)imgW);
                    // In the example, a MaskTop of (4, 3) maps to x = 4*640/16 = 160 and y =
                    // 3*360/9 = 120, which becomes 180 after the offset of 60.
                    posy1 = getPositionFromSizeRatio(wkMasking.MaskTop.PosY, maskInfo.AspectRate.PosY, (int)imgH);
                    posx2 = getPositionFromSizeRatio(wkMasking.MaskBottom.PosX, maskInfo.AspectRate.PosX, (int)imgW);
                    posy2 = getPositionFromSizeRatio(wkMasking.MaskBottom.PosY, maskInfo.AspectRate.PosY, (int)imgH);

                    //オフセットをたす
                    posx1 = posx1 + (int)offsetX;
                    posx2 = posx2 + (int)offsetX;
                    posy1 = posy1 + (int)offsetY;
                    posy2 = posy2 + (int)offsetY;

                    // Each mask entry is drawn in slot no with its own color and the scaled,
                    // offset corners.
                    psapi.BoxOperation(no, 3, wkMasking.Color, 1, posx1, posy1, posx2, posy2);

                    no++;
                }
            }

            //残りの枠をクリアする
            for (int i = no; i < 9; i++)
            {
                // Slots from the next unused number through 8 are reset with all-zero arguments,
                // so masks left from an earlier camera disappear; with no mask entry all eight
                // slots are reset.
                psapi.BoxOperation(i, 0, 0, 0, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// IPSAの登録状態判定に必要な処理をまとめた
        /// </summary>
        /// <param name="lUnitId">ユニットID</param>
        /// <param name="camLID">LID</param>
        /// <returns>HLSStatus</returns>
        private int GetHlsStsbyCamLID(short lUnitId, int camLID)
        {
            // Returns the HlsStatus of the first row matching unit and logical ID. No table, no
            // match, an unparsable value or an exception all give 0, which LiveStart treats as
            // passing.
            int ret = 0;
            try
            {
                if (GlobalCamTable != null)
                {
                    DataRow[] dr = GlobalCamTable.Select("UnitID = " + lUnitId.ToString() + " AND LogicalID = " + camLID.ToString());
                    foreach (DataRow row in dr)
                    {
                        int.TryParse(row["HlsStatus"].ToString(), out ret);
                        break;
                    }
                    dr = null;
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            return ret;
        }


        /// <summary>
        /// 該当デバイスモデル基準のデバイスタイプ判定
        /// </summary>
        /// <param name="model">該当デバイスモデル</param>
        /// <returns>デバイスDeviceType</returns>
        private int getDeviceType(String model)
        {
            // Substring tests run in order and the first hit wins, so a model containing both "ND"
            // and "HD3" is typed DEVICE_TYPE_NWDR. A null or empty model gives DEVICE_TYPE_CAM,
            // and a model matching nothing gives -1, which LiveStart sends down the psapi path
            // with Open.
            if (!string.IsNullOrEmpty(model))
            {
                foreach (string s in EncoderType)
                    if (model.Contains(s))
                        return DEVICE_TYPE_ENC;
                foreach (string s in RecorderType)
                    if (model.Contains(s))
                        return DEVICE_TYPE_HD6;

                foreach (string s in NDRType)
                    if (model.Contains(s))
                        return DEVICE_TYPE_NWDR;
                foreach (string s in NDRType)
                    if (model.Contains(s))
                        return DEVICE_TYPE_NWDR;

                foreach (string s in HD3xxType)
                    if (model.Contains(s))
                        return DEVICE_TYPE_HD3;
                foreach (string s in ASRType)           // DEVELOP-76 Support ASR500
                    if (model.Contains(s))
                        return DEVICE_TYPE_ASR500;
                foreach (string s in VISVRType)         // DEVELOP-273 Support Video Insight VMS
                    if (model.Contains(s))
                        return DEVICE_TYPE_VISVR;
            }
            else
            {
                return DEVICE_TYPE_CAM;
            }

            return -1;
        }

        /// <summary>
        /// サイズ比率に基づいた表示位置を取得
        /// </summary>
        /// <param name="SourcePos">ソース座標</param>
        /// <param name="SourceSize">ソース範囲</param>
        /// <param name="ActualSize">実表示範囲</param>
        /// <returns></returns>
        private int getPositionFromSizeRatio(int SourcePos, int SourceSize, int ActualSize)
        {
            // Scales a coordinate from a source range to the actual size in integer math,
            // multiplying first: 4 in a range of 16 at size 640 gives 4*640/16 = 160. A zero
            // source size returns the coordinate unscaled instead of dividing by zero.
            int Pos;
            if (SourceSize == 0)
            {
                Pos = SourcePos;
            }
            else
            {
                Pos = (SourcePos * ActualSize) / SourceSize;
            }
            return Pos;
        }

        /// <summary>
        /// XMLシステムサーバからユニットの一覧作成
        /// </summary>
        /// <param name="unitList">ユニットリストのリファレンス</param>
        private void makeUnitListFromXML(ref List<int> unitList)
        {
            // A null list or a missing XML_INFO leaves the list as it was; otherwise it is cleared
            // and refilled from structure list 0 of this unit with every Unit element's UnitID
            // that parses as an integer. An XML error is traced and can leave the list partly
            // filled.
            try
            {
                if (unitList == (List<int>)null)
                {
                    return;
                }

                if (XML_INFO == null)
                {
                    return;
                }

                unitList.Clear();
                ResultDat resSysInfo = XML_INFO.getStructureList(0, 0, (int)XML_INFO.UnitID);
                if (resSysInfo.ErrorCode != -1)
                {
                    XElement xmlRoot = XElement.Parse(resSysInfo.XmlData);

                    IEnumerable<XElement> sres = from n in xmlRoot.Descendants("Unit")
                                                 select n;
                    if (sres.Count() > 0)
                    {
                        foreach (XElement wkSres in sres)
                        {
                            string wkId = (string)wkSres.Attribute("UnitID");
                            int iid = 0;
                            if (int.TryParse(wkId, out iid))
                            {
                                unitList.Add(iid);
                            }
                        }
                    }
                    sres = null;
                    xmlRoot = null;
                }
                resSysInfo = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Raises OnGotImage synchronously, so handlers see GotImage only during the call: it is
        /// disposed and nulled right after, and a handler that needs the picture must copy it.
        /// Clearing IsProcessing last marks the request finished.
        /// </summary>
        private void createOnGotImage()
        {
            if (OnGotImage != null)
            {
                OnGotImage(this, new EventArgs());
            }

            if (GotImage != null)
            {
                Image img = GotImage;
                GotImage = null;
                img.Dispose();
            }
            _IsProcessing = false;
        }

        // DEVELOP-190 Error Code modified.
        /// <summary>
        /// Psapi.OnError イベント受信後、視聴失敗とみなすエラー処理実施か判定する
        /// </summary>
        /// <param name="data">イベント情報</param>
        /// <returns>[戻り値]<br/>
        /// true：視聴失敗として、画像のクリア処理を実施する<br/>
        /// false：継続として、error発生のイベントのスルーする</returns>
        private bool targetPsapiErrorCode(OnErrorArgs data)
        {
            // Returns true only for errors that should end the request. The two listed codes are
            // always ignored. Others are reduced by code / 10000000 * 1000 + code % 1000 with
            // truncating division, e.g. -22000239 gives -2 * 1000 + (-239) = -2239. A reduced code
            // found in ErrorList or AudioStateErrorList returns false and is ignored; any other
            // code returns true.
            if (data.errorCode == -32246706 ||
                data.errorCode == -32246710)
            {
                // 対象外エラーのため、そのままでスルーする
                return false;
            }

            // 2又は3的視聴のエラー10桁を簡略化した3桁とする。
            int simpleErrCode = data.errorCode / 10000000 * 1000 + data.errorCode % 1000;

            // エラーリストに含まれていないエラーならば、すべての画像をクリアする
            if (!ErrorList.Contains(simpleErrCode))
            {
                /*  DEVELOP-343 Check Stream(Live) Start     */
                if (AudioStateErrorList.Contains(simpleErrCode))
                {
                    // 音声状態起因のエラーのため、処理対象外としてスルーする
                    return false;
                }
                /*  DEVELOP-343 Check Stream(Live) End       */
                return true;
            }

            return false;
        }

    }
}

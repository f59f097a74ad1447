/*
 * Wraps a VISvr connection to a recording server and exposes connection, camera listing, recording
 * search, clip download and PTZ control through int-returning methods; failures come back as
 * negative ErrorType codes and, when enabled, as events. Open must succeed first, since most
 * public calls test the shared viServer field, and GetNumCamera fills the camera and device arrays
 * that GetCameraInfo and GetDeviceInfo index. A search walks day by day through
 * GetRecordingInfoPerDay, which merges per-minute presence with recording-file and motion
 * intervals and converts between UTC and the server's offset. The resulting ranges are joined when
 * contiguous, filtered by the conditions saved in MetaDataSearchInfo and rendered into
 * SearchResult. Download reuses the same search to narrow the requested span, starts the server
 * transfer and polls it every 500 ms on a timer. MyState, changed only through myStateChange,
 * drives the status events and lets CancelSearch stop a search between cameras.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Videoinsight.LIB;

namespace CALRIVEX.Lib.VIApi
{
    /// <summary>
    /// VideoInsight API のメインクラス
    /// </summary>
    public partial class LibVIAPILight : IDisposable
    {

        #region 定数
        /// <summary>
        /// Millisecond format used only in trace output.
        /// </summary>
        private const string YYYYMMDDHHMMSSFFF = "yyyy/MM/dd HH:mm:ss:fff";
        /// <summary>
        /// Second-resolution format written into SearchResult lines and RecordStatus strings.
        /// </summary>
        private const string YYYYMMDDHHMMSS    = "yyyy/MM/dd HH:mm:ss";
        private const int GoToLastSearchBackMin = 5;
        #endregion // 定数

        #region イベント
        /// <summary>
        /// 事象発生を通知するイベント
        /// </summary>
        public event EventHandler<ErrorArgs> evError;
        /// <summary>
        /// プレイステータスを通知するイベント
        /// </summary>
        public event EventHandler<PlayStatusArgs> evPlayStatus;
        /// <summary>
        /// プレイステータスを通知するイベント
        /// </summary>
        public event EventHandler<PSAPIPlayStatusArgs> evPSAPIPlayStatus;
        /// <summary>
        /// 録画ステータスを通知するイベント
        /// </summary>
        public event EventHandler<RecordStatus> evRecordStatus;
        /// <summary>
        /// ダウンロードのステータスの変更を通知するイベント
        /// </summary>
        public event EventHandler<DownloadStatus> evDownloadStatus;
        /// <summary>
        /// アラーム発生を通知するイベント
        /// </summary>
        public event EventHandler<AlarmType> evAlarm;
        /// <summary>
        /// 検索ステータス変更を通知するイベント
        /// </summary>
        public event EventHandler<SearchStatus> evSearchStatus;
        #endregion // イベント

        #region フィールド
        /// <summary>VideoInsight サーバー IP アドレス</summary>
        private string _IPAddr = "";
        /// <summary>VideoInsight サーバー ポート</summary>
        private ushort _Port = 4011;
        /// <summary>VideoInsight サーバー ユーザー名</summary>
        private string _UserName = "";
        /// <summary>VideoInsight サーバー パスワード</summary>
        private string _Password = "";

        /// <summary>サーバー接続のタイムアウト値（秒単位）</summary>
        private int     _HttpTimeout = 30;

        /// <summary>エラーの操作通知の有効・無効</summary>
        private int _ErrorEnable = (int)EventEnable.Disable;
        /// <summary>download status取得の有効・無効</summary>
        private int _DownloadStatusEnable = (int)EventEnable.Disable;
        /// <summary>録画ステータス取得の有効・無効</summary>
        private int _RecordStatusEnable = (int)EventEnable.Disable;
        /// <summary>アラーム取得イベントの有効・無効</summary>
        private int _AlarmEnable = (int)EventEnable.Disable;
        /// <summary>フレームステータス取得の有効・無効</summary>
        private int _FrameStatusEnable = (int)EventEnable.Disable;
        /// <summary>検索ステータス取得の有効・無効</summary>
        private int _SearchStatusEnable = (int)EventEnable.Disable;

        /// <summary>サーバー最古録画</summary>
        private DateTime _OldestDate = new DateTime(2015, 12, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>検索結果</summary>
        private string _SearchResult = string.Empty;
        /// <summary>検索キャンセル時の検索結果の取得の有効・無効</summary>
        private int _EnableCancelSearchResult = (int)EventEnable.Disable;
        /// <summary>録画検索時、指定時刻後の録画を含む場合、その録画をカットする秒数</summary>
        private int _SearchResultFilterEndTime = 60;

        /// <summary>
        /// 実行中のPTZ操作コマンド名
        /// </summary>
        private string m_currentPTZOperation = "";  

        /// <summary>ユーザー名・パスワードの変換</summary>
        private MyBase64str b64conv = new MyBase64str("utf-8");
        #endregion // フィールド


        #region メンバ変数
        /// <summary>
        /// TimerSetup gives it a 500 ms interval and its handler, and Download starts it.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so download completion and
        /// its status event run off the caller's thread.
        /// </summary>
        private System.Timers.Timer TimerDownloadCheck = new System.Timers.Timer();
        #endregion // メンバ変数


        #region VIAPI
        /// <summary>
        /// Null means not connected. Open sets it, while Close and a failed Open clear it; most
        /// public methods test it before calling the server.
        /// </summary>
        private VISvr viServer = null;              //< VISvrオブジェクト
        /// <summary>
        /// Fetched in Open. GetServerTimeZone parses the offset from its TimeZoneInfo text, and
        /// GetServerInfo copies that text.
        /// </summary>
        private Videoinsight.LIB.ServerInformation viServerInfo = null; //< サーバー情報（ServerInformationオブジェクト）
        /// <summary>
        /// Filled by GetNumCamera in the enumeration order of the server's camera dictionary.
        /// GetCameraInfo indexes it, so it stays null until GetNumCamera runs.
        /// </summary>
        private CameraInfo[] cameraInfo = null;
        /// <summary>
        /// Parallel to cameraInfo: entry i of both arrays describes the same camera.
        /// </summary>
        private DeviceInfo[] deviceInfo = null;
        /// <summary>
        /// Search and Download replace it with their requested IDs, and Close clears it.
        /// GetCurrentID returns its first entry, and ConvertResultString attaches it to its error
        /// event.
        /// </summary>
        private List<uint> EventTargetCameraID = new List<uint>();  //!< 処理対象カメラID（複数になる場合がある）

        #endregion // VIAPI


        #region メタデータリスト
        /// <summary>
        /// Shared by Search and Download, which both overwrite it, so a Download replaces the
        /// ranges of an earlier Search.
        /// </summary>
        private List<MetaData> MetaDataList = new List<MetaData>();         //!< 録画期間メタデータリスト
        /// <summary>
        /// Copy of the filtered results taken before FilteringSearchResult trims the tail, so the
        /// last recording keeps its full end time here.
        /// </summary>
        private List<MetaData> MetaDataList_NoEndCut = new List<MetaData>();//!< 録画期間メタデータリスト・カットなし
        /// <summary>
        /// Conditions of the latest Search call, which FilteringSearchResult and
        /// ConvertResultString read instead of taking parameters.
        /// </summary>
        private SearchInfo MetaDataSearchInfo = default(SearchInfo);        //!< 録画検索時の条件
        #endregion // メタデータリスト


        #region ステータス
        /// <summary>
        /// Assigned only in myStateChange. searchForSearch rereads it before each camera, so
        /// CancelSearch moving it to NO_OPERATION while a search task runs ends that loop.
        /// </summary>
        private MyStateType MyState = MyStateType.NO_OPERATION;
        #endregion // ステータス


        #region ライブ・録画調査・ダウンロード関連
        /// <summary>
        /// Set by Download when a transfer starts. TimerEventDownloadCheck reads filepath after the
        /// transfer ends.
        /// </summary>
        private DownloadInfo downloadInfo = default(DownloadInfo);      //!< ダウンロード中のカメラID、開始・終了日時、ファイルパス
        #endregion // ライブ・録画調査・ダウンロード関連


        #region プロパティー
        /// <summary>
        /// IP アドレス
        /// </summary>
        public string IPAddr
        {
            get { return getIPAddr(); }
            set { setIPAddr(value); }
        }
        private string getIPAddr()
        {
            return _IPAddr;
        }
        private void setIPAddr(string value)
        {
            // A value over 255 characters raises ParameterError and keeps the previous address. A
            // null value throws at value.Length.
            if (value.Length <= 255)
            {
                _IPAddr = value;
            }
            else
            {
                setEventError(ErrorType.ParameterError, "Number of characters of IPAddr(Less than or equal to 255). [" + value.Length.ToString() + "]");
            }
        }

        /// <summary>
        /// ポート番号
        /// </summary>
        public ushort Port
        {
            get { return getPort(); }
            set { setPort(value); }
        }
        private ushort getPort()
        {
            return _Port;
        }
        private void setPort(ushort value)
        {
            if (0 <= value && value <= 65535)
            {
                _Port = value;
            }
            else
            {
                setEventError(ErrorType.ParameterError, "Port is out of range(0-65535). [" + value.ToString() + "]");
            }
        }

        /// <summary>UserName ユーザー名</summary>
        public string UserName
        {
            get { return getUserName(); }
            set { setUserName(value); }
        }
        private string getUserName()
        {
            // The field holds the b64conv-encoded form, so every read decodes it again.
            return b64conv.Decode(_UserName);
        }
        private void setUserName(string value)
        {
            // Accepts 1 to 20 characters. An empty or longer name raises ParameterError and keeps
            // the stored name.
            if (1 <= value.Length && value.Length <= 20)
            {
                _UserName = b64conv.Encode(value);
            }
            else
            {
                setEventError(ErrorType.ParameterError, "Number of characters of UserName(1-20). [" + value.Length.ToString() + "]");
            }
        }

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password
        {
            get { return getPassword(); }
            set { setPassword(value); }
        }
        private string getPassword()
        {
            return b64conv.Decode(_Password);
        }
        private void setPassword(string value)
        {
            // Unlike the user name, an empty password passes; only more than 20 characters is
            // rejected.
            if (value.Length <= 20)
            {
                _Password = b64conv.Encode(value);
            }
            else
            {
                setEventError(ErrorType.ParameterError, "Number of characters of Password(Less than or equal to 20). [" + value.Length.ToString() + "]");
            }
        }

        /// <summary>
        /// サーバー接続のタイムアウト値（秒単位）
        /// </summary>
        public int HttpTimeout
        {
            get { return (getHttpTimeout()); }
            set { setHttpTimeout(value); }
        }
        private int getHttpTimeout()
        {
            return (_HttpTimeout);
        }
        private void setHttpTimeout(int value)
        {
            // Stored without a range check. Open multiplies it by 1000, so 30 becomes 30000 ms,
            // and a change takes effect only at the next Open.
            _HttpTimeout = value;
        }


        /// <summary>エラーの操作通知の有効・無効</summary>
        public int ErrorEnable
        {
            get { return getErrorEnable(); }
            set { setErrorEnable(value); }
        }
        private int getErrorEnable()
        {
            return _ErrorEnable;
        }
        private void setErrorEnable(int value)
        {
            // setEventError compares this against 1, so a value such as 2 leaves error events off.
            // setEventError still returns its code either way.
            _ErrorEnable = value;
        }

        /// <summary>download status取得の有効・無効</summary>
        public int DownloadStatusEnable
        {
            get { return getDownloadStatusEnable(); }
            set { setDownloadStatusEnable(value); }
        }
        private int getDownloadStatusEnable()
        {
            return _DownloadStatusEnable;
        }
        private void setDownloadStatusEnable(int value)
        {
            // Checked by setEventDownloadStatus, which covers the Downloading and NoDownload
            // transitions as well as the no-data case in Download.
            _DownloadStatusEnable = value;
        }

        /// <summary>録画ステータス取得の有効・無効</summary>
        public int RecordStatusEnable
        {
            get { return getRecordStatusEnable(); }
            set { setRecordStatusEnable(value); }
        }
        private int getRecordStatusEnable()
        {
            return _RecordStatusEnable;
        }
        private void setRecordStatusEnable(int value)
        {
            // Checked by setEventRecordStatus after it has already traced the status.
            _RecordStatusEnable = value;
        }

        /// <summary>アラーム取得イベントの有効・無効</summary>
        public int AlarmEnable
        {
            get { return getAlarmEnable(); }
            set { setAlarmEnable(value); }
        }
        private int getAlarmEnable()
        {
            return _AlarmEnable;
        }
        private void setAlarmEnable(int value)
        {
            // Checked by setEventAlarm before it builds the AlarmType argument.
            _AlarmEnable = value;
        }

        /// <summary>フレームステータス取得の有効・無効</summary>
        public int FrameStatusEnable
        {
            get { return getFrameStatusEnable(); }
            set { setFrameStatusEnable(value); }
        }
        private int getFrameStatusEnable()
        {
            return _FrameStatusEnable;
        }
        private void setFrameStatusEnable(int value)
        {
            _FrameStatusEnable = value;
        }

        /// <summary>検索ステータス取得の有効・無効</summary>
        public int SearchStatusEnable
        {
            get { return getSearchStatusEnable(); }
            set { setSearchStatusEnable(value); }
        }
        private int getSearchStatusEnable()
        {
            return _SearchStatusEnable;
        }
        private void setSearchStatusEnable(int value)
        {
            // Checked by setEventSearchStatus, which myStateChange calls on search transitions.
            _SearchStatusEnable = value;
        }


        /// <summary>サーバー最古録画</summary>
        public DateTime OldestDate
        {
            get { return (getOldestDate()); }
            set { setOldestDate(value); }
        }
        private DateTime getOldestDate()
        {
            return (_OldestDate);
        }
        private void setOldestDate(DateTime value)
        {
            // Search uses this as the start when it is given identical start and end times; the
            // default is a fixed UTC instant.
            _OldestDate = value;
        }

        /// <summary>検索結果</summary>
        public string SearchResult
        {
            get { return getSearchResult(); }
            // Private setter: only searchForSearch writes the text, so callers always read the
            // rendering of the latest search.
            private set { setSearchResult(value); }
        }
        private string getSearchResult()
        {
            return (_SearchResult);
        }
        private void setSearchResult(string value)
        {
            _SearchResult = value;
        }

        /// <summary>検索キャンセル時の検索結果の取得の有効・無効</summary>
        public int EnableCancelSearchResult
        {
            get { return getEnableCancelSearchResult(); }
            set { setEnableCancelSearchResult(value); }
        }
        private int getEnableCancelSearchResult()
        {
            return (_EnableCancelSearchResult);
        }
        private void setEnableCancelSearchResult(int value)
        {
            // Read by searchForSearch after a search stops early. When it equals 1, a cancelled
            // search leaves SearchResult empty; otherwise the partial list is rendered.
            _EnableCancelSearchResult = value;
        }

        /// <summary>録画検索時、指定時刻後の録画を含む場合、その録画をカットする秒数</summary>
        public int SearchResultFilterEndTime
        {
            get { return getSearchResultFilterEndTime(); }
            set { setSearchResultFilterEndTime(value); }
        }
        private int getSearchResultFilterEndTime()
        {
            return _SearchResultFilterEndTime;
        }
        private void setSearchResultFilterEndTime(int value)
        {
            // FilteringSearchResult trims this many seconds from the end of the result list. There
            // is no range check, so a negative value moves the cut past the last end and nothing
            // is trimmed.
            _SearchResultFilterEndTime = value;
        }
        #endregion プロパティー


        #region private method
        /// <summary>
        /// 事象発生を通知処理
        /// </summary>
        /// <param name="err">事象種別</param>
        /// <param name="str">付加情報</param>
        /// <param name="CameraIDs">対象カメラID</param>
        private int setEventError(ErrorType err, string str, uint[] CameraIDs = null)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventError");

            // Both early exits still return the code, so the return value never depends on whether
            // anyone listens.
            if (evError == null)
            {
                return ((int)err);
            }
            if (ErrorEnable != (int)EventEnable.Enable)
            {
                // ErrorEnable　無効
                return ((int)err);
            }

            string str2 = err.ToString();
            // Detail text is appended after a space only when non-empty. NotOpenedYet with
            // "[Close]" becomes "NotOpenedYet [Close]".
            if (0 < str.Length)
            {
                str2 += " ";
                str2 += str;
            }

            // A handler exception is traced and swallowed, so the calling operation continues
            // along its own return path.
            try
            {
                // IPAddr is passed so that subscribers can tell which server the event concerns.
                evError(this, new ErrorArgs((int)err, str2, IPAddr, CameraIDs));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            CameraIDs = null;

            return ((int)err);
        }


        /// <summary>
        /// 録画情報ステータス
        /// </summary>
        /// <param name="st"></param>
        /// <param name="recDt"></param>
        /// <param name="nextRecDt"></param>
        private void setEventRecordStatus(RecordStatus.recTypeValue st, DateTime recDt, DateTime nextRecDt)
        {
            string dttstr2 = "";
            string dttstr3 = "";
            // DateTime.MinValue stands for "no time" and is sent as an empty string rather than
            // being formatted.
            if (recDt != System.DateTime.MinValue)
            {
                try
                {
                    dttstr2 = recDt.ToString(YYYYMMDDHHMMSS);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventRecordStatus  Exception caught. [" + e.ToString() + "] ");
                    dttstr2 = recDt.ToString();
                }
            }
            if (nextRecDt != System.DateTime.MinValue)
            {
                try
                {
                    dttstr3 = nextRecDt.ToString(YYYYMMDDHHMMSS);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventRecordStatus  Exception caught. [" + e.ToString() + "] ");
                    dttstr3 = nextRecDt.ToString();
                }
            }
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventRecordStatus  [" + st.ToString() + "," + dttstr2 + "," + dttstr3 + "]");
            // The trace line above is written before the subscriber and enable checks, so it
            // appears even when no event is raised.
            if (evRecordStatus == null)
            {
                return;
            }
            if (RecordStatusEnable != (int)EventEnable.Enable)
            {
                // RecordStatusEnable　無効
                return;
            }

            try
            {
                evRecordStatus(this, new RecordStatus((long)st, dttstr2, 0, dttstr3, 0));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// ダウンロードステータス（状態遷移）
        /// </summary>
        /// <param name="st">ステータス</param>
        /// <param name="audio">音声有り無し</param>
        private void setEventDownloadStatus(DownloadStatus.statusValue st, int audio = 0)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventDownloadStatus");
            if (evDownloadStatus == null)
            {
                return;
            }
            if (DownloadStatusEnable != (int)EventEnable.Enable)
            {
                // DownloadStatusEnable　無効
                return;
            }

            try
            {
                // Each call in this class omits audio, so 0 is sent.
                evDownloadStatus(this, new DownloadStatus((int)st, audio));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// アラーム
        /// </summary>
        /// <param name="param"></param>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <param name="camera"></param>
        /// <param name="time"></param>
        /// <param name="ms"></param>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <param name="trigger"></param>
        /// <param name="time_end"></param>
        /// <param name="ms_end"></param>
        private void setEventAlarm(int param, int value, uint length, uint[] camera, int time, ushort ms, byte type, byte flags, uint trigger, int time_end, ushort ms_end)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventAlarm");
            if (evAlarm == null)
            {
                return;
            }
            if (AlarmEnable != (int)EventEnable.Enable)
            {
                return;
            }

            // One zero entry per camera, so the index array matches the length of the camera array
            // that AlarmType receives.
            int[] index = new int[camera.Length];
            AlarmType s = new AlarmType(param, value, length, camera, time, ms, type, flags, trigger, time_end, ms_end, index);

            try
            {
                evAlarm(this, s);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            index = null;
            s = null;
        }

        /// <summary>
        /// 検索ステータス
        /// </summary>
        /// <param name="st">状態</param>
        private void setEventSearchStatus(SearchStatus.SearchStatusType st)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.setEventSearchStatus");
            if (evSearchStatus == null)
            {
                return;
            }
            if (SearchStatusEnable != (int)EventEnable.Enable)
            {
                // SearchStatusEnable　無効
                return;
            }

            try
            {
                evSearchStatus(this, new SearchStatus((int)st));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Upper 16 bits of w: 0x00030002 gives 3.
        /// </summary>
        private int HIWORD(int w)
        {
            return (int)((w >> 16) & 0xFFFF);
        }
        /// <summary>
        /// Lower 16 bits of w: 0x00030002 gives 2.
        /// </summary>
        private int LOWORD(int w)
        {
            return (int)(w & 0xFFFF);
        }

        /// <summary>
        /// ローカル時刻を取得	
        /// <remarks>
        /// 文字列に「U」が含まれるかどうかでUTC/Localを判断しています
        /// </remarks>
        /// </summary>
        /// <param name="datetimestring"></param>
        /// <returns></returns>
        private DateTime String2DateTimeLocal(string datetimestring)
        {
            bool f = false;

            // A "U" anywhere marks the text as UTC. It is replaced by a space before parsing, so
            // "yyyy/MM/ddUHH:mm:ss" parses as an ordinary date and time.
            if (datetimestring.IndexOf("U") >= 0)
            {
                f = true;
                datetimestring = datetimestring.Replace("U", " ");  // 置き換え
            }

            DateTime time = DateTime.Parse(datetimestring);
            if (f)
            {
                // ToLocalTime treats the Unspecified-kind parse result as UTC and shifts it into
                // this machine's zone. Text without a "U" is returned exactly as parsed.
                return (time.ToLocalTime()); // UTC情報を持つ時刻のみ変換する。
            }
            else
            {
                return (time);
            }
        }

        /// <summary>
        /// UTC時刻を取得
        /// <remarks>
        /// 文字列に「U」が含まれるかどうかでUTC/Localを判断しています
        /// </remarks>
        /// </summary>
        /// <param name="datetimestring"></param>
        /// <returns></returns>
        private DateTime String2DateTimeUTC(string datetimestring)
        {
            bool f = false;

            if (datetimestring.IndexOf("U") >= 0)
            {
                f = true;
                datetimestring = datetimestring.Replace("U", " ");  // 置き換え
            }

            // DateTime.Parse uses the current culture and throws on text it cannot read. Search
            // and Download catch that and report Exception.
            DateTime time = DateTime.Parse(datetimestring);
            if (!f)
            {
                // Without a "U" the text is read as this machine's local time, and ToUniversalTime
                // converts it. With a "U" the parsed value is already UTC in meaning and is
                // returned unchanged, with Kind still Unspecified.
                return (time.ToUniversalTime()); // Local情報を持つ時刻のみ変換する。
            }
            else
            {
                return (time);
            }
        }


        private double GetServerTimeZone()
        {
            // Fallback when there is no usable server information: this machine's standard offset
            // in minutes, without daylight saving, e.g. 540 for a UTC+9 zone.
            double servertz = TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
            try
            {
                if (viServerInfo != null)
                {
                    // The server text is split on ';' and the second field is parsed as minutes,
                    // so "X;540" gives 540. Fewer than two fields or a non-numeric second field
                    // keeps the fallback.
                    string[] tzs = viServerInfo.TimeZoneInfo.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tzs != null && 2 <= tzs.Length)
                    {
                        double result = 0.0;
                        if (double.TryParse(tzs[1], out result))
                        {
                            servertz = result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            return (servertz);
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="CameraID"></param>
        /// <param name="StartDT"></param>
        /// <param name="EndDT"></param>
        /// <param name="ResultList"></param>
        /// <returns></returns>
        private int search(int CameraID, DateTime StartDT, DateTime EndDT, List<MetaData> ResultList)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.search(" + CameraID.ToString() + "," + StartDT.ToString() + "," + EndDT.ToString() + ",List)");

            int ret = 0;
            int searchResult = 0;

            //録画一覧を取得のため、サーバーのタイムゾーンで送信
            double tzmin = GetServerTimeZone();
            // Callers pass UTC, so adding the offset turns both bounds into server-local times,
            // which name the days that the per-day queries expect. With an offset of 540, 20:00
            // UTC becomes 05:00 on the next server day.
            StartDT = StartDT.AddMinutes(tzmin);
            EndDT = EndDT.AddMinutes(tzmin);


            // The first day is fetched before the loop, so a null there already counts as failure.
            // Each later day is fetched after stepping one calendar day; only the date part of
            // curDT matters to the query.
            DateTime curDT = StartDT;
            //録画分単位情報
            List<StartEndDateTimeAndRecType> curDayRecordDataList = GetRecordingInfoPerDay(CameraID, curDT);
            if (curDayRecordDataList != null)
            {
                //日単位で録画情報を取得
                while (curDT < EndDT)
                {
                    // Stops on reaching EndDT's calendar day, so each day from the start to the
                    // end is fetched once. 22:00 on day D through 03:00 on day D+2 fetches D, D+1
                    // and D+2.
                    if ((curDT.Year == EndDT.Year) && (curDT.Month == EndDT.Month) && (curDT.Day == EndDT.Day))
                    {
                        break;
                    }

                    curDT = curDT.AddDays(1);
                    List<StartEndDateTimeAndRecType> curDayList = GetRecordingInfoPerDay(CameraID, curDT);
                    if (curDayList != null)
                    {
                        curDayRecordDataList.AddRange(curDayList);
                    }
                    else
                    {
                        // A missing day stops the walk. Days gathered so far still become results,
                        // but the method then returns this code instead of the count.
                        ret = (int)ErrorType.ServerDisconnect;
                        break;
                    }
                }
            }
            else
            {
                // An empty list lets the merge and conversion below run, so ResultList ends up
                // cleared.
                curDayRecordDataList = new List<StartEndDateTimeAndRecType>();
                ret = (int)ErrorType.ServerDisconnect;
            }


            //連続している録画情報を結合
            List<StartEndDateTimeAndRecType> mergedList = new List<StartEndDateTimeAndRecType>();
            StartEndDateTimeAndRecType before = null;
            foreach (StartEndDateTimeAndRecType info in curDayRecordDataList)
            {
                // Day ranges end at .999 ms, so a range starting exactly 1 ms later continues the
                // previous one: 10:04:59.999 plus 1 ms is 10:05:00.000. The same rule joins
                // 23:59:59.999 with 00:00:00.000 of the next day, so a recording that crosses
                // midnight stays one range. The joined range keeps the rectype of its first piece.
                if (before != null && before.end.AddMilliseconds(1) == info.start)
                {
                    // before is the very object stored in mergedList, so extending it here updates
                    // the stored range.
                    before.end = info.end;
                }
                else
                {
                    // A range that does not continue the previous one starts a new entry and
                    // becomes the one later ranges are compared with.
                    mergedList.Add(info);
                    before = info;
                }
            }


            // The caller's list is cleared only here, after every day has been fetched.
            ResultList.Clear();
            foreach (StartEndDateTimeAndRecType info in mergedList)
            {
                // This path knows nothing of server, file, frame count, flag or status, so those
                // fields are zeroed.
                MetaData mdata = new MetaData();

                mdata.CameraID = CameraID;
                mdata.StartTime = info.start;
                mdata.EndTime = info.end;

                mdata.RecordingType = info.rectype;
                mdata.ServerID = 0;
                mdata.FileID = 0;
                mdata.TotalFrames = 0;
                mdata.Flag = false;
                mdata.FileManipulationStatus = 0;

                ResultList.Add(mdata);
            }

            // On success the count of merged ranges is returned. On failure the negative code is
            // returned, with ResultList still holding the partial results.
            if (ret == 0)
            {
                searchResult = ResultList.Count;
            }
            else
            {
                searchResult = ret;
            }

            Trace.WriteLine("Lib_VIAPI.UserVIAPI.search  return : " + searchResult.ToString());
            return searchResult;
        }

        /// <summary>
        /// 複数カメラの検索
        /// </summary>
        /// <param name="CameraIDs"></param>
        /// <param name="SearchStartDT"></param>
        /// <param name="SearchEndDT"></param>
        /// <param name="list"></param>
        /// <param name="list_noendcut"></param>
        private int searchForSearch(uint[] CameraIDs, DateTime SearchStartDT, DateTime SearchEndDT, List<MetaData> list, List<MetaData> list_noendcut)
        {
            int ret = 0;

            // Only list is cleared here; FilteringSearchResult replaces the contents of
            // list_noendcut.
            list.Clear();
            foreach (uint CameraID in CameraIDs)
            {
                // Checked before each camera, so a cancel takes effect between cameras, not in the
                // middle of one camera's day walk.
                if (MyState != MyStateType.SEARCH_SEARCHING)
                {
                    break;
                }

                List<MetaData> result = new List<MetaData>();
                // Cameras are appended in the order given, so a multi-camera list is ordered per
                // camera rather than by time across cameras.
                ret = search((int)CameraID, SearchStartDT, SearchEndDT, result);
                // The first failing camera ends the loop before its partial ranges are appended,
                // and later cameras are not searched.
                if (ret < 0)
                {
                    break;
                }
                list.AddRange(result);
            }

            // Filtering runs even after a cancel or failure, on whatever has been collected.
            FilteringSearchResult(list, list_noendcut);

            //検索結果を格納
            if (MyState == MyStateType.SEARCH_SEARCHING)
            {
                // Still in SEARCH_SEARCHING means the loop ran to the end or stopped on an error,
                // and the filtered list is rendered.
                SearchResult = ConvertResultString(list);
            }
            else
            {
                // A cancelled search renders the partial list unless EnableCancelSearchResult is
                // 1, in which case SearchResult is emptied.
                if (EnableCancelSearchResult != (int)EventEnable.Enable)
                {
                    SearchResult = ConvertResultString(list);
                }
                else
                {
                    SearchResult = string.Empty;

                }
            }
            // Returns the result of the last search call: the last camera's range count, or the
            // negative code that stopped the loop. It is 0 when no camera was searched.
            return (ret);
        }


        /// <summary>
        /// Converts rows of a DataTable with named columns into MetaData, then shifts their times
        /// from server-local to UTC. Always returns 0, so failures show only as missing rows.
        /// </summary>
        private int ConvVideoFilesMetaDataResultToMetaDataList(DataTable result, List<MetaData> list)
        {
            int ret = 0;
            // Cleared before conversion, so a null table leaves the list empty.
            list.Clear();
            if (result != null)
            {
                // A row lacking a column or holding a value of another type throws on lookup or
                // cast, and the catch drops just that row.
                foreach (DataRow rsitem in result.Rows)
                {
                    try
                    {
                        MetaData item = new MetaData();
                        object variable;

                        variable = rsitem["CameraID"];
                        if (variable != null)
                        {
                            item.CameraID = (int)variable;
                        }

                        variable = rsitem["ServerID"];
                        if (variable != null)
                        {
                            item.ServerID = (int)variable;
                        }

                        variable = rsitem["FileID"];
                        if (variable != null)
                        {
                            item.FileID = (int)variable;
                        }

                        variable = rsitem["TotalFrames"];
                        if (variable != null)
                        {
                            item.TotalFrames = (int)variable;
                        }

                        variable = rsitem["StartTime"];
                        if (variable != null)
                        {
                            item.StartTime = (DateTime)(variable);
                        }

                        variable = rsitem["EndTime"];
                        if (variable != null)
                        {
                            item.EndTime = (DateTime)(variable);
                        }

                        variable = rsitem["RecordingType"];
                        if (variable != null)
                        {
                            item.RecordingType = (int)variable;
                        }

                        variable = rsitem["Flag"];
                        if (variable != null)
                        {
                            item.Flag = (bool)variable;
                        }

                        variable = rsitem["FileManipulationStatus"];
                        if (variable != null)
                        {
                            item.FileManipulationStatus = (int)variable;
                        }

                        list.Add(item);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                }
            }

            // Subtracting the offset reverses the shift applied when searching: with 540, 09:00
            // server time becomes 00:00 UTC.
            double servertz = GetServerTimeZone();
            for (int i = 0; i < list.Count; i++)
            {
                MetaData item = list[i];
                item.StartTime = item.StartTime.AddMinutes(-servertz);
                item.EndTime = item.EndTime.AddMinutes(-servertz);
                // MetaData is a struct, so the changed copy must be written back into the list.
                list[i] = item;
                Trace.WriteLine("MetaData : " + item.CameraID + "," + item.StartTime.ToString(YYYYMMDDHHMMSSFFF) + "," + item.EndTime.ToString(YYYYMMDDHHMMSSFFF) + "," + item.RecordingType.ToString());
            }

            return (ret);
        }

        /// <summary>
        /// 検索結果のフィルタリング
        /// <remarks>
        /// <para>検索時刻指定外の録画結果を除去する</para>
        /// <para>指定種別以外の録画結果を除去する</para>
        /// <para>末尾の録画を指定秒数カットする</para>
        /// </remarks>
        /// </summary>
        /// <param name="list">結果リスト</param>
        /// <param name="listBeforeCuttingEnd">末尾カット前の結果リスト</param>
        private int FilteringSearchResult(List<MetaData> list, List<MetaData> listBeforeCuttingEnd = null)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult (before count:" + list.Count.ToString() + ")");

            // UTC bounds that Search saved, after any substitution for identical start and end
            // times.
            DateTime sdttm = MetaDataSearchInfo.startTime;
            DateTime edttm = MetaDataSearchInfo.endTime;

            DateTime rdttm = DateTime.MinValue;     // レコードの開始時刻
            DateTime rdttmend = DateTime.MinValue;  // レコードの末尾時刻


            // 検索した期間の外にある録画を除去
            for (int i = list.Count - 1; 0 <= i; i--)
            {
                // The loop runs from the end, so removals do not shift the indices still to be
                // visited.
                rdttm = list[i].StartTime;
                rdttmend = list[i].EndTime;

                // 検査した期間以前のデータ
                // a: 依頼時間                                |------|
                // b: データ              |------|
                if (rdttm < sdttm &&  rdttmend < sdttm)
                {
                    // A range is dropped only when it lies wholly before the start or wholly after
                    // the end. One that overlaps either bound is kept untrimmed.
                    list.Remove(list[i]);
                    continue;
                }

                // 検査した期間以降のデータ
                // a: 依頼時間   |------|
                // b: データ                         |------|
                if (edttm < rdttm && edttm < rdttmend)
                {
                    list.Remove(list[i]);
                    continue;
                }
            }


            // 録画種別でのフィルタ
            for (int i = list.Count - 1; 0 <= i; i--)
            {
                // A range survives when its type matches at least one set bit. 0x104 keeps both
                // types, 0x4 keeps only RecordingType 0, and a type with neither bit removes
                // everything.
                bool f = false;
                if (0 < (MetaDataSearchInfo.type & 0x00000100))
                {
                    if (list[i].RecordingType == 1) //VMD
                    {
                        f = true;
                    }
                }
                if (0 < (MetaDataSearchInfo.type & 0x00000004))
                {
                    if (list[i].RecordingType == 0) //SCH
                    {
                        f = true;
                    }
                }
                if (!f)
                {
                    list.Remove(list[i]); //指定した種類以外を除去
                }
            }

            // 末尾カット前のリストを保存
            if (listBeforeCuttingEnd != null)
            {
                // Snapshot taken after the range and type filters but before the tail cut;
                // searchForSearch passes MetaDataList_NoEndCut here.
                listBeforeCuttingEnd.Clear();
                listBeforeCuttingEnd.AddRange(list);
            }
            

            // 末尾の録画をトリム
            if (0 < list.Count)
            {
                // 最後の録画の終了時刻からカットする時刻を求める
                DateTime adttm = list[list.Count - 1].EndTime;
                // The cut point is the last entry's end minus the configured seconds. With 30
                // seconds and a last end of 12:00:10, the cut falls at 11:59:40.
                int seccut = (_SearchResultFilterEndTime * -1);
                adttm = adttm.AddSeconds(seccut);
                // Walks back from the last entry: starts after the cut are removed, ends after it
                // are clipped to it, and the walk stops at the first entry ending at or before the
                // cut. With the cut at 11:59:40, a range 12:00:00–12:00:10 is removed, and the
                // next one back, 11:50:00–12:00:00, becomes 11:50:00–11:59:40.
                for (int i = list.Count - 1; 0 <= i; i--)
                {
                    // 開始時刻がカットされる時刻よりも後 -> 除去
                    if (adttm < list[i].StartTime)
                    {
                        list.RemoveAt(i);
                        continue;
                    }

                    // 終了時刻がカットされる時刻よりも後 -> 終了時刻をカット
                    if (adttm < list[i].EndTime)
                    {
                        MetaData data = list[i];
                        data.EndTime = adttm;
                        list[i] = data;

                        // A clipped range can now end before the requested start, or still lie
                        // wholly after the requested end; either way it is removed.
                        if (data.StartTime < sdttm && data.EndTime < sdttm)
                        {
                            list.RemoveAt(i);
                        }
                        else if (edttm < data.StartTime && edttm < data.EndTime)
                        {
                            // 依頼時間外の録画結果は削除
                            list.RemoveAt(i);
                        }
                    }
                    else
                    {
                        // Entries earlier than this one are not examined.
                        break;
                    }
                }
            }
            foreach (MetaData item in list)
            {
                Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult [camera:" + item.CameraID.ToString() + ", start:" + item.StartTime.ToString(YYYYMMDDHHMMSSFFF) + ", end:" + item.EndTime.ToString(YYYYMMDDHHMMSSFFF) + "]");
            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.FilteringSearchResult (after result count:" + list.Count.ToString() + ")");

            // Always returns 0.
            return 0;
        }


        /// <summary>
        /// 録画結果を構造体からテキストに変換
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private string ConvertResultString(List<MetaData> list)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.ConvertResultString");

            try
            {
                // Each line reads camera,start,end,type,0,offset,0 and ends in CRLF, with times in
                // yyyy/MM/dd HH:mm:ss. For camera 3 and an offset of 540, a line starts with "3,"
                // and ends with ",09:00,0".
                string res = string.Empty;
                foreach (MetaData data in list)
                {
                    res += data.CameraID;
                    res += ",";
                    res += data.StartTime.ToString(YYYYMMDDHHMMSS);
                    res += ",";
                    res += data.EndTime.ToString(YYYYMMDDHHMMSS);
                    res += ",";
                    //録画タイプ
                    if (data.RecordingType == 1 && (0 < (MetaDataSearchInfo.type & 0x00000100)))
                    {
                        // A range is labelled VMD only when it is motion-typed and the saved
                        // search type has the 0x100 bit. Every other range is labelled SCH.
                        res += "VMD";
                    }
                    else
                    {
                        res += "SCH";
                    }
                    res += ",";
                    res += "0";
                    res += ",";

                    //サーバ情報からタイムゾーン調整
                    try
                    {
                        // A server offset of 540 minutes prints as "09:00". The hh format has no
                        // sign, so a negative offset gets its minus written first: "-09:00".
                        TimeSpan sts = new TimeSpan(0, (Convert.ToInt32(GetServerTimeZone())), 0);
                        res += (sts < TimeSpan.Zero ? "-" : "") + sts.ToString(@"hh\:mm");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                        // Fallback offset text used when the conversion throws.
                        res += "00:00";
                    }

                    res += ",";
                    res += "0";     //listflag 0:result
                    res += "\r\n";
                }
                return (res);
            }
            catch (Exception e)
            {
                // Any other exception reports Exception with the current target cameras, and the
                // result, and so SearchResult, becomes null.
                setEventError(ErrorType.Exception, e.ToString(), EventTargetCameraID.ToArray());
                return (null);
            }
        }

        /// <summary>
        /// 指定カメラと指定日付の分単位で録画情報が存在する情報を返却
        /// </summary>
        /// <param name="CameraID"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<StartEndDateTime> GetDayMinuteRecordInfo(int CameraID, DateTime dt)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetDayMinuteRecordInfo(" + CameraID.ToString() + "," + dt.ToString("yyyy/MM/dd") + ")");
            List<StartEndDateTime> list = new List<StartEndDateTime>();

            try
            {
                // The tracker takes the date as month.day.year without zero padding, so month 3,
                // day 7 gives "3.7." followed by the year.
                string strDate = dt.Month.ToString() + "." + dt.Day.ToString() + "." + dt.Year.ToString();

                VISvr.VideoPerMinute videoPerMinute = viServer.GetDateTimeTracker(CameraID, strDate);


                if (videoPerMinute != null)
                {
                    try
                    {
                        StartEndDateTime recData = null;
                        bool recStat = false;
                        // Each index is a minute of the day, 0 for 00:00 and 1439 for 23:59. Runs
                        // of minutes that have video become ranges.
                        for (int i = 0; i < 1440; ++i) //(24 * 60 = 1440)
                        {
                            bool stat = videoPerMinute.DoesVideoExist(i);
                            if (!recStat)
                            {
                                if (stat)
                                {
                                    recData = new StartEndDateTime();
                                    recData.start = new DateTime(dt.Year, dt.Month, dt.Day, i / 60, i % 60, 0);
                                }
                            }
                            else
                            {
                                if (!stat)
                                {
                                    // A run whose last minute is i-1 closes at second 59 of that
                                    // minute: minutes 600 to 604 give 10:00:00 to 10:04:59.
                                    recData.end = new DateTime(dt.Year, dt.Month, dt.Day, (i - 1) / 60, (i - 1) % 60, 59);
                                    list.Add(recData);
                                    recData = null;
                                }
                            }
                            recStat = stat;
                        }
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }


            // Shifted from server-local to UTC by subtracting the server offset, as the per-day
            // search does.
            double servertz = GetServerTimeZone();
            foreach (StartEndDateTime item in list)
            {
                item.start = item.start.AddMinutes(-servertz);
                item.end = item.end.AddMinutes(-servertz);
                Trace.WriteLine("DayMinuteRecordData : " + CameraID + "," + item.start.ToString(YYYYMMDDHHMMSSFFF) + "," + item.end.ToString(YYYYMMDDHHMMSSFFF));
            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetDayMinuteRecordInfo  return[" + list.Count + " items]");

            return (list);
        }

        /// <summary>
        /// 指定カメラと指定日付の分単位録画情報と録画ファイル情報をあわせた録画情報を返却
        /// </summary>
        /// <param name="CameraID"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private List<StartEndDateTimeAndRecType> GetRecordingInfoPerDay(int CameraID, DateTime dt)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay(" + CameraID.ToString() + "," + dt.ToString("yyyy/MM/dd") + ")");
            // resultList is what gets returned; minuteList holds the per-minute runs before
            // MergeInfo corrects them.
            List<StartEndDateTimeAndRecType> resultList = new List<StartEndDateTimeAndRecType>();
            List<StartEndDateTimeAndRecType> minuteList = new List<StartEndDateTimeAndRecType>();
            StartEndDateTimeAndRecType startEndDTARData = null;

            try
            {
                string strDate = dt.Month.ToString() + "." + dt.Day.ToString() + "." + dt.Year.ToString();
                VISvr.VideoPerMinute videoPerMinute = viServer.GetDateTimeTracker(CameraID, strDate);
                // A null tracker is reported as null to the caller, which search turns into
                // ServerDisconnect.
                if (videoPerMinute == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetDateTimeTracker is error.");
                    return (null);
                }

                if (videoPerMinute != null)
                {
                    try
                    {
                        startEndDTARData = null;
                        bool recStat = false;
                        for (int i = 0; i < 1440; ++i) //(24 * 60 = 1440)
                        {
                            bool stat = videoPerMinute.DoesVideoExist(i);
                            if (!recStat)
                            {
                                if (stat)
                                {
                                    startEndDTARData = new StartEndDateTimeAndRecType();
                                    // Runs start at the whole minute with rectype 0. MergeInfo
                                    // later gives motion pieces rectype 1.
                                    startEndDTARData.start = new DateTime(dt.Year, dt.Month, dt.Day, i / 60, i % 60, 0, 0);
                                    startEndDTARData.rectype = 0;
                                }
                            }
                            else
                            {
                                if (!stat)
                                {
                                    // Closing at 59.999 s leaves exactly 1 ms before a range
                                    // starting at the next whole minute, which is the gap search
                                    // uses to join ranges.
                                    startEndDTARData.end = new DateTime(dt.Year, dt.Month, dt.Day, (i - 1) / 60, (i - 1) % 60, 59, 999);
                                    minuteList.Add(startEndDTARData);
                                    startEndDTARData = null;
                                }
                            }
                            recStat = stat;
                        }
                        // A run still open at minute 1439 closes at the last millisecond of the
                        // day, so it can join a range on the next day that starts at 00:00:00.000.
                        if (recStat && startEndDTARData != null)
                        {
                            startEndDTARData.end = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
                            minuteList.Add(startEndDTARData);
                            startEndDTARData = null;
                        }
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                    }
                }


                // The recording-file and motion queries cover the whole server day, 00:00 to the
                // next 00:00, passed as DateTime.ToString() text in the current culture.
                DateTime startdttm = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
                DateTime enddttm = startdttm.AddDays(1);
                string startdttmstr = startdttm.ToString();
                string enddttmstr = enddttm.ToString();

                // A null from either this query or the motion query also returns null, which
                // search treats as a lost connection.
                DataSet dsRecInfo = viServer.GetRecordingInfo(CameraID, startdttmstr, enddttmstr);
                if (dsRecInfo == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetRecordingInfo is error.");
                    return (null);
                }
                DataSet dsMotionInfo = viServer.GetMotionDetectInfo(CameraID, startdttmstr, enddttmstr);
                if (dsMotionInfo == null)
                {
                    Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[null]  GetMotionDetectInfo is error.");
                    return (null);
                }


                // resultList receives the corrected ranges. An empty minuteList makes MergeInfo
                // return at once, so the day yields an empty list rather than null.
                MergeInfo(ref minuteList, ref dsRecInfo, ref dsMotionInfo, ref resultList);

            }
            catch (Exception e)
            {
                // An exception anywhere above falls through with whatever resultList holds, so
                // search sees a list, not a failure.
                e.ToString();
            }


            // An offset of -300 moves 19:00 server time to 00:00 UTC on the next day.
            double servertz = GetServerTimeZone();
            foreach (StartEndDateTimeAndRecType item in resultList)
            {
                item.start = item.start.AddMinutes(-servertz);
                item.end = item.end.AddMinutes(-servertz);
                Trace.WriteLine("DayRecordData : " + CameraID + " utc[" + item.start.ToString(YYYYMMDDHHMMSSFFF) + "][" + item.end.ToString(YYYYMMDDHHMMSSFFF) + "]");
            }
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.GetRecordingInfoPerDay  return[" + resultList.Count + " items]");

            return (resultList);
        }


        /// <summary>
        /// 録画ファイル情報と分単位録画情報をマージして、結果情報を返す
        /// 分単位録画情報の開始・終了を録画ファイル情報で補正し、
        /// モーションディテクト情報を録画タイプとして反映する。
        /// </summary>
        /// <param name="minuteList"></param>
        /// <param name="dsRecInfo"></param>
        /// <param name="dsMotionInfo"></param>
        /// <param name="resultList"></param>
        private void MergeInfo(ref List<StartEndDateTimeAndRecType> minuteList, ref DataSet dsRecInfo , ref DataSet dsMotionInfo, ref List<StartEndDateTimeAndRecType> resultList)
        {

            // With no minute runs nothing is emitted, even if files or motion exist, so a day's
            // recording presence depends on the per-minute tracker.
            if (minuteList.Count <= 0) return;


            List<StartEndDateTimeAndRecType> recFileInfoList = new List<StartEndDateTimeAndRecType>();

            if (dsRecInfo != null)
            {
                if (0 < dsRecInfo.Tables.Count)
                {
                    // Only the first table is read, and rows whose StartTime or EndTime is null or
                    // DBNull are skipped.
                    foreach (DataRow row in dsRecInfo.Tables[0].Rows)
                    {
                        DateTime? recST = row.Field<DateTime?>("StartTime");
                        DateTime? recET = row.Field<DateTime?>("EndTime");

                        if (recST != null && recET != null)
                        {
                            try
                            {
                                StartEndDateTimeAndRecType recFileInfo = new StartEndDateTimeAndRecType();

                                recFileInfo.start = (DateTime)recST;
                                recFileInfo.end   = (DateTime)recET;

                                recFileInfoList.Add(recFileInfo);
                                recFileInfo = null;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }


            List<StartEndDateTimeAndRecType> motionFileInfoList = new List<StartEndDateTimeAndRecType>();

            if (dsMotionInfo != null)
            {
                if (0 < dsMotionInfo.Tables.Count)
                {
                    // Motion intervals are read the same way from the first table of the motion
                    // data set.
                    foreach (DataRow row in dsMotionInfo.Tables[0].Rows)
                    {
                        DateTime? recST = row.Field<DateTime?>("StartTime");
                        DateTime? recET = row.Field<DateTime?>("EndTime");

                        if (recST != null && recET != null)
                        {
                            try
                            {
                                StartEndDateTimeAndRecType motionFileInfo = new StartEndDateTimeAndRecType();

                                motionFileInfo.start = (DateTime)recST;
                                motionFileInfo.end   = (DateTime)recET;

                                motionFileInfoList.Add(motionFileInfo);
                                motionFileInfo = null;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }


            // These dump lines go to DebugOutputForRecInfo.
            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("分単位録画情報");
            foreach (StartEndDateTimeAndRecType smi in minuteList)
            {
                DebugOutputForRecInfo(smi.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + smi.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");

            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("録画ファイル情報");
            foreach (StartEndDateTimeAndRecType smi in recFileInfoList)
            {
                DebugOutputForRecInfo(smi.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + smi.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");

            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("モーションディテクト情報");
            foreach (StartEndDateTimeAndRecType smi in motionFileInfoList)
            {
                DebugOutputForRecInfo(smi.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + smi.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");



            //録画ファイルの開始時刻で分単位録画情報の開始を補正
            DateTime? edtBefore = null;
            // Pass 1 moves starts forward in row order. A file start is applied when it is the
            // first file, or when it begins more than a second after the previous file ended. A
            // file starting 10:00:00.5 after one ending 10:00:00 counts as continuous and is
            // ignored; one starting 10:00:05 is applied.
            foreach (StartEndDateTimeAndRecType item in recFileInfoList)
            {
                if (edtBefore == null || (edtBefore != null && GetDiffSec(item.start, edtBefore) > 1))
                {
                    // kind 0 moves the start of the minute range holding this file start to the
                    // exact time: a range from 10:00:00 becomes 10:00:23.4 when the file starts
                    // then.
                    AdjustStartEndTime(item.start, ref minuteList, 0);
                }
                edtBefore = item.end;
            }


            //録画ファイルの終了時刻で分単位録画情報の終了を補正
            DateTime? stBefore = null;
            // Pass 2 goes through the files in reverse so that each file end is compared with the
            // start of the file after it in time. The list is reversed back afterwards for pass 3.
            recFileInfoList.Reverse();
            foreach (StartEndDateTimeAndRecType item in recFileInfoList)
            {
                // A file whose start equals its end is taken as still being written. The last
                // minute range is extended to this machine's current time and flagged, so later
                // end corrections leave it alone.
                if (item.start == item.end)
                {
                    //録画中のファイルは最後の分単位録画情報の終了を現在時刻にする
                    var maxItem = minuteList[minuteList.Count - 1];
                    maxItem.end = DateTime.Now;
                    maxItem.fAdjustEnd = true;
                }
                else
                {
                    // The end is applied when the next file starts more than a second later; kind
                    // 1 moves the end of the minute range that contains it.
                    if (stBefore == null || (stBefore != null && GetDiffSec(stBefore, item.end) > 1))
                    {
                        AdjustStartEndTime(item.end, ref minuteList, 1);
                    }
                }
                stBefore = item.start;
            }
            recFileInfoList.Reverse();


            //録画ファイル間の隙間にある分単位録画情報を削除
            edtBefore = null;
            // Pass 3: a minute range lying wholly between one file's end and the next file's start
            // has no file behind it and is removed.
            foreach (StartEndDateTimeAndRecType item in recFileInfoList)
            {
                if (edtBefore != null && 0 < minuteList.Count)
                {
                    for (int i = minuteList.Count - 1; i >= 0; i--)
                    {
                        if (edtBefore <= minuteList[i].start && minuteList[i].end <= item.start)
                        {
                            DebugOutputForRecInfo("分単位情報削除 " + minuteList[i].start.ToString() + " - " + minuteList[i].end.ToString());
                            minuteList.Remove(minuteList[i]);
                        }
                    }
                }
                edtBefore = item.end;
            }


            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("録画ファイル情報で補正後の分単位録画情報");
            foreach (StartEndDateTimeAndRecType smi in minuteList)
            {
                DebugOutputForRecInfo(smi.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + smi.end.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }
            DebugOutputForRecInfo("-------------------------------------------------------");


            //モーションディテクト情報をマージ
            {
                bool fAppendItem = false;
                int strIndex = 0;
                if (0 < motionFileInfoList.Count)
                {
                    // Pass 4 places each motion interval into the corrected ranges through
                    // GetIncludedIndex.
                    foreach (StartEndDateTimeAndRecType motionItem in motionFileInfoList)
                    {
                        //分単位情報での検索結果をインデックスに格納
                        int strDTIndex = GetIncludedIndex(motionItem.start, ref minuteList);
                        int endDTIndex = GetIncludedIndex(motionItem.end, ref minuteList);

                        //片方のみ含まれる場合はもう片方に合わせる
                        if (strDTIndex < 0 && 0 <= endDTIndex)
                        {
                            // An interval with only one end inside a range is treated as belonging
                            // to that range alone.
                            strDTIndex = endDTIndex;
                        }
                        else if (0 <= strDTIndex && endDTIndex < 0)
                        {
                            endDTIndex = strDTIndex;
                        }

                        if (strDTIndex >= 0 && endDTIndex >= 0)
                        {
                            // Motion whose ends both fall outside every range is skipped and emits
                            // nothing.
                            for (int j = 0; j < minuteList.Count; j++)
                            {
                                if (strDTIndex == j)
                                {
                                    break;
                                }

                                // strIndex marks the first range not yet emitted. Ranges between
                                // it and this motion's range are emitted with their own rectype.
                                if (j >= strIndex && j < strDTIndex)
                                {
                                    fAppendItem = true;
                                    StartEndDateTimeAndRecType addItem = new StartEndDateTimeAndRecType();
                                    addItem.start = minuteList[j].start;
                                    addItem.end = minuteList[j].end;
                                    addItem.rectype = minuteList[j].rectype;
                                    addItem.fAdjustStart = minuteList[j].fAdjustStart;
                                    addItem.fAdjustEnd = minuteList[j].fAdjustEnd;
                                    resultList.Add(addItem);
                                    addItem = null;
                                }
                            }
                            // Both ends in one range: the emitted piece is the motion interval
                            // clipped on at most one side, start first, and the rest of that range
                            // is not emitted as type 0. A range 10:00:00–10:09:59.999 with motion
                            // 10:03–10:05 yields only 10:03–10:05 of type 1.
                            if (strDTIndex == endDTIndex)
                            {
                                fAppendItem = true;
                                StartEndDateTimeAndRecType addItem = new StartEndDateTimeAndRecType();
                                addItem.fAdjustStart = false;
                                addItem.fAdjustEnd = false;
                                DateTime startDT = motionItem.start;
                                DateTime endDT = motionItem.end;
                                if (motionItem.start < minuteList[strDTIndex].start)
                                {
                                    startDT = minuteList[strDTIndex].start;
                                    addItem.fAdjustStart = true;
                                }
                                else if (motionItem.end > minuteList[strDTIndex].end)
                                {
                                    endDT = minuteList[strDTIndex].end;
                                    addItem.fAdjustEnd = true;
                                }
                                addItem.start = startDT;
                                addItem.end = endDT;
                                addItem.rectype = 1;

                                resultList.Add(addItem);
                                addItem = null;
                            }
                            else
                            {
                                // Spanning several ranges gives one type-1 piece per range: the
                                // first from the motion start, the last up to the motion end, and
                                // those between whole. Ranges 10:00:00–10:04:59.999 and
                                // 10:06:00–10:09:59.999 with motion 10:03–10:07 give
                                // 10:03:00–10:04:59.999 and 10:06:00–10:07:00.
                                for (int j = strDTIndex; j <= endDTIndex; j++)
                                {
                                    fAppendItem = true;
                                    StartEndDateTimeAndRecType addItem = new StartEndDateTimeAndRecType();
                                    if (j == strDTIndex)
                                    {
                                        addItem.start = motionItem.start;
                                        addItem.end = minuteList[j].end;
                                    }
                                    else if (j == endDTIndex)
                                    {
                                        addItem.start = minuteList[j].start;
                                        addItem.end = motionItem.end;
                                    }
                                    else
                                    {
                                        addItem.start = minuteList[j].start;
                                        addItem.end = minuteList[j].end;
                                    }
                                    addItem.rectype = 1;
                                    addItem.fAdjustStart = false;
                                    addItem.fAdjustEnd = false;
                                    resultList.Add(addItem);
                                    addItem = null;
                                }
                            }
                        }
                        // When neither end matched, strIndex stays, so no range is emitted twice.
                        strIndex = endDTIndex >= 0 ? endDTIndex + 1 : strIndex;
                    }
                    // Ranges after the last one a motion touched are emitted with their own type,
                    // so the rest of the day is kept.
                    if (fAppendItem && strIndex <= minuteList.Count - 1)
                    {
                        for (int i = strIndex; i < minuteList.Count; i++)
                        {
                            StartEndDateTimeAndRecType addItem = new StartEndDateTimeAndRecType();
                            addItem.start = minuteList[i].start;
                            addItem.end = minuteList[i].end;
                            addItem.rectype = minuteList[i].rectype;
                            addItem.fAdjustStart = false;
                            addItem.fAdjustEnd = false;
                            resultList.Add(addItem);
                            addItem = null;
                        }
                    }
                }

                //調整した分単位録画情報
                if (!fAppendItem)
                {
                    // When there is no motion, or none landed in a range, the corrected ranges are
                    // emitted unchanged.
                    for (int i = 0; i < minuteList.Count; i++)
                    {
                        StartEndDateTimeAndRecType addItem = new StartEndDateTimeAndRecType();
                        addItem.start = minuteList[i].start;
                        addItem.end = minuteList[i].end;
                        addItem.rectype = minuteList[i].rectype;
                        addItem.fAdjustStart = false;
                        addItem.fAdjustEnd = false;
                        resultList.Add(addItem);
                        addItem = null;
                    }
                }
            }


            DebugOutputForRecInfo("-------------------------------------------------------");
            DebugOutputForRecInfo("最終結果");
            foreach (StartEndDateTimeAndRecType smi in resultList)
            {
                DebugOutputForRecInfo(smi.start.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + smi.end.ToString("yyyy-MM-dd HH:mm:ss.fff") + " type=" + smi.rectype.ToString());
            }
            DebugOutputForRecInfo("-------------------------------------------------------");

        }

        /// <summary>
        /// Receives MergeInfo's diagnostic lines; its body is empty, so nothing is written.
        /// </summary>
        private void DebugOutputForRecInfo(string debugMes)
        {
        }

        /// <summary>
        /// Returns the index of the first range whose bounds bracket the time, both ends inclusive,
        /// or -1 when none does.
        /// </summary>
        private int GetIncludedIndex(DateTime sDttm, ref List<StartEndDateTimeAndRecType> minuteList)
        {
            int hitIndex = -1;
            for (int i = 0; i < minuteList.Count; i++)
            {
                if (minuteList[i].start <= sDttm && sDttm <= minuteList[i].end)
                {
                    hitIndex = i;
                    break;
                }
            }
            return hitIndex;
        }

        /// <summary>
        /// kind 0 corrects a start and any other kind an end. The first range containing the time
        /// takes it unless already flagged. A time in no range can only move the first range's
        /// start earlier or the last range's end later, once each; a time in a gap between ranges
        /// changes nothing. With ranges starting 10:00 and a file start of 09:59:58, the first
        /// start becomes 09:59:58.
        /// </summary>
        private void AdjustStartEndTime(DateTime adjustDttm, ref List<StartEndDateTimeAndRecType> minuteList, int kind)
        {
            bool fSet = false;
            if (minuteList.Count <= 0) return;

            foreach (StartEndDateTimeAndRecType item in minuteList)
            {
                if (kind == 0)
                {
                    //録画ファイル開始がある分単位録画情報の間にある場合
                    if (item.start <= adjustDttm && item.end >= adjustDttm)
                    {
                        //すでに変更されていれば変更しない
                        if (!item.fAdjustStart)
                        {
                            // item is a class instance, so this edit changes the element held in
                            // minuteList.
                            item.start = adjustDttm;
                            item.fAdjustStart = true;
                        }
                        fSet = true;
                        break;
                    }
                }
                else
                {
                    //録画ファイル終了がある分単位録画情報の間にある場合
                    if (item.start <= adjustDttm && item.end >= adjustDttm)
                    {
                        //すでに変更されていれば変更しない
                        if (!item.fAdjustEnd)
                        {
                            item.end = adjustDttm;
                            item.fAdjustEnd = true;
                        }
                        fSet = true;
                        break;
                    }
                }
            }


            if (!fSet)
            {
                if (kind == 0)
                {
                    StartEndDateTimeAndRecType item = minuteList[0];
                    if (item.start > adjustDttm && !item.fAdjustStart)
                    {
                        item.start = adjustDttm;
                        item.fAdjustStart = true;
                    }
                }
                else
                {
                    StartEndDateTimeAndRecType item = minuteList[minuteList.Count - 1];
                    if (item.end < adjustDttm && !item.fAdjustEnd)
                    {
                        item.end = adjustDttm;
                        item.fAdjustEnd = true;
                    }
                }
            }


        }

        /// <summary>
        /// Takes the TimeSpan's Seconds component of dtLarge minus dtSmall. A positive gap under
        /// one second counts as 1 and a null argument gives 0: 10:00:00.3 minus 10:00:00 gives 1,
        /// and 10:00:05 minus 10:00:00 gives 5.
        /// </summary>
        private int GetDiffSec(DateTime? dtLarge, DateTime? dtSmall)
        {
            int diff = 0;
            try
            {
                if (dtLarge == null || dtSmall == null)
                {
                    return (0);
                }
                TimeSpan ts = ((DateTime)dtLarge) - ((DateTime)dtSmall);
                diff = ts.Seconds;

                //1秒未満の差は1秒とする
                if (diff == 0 && ts.Milliseconds > 0)
                {
                    diff = 1;
                }
            }
            catch
            {
            }
            return (diff);
        }


        /// <summary>
        /// 選択区間のダウンロード
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private int download(int camera, DateTime start, DateTime end, string filepath)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.download(" + camera.ToString() + "," + start.ToString() + "," + end.ToString() + "," + filepath + ")");

            int ret = 0;

            // Shifted from UTC to server-local before StartDownload, as search does for its
            // queries.
            double tzmin = GetServerTimeZone();
            start = start.AddMinutes(tzmin);
            end = end.AddMinutes(tzmin);

            // The decoded user name and password are passed along with the address and port. The
            // call only starts the transfer; TimerEventDownloadCheck detects its end by polling
            // IsDownloading.
            bool res = viServer.StartDownload(camera, UserName, Password, IPAddr, Port, start, end, filepath, (long)0, false, false);
            if (res == false)
            {
                // A refused start reports DownloadError and returns its code.
                ret = setEventError(ErrorType.DownloadError, "[VISvr.StartDownload]");
            }

            Trace.WriteLine("Lib_VIAPI.UserVIAPI.download  retrun : " + ret.ToString());
            return (ret);
        }

        /// <summary>
        /// ダウンロードする時間の選択範囲調整
        /// </summary>
        /// <param name="list"></param>
        /// <param name="StartTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="flag"></param>
        private bool GetDownloadSpan(List<MetaData> list, ref DateTime StartTime, ref DateTime EndTime, uint flag)
        {
            // Keeps the first run of ranges of the wanted type that overlaps the request and
            // narrows the request to it. For a 10:00–11:00 request with SCH 09:50–10:20, SCH
            // 10:30–10:40 and VMD 10:45–10:50, the SCH flag stops at the VMD range and yields
            // 10:00–10:40.
            if (0 < list.Count)
            {
                DateTime st = DateTime.MinValue;
                DateTime et = DateTime.MinValue;

                foreach (MetaData data in list)
                {
                    bool f = false;
                    if (0 < (flag & 0x00000100))
                    {
                        if (data.RecordingType == 1)
                        {
                            f = true;
                        }
                    }
                    if (0 < (flag & 0x00000004))
                    {
                        if (data.RecordingType == 0)
                        {
                            f = true;
                        }
                    }
                    if (!f)
                    {
                        // Before anything is taken, ranges of another type are skipped. Once a
                        // range has been taken, the first range of another type ends the scan.
                        if (st != DateTime.MinValue && et != DateTime.MinValue)
                        {
                            break;
                        }
                        continue; //指定した種類以外は採用しない
                    }

                    // Ranges wholly before or wholly after the requested window are skipped and do
                    // not end the scan.
                    if ((data.StartTime < StartTime && data.EndTime < StartTime))
                    {
                        continue;
                    }
                    if ((EndTime < data.StartTime && EndTime < data.EndTime))
                    {
                        continue;
                    }

                    // st is the first kept range's start and et is the last kept range's end.
                    if (st == DateTime.MinValue)
                    {
                        st = data.StartTime;
                    }
                    et = data.EndTime;
                }



                if (st == DateTime.MinValue || et == DateTime.MinValue)
                {
                    //ダウンロード範囲を見つけられなかった
                    return (false);
                }
                // The request is narrowed, never widened: a start earlier than st moves up to st,
                // and an end later than et moves back to et.
                if (StartTime < st)
                {
                    StartTime = st;
                }
                if (et < EndTime)
                {
                    EndTime = et;
                }
                return (true);
            }
            // An empty list means nothing to download.
            return (false);
        }

        /// <summary>
        /// ステータス変更
        /// </summary>
        /// <param name="nextSt"></param>
        private void myStateChange(MyStateType nextSt)
        {
            try
            {
                MyStateType pastSt = MyState;
                MyState = nextSt;
                // Events fire only on real transitions. Searching is raised on entering
                // SEARCH_SEARCHING, and SearchComplete only when SEARCH_SEARCHING gives way to
                // SEARCH_COMPLETE; downloads follow the same pattern. NO_OPERATION and
                // DOWNLOAD_SEARCHING raise nothing, so a search cancelled to NO_OPERATION sends no
                // SearchComplete.
                switch (nextSt)
                {
                    case MyStateType.SEARCH_SEARCHING:
                        if (pastSt != MyStateType.SEARCH_SEARCHING)
                        {
                            setEventSearchStatus(SearchStatus.SearchStatusType.Searching);
                        }
                        break;
                    case MyStateType.SEARCH_COMPLETE:
                        if (pastSt == MyStateType.SEARCH_SEARCHING)
                        {
                            setEventSearchStatus(SearchStatus.SearchStatusType.SearchComplete);
                        }
                        break;
                    case MyStateType.DOWNLOAD_DOWNLOADING:
                        if (pastSt != MyStateType.DOWNLOAD_DOWNLOADING)
                        {
                            setEventDownloadStatus(DownloadStatus.statusValue.Downloading);
                        }
                        break;
                    case MyStateType.DOWNLOAD_COMPLETE:
                        if (pastSt == MyStateType.DOWNLOAD_DOWNLOADING)
                        {
                            // Download completion is reported with the NoDownload status value,
                            // and so is a cancel made from DOWNLOAD_DOWNLOADING.
                            setEventDownloadStatus(DownloadStatus.statusValue.NoDownload);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                setEventError(ErrorType.Exception, e.ToString());
            }
        }
        #endregion private method

        #region VIAPI method
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LibVIAPILight()
        {
            // Only wires the download timer; no connection is made until Open.
            TimerSetup();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~LibVIAPILight()
        {
        }

        /// <summary>
        /// インスタンス破棄のコア的部分
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// インスタンス破棄
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 接続
        /// </summary>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Open()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Open()");

            int ret = 0;

            //接続処理
            if (viServer == null)
            {
                // The timeout is given in milliseconds, so 30 seconds becomes 30000.
                try
                {
                    viServer = new VISvr(IPAddr, (short)Port, UserName, Password, true, HttpTimeout * 1000);
                    // A server object without Metadata counts as a failed open. viServer is reset
                    // to null in every failure path, so Open can be called again.
                    if (viServer != null && viServer.Metadata != null)
                    {
                        viServer.WaitTimeout = HttpTimeout * 1000;

                        //サーバーダウン等のイベント登録
                        viServer.OnServerDisconnect += OnServerDisconnect;   //!< サーバdisconnect通知コールバック登録


                        // Kept because GetServerTimeZone and GetServerInfo read it later; if it is
                        // null, GetServerTimeZone falls back to the local offset.
                        viServerInfo = viServer.GetServerInformation();

                        viServer.OnlyKeyFrame = true;


                        Trace.WriteLine("Cameras");
                        foreach (Videoinsight.LIB.Camera cam in viServer.Metadata.Cameras)
                        {
                            Trace.WriteLine(cam.CameraID.ToString());
                        }
                        if (viServerInfo != null)
                        {
                            Trace.WriteLine("ServerInformation");
                            Trace.WriteLine("TimeZoneInfo : " + viServerInfo.TimeZoneInfo);
                        }
                    }
                    else
                    {
                        ret = setEventError(ErrorType.OpenError, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                        viServer = null;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                    ret = setEventError(ErrorType.OpenError, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                    viServer = null;
                }
            }
            else
            {
                // A second Open while connected reports AlreadyOpened and leaves the existing
                // connection in place.
                ret = setEventError(ErrorType.AlreadyOpened, "");
            }

            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Open  return : " + ret.ToString());
            return (ret);
        }

        /// <summary>
        /// 切断
        /// </summary>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Close()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Close()");

            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[Close]"));
            }

            //切断
            viServer.StopLiveStream();
            // Live streaming and any download are stopped before the server object is dropped.
            viServer.CancelDownload();

            EventTargetCameraID.Clear();

            // Dropping the reference also ends a running download poll: the next tick stops the
            // timer and, finding viServer null, does not restart it.
            viServer = null;

            return (0);
        }

        /// <summary>
        /// オープン済みかどうかを返却
        /// </summary>
        /// <returns></returns>
        public bool IsOpened()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.IsOpened()");

            if (viServer == null)
            {
                return (false);
            }
            return (true);
        }


        /// <summary>
        /// デバイス数を取得します
        /// <remarks>
        /// 未使用の為常に0を返す
        /// </remarks>
        /// </summary>
        /// <returns></returns>
        public int GetNumDevice()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetNumDevice()");
            return (0);
        }

        /// <summary>
        /// カメラ数を取得します。
        /// </summary>
        /// <returns></returns>
        public int GetNumCamera()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetNumCamera()");

            if (viServer == null)
            {
                setEventError(ErrorType.NotOpenedYet, "[GetNumCamera]");
                return ((int)ErrorType.NotOpenedYet);
            }
            // Rebuilds cameraInfo and deviceInfo in the dictionary's enumeration order and returns
            // the camera count. Index i in both arrays is therefore the i-th camera of that
            // enumeration, not a camera ID.
            Dictionary<int, CameraInformation> cameras = viServer.GeCamerasMetadataEx();
            if (cameras != null)
            {
                viServer.GetCamerasMetadataChnl(viServer.ServerInfomation.ID);

                cameraInfo = new CameraInfo[cameras.Count];
                deviceInfo = new DeviceInfo[cameras.Count];
                int i = 0;

                foreach (KeyValuePair<int, CameraInformation> camInfo in cameras)
                {
                    CameraInfo cameraWork;
                    DeviceInfo deviceWork;

                    //カメラ情報
                    cameraWork = new CameraInfo();

                    // DeviceID is set to the camera ID, so each camera appears as its own device.
                    cameraWork.CameraID = camInfo.Value.ID;     //!< ID
                    cameraWork.CameraName = camInfo.Value.Name; //!< 名前

                    cameraWork.Ch = (uint)(camInfo.Value.cameraNumber); //!< チャンネル
                    cameraWork.DeviceID = camInfo.Value.ID; //!< デバイスID

                    //動画形式
                    if (camInfo.Value.FourCC.Equals("H264"))
                    {
                        // H264 and DIVX get their own format codes; MJPEG and any unlisted FourCC
                        // share 0.
                        cameraWork.Format = 5;
                    }
                    else if (camInfo.Value.FourCC.Equals("DIVX"))
                    {
                        cameraWork.Format = 4;
                    }
                    else if (camInfo.Value.FourCC.Equals("MJPEG"))
                    {
                        cameraWork.Format = 0;
                    }
                    else
                    {
                        cameraWork.Format = 0;
                    }

                    //フレームレート
                    cameraWork.Framerate = camInfo.Value.FrameRate;
                    cameraWork.HeightResolution = camInfo.Value.FrameHeight;    //!< 高さ
                    if (camInfo.Value.Active)
                    {
                        cameraWork.IsCameraEnabled = 1; //!< 有効
                    }
                    else
                    {
                        cameraWork.IsCameraEnabled = 0; //!< 無効
                    }
                    if (camInfo.Value.IsPTZ)
                    {
                        cameraWork.PTZ = 1; //!< PTZ 0:無し 1:有り
                    }
                    else
                    {
                        cameraWork.PTZ = 0;
                    }
                    cameraWork.Quality = 0;
                    cameraWork.WidthResolution = camInfo.Value.FrameWidth;  //!< 幅

                    //デバイス情報
                    deviceWork = new DeviceInfo();
                    deviceWork.DeviceID = camInfo.Value.ID;
                    //説明文の先頭を機種タイプ、残りを機種名とする
                    int idx = camInfo.Value.Description.IndexOf(' ');
                    // The text before the first space becomes the type and the rest the device
                    // name: "Foo Bar 2" gives type "Foo" and name "Bar 2". Without a space, the
                    // whole text is the name and the type is "Unknown".
                    if (idx != -1)
                    {
                        deviceWork.DeviceName = camInfo.Value.Description.Substring(idx + 1); //!< 機種名
                        cameraWork.Type = camInfo.Value.Description.Substring(0, idx);        //!< 機種タイプ
                    }
                    else
                    {
                        deviceWork.DeviceName = camInfo.Value.Description;
                        cameraWork.Type = "Unknown";
                    }
                    deviceWork.Firmware = null;                 //!< ファームウェア情報
                    deviceWork.IPA = camInfo.Value.IPAddress;   //!< IPアドレス
                    deviceWork.Password = camInfo.Value.Password;   //!< ログインパスワード
                    deviceWork.Port = (uint)camInfo.Value.HTTPPort; //!< ポート番号
                    deviceWork.Serial = null;                   //!< シリアル番号
                    deviceWork.UserID = camInfo.Value.UserName;     //!< ログインユーザーID


                    cameraInfo[i] = cameraWork;
                    deviceInfo[i] = deviceWork;
                    i++;
                }
                return (cameras.Count);
            }
            // A null camera dictionary is reported with NotOpenedYet, the same code as a missing
            // connection.
            setEventError(ErrorType.NotOpenedYet, "[GetNumCamera]");
            return ((int)ErrorType.NotOpenedYet);
        }


        /// <summary>
        /// 現在接続しているサーバー情報を取得
        /// </summary>
        /// <returns></returns>
        public ServerInfo GetServerInfo()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetServerInfo()");

            if (viServer == null)
            {
                // Returns null without raising an event when not connected.
                return (null);
            }

            ServerInfo info = new ServerInfo();
            info.ServerName = viServer.Metadata.ServerName;     // サーバ名
            info.ServerSerial = viServer.Metadata.Cameras.RegistrationInformation.MACAddress;        // サーバシリアル
            info.Version = viServer.Metadata.Version;           // バージョン
            // Text from the server information fetched in Open.
            info.TimeZone = viServerInfo.TimeZoneInfo;
            return (info);
        }


        //デバイス情報を返却
        public DeviceInfo GetDeviceInfo(uint DeviceIndex)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetDeviceInfo(" + DeviceIndex.ToString() + ")");
            // No checks are made here, so GetNumCamera must have filled deviceInfo and the index
            // must be below its length.
            return (deviceInfo[DeviceIndex]);
        }


        /// <summary>
        /// カメラ情報を返却
        /// </summary>
        /// <param name="CameraIndex"></param>
        public CameraInfo GetCameraInfo(uint CameraIndex)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetCameraInfo(" + CameraIndex.ToString() + ")");

            CameraInfo cameraWork = new CameraInfo();


            if (viServer == null)
            {
                setEventError(ErrorType.NotOpenedYet, "[GetCameraInfo]");
                return (null);
            }
            // The index is checked against the server's current camera count, then used on the
            // array cached by the last GetNumCamera.
            if (viServer.Metadata.Cameras.Count <= CameraIndex)
            {
                setEventError(ErrorType.ParameterError, "index is out of range. (index:" + CameraIndex + ")");
                return (null);
            }

            return (cameraInfo[CameraIndex]);

        }

        //カメラID取得
        public uint GetCurrentID()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.GetCurrentIndex()");

            if (0 < EventTargetCameraID.Count)
            {
                return (EventTargetCameraID[0]);
            }
            // uint.MaxValue means no camera is targeted: none has been requested yet, or Close has
            // cleared the list.
            return (uint.MaxValue);
        }


        /// <summary>
        /// 機器選択（使用されていない機能）
        /// </summary>
        public int EVAPISelect(uint Timeout)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.EVAPISelect(" + Timeout.ToString() + ")");
            return (0);
        }


        /// <summary>
        /// 指定したカメラIDのカメラの有効無効（常に0を返す）
        /// </summary>
        /// <param name="id">カメラID</param>
        /// <returns></returns>
        public int IsCameraEnabled(uint id)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.IsCameraEnable(" + id.ToString() + ")");
            return (0);
        }


        /// <summary>
        /// 録画検索
        /// </summary>
        /// <param name="CameraID">カメラID配列</param>
        /// <param name="start">検索開始時刻</param>
        /// <param name="end">検索終了時刻</param>
        /// <param name="type">検索種別</param>
        /// <param name="mode">同期非同期モード</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Search(uint[] CameraID, string start, string end, uint type, int mode)
        {
            string str = "";
            // Builds a slash-separated ID list for the trace, so {1, 5} is written as "1/5".
            for (int i = 0; i < CameraID.Length; ++i)
            {
                if (0 < str.Length)
                {
                    str += "/";
                }
                str += (CameraID[i].ToString());
            }
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Search(" + str + ", " + start + ", " + end + ", 0x" + type.ToString("X") + ", " + mode.ToString() + ")");


            int ret = 0;

            //期間検索開始
            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[Search]"));
            }
            if (CameraID == null)
            {
                return (setEventError(ErrorType.ParameterError, "camera index is null."));
            }
            if (CameraID.Length <= 0)
            {
                return (setEventError(ErrorType.ParameterError, "camera index is empty."));
            }
            if (string.IsNullOrEmpty(start))
            {
                return (setEventError(ErrorType.ParameterError, "start time is empty."));
            }
            if (string.IsNullOrEmpty(end))
            {
                return (setEventError(ErrorType.ParameterError, "end time is empty"));
            }


            // Targets are recorded only after validation, so a rejected call keeps the previous
            // targets.
            EventTargetCameraID.Clear();
            for (int i = 0; i < CameraID.Length; i++)
            {
                EventTargetCameraID.Add(CameraID[i]);
            }


            DateTime StartDT = new DateTime();
            DateTime EndDT = new DateTime();

            // Both bounds become UTC. An unparsable string reports Exception with the camera IDs
            // before any state changes, so no search runs.
            try
            {
                //検索期間はUTC時刻に変換
                StartDT = String2DateTimeUTC(start);
                EndDT   = String2DateTimeUTC(end);
            }
            catch (Exception e)
            {
                return (setEventError(ErrorType.Exception, e.ToString(), CameraID));
            }


            //同一の場合は録画最古から現在までを検索する
            if (StartDT == EndDT)
            {
                // Equal start and end request everything, from OldestDate to the current UTC time.
                StartDT = OldestDate;
                EndDT = DateTime.UtcNow;
            }


            // 検索条件を記録
            MetaDataSearchInfo.cameraID = (int)CameraID[0];
            // Saved before searching because FilteringSearchResult and ConvertResultString read
            // these fields rather than parameters; only the first camera ID is kept.
            MetaDataSearchInfo.startTime = StartDT;
            MetaDataSearchInfo.endTime = EndDT;
            MetaDataSearchInfo.type = type;
            MetaDataSearchInfo.syncmode = mode;

            // Raises Searching unless the state is already SEARCH_SEARCHING.
            myStateChange(MyStateType.SEARCH_SEARCHING);

            if (mode == (int)SyncModeType.Sync)    // 検索終了まで待機
            {
                // In sync mode, results, filtering and SearchResult are all ready when this
                // returns. A negative code is reported as an error event carrying the server
                // address and is also returned.
                int n = searchForSearch(CameraID, StartDT, EndDT, MetaDataList, MetaDataList_NoEndCut);
                if (n < 0)
                {
                    ret = n;
                    setEventError((ErrorType)ret, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                }
                // COMPLETE and then NO_OPERATION: the first raises SearchComplete only if no
                // cancel has moved the state away in the meantime.
                myStateChange(MyStateType.SEARCH_COMPLETE);

                myStateChange(MyStateType.NO_OPERATION);
            }
            else    // 別スレッドで検索を行い、完了時にイベントで通知する
            {
                //ui処理のスレッド
                TaskScheduler context = TaskScheduler.FromCurrentSynchronizationContext();

                //マルチスレッド処理の定義
                Task task = Task.Factory.StartNew(() => 
                {
                    // Runs on a thread-pool task that writes MetaDataList, MetaDataList_NoEndCut
                    // and SearchResult; exceptions there are only traced.
                    try
                    {
                        int n = searchForSearch(CameraID, StartDT, EndDT, MetaDataList, MetaDataList_NoEndCut);
                        if (n < 0)
                        {
                            ret = n;
                            setEventError((ErrorType)ret, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                });

                //別スレッド完了後に状態遷移を行う動作定義
                task.ContinueWith(t => {
                    // Runs on the scheduler captured from the caller's SynchronizationContext, so
                    // completion events reach subscribers on that thread.
                    // FromCurrentSynchronizationContext throws when the calling thread has no
                    // context, so async mode needs a thread such as a UI thread.
                    myStateChange(MyStateType.SEARCH_COMPLETE);
                    myStateChange(MyStateType.NO_OPERATION);
                },
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, context);
            }


            // In async mode this returns before the task finishes, normally with 0. Search errors
            // then arrive only through evError.
            return (ret);
        }

        /// <summary>
        /// 録画検索中断
        /// </summary>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int CancelSearch()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.CancelSearch()");

            int ret = 0;
            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[CancelSearch]"));
            }

            if (MyState == MyStateType.SEARCH_SEARCHING)
            {
                //検索中断処理
                if (viServer != null)
                {
                    // The server-side cancel is requested, then the state moves to NO_OPERATION,
                    // which searchForSearch checks before its next camera. No SearchComplete event
                    // follows.
                    viServer.CancelGetVideoFilesMetadata();
                }

                myStateChange(MyStateType.NO_OPERATION);
            }
            // Returns 0 even when no search was running.
            return (ret);
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        /// <param name="CameraID">ダウンロードを行うカメラのID</param>
        /// <param name="start">ダウンロードを行う範囲の開始時刻</param>
        /// <param name="end">ダウンロードを行う範囲の終了時刻</param>
        /// <param name="flag"></param>
        /// <param name="fileName"></param>
        /// <param name="audio">音声有無状態</param>
        /// <returns></returns>
        public int Download(uint CameraID, string start, string end, uint flag, string fileName, int audio=0)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Download(" + CameraID.ToString() + ", " + start + ", " + end + ", 0x" + flag.ToString("X") + ", " + fileName + ")");
            int ret = 0;

            //ダウンロード日時、対象カメラ
            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[Download]"));
            }

            // Targets are set before the parameter checks, so even a rejected call changes what
            // GetCurrentID returns.
            EventTargetCameraID.Clear();
            EventTargetCameraID.Add(CameraID);


            if (string.IsNullOrEmpty(start))
            {
                return (setEventError(ErrorType.ParameterError, "start time is empty."));
            }
            else if (string.IsNullOrEmpty(end))
            {
                return (setEventError(ErrorType.ParameterError, "end time is empty."));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return (setEventError(ErrorType.ParameterError, "fileName is empty."));
            }


            uint[] cameraids = new uint[] { CameraID };

            //開始指定時刻
            DateTime StartTime = new DateTime();
            DateTime EndTime = new DateTime();

            try
            {
                //検索日付はUTC時刻に変換
                StartTime = String2DateTimeUTC(start);
                EndTime   = String2DateTimeUTC(end);
            }
            catch (Exception e)
            {
                return (setEventError(ErrorType.Exception, e.ToString(), cameraids));
            }


            // A bare file name has an empty directory part, which Directory.Exists reports as
            // missing, so the call fails with DirectoryNotExist.
            bool exist = Directory.Exists(Path.GetDirectoryName(fileName));
            if (!exist)
            {
                return (setEventError(ErrorType.DirectoryNotExist, fileName));
            }

            // An existing file with the given name is deleted first. File.Delete exceptions are
            // not caught here.
            bool ex = File.Exists(fileName);
            if (ex)
            {
                File.Delete(fileName);
            }
            string fileExt = Path.GetExtension(fileName);
            // The output always ends in .avi: "clip.mp4" becomes "clip.avi".
            if (fileExt != ".avi")
            {
                fileName = Path.ChangeExtension(fileName, ".avi");
            }


            // 検索
            myStateChange(MyStateType.DOWNLOAD_SEARCHING);
            // A synchronous single-camera search that overwrites MetaDataList. Its return code is
            // not used, so a failed search leaves a partial or empty list that the span step below
            // may treat as no data.
            search((int)CameraID, StartTime, EndTime, MetaDataList);


            // Span取得→ダウンロード
            if (!GetDownloadSpan(MetaDataList, ref StartTime, ref EndTime, flag))
            {
                // データ無し
                try
                {
                    // With nothing to download, an empty file is still created at the .avi path
                    // and NoDownload is reported. The method returns 0, and MyState stays at
                    // DOWNLOAD_SEARCHING.
                    FileStream stream = File.Create(fileName);
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                catch (Exception e)
                {
                    return (setEventError(ErrorType.Exception, e.ToString()));
                }
                setEventDownloadStatus(DownloadStatus.statusValue.NoDownload);

                return (ret);
            }
            else
            {
                // Saved for TimerEventDownloadCheck, which needs filepath once the transfer ends.
                // The times are the narrowed span in UTC.
                downloadInfo.camera = (int)CameraID;
                downloadInfo.start = StartTime;
                downloadInfo.end = EndTime;
                downloadInfo.filepath = fileName;

                // Raises Downloading before the server call is made.
                myStateChange(MyStateType.DOWNLOAD_DOWNLOADING);
                download((int)CameraID, StartTime, EndTime, fileName);


                //ダウンロード完了監視スタート
                TimerDownloadCheck.Start();
                // Completion comes later through evDownloadStatus, when the timer sees the
                // transfer end.
                return (ret);
            }
        }

        /// <summary>
        /// ダウンロード中断
        /// </summary>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int CancelDownload()
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIUAPI.CancelDownload()");

            int ret = 0;
            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[CancelDownload]"));
            }

            viServer.CancelDownload();
            // Moving to DOWNLOAD_COMPLETE raises NoDownload only from DOWNLOAD_DOWNLOADING. A
            // timer still running then finds no download and, since the state is already complete,
            // raises nothing more.
            myStateChange(MyStateType.DOWNLOAD_COMPLETE);

            return (ret);
        }

        /// <summary>
        /// ズーム操作
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="dir">ズーム方向</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Zoom(uint CameraID, int dir)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Zoom(" + CameraID.ToString() + "," + dir.ToString() + ")");

            int ret = 0;
            switch (dir)
            {
                case (int)PTZControl.ZoomIn:
                    // Zoom uses a fixed speed of 50. Starting it first stops whatever PTZ command
                    // is current.
                    StartPtzOperation((int)CameraID, "cmdZoomIn", 50);
                    break;
                case (int)PTZControl.ZoomOut:
                    StartPtzOperation((int)CameraID, "cmdZoomOut", 50);
                    break;
                default:
                    // Any other direction returns -1, the same value as ParameterError, without
                    // raising an event.
                    ret = -1;
                    break;
            }
            return (ret);
        }

        /// <summary>
        /// パン・チルト操作
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="dir">操作</param>
        /// <param name="speed">速さ</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int PanTilt(uint CameraID, int dir, int speed)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PanTilt(" + CameraID.ToString() + ")");

            int ret = 0;
            switch (dir)
            {
                case (int)PTZControl.PanLeft:
                     StartPtzOperation((int)CameraID, "cmdPanLeft", speed);
                   break;
                case (int)PTZControl.PanRight:
                     StartPtzOperation((int)CameraID, "cmdPanRight", speed);
                    break;
                case (int)PTZControl.TiltUp:
                     StartPtzOperation((int)CameraID, "cmdTiltUp", speed);
                    break;
                case (int)PTZControl.TiltDown:
                     StartPtzOperation((int)CameraID, "cmdTiltDown", speed);
                    break;
                case (int)PTZControl.LeftUp:
                     StartPtzOperation((int)CameraID, "cmdLeftUp", speed);
                    break;
                case (int)PTZControl.LeftDown:
                     StartPtzOperation((int)CameraID, "cmdDownLeft", speed);
                    break;
                case (int)PTZControl.RightUp:
                     StartPtzOperation((int)CameraID, "cmdRightUp", speed);
                    break;
                case (int)PTZControl.RightDown:
                     StartPtzOperation((int)CameraID, "cmdDownRight", speed);
                    break;
                case (int)PTZControl.Stop:
                    // Stop ends the current command whatever it is, including a zoom, iris or
                    // focus command.
                    StopCurrentPtzOperation((int)CameraID);
                    break;
                default:
                    ret = -1;
                    break;
            }
            return (ret);
        }

        /// <summary>
        /// アイリス操作
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="dir">操作</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Iris(uint CameraID, int dir)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Iris(" + CameraID.ToString() + "," + dir.ToString() + ")");

            int ret = 0;
            switch (dir)
            {
                case (int)PTZControl.ShutterOpen:
                    // Iris commands use a fixed speed of 50, like zoom and focus.
                    StartPtzOperation((int)CameraID, "cmdShutterOpen", 50);
                    break;
                case (int)PTZControl.ShutterClose:
                    StartPtzOperation((int)CameraID, "cmdShutterClose", 50);
                    break;
                case (int)PTZControl.Stop:
                    StopCurrentPtzOperation((int)CameraID);
                    break;
                default:
                    ret = -1;
                    break;
            }
            return (ret);
        }

        /// <summary>
        /// フォーカス操作
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="dir">操作</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int Focus(uint CameraID, int dir)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.Focus(" + CameraID.ToString() + "," + dir.ToString() + ")");

            int ret = 0;
            switch (dir)
            {
                case (int)PTZControl.FocusNear:
                    // Focus commands use a fixed speed of 50; Stop below ends any current command.
                    StartPtzOperation((int)CameraID, "cmdFocusNear", 50);
                    break;
                case (int)PTZControl.FocusFar:
                    StartPtzOperation((int)CameraID, "cmdFocusFar", 50);
                    break;
                case (int)PTZControl.Stop:
                    StopCurrentPtzOperation((int)CameraID);
                    break;
                default:
                    ret = -1;
                    break;
            }
            return (ret);
        }

        /// <summary>
        /// プリセット操作
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="presetNo">プリセット番号</param>
        /// <param name="presetName">プリセット文字列</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int PresetSet(uint CameraID, uint presetNo, string presetName)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PresetSet(" + CameraID.ToString() + ")");

            int ret = 0;
            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[PresetSet]"));
            }
            // Returns 0 once the call returns, whatever the server did with the preset.
            viServer.RecallPreset((int)CameraID, (int)presetNo, presetName);
            return (ret);
        }


        /// <summary>
        /// プリセット登録
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="presetNo">プリセット番号</param>
        /// <param name="presetName">プリセット文字列</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int PresetReg(uint CameraID, uint presetNo, string presetName)
        {
            int ret = 0;

            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PresetReg(" + CameraID.ToString() + ", " + presetNo + ", " + presetName + ")");

            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[PresetReg]"));
            }

            viServer.SetPreset((int)CameraID, (int)presetNo, presetName);
            return (ret);
        }


        /// <summary>
        /// プリセット削除
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="presetNo">プリセット番号</param>
        /// <param name="presetName">プリセット文字列</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int PresetDel(uint CameraID, uint presetNo, string presetName)
        {
            int ret = 0;
            

            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PresetDel(" + CameraID.ToString() + ", " + presetNo + ", " + presetName + ")");

            if (viServer == null)
            {
                return (setEventError(ErrorType.NotOpenedYet, "[PresetDel]"));
            }

            viServer.DeletePreset((int)CameraID, (int)presetNo, presetName);
            return (ret);
        }



        /// <summary>
        /// プリセットリスト取得
        /// </summary>
        /// <param name = "CameraID" >カメラID</param>
        /// <returns>プリセット情報のリスト</returns>
        public ArrayList PresetGet(uint CameraID)
        {
            ArrayList list = new ArrayList();
            list.Clear();

            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PresetGet(" + CameraID.ToString() + ")");

            if (viServer == null)
            {
                setEventError(ErrorType.NotOpenedYet, "[PresetGet]");
                return (list);
            }

            // Three outcomes: an empty list when not connected, null when the server returns null,
            // and otherwise a new list with a PresetInfo for each server preset.
            list = viServer.GetPTZPresets((int)CameraID);

            if (list != null)
            {
                ArrayList lists = new ArrayList();

                PresetInfo var = null;
                // foreach casts each element to IPCPreset, so an element of another type throws
                // InvalidCastException.
                foreach (Videoinsight.LIB.IPCPreset item in list)
                {
                    var = new PresetInfo(item);
                    lists.Add(var);
                }

                return (lists);
            }
            return (null);
        }

        /// <summary>
        /// プリセット登録
        /// </summary>
        /// <param name="CameraID">カメラID</param>
        /// <param name="presetNo">プリセット番号</param>
        /// <returns>結果。0：正常、0以下：エラー</returns>
        public int PresetReg(uint CameraID, uint presetNo)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.PresetSet(" + CameraID.ToString() + ")");
            int ret = 0;
            return (ret);
        }

        /// <summary>
        /// ダウンロードの音声入力情報を返却
        /// </summary>
        /// <param name="CameraIndex"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public int IsDownloadVideoAudio(uint CameraIndex, string start, string end, uint flag)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.IsDownloadVideoAudio(" + CameraIndex.ToString() + ", " + start + ", " + end + ", 0x" + flag.ToString("X") + ")");
            int ret = 0;
            return ret;
        }

        /// <summary>
        /// カメラの音声入力情報を返却
        /// </summary>
        /// <param name="CameraIndex"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="flag"></param>
        /// <param name="vList"></param>
        /// <param name="aList"></param>
        /// <returns></returns>
        public int SearchVideoAudioList(uint CameraIndex, string start, string end, uint flag, ref List<DataInfo> vList, ref List<DataInfo> aList)
        {
            int ret = 0;
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.SearchVideoAudioList(" + CameraIndex.ToString() + ", " + start + ", " + end + ", 0x" + flag.ToString("X") + ", vList, aList)");

            
            return (ret);
        }


        /// <summary>
        /// 映像と音声のリストの重なりを求める
        /// </summary>
        /// <param name = "list1" ></param>
        /// <param name = "list2" ></param>
        /// <param name = "listnew" ></param>
        /// <returns></returns>
        public int IntersectVideoAudioList(List<DataInfo> list1, List<DataInfo> list2, ref List<DataInfo> listnew)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.IntersectVideoAudioList(list1, list2, listnew)");
            int ret = 0;

            return (ret);
        }


        /// <summary>
        /// カメラIDをそのままインデックスとして返す
        /// </summary>
        /// <param name="CameraID"></param>
        /// <returns></returns>
        public int CameraID2Index(uint CameraID)
        {
            return ((int)(CameraID));
        }

        /// <summary>
        /// インデックスをそのままカメラIDとして返す
        /// </summary>
        /// <param name="CameraIndex"></param>
        /// <returns></returns>
        public uint Index2CameraID(int CameraIndex)
        {
            Trace.WriteLine("ASM970.Lib.ViApi.UserViAPI.CameraIndex(" + CameraIndex.ToString() + ")");
            return ((uint)(CameraIndex));
        }


        /// <summary>
        /// 分単位検索
        /// </summary>
        /// <param name="cam">カメラ番号</param>
        /// <param name="datetimestring">年月日(yyyy/mm/dd)</param>
        /// <returns></returns>
        public bool[] SearchPerMinute(int cam, string datetimestring)
        {
            try
            {
                // Parsed with the current culture. Any time part is ignored, since only the year,
                // month and day are used.
                DateTime datetime = DateTime.Parse(datetimestring);
                string dt = datetime.Month.ToString() + "." + datetime.Day.ToString() + "." + datetime.Year.ToString();

                // Without Open, viServer is null and this call throws. The outer catch turns that,
                // like a parse failure, into a null result.
                VISvr.VideoPerMinute videoPerMinute = viServer.GetDateTimeTracker(cam, dt);



                bool[] booRet = null;
                if (videoPerMinute != null)
                {
                    // Index i is minute i of the server day, so index 75 means 01:15. No UTC shift
                    // is applied, unlike the search paths.
                    booRet = new bool[1440];
                    try
                    {
                        for (int i = 0; i < 1440; ++i)      //(24 * 60 = 1440)
                        {
                            booRet[i] = videoPerMinute.DoesVideoExist(i);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure partway through leaves the remaining minutes false.
                        e.ToString();
                    }
                }
                else
                {
                    // An empty array, not null, means the server returned no tracker.
                    booRet = new bool[0];
                }
                Trace.WriteLine("SearchPerMinute return "+ booRet.Length.ToString()+" items.");
                return (booRet);
            }
            catch (Exception e)
            {
                e.ToString();
                return (null);
            }
        }

        #endregion // VIAPI method



        /// <summary>
        /// PTZ動作開始。
        /// </summary>
        /// <param name="camid"></param>
        /// <param name="cmd"></param>
        /// <param name="speed"></param>
        public void StartPtzOperation(int camid, string cmd, int speed)
        {
            if (viServer != null)
            {
                // One command is tracked for the whole instance. The previous one is stopped,
                // using the camera ID given now, before the new one starts and is remembered for
                // StopCurrentPtzOperation. Without a connection, nothing is sent.
                StopCurrentPtzOperation(camid);
                m_currentPTZOperation = cmd;
                viServer.StartPTZOperation(camid, m_currentPTZOperation, speed);
            }
        }

        /// <summary>
        /// 実行中のPTZ動作を停止
        /// </summary>
        /// <param name="camid"></param>
        public void StopCurrentPtzOperation(int camid)
        {
            if (viServer != null && m_currentPTZOperation != "")
            {
                // Stopping sends the same command name with "Stop" appended and speed 0, so
                // "cmdZoomIn" becomes "cmdZoomInStop". An empty name means nothing is running and
                // nothing is sent.
                viServer.StartPTZOperation(camid, m_currentPTZOperation + "Stop", 0);
                m_currentPTZOperation = "";
            }
        }


        #region ダウンロードタイマー
        private void TimerSetup()
        {
            // Set once from the constructor, so Download only needs to start the timer.
            TimerDownloadCheck.Elapsed += new ElapsedEventHandler(TimerEventDownloadCheck);
            TimerDownloadCheck.Interval = 500.0;                // milliseconds
        }

        /// <summary>
        /// タイムアウトイベント
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ea"></param>
        private void TimerEventDownloadCheck(object obj, EventArgs ea)
        {
            Trace.WriteLine("ASM970.Lib.VIApi.UserVIAPI.TimerEventDownloadCheck");

            // Stopping first keeps ticks from overlapping while the handler runs. The timer
            // restarts only while the server still reports a download, giving one check every 500
            // ms.
            TimerDownloadCheck.Stop();

            //ダウンロード中
            if (viServer != null)
            {
                // The server's IsDownloading flag is the only completion signal.
                if (viServer.IsDownloading)
                {
                    //完了待ち
                    TimerDownloadCheck.Start();
                }
                else
                {
                    // 不要なインデックスファイルを削除
                    try
                    {
                        if (File.Exists(downloadInfo.filepath))
                        {
                            string indxfilepath = string.Empty;
                            // The .inx file shares the video's folder and base name:
                            // "C:\v\clip.avi" gives "C:\v\clip.inx".
                            indxfilepath += Path.GetDirectoryName(downloadInfo.filepath);
                            indxfilepath += Path.DirectorySeparatorChar;
                            indxfilepath += Path.GetFileNameWithoutExtension(downloadInfo.filepath);
                            indxfilepath += ".inx";
                            // Up to three delete attempts, with a 100 ms pause after each failure.
                            // The loop leaves as soon as the file is no longer there.
                            for (int i = 0; i < 3; ++i)
                            {
                                try
                                {
                                    if (File.Exists(indxfilepath))
                                    {
                                        File.Delete(indxfilepath);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("### LibVIAPILight:TimerEventDownloadCheck:Deleted .inx File.");
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine("### LibVIAPILight:TimerEventDownloadCheck:DeleteError:" + e.Message);
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // 何もしない
                    }
                    // 正常終了
                    if (MyState == MyStateType.DOWNLOAD_DOWNLOADING)
                    {
                        // Only DOWNLOAD_DOWNLOADING completes here, so a download cancelled
                        // earlier raises no second NoDownload. This runs on the timer's thread,
                        // and so does the resulting event.
                        myStateChange(MyStateType.DOWNLOAD_COMPLETE);
                    }
                }
            }
        }
        #endregion // ダウンロードタイマー


        #region サーバー切断通知
        /// <summary>
        /// サーバー切断通知
        /// </summary>
        /// <param name="ds">切断状況</param>
        public void OnServerDisconnect(VISvr.DisconnectSituation ds)
        {
            Trace.WriteLine("Lib_VIAPI.UserVIAPI.OnServerDisconnect[" + ds.ToString() + "]");

            // Only live-stream and playback-command disconnects raise ServerDisconnect; other
            // situations are traced and ignored. viServer is not cleared, so IsOpened still
            // returns true afterwards.
            switch (ds)
            {
                case VISvr.DisconnectSituation.GetServerLiveStream:
                    setEventError(ErrorType.ServerDisconnect, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                    break;
                case VISvr.DisconnectSituation.GetServerPlaybackStreamCmd:
                    setEventError(ErrorType.ServerDisconnect, "[" + IPAddr.ToString() + ":" + Port.ToString() + "]");
                    break;
                default:
                    break;
            }
        }
        #endregion // サーバー切断通知
    }
}

/*
 * Declares the nested enums, records and delegate types that the main LibVIAPILight part uses for
 * error codes, search conditions, per-range recording data, operation state and download
 * bookkeeping. ErrorType values are negative, so the public methods can return them directly as
 * failure codes beside 0 for success. Search and download results flow as MetaData items built
 * from StartEndDateTimeAndRecType ranges. SearchInfo and DownloadInfo keep the conditions of the
 * current request so that the filtering and completion code can read them back later.
 */
using System;
using System.Collections.Generic;

namespace CALRIVEX.Lib.VIApi
{
    //-----------------------------------------------
    public partial class LibVIAPILight : IDisposable
    {
        /// <summary>
        /// イベント状態通知理由
        /// </summary>
        public enum ErrorType : int
        {
            /// <summary>
            /// Every value is negative. setEventError returns the chosen member cast to int, so
            /// callers can pass its result straight back as their own return value. Search likewise
            /// casts a negative search result back to ErrorType when it reports it.
            /// </summary>
            ParameterError = -1,					    //!< パラメータエラー
            DllNotFound = -2,						    //!< 指定されたDLLがみつからない
            OpenError = -3,							    //!< Openでのエラー
            AlreadyOpened = -4,						    //!< 既にOpen済
            NotOpenedYet = -5,						    //!< Open未実行
            APIError = -6,							    //!< DLL内でのエラー
            WindowError = -7,						    //!< 指定Windowハンドルエラー
            LoginFailed = -8,                           //!< ログインに失敗
            GetDeviceInfoError = -9,				    //!< デバイス情報取得エラー
            GetDeviceIDError = -10,					    //!< デバイスID取得エラー
            GetCameraInfoError = -11,				    //!< カメラ情報取得エラー
            GetCameraIDError = -12,					    //!< カメラID取得エラー
            /// <summary>
            /// search returns this code when a per-day recording lookup yields null.
            /// OnServerDisconnect raises it for live-stream and playback-command disconnects.
            /// </summary>
            ServerDisconnect = -13,					    //!< サーバー切断
            CameraDisconnect = -14,					    //!< カメラ切断
            ServerStorageAlarm = -15,				    //!< サーバストレージ警報
            LiveStartError = -16,					    //!< ライブビデオスタートエラー
            ServerConfigNotification = -17,             //!< サーバ構成変更通知
            DirectoryNotExist = -18,				    //!< ディレクトリが無い
            DownloadError = -19,					    //!< ダウンロードエラー
            GetAudioIDError = -20,					    //!< 音声情報のインデックス取得エラー
            GetAudioInfoError = -21,				    //!< 音声情報取得エラー
            GetRecvStreamError = -22,				    //!< ストリーム受信エラー
            GetAudioDataError = -23,				    //!< 音声データ取得エラー
            SetAudioFrameError = -24,				    //!< 音声フレーム設定エラー
            /// <summary>
            /// Raised with the exception text as detail, for example when a time string fails to
            /// parse in Search or Download.
            /// </summary>
            Exception = -100,					        //!< 例外
        }

        //-----------------------------------------------
        /// <summary>
        /// API を使用して取得するイベント情報の無効/有効
        /// </summary>
        private enum EventEnable : int
        {
            /// <summary>
            /// Stored as int in the *Enable fields. The notification helpers compare against 1
            /// (Enable) only, so any other integer a caller sets behaves as disabled.
            /// </summary>
            Disable = 0,
            Enable
        }

        /// <summary>
        /// チャンネル方向（使用されていない）
        /// </summary>
        private enum DirectionType : int
        {
            Normal = 0,
            Reverse
        }

    }

    //-----------------------------------------------
    public partial class LibVIAPILight : IDisposable
    {
        #region 型定義
        /// <summary>
        /// 検索の同期モード設定
        /// </summary>
        public enum SyncModeType : int
        {
            /// <summary> 同期モード</summary>
            Sync = 0,
            /// <summary> 非同期モード</summary>
            Async
        }


        /// <summary>
        /// 録画検索オプションの種類
        /// </summary>
        [Flags]
        public enum SearchType : uint
        {
            /// <summary>
            /// Bit flags that FilteringSearchResult, GetDownloadSpan and ConvertResultString test
            /// with literal masks. The 0x4 bit keeps RecordingType 0 entries and the 0x100 bit
            /// keeps RecordingType 1 entries.
            /// </summary>
            SCH = 0x00000004,
            VMD = 0x00000100,
            /// <summary>
            /// The union of the two flags (0x4 | 0x100 = 0x104), so both recording types pass the
            /// filters.
            /// </summary>
            MASK = 0x00000104,
        }

        /// <summary>
        /// PTZコントロール
        /// </summary>
        public enum PTZControl : int
        {
            /// <summary>
            /// Members take consecutive values from 0 to 14. Zoom, PanTilt, Iris and Focus compare
            /// their int dir argument against these values, and Stop ends whatever PTZ command is
            /// current.
            /// </summary>
            Stop = 0,							//!< パン／チルトストップ
            PanLeft,							//!< パン左
            PanRight,							//!< パン右
            TiltDown,							//!< チルト下
            TiltUp,							    //!< チルト上
            LeftUp,							    //!< 左上
            RightUp,							//!< 右上
            LeftDown,							//!< 左下
            RightDown,							//!< 右下
            ZoomOut,							//!< ズームアウト
            ZoomIn,							    //!< ズームイン
            ShutterOpen,						//!< シャッター開
            ShutterClose,						//!< シャッター閉
            FocusFar,							//!< フォーカス遠
            FocusNear,						    //!< フォーカス近

        }

        #endregion // 型定義

        //
        #region メタ情報
        /// <summary>
        /// メタデータ情報
        /// </summary>
        private              struct MetaData
        {
            /// <summary>
            /// search fills only CameraID, StartTime, EndTime and RecordingType from merged ranges
            /// and leaves the other fields zero or false. It is a struct, so an edited list element
            /// must be written back by index.
            /// </summary>
            public int CameraID;                                                //!< カメラID
            public int ServerID;                                                //!< サーバID
            public int FileID;                                                  //!< ファイルID
            public int TotalFrames;                                             //!< 期間中のフレーム数
            public DateTime StartTime;                                          //!< 録画開始時刻
            public DateTime EndTime;                                            //!< 録画終了時刻
            public int RecordingType;                                           //!< 録画種別（0:SCH、1:VMD）
            public bool Flag;
            public int FileManipulationStatus;
        }
        /// <summary>
        /// 検索情報
        /// </summary>
        private struct SearchInfo
        {
            /// <summary>
            /// Filled by Search before the search starts. FilteringSearchResult reads its times and
            /// type bits, and ConvertResultString reads type to choose the VMD label.
            /// </summary>
            public int cameraID;                                                //!< 検索時のカメラID
            public DateTime startTime;                                          //!< 検索時の開始時刻
            public DateTime endTime;                                            //!< 検索時の終了時刻
            public uint type;                                                   //!< 検索時の録画種別（録画方法）
            public int syncmode;                                                //!< 同期モードかどうか
        }

        /// <summary>
        /// A class, so GetDayMinuteRecordInfo can shift the start and end of each list element in
        /// place while enumerating.
        /// </summary>
        private class StartEndDateTime
        {
            public DateTime start;
            public DateTime end;
        }

        /// <summary>
        /// 開始時刻、終了時刻、録画タイプ構造体
        /// 録画タイプ設定の為
        /// 0:録画分単位結果情報
        /// 1:モーションディテクト情報
        /// </summary>
        private class StartEndDateTimeAndRecType
        {
            /// <summary>
            /// Reference type. AdjustStartEndTime and MergeInfo change list elements in place, and
            /// search extends a merged range by editing the object already stored in its merged
            /// list.
            /// </summary>
            public DateTime start;          //!< 開始時刻
            public DateTime end;            //!< 終了時刻
            public int rectype;             //!< 録画タイプ

            //開始・終了時刻を補正済みかどうか
            public bool fAdjustStart;
            /// <summary>
            /// Set once a boundary has been corrected from a recording-file time.
            /// AdjustStartEndTime leaves a flagged boundary alone, so only the first matching file
            /// time changes it.
            /// </summary>
            public bool fAdjustEnd;
        }
        #endregion // メタ情報

        //
        #region 状態管理
        /// <summary>
        /// 検索結果状態管理
        /// </summary>
        private enum MyStateType : int
        {
            /// <summary>何も操作を行っていない状態</summary>
            NO_OPERATION = 0,
            /// <summary>[未使用]ライブ中</summary>
            LIVE,
            /// <summary>検索中</summary>
            SEARCH_SEARCHING,
            /// <summary>検索結果が返却された状態</summary>
            SEARCH_COMPLETE,
            /// <summary>ダウンロード用検索中</summary>
            DOWNLOAD_SEARCHING,
            /// <summary>ダウンロード中</summary>
            DOWNLOAD_DOWNLOADING,
            /// <summary>ダウンロード完了</summary>
            DOWNLOAD_COMPLETE,
            /// <summary>[未使用]再生用検索中</summary>
            PLAY_SEARCHING,
            /// <summary>[未使用]再生中</summary>
            PLAY_GOING,
            /// <summary>[未使用]一時停止中</summary>
            PLAY_PAUSE,
            /// <summary>[未使用]再生終了</summary>
            PLAY_END,
            /// <summary>[未使用]指定時間への移動中。</summary>
            PLAY_JUMPSEARCH,
            /// <summary>[未使用]</summary>
            PLAY_NEXTFRAME_READY,
            /// <summary>[未使用]</summary>
            PLAY_PREVFRAME_READY,
        }
        #endregion // ステータス管理

        //
        #region 録画ファイルダウンロード関連
        /// <summary>
        /// ダウンロード情報
        /// </summary>
        private struct DownloadInfo
        {
            /// <summary>
            /// Recorded by Download just before the transfer starts. TimerEventDownloadCheck uses
            /// filepath to find the .inx file next to the downloaded video.
            /// </summary>
            public int camera;                                                          //!< ダウンロードカメラ
            public DateTime start;                                                      //!< ダウンロード開始時刻
            public DateTime end;                                                        //!< ダウンロード終了時刻
            public string filepath;                                                     //!< ファイルパス情報
        }

        private struct RecordSeparatedTime
        {
            public DateTime dt;
            public bool isStart;
        }
        #endregion // 録画ファイルダウンロード関連

        //-----------------------------------------------
        /// <summary>
        /// 音声情報配列（音声付加ファイル取得結果）
        /// </summary>
        public struct DataInfo
        {
            /// <summary>記録時刻開始</summary>
            public DateTime start;
            /// <summary>記録時刻終了</summary>
            public DateTime end;
        } // end struct DataInfo


        /// <summary>
        /// Same parameter list as the public SearchVideoAudioList method.
        /// </summary>
        private delegate int DelegateSearchVideoAudioList(
            uint CameraIndex,                   //!< 対象カメラ番号
            string start,                       //!< 開始時刻
            string end,                         //!< 終了時刻
            uint flag,                          //!< フラグ
            ref List<DataInfo> vList,           //!< 応答結果リスト
            ref List<DataInfo> aList            //!< 応答結果リスト
            );
        /// <summary>
        /// Same parameter list as the public IntersectVideoAudioList method.
        /// </summary>
        private delegate int DelegateIntersectVideoAudioList(List<DataInfo> list1, List<DataInfo> list2, ref List<DataInfo> listnew);
    }
}

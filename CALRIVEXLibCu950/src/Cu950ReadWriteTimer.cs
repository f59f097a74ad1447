using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Linq;

namespace CALRIVEX.Lib.Cu950
{
	/// <summary>
	/// <para>Class name   : Cu950ReadWriteTimer</para>
	/// <para>Description  : Cu-950の読み込み/書き込みを管理するクラス</para>
	/// </summary>
	internal class Cu950ReadWriteTimer : IDisposable
	{
		#region Variable Definition

		private const char STX = (char)0x02;
		private const char ETX = (char)0x03;
		// 接続確認タイムアウト時間
		private const Int32 CONNECT_TIMEOUT = 10000;
		private const Int32 CONNECT_TIMEOUT2 = 180000;
		// 初期表示タイムアウト時間
		private const Int32 INITDISP_TIMEOUT = 5000;
		// エラー表示タイムアウト時間
		private const Int32 ERRDISP_TIMEOUT = 2000;
		// アラームブザータイムアウト時間
		private const Int32 ALMBUZZER_TIMEOUT = 10000;
		// 数値入力キータイムアウト時間
		private const Int32 NUMERIC_TIMEOUT = 20000;
		// 読み込み周期 10ms
		private const Int32 READ_INTERVAL = 10;
		/// <summary>
		/// <para>property name: THREAD_NAME</para>
		/// <para>rem          : Everlook用監視スレッド名称。</para>
		/// </summary>
		public const string THREAD_NAME = "CU950ReadTimerThread";

		// メッセージタイプ
		private const Int32 TOURSEL_MSG_TYPE = 15;
		private const Int32 DVRCTL_MSG_TYPE = 33;
		private const Int32 DVRSEL_MSG_TYPE = 34;

		/// <summary>
		/// <para>event name   : ReceiveMessage</para>
		/// <para>rem          : 受信メッセージ通知</para>
		/// </summary>
		public event EventHandler<Cu950InternalEventArgs> ReceiveMessage;

		/// <summary>
		/// <para>event name   : Error</para>
		/// <para>rem          : エラー通知</para>
		/// </summary>
		public event EventHandler<Cu950InternalEventArgs> Error;

		/// <summary>
		/// <para>event name   : ControllerEventContinues</para>
		/// <para>rem          : コントローラ接続継続通知</para>
		/// </summary>
		public event EventHandler ControllerEventContinues;

		private Cu950TcpTransport _tcpTransport;					// TcpTransportオブジェクト
		private Cu950KeyStatusController _key;                      // Keyオブジェクト
		private Cu950LcdDisplay _lcdDisplay;                        // Lcdオブジェクト
		private System.Timers.Timer _readTimer;                     // Timerオブジェクト
		private readonly object _lockObject = new object();			// スレッド

        private bool _fAnyAlarm;                                    // アラームが１つでも発生しているか
		private bool _stopFlag;                                     // 待ち受け停止中か

		/// <summary>
		/// <para>property name: PushSwitchInterval</para>
		/// <para>rem          : プッシュスイッチの間隔</para>
		/// </summary>
		public ushort PushSwitchInterval
		{
			get
			{
				lock (_lockObject)
				{
					return _key.PushSwitchInterval;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_key.PushSwitchInterval = value;
				}
			}
		}

		/// <summary>
		/// <para>property name: JoystickInterval</para>
		/// <para>rem          : ジョイスティックの間隔</para>
		/// </summary>
		public ushort JoystickInterval
		{
			get
			{
				lock (_lockObject)
				{
					return _key.JoystickInterval;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_key.JoystickInterval = value;
				}
			}
		}

		/// <summary>
		/// <para>property name: ShuttlingInterval</para>
		/// <para>rem          : シャトルの間隔</para>
		/// </summary>
		public ushort ShuttlingInterval
		{
			get
			{
				lock (_lockObject)
				{
					return _key.ShuttlingInterval;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_key.ShuttlingInterval = value;
				}
			}
		}

		/// <summary>
		/// <para>property name: JogDialInterval</para>
		/// <para>rem          : ジョグダイヤルの間隔</para>
		/// </summary>
		public ushort JogDialInterval
		{
			get
			{
				lock (_lockObject)
				{
					return _key.JogDialInterval;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_key.JogDialInterval = value;
				}
			}
		}

		/// <summary>
		/// <para>property name: fFourceUpdate</para>
		/// <para>rem          : 表示更新フラグ</para>
		/// </summary>
		public bool fFourceUpdate
		{
			get;
			set;
		}

        /// <summary>
        /// <para>property name: IsSelectMonitor</para>
        /// <para>rem          : カメラ付きモニター選択フラグ</para>
        /// </summary>
        public bool IsSelectMonitor
        {
            get
            {
                return _lcdDisplay.IsSelectMonitor;
            }
        }

		/// <summary>
		/// <para>property name: IsSelectCamera</para>
		/// <para>rem          : カメラ選択フラグ</para>
		/// </summary>
		public bool IsSelectCamera
		{
			get
			{
				return _lcdDisplay.IsSelectCamera;
			}
		}

		/// <summary>
		/// <para>property name: IsSelectDvr</para>
		/// <para>rem          : Dvr選択フラグ</para>
		/// </summary>
		public bool IsSelectDvr
		{
			get
			{
				return _lcdDisplay.IsSelectDvr;
			}
		}

		/// <summary>
		/// <para>property name: IsDvrPlay</para>
		/// <para>rem          : DVR再生中フラグ</para>
		/// </summary>
		public bool IsDvrPlay
		{
			get
			{
				return _lcdDisplay.IsDvrPlay;
			}
		}

		/// <summary>
		/// <para>property name: CurrentSelID</para>
		/// <para>rem          : 現在選択中の機器</para>
		/// </summary>
		public long CurrentSelID
		{
			get
			{
				return _lcdDisplay.CurrentSelID;
			}
		}
        /// <summary>
        /// <para>property name: IsMainDisp</para>
        /// <para>rem          : 本線画面かどうかを返却する</para>
        /// </summary>
        public bool IsMainDisp
        {
            get
            {
                return _lcdDisplay.IsMainDisp;
            }
        }

        /// <summary>
        /// <para>property name: IsDTSearchDisp</para>
        /// <para>rem          : ジョグ・シャトル画面かどうかを返却する</para>
        /// </summary>
        public bool IsDTSearchDisp
        {
            get
            {
                return _lcdDisplay.IsDTSearchDisp;
            }
        }

        /// <summary>
        /// <para>property name  : IsDvrPlayStatus</para>
        /// <para>プロパティの説明: DVR再生モード</para>
        /// </summary>
        public bool IsDvrPlayStatus
        {
            get
            {
                return _lcdDisplay.IsDvrPlayStatus;
            }
            set
            {
                _lcdDisplay.IsDvrPlayStatus = value;
            }
        }

        /// <summary>
        /// <para>property name: IsDvrOrNdrPlay</para>
        /// <para>rem          : DVR再生中フラグ</para>
        /// </summary>
        public bool IsDvrOrNdrPlay
        {
            get
            {
                return _lcdDisplay.IsDvrOrNdrPlay ;
            }
        }

        /// <summary>
        /// <para>property name: IsCamMenuDisp</para>
        /// <para>rem          : カメラメニュー画面かどうかを返却する</para>
        /// </summary>
        public bool IsCamMenuDisp
        {
            get
            {
                return _lcdDisplay.IsCamMenuDisp;
            }
        }

		/// <summary>
		/// <para>property name: CurTourType</para>
		/// <para>rem          : ツアー種別（-1はツアー無しを示す）</para>
		/// </summary>
		public int CurTourType
		{
			get
			{
				return _lcdDisplay.CurTourType;
			}
		}

		/// <summary>
		/// <para>property name: IsSeqPause</para>
		/// <para>rem          : ツアーステータスがStopかどうか</para>
		/// </summary>
		public bool IsSeqPause
		{
			get
			{
				return _lcdDisplay.IsSeqPause;
			}
		}

		/// <summary>
		/// <para>property name: IsOsdAllOn</para>
		/// <para>rem          : OSDステータスが全表示かどうか</para>
		/// </summary>
		public bool IsOsdAllOn
		{
			get
			{
				return _lcdDisplay.IsOsdAllOn;
			}
		}

		/// <summary>
		/// <para>property name: localUnitID</para>
		/// <para>rem          : ローカルユニットID</para>
		/// </summary>
		public int localUnitID
		{
			get
			{
				return _localUnitID;
			}
			set
			{
				_localUnitID = value;
				if (_lcdDisplay != null)
				{
					_lcdDisplay.localUnitID = _localUnitID;
				}
			}
		}

		/// <summary>
		/// <para>property name: IsMonitorLocked</para>
		/// <para>rem          : モニタロックするかどうか</para>
		/// </summary>
		public bool IsMonitorLocked
		{
			get
			{
				return _lcdDisplay.IsMonitorLocked;
			}
		}

		/// <summary>
		/// <para>property name: IsGlobal</para>
		/// <para>rem          : KIBAN構成線区かどうか</para>
		/// </summary>
		public bool IsGlobal
		{
			get
			{
				return _isGlobal;
			}
			set
			{
				_isGlobal = value;
				if (_lcdDisplay != null)
				{
					_lcdDisplay.IsGlobal = _isGlobal;
				}
			}
		}

		/// <summary>
		/// <para>property name: MyControllerID</para>
		/// <para>rem          : 自CUコントローラID</para>
		/// </summary>
		public int MyControllerID
		{
			get
			{
				return _myControllerID;
			}
			set
			{
				_myControllerID = value;
				if (_lcdDisplay != null)
				{
					_lcdDisplay.MyControllerID = _myControllerID;
				}
			}
		}

		/// <summary>
		/// <para>property name: ASC970Version</para>
		/// <para>rem          : ASC970バージョン</para>
		/// </summary>
		public string ASC970Version
		{
			get
			{
				return _ASC970Version;
			}
			set
			{
				_ASC970Version = value;
				if (_lcdDisplay != null)
				{
					_lcdDisplay.ASC970Version = _ASC970Version;
				}
			}
		}

		/// <summary>
		/// <para>property name: LastShuttling</para>
		/// <para>rem          : ツアー中の選択機器ID</para>
		/// </summary>
		public int LastShuttling
		{
			get;
			set;
		}

		#region 警報対応

		/// <summary>
		/// <para>property name: IsAlarmSelected</para>
		/// <para>rem          : 警報選択中か</para>
		/// </summary>
		public bool IsAlarmSelected
		{
			get
			{
				return _lcdDisplay.IsAlarmSelected;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmArm</para>
		/// <para>rem          : 警報状態をアームにセットしているか</para>
		/// </summary>
		public bool IsAlarmArm
		{
			get
			{
				return _lcdDisplay.IsAlarmArm;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmDisArm</para>
		/// <para>rem          : 警報状態をディスアームにセットしているか</para>
		/// </summary>
		public bool IsAlarmDisArm
		{
			get
			{
				return _lcdDisplay.IsAlarmDisArm;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmActive</para>
		/// <para>rem          : Active状態か</para>
		/// </summary>
		public bool IsAlarmActive
		{
			get
			{
				return _lcdDisplay.IsAlarmActive;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmAcked</para>
		/// <para>rem          : Ack状態か</para>
		/// </summary>
		public bool IsAlarmAcked
		{
			get
			{
				return _lcdDisplay.IsAlarmAcked;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmCleared</para>
		/// <para>rem          : Clear状態か</para>
		/// </summary>
		public bool IsAlarmCleared
		{
			get
			{
				return _lcdDisplay.IsAlarmCleared;
			}
		}

		/// <summary>
		/// <para>property name: IsAlarmReset</para>
		/// <para>rem          : Reset状態か</para>
		/// </summary>
		public bool IsAlarmReset
		{
			get
			{
				return _lcdDisplay.IsAlarmReset;
			}
		}

		/// <summary>
		/// <para>property name: BOOL型 AlarmAllArmOpe</para>
		/// <para>rem          : AlarmAllArm操作か</para>
		/// </summary>
		public bool AlarmAllArmOpe
		{
			get
			{
				return _lcdDisplay.AlarmAllArmOpe;
			}
			set
			{
				_lcdDisplay.AlarmAllArmOpe = value;
			}
		}

		#endregion

		// LCD表示内容
		private long DIGIT_DISPLAY = 1000000000; //（99桁-1なら数値なし）
		/// <summary>
		/// Fixed listener port. Start and the recovery in ReadTimerElapsed both use it.
		/// </summary>
		private int _portNumber = 7001;								// ポート番号格納
		private long _inputNumber = -1;								// 入力された数値（RCS）
		private DateTime _linkCodeTimeout = DateTime.MaxValue;		// タイムアウト（CU950接続確認用）
		private DateTime _linkCodeTimeout2 = DateTime.MaxValue;		// タイムアウト（CU950接続確認用/全体タイムアウト）
        private DateTime _initialDispTimeout = DateTime.MaxValue;	// タイムアウト（初期画面）
        private DateTime _errDispTimeout = DateTime.MaxValue;		// タイムアウト（エラー表示）
        private DateTime _almBuzzerTimeout = DateTime.MaxValue;		// タイムアウト（警報ブザー）
        private DateTime _numericKeyTimeout = DateTime.MaxValue;	// タイムアウト（数値キー入力）

        private Boolean _fNeedLedControl;                          // ＬＥＤ送信が必要なら送信フラグ

		private List<Cu950MpuStatus> _mpuStsList = new List<Cu950MpuStatus>();	// ASC970状態通知受信キュー
		private List<Cu950MpuError> _mpuErrList = new List<Cu950MpuError>();	// ASC970エラー通知受信キュー

		private int _almLed;					// アラームLED
		private string _lastshuttlehold;		// ShuttlHold LED

		private int _localUnitID;                                       // ローカルユニットID
		private bool _isGlobal;                                         // KIBAN構成線区かどうか
		private int _myControllerID;                                    // 自CU950のコントローラID
		private string _ASC970Version;                                  // ASC970のバージョン情報

		private Dictionary<int, int> _dicAlarmStatus						// Alarm状態管理ハッシュ
			= new Dictionary<int, int>();

		#endregion

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public Cu950ReadWriteTimer()
		{
			_lcdDisplay = new Cu950LcdDisplay();
			_tcpTransport = new Cu950TcpTransport();
			_key = new Cu950KeyStatusController();
			_readTimer = new System.Timers.Timer();
			_readTimer.Elapsed += new System.Timers.ElapsedEventHandler(ReadTimerElapsed);
			_readTimer.Interval = READ_INTERVAL;
			// One-shot timer. ReadTimerElapsed re-enables it at the end of each run.
			_readTimer.AutoReset = false;
		}

		/// <summary>
		/// <para>summery name  : Start</para>
		/// <para>summery       : Cu-950とのTCP接続を待ち受けるリスナースレッドを起動する</para>
		/// <para>rem           : 起動成功時はTrue、失敗時はFalseを返却し、<see cref="Error"/>イベントで失敗要因のエラータイプ</para>
		/// <para>rem           : を通知する</para>
		/// </summary>
		/// <returns>取得結果</returns>
		public Boolean Start()
		{
			lock (_lockObject)
			{
				// TCPリスナー起動
                TcpListenerStatus ret = _tcpTransport.StartListener(_portNumber);

				switch (ret)
				{
					case TcpListenerStatus.ListenStart:
						// カウンタ初期化
						InitializeFields();
						// 制御スレッド起動
						_readTimer.Enabled = true;
						// 待ち受け停止解除
						this._stopFlag = false;
						// 正常終了
						return true;
					case TcpListenerStatus.PortNumberError:		// ポート番号不当
						SendErrorToUpperLayer(ErrorType.PortNumberError);
						return false;
					case TcpListenerStatus.PortRepeatError:		// ポート番号が他で利用中のものと重複
						SendErrorToUpperLayer(ErrorType.PortRepeatError);
						return false;
					// Already listening: returns false, and no error is raised.
					case TcpListenerStatus.Listen:
						return false;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// <para>summery name  : Stop</para>
		/// <para>summery       : Cu-950とのTCP接続待ち受けスレッドを停止する</para>
		/// <para>rem           : リスナーが停止された場合はTrue、停止されない場合はFalseを返す</para>
		/// </summary>
		/// <returns>取得結果</returns>
		public Boolean Stop()
		{
			lock (_lockObject)
			{
				// ShuttlHoldなら解除しておく
				if (_key.ShuttleHold == ShuttleHoldStatus.On)
				{
					// Turns the shuttle-hold LED off on the keypad before the listener is closed.
					DisplayLed("0");
				}
				// TCPリスナー停止
				if (_tcpTransport.StopListener())
				{
					// 制御スレッド無効
					_readTimer.Enabled = false;
					// 待ち受け停止
					this._stopFlag = true;
					// カウンタ初期化
					InitializeFields();
					return true;
				}

				return false;

			}
		}

		/// <summary>
		/// <para>summery name  : Clear</para>
		/// <para>summery       : キーの押下状態を初期化する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void Clear()
		{
			lock (_lockObject)
			{
				// 押下キー解除
				ReleaseKeepKey(KeyType.PushSwitch);
				ReleaseKeepKey(KeyType.Joystick);
			}
		}

		/// <summary>
		/// <para>summery name  : ClearNumericKey</para>
		/// <para>summery       : 数値表示値を解除し、1行目を再表示する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void ClearNumericKey()
		{
			// Unlike the other numeric resets, this runs without the lock.
			_numericKeyTimeout = DateTime.MaxValue;
			_inputNumber = -1;
			_lcdDisplay.UpdateInputNumber(_inputNumber);
			Display1stLine();
		}

		/// <summary>
		/// <para>summery name  : Display</para>
		/// <para>summery       : キーの表示状態を更新する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void Display()
		{
			lock (_lockObject)
			{
				_key.Display();
				_tcpTransport.Display();
			}
		}

		/// <summary>
		/// <para>summery name  : Dispose</para>
		/// <para>summery       : IDisposableのDispose用IF。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void Dispose()
		{
			lock (_lockObject)
			{
				// Dispose only releases the transport, the timer and the queues. Any later call
				// that uses them throws.
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// <para>summery name  : Dispose</para>
		/// <para>summery       : 保持しているリソースを解放する</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
        /// <param name="disposing">Dispose指定</param>
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				//Mananged Object
				if (_mpuStsList != null)
				{
					_mpuStsList.Clear();
					_mpuStsList = null;
				}

				if (_mpuErrList != null)
				{
					_mpuErrList.Clear();
					_mpuErrList = null;
				}

				if (_tcpTransport != null)
				{
					_tcpTransport.Dispose();
					_tcpTransport = null;
				}

				if (_readTimer != null)
				{
					_readTimer.Enabled = false;
					_readTimer.Dispose();
					_readTimer = null;
				}
			}
		}

		/// <summary>
		/// <para>summery name  : InitializeFields</para>
		/// <para>summery       : タイムアウトタイマの無効化と、キー表示の初期化を実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void InitializeFields()
		{
			_linkCodeTimeout = DateTime.MaxValue;
			_linkCodeTimeout2 = DateTime.MaxValue;
			_initialDispTimeout = DateTime.MaxValue;
			_errDispTimeout = DateTime.MaxValue;

            // アラームブザー停止
            AlarmBuzzerTimerStop();

            _numericKeyTimeout = DateTime.MaxValue;
			_inputNumber = -1;
			_lcdDisplay.UpdateInputNumber(_inputNumber);
			_key.Clear();
		}


		/// <summary>
		/// <para>summery name  : InitializeFields2</para>
		/// <para>summery       : タイムアウトタイマの無効化と、キー表示の初期化を実行する。</para>
		/// <para>rem           : 全体タイムアウトは維持する</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void InitializeFields2()
		{
			// Unlike InitializeFields, this leaves _linkCodeTimeout2 running, so brief drops still
			// count toward the overall timeout.
			_linkCodeTimeout = DateTime.MaxValue;
            // CU950接続閉塞時間は維持する。
            _initialDispTimeout = DateTime.MaxValue;
			_errDispTimeout = DateTime.MaxValue;

            // アラームブザー停止
            AlarmBuzzerTimerStop();

            _numericKeyTimeout = DateTime.MaxValue;
			_inputNumber = -1;
			_lcdDisplay.UpdateInputNumber(_inputNumber);
			_key.Clear();
		}


		/// <summary>
		/// <para>summery name  : ReadTimerElapsed</para>
		/// <para>summery       : &lt;skip/&gt;</para>
		/// <para>说明          : 読み込みタイマ周期にて、各処理メソッドを呼び出す。</para>
		/// </summary>
		/// <param name="sender">開始イベント</param>
		/// <param name="e">イベント引数</param>
		void ReadTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
		{
			// このスレッド名を明示的にセットする
			if (System.Threading.Thread.CurrentThread.Name == null)
			{
				System.Threading.Thread.CurrentThread.Name = THREAD_NAME;
			}

            // All timer work and the public setters share this lock, so key state and display
            // writes are never interleaved.
            lock (_lockObject)
            {
                try
                {
                    // 待ち受け停止中は処理しない
                    if (_stopFlag)
                    {
                        return;
                    }

                    // Keypad I/O runs only while connected. Shuttle, jog and timeout handling
                    // still run while listening, so held keys are released and deadlines expire.
                    if (CheckConnect())
                    {
                        CheckMpuStatus();
                        ReadMessage();
                        CheckLED();
                    }

                    ExecuteShuttling();
                    ReleaseJogDial();
                    CheckTimeout();
                }
                catch (Exception)
                {
                    // Any failure during a tick resets the listener and every counter. This drops
                    // the current keypad connection.
                    _tcpTransport.StopListener();
                    InitializeFields();

                    _tcpTransport.StartListener(_portNumber);
                }

                // AutoReset is false, so the timer is re-armed only here, after each tick. Ticks
                // never overlap, and a slow tick simply delays the next one. Dispose sets
                // _readTimer to null, which stops the re-arm.
                if (_readTimer != null)
                {
                    _readTimer.Enabled = true;
                }
            }
		}

		/// <summary>
		/// <para>summery name  : CheckConnect</para>
		/// <para>summery       : 接続状態を確認し、状態変化遷移に応じた内容を実施する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <returns>処理結果</returns>
		private Boolean CheckConnect()
		{
			TcpListenerStatus state = _tcpTransport.CheckConnection();

			switch (state)
			{
				case TcpListenerStatus.EstablishedStart:
					// Clears any state left from the previous connection before the first LCD and
					// LED writes.
					InitializeFields();
					_lcdDisplay.Initialize();
					Display1stLine();
					Display2ndLine();
					DisplayLed("0");
					// Starts both link deadlines and the 5 s initial screen timer for the new
					// connection.
					_linkCodeTimeout = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT);
					_linkCodeTimeout2 = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT2);
					_initialDispTimeout = DateTime.Now.AddMilliseconds(INITDISP_TIMEOUT);
					return true;
				case TcpListenerStatus.Established:
					return true;
				case TcpListenerStatus.Listen:
					return false;
				case TcpListenerStatus.Closed:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// <para>summery name  : ReadMessage</para>
		/// <para>summery       : 開いている各エンドポイントからデータ読み込みを実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void ReadMessage()
		{
			string message = string.Empty;

			// Drains every message already buffered within one tick. It ends when Read returns an
			// empty string.
			while (true)
			{
				message = _tcpTransport.Read();

				// データ受信0なら終了
				if (message.Length == 0)
				{
					return;
				}

				// キータイマを実行し、開放キーが無い場合は処理を維持する。
				// ※キータイマが一番最初に実行される
				if (!_key.Keep(ref message))
				{
					continue;
				}

				// 読み込んだ文字列を解析して、リモートコントローラからのメッセージかどうかを判別する。
				if (!ParseMessage(ref message))
				{
					continue;
				}

				// 上位アプリケーションに通知する。
				SendMessageToUpperLayer(message);
			}
		}

		/// <summary>
		/// <para>summery name  : ParseMessage</para>
		/// <para>summery       : 受信した文字列を解析して、コントローラからのメッセージかどうかを判別する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="message">解析する文字列</param>
		/// <returns>処理結果（上位への通知有無）</returns>
		/// <remarks>
		/// PushSw   = A[A～T+-][+/-]
		/// JogShuttle = C@[+/-][数値4桁] （s/-）/（－1440～＋1440）/ （－30～＋30/－8～＋8）
		/// </remarks>
		private Boolean ParseMessage(ref string message)
		{
			if (message.Length == 0)
			{
				return false;
			}

			// CU-950からの入力か、ASC970からの表示先切替えかの判別
			_linkCodeTimeout = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT);

			string top = message.Substring(0,1);

			switch (top)
			{
				case "A":                                  // プッシュスイッチ
					#region ParsePushSwitch
					return ParsePushSwitch(ref message);
					#endregion ParsePushSwitch
				case "B":									// ジョイスティック（bit32/5-1-0）（-32～＋31）
					#region ParseJoyStick
					// カメラ画面のパン／チルトへの適用
					return true;
					#endregion ParseJoyStick
				case "C":                                  // ジョグシャトル
					// On the jog/shuttle screen the LCD handles shuttle messages itself and they
					// are not sent to the host. On other screens they are forwarded.
					if (_lcdDisplay.IsDTSearchDisp)
					{
						// LCDのジョグシャトルメッセージ解析
						_lcdDisplay.ParseJogShuttle(message);
						Display2ndLine();
						return false;
					}
					else
					{
						return true;
					}
				default:                                    // ASC970からの通知メッセージ
					// Only this message also renews the 180 s overall timeout and redraws both LCD
					// lines and the LEDs.
					if (message.IndexOf("@CU650") != -1)
					{
						Display1stLine();
						Display2ndLine();
						UpdateLED();
						_linkCodeTimeout = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT);
						_linkCodeTimeout2 = DateTime.Now.AddMilliseconds(CONNECT_TIMEOUT2);
					}
					// Raised without a null check, so it throws if no handler is attached. The
					// exception is caught in ReadTimerElapsed, which then restarts the listener.
					ControllerEventContinues(this, new EventArgs());
					return false;
			}
		}

		/// <summary>
		/// <para>summery name  : ParsePushSwitch</para>
		/// <para>summery       : 押下ボタンに応じた処理を実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="message">受信した押下ボタンのメッセージ</param>
		/// <returns>処理結果（上位への通知有無）</returns>
		private Boolean ParsePushSwitch(ref string message)
		{
			if (message.Length == 0)
			{
				return false;
			}

			string key =  message.Substring(1, 2);

			switch (key)
			{
				case "0+":	// 0+～9+：数値キー押下
				case "1+":
				case "2+":
				case "3+":
				case "4+":
				case "5+":
				case "6+":
				case "7+":
				case "8+":
				case "9+":
				{
					// 数値入力は後段で処理する
					break;
				}
				case "0-":   // 0-～9-：数値キー解除
				case "1-":
				case "2-":
				case "3-":
				case "4-":
				case "5-":
				case "6-":
				case "7-":
				case "8-":
				case "9-":
				{
					// 数値入力のタイムアウトを開始する
					if (DIGIT_DISPLAY > 0)
					{
						_numericKeyTimeout = DateTime.Now.AddMilliseconds(NUMERIC_TIMEOUT);
					}
					return false;
				}
				case "I+":   // シャトルホールド
				{
					_lcdDisplay.ClearErrDisplay();
					if (_key.ShuttleHold == ShuttleHoldStatus.On)
					{
						// "C00" tells the host the shuttle is back at rest before the hold is
						// cleared.
						SendMessageToUpperLayer("C00");
						_key.ShuttleHold = ShuttleHoldStatus.Off;
						DisplayLed("0");
					}
					else if (!IsDTSearchDisp)
					{
						// シャトルホールドON
						_key.ShuttleHold = ShuttleHoldStatus.On;
						// Removes any shuttle currently held, so the hold state is not overridden
						// by a pending shuttle release.
						_key.RemoveType(KeyType.Shuttling);
						// Chooses the shuttle-hold LED code from the last shuttle position. 0 and
						// unknown values give "1"; 1/2/11/12 give "2"; 3/4/13/14 give "3";
						// 5/6/15/16 give "4".
						switch (LastShuttling)
						{
							case 0:
								DisplayLed("1");
								break;
							case 1:
							case 2:
							case 11:
							case 12:
								DisplayLed("2");
								break;
							case 3:
							case 4:
							case 13:
							case 14:
								DisplayLed("3");
								break;
							case 5:
							case 6:
							case 15:
							case 16:
								DisplayLed("4");
								break;
							default:
								DisplayLed("1");
								break;
						}
					}
					return false;
				}
				case "M+":    // シフト押下時
				{
					_lcdDisplay.ClearErrDisplay();
					_key.Shift = KeyStatus.Down;
					return false;
				}
				case "M-":    // シフト解除時
				{
					_lcdDisplay.ClearErrDisplay();
					_key.Shift = KeyStatus.Up;
					return false;
				}
				case "N+":    // numericキー
				{
					_numericKeyTimeout = DateTime.MaxValue;
					_inputNumber = -1;
					_lcdDisplay.UpdateInputNumber(_inputNumber);
					Display1stLine();
					return false;
				}
				case "T+":    // ジョグシャトル切替
				{
					_lcdDisplay.ClearErrDisplay();
					// 本線画面の時のみ使用可能
					if (_lcdDisplay.IsMainDisp)
					{
						// SHIFT中かどうか
						if (_key.Shift == KeyStatus.Down)
						{
							// ジョグ・シャトル画面に遷移する
							_lcdDisplay.ChangeDTSearchDisplay();
							// The allowed digit count depends on the screen, so it is re-read
							// after every screen change.
							DIGIT_DISPLAY = _lcdDisplay.GetCountDigitDisplay();
							Display1stLine();
							Display2ndLine();
							// シャトルホールドOFF
							if (_key.ShuttleHold == ShuttleHoldStatus.On)
							{
								SendMessageToUpperLayer("C00");
								_key.ShuttleHold = ShuttleHoldStatus.Off;
								DisplayLed("0");
							}
						}
						else
						{
							#region 警報対応（未対応ファンクション押下）
							// 画面未対応の警報メッセージを返しておく
							Cu950MpuError mpuerr =
								new Cu950MpuError(34816,-1,-1);
							this._mpuErrList.Add(mpuerr);
							#endregion
						}
					}
					return false;
				}
				case "H+":    // [→]
				{
					_lcdDisplay.ClearErrDisplay();
					// 当該機能はジョグ・シャトル画面でのみ有効
					if (_lcdDisplay.IsDTSearchDisp)
					{
						// DT-SEARCH画面表示時の機能
						_lcdDisplay.DTSearchInc();
						Display2ndLine();
					}
					else
					{
						// On the camera menu the arrows are dropped. Elsewhere they go to the
						// host.
						if (!IsCamMenuDisp)
						{
							return true;
						}
					}
					return false;
				}
				case "G+":    // [←]
				{
					_lcdDisplay.ClearErrDisplay();
					// 当該機能はジョグ・シャトル画面でのみ有効
					if (_lcdDisplay.IsDTSearchDisp)
					{
						// DT-SEARCH画面表示時の機能
						_lcdDisplay.DTSearchDec();
						Display2ndLine();
					}
					else
					{
						if (!IsCamMenuDisp)
						{
							return true;
						}
					}
					return false;
				}
				case "m+":    // [EXIT]
				{
					_lcdDisplay.ClearErrDisplay();
					// DT-SEARCH画面中なら本線画面へ
					if (_lcdDisplay.IsDTSearchDisp)
					{
						DTSearchExit();
					}
					else if (IsCamMenuDisp)
					{
						CamMenuExit();
					}
					return false;
				}
				case "h+":    // 機器選択
				{
					bool ret;
					if (_key.Shift == KeyStatus.Down)
					{
						// 上位機器選択
						ret = _lcdDisplay.CamMenuPrev();
					}
					else
					{
						// 下位機器選択
						ret = _lcdDisplay.CamMenuNext();
					}

					// A successful selection clears any typed number and reloads the digit limit
					// for the new device.
					if (ret)
					{
						_numericKeyTimeout = DateTime.MaxValue;
						_inputNumber = -1;
						_lcdDisplay.UpdateInputNumber(_inputNumber);
						DIGIT_DISPLAY = _lcdDisplay.GetCountDigitDisplay();
						Display1stLine();
						Display2ndLine();
					}
					else
					{
						// 選択できなかった旨のメッセージを返しておく
						Cu950MpuError mpuerr =
							new Cu950MpuError(34817,-1,-1);
						this._mpuErrList.Add(mpuerr);
					}
					return false;
				}
				case "U+":    // [+/-]
				{
					// SHIFT中なら上位へ通知
					if (_key.Shift == KeyStatus.Down)
					{
						return true;
					}
					// Outside the main screen this key is ignored silently. On the main screen
					// without DVR playback it queues error 34816.
					if (_lcdDisplay.IsMainDisp)
					{
						// DVR再生中を除く
						if (!_lcdDisplay.IsDvrPlay)
						{
							Cu950MpuError mpuerr =
								new Cu950MpuError(34816, -1, -1);
							this._mpuErrList.Add(mpuerr);
							return false;
						}
						return true;
					}
					return false;
				}
				case "V+":    // DVR操作
				{
					if (_lcdDisplay.IsMainDisp)
					{
						// DVR再生中以外は未対応
						if (!_lcdDisplay.IsDvrPlay)
						{
							Cu950MpuError mpuerr =
								new Cu950MpuError(34816,-1,-1);
							this._mpuErrList.Add(mpuerr);
							return false;
						}
						else
						{
							// ASC970からDVR停止要求
							return true;
						}
					}
					else
					{
						return false;
					}
				}
				case "W+":    // DVR操作
				{
					// During DVR playback this key queues error 34816. Otherwise it is forwarded
					// only from the main screen.
					if (this._lcdDisplay.IsDvrPlay)
					{
						// DVR再生中は未対応
						Cu950MpuError mpuerr =
							new Cu950MpuError(34816,-1,-1);
						this._mpuErrList.Add(mpuerr);
						return false;
					}
					else
					{
						if (IsMainDisp)
						{
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				case "I-":    // 各キー解除
				case "N-":
				case "T-":
				case "H-":
				case "G-":
				case "m-":
				case "h-":
				case "U-":
				case "V-":
				case "W-":
				{
					return false;
				}
				default:
				{
					return true;
				}
			}

			 // Reached only by the "0+" to "9+" cases, which break out of the switch. Every other
			 // case returns inside it.
			 _numericKeyTimeout = DateTime.MaxValue;
			// 入力した数値に応じて、表示文字列を変更する 
			if (DIGIT_DISPLAY > 0)
			{
				string panelKeyMsg = message.Substring(1, 1);
				// -1 means no number has been entered, so it is reset to 0 before the first digit
				// is shifted in.
				if (_inputNumber == -1)
				{
					_inputNumber = 0;
				}
				// Appends the digit and keeps only the low digits that fit the display width. With
				// DIGIT_DISPLAY 1000, input 123 followed by key 4 gives 1234 % 1000 = 234, so
				// older digits roll off the left. Int32.Parse only sees the single character at
				// index 1, which the case list above limits to 0-9.
				_inputNumber = (_inputNumber * 10) + Int32.Parse(panelKeyMsg);
				// A value of 1 keeps only the last digit entered.
				_inputNumber = _inputNumber % DIGIT_DISPLAY;
				_lcdDisplay.UpdateInputNumber(_inputNumber);
				Display1stLine();
			}
			else
			{
				// When the screen accepts no digits (DIGIT_DISPLAY 0 or less), the digit is
				// dropped and the entry stays empty.
				_inputNumber = -1;
				_lcdDisplay.UpdateInputNumber(_inputNumber);
			}
			return false;
		}

		/// <summary>
		/// <para>summery name  : ExecuteShuttling</para>
		/// <para>summery       : シャトル操作のメッセージを、LCD表示またはアプリケーションへ通知する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void ExecuteShuttling()
		{
			List<string> list = new List<string>();

			_key.MakeShuttlingExecutionList(list);

			while (list.Count > 0)
			{
				// ※メッセージ先頭には「C」を付与する
				string message = "C" + list[0];

				// Shuttle steps go to the same place as live messages: the LCD on the jog/shuttle
				// screen, otherwise the host.
				if (_lcdDisplay.IsDTSearchDisp)
				{
					// ジョグシャトル表示更新
					_lcdDisplay.ParseJogShuttle(message);
					Display2ndLine();
				}
				else
				{
					// ジョグシャトルメッセージをアプリケーションへ通知
					SendMessageToUpperLayer(message);
				}

				list.RemoveAt(0);
			}
		}

		/// <summary>
		/// <para>summery name  : ReleaseJogDial</para>
		/// <para>summery       : ジョグダイヤルの回転を解除する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void ReleaseJogDial()
		{
			List<string> list = new List<string>();

			_key.MakeJogDialReleaseList(list);

			while (list.Count > 0)
			{
				// Dropping the key from the tracker is enough for the jog dial. No release message
				// is sent.
				_key.Remove(list[0]);
				list.RemoveAt(0);
			}
		}

		/// <summary>
		/// <para>summery name  : CheckTimeout</para>
		/// <para>summery       : 各タイムアウトの判定を実施し、タイムアウトの判定がされたメソッドを実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckTimeout()
		{
			// 接続継続確認カウンタのカウント
			CheckConnectTimeout();
			// 初期表示カウンタのカウント
			CheckInitDispTimeout();
			// エラー表示カウンタのカウント
			CheckErrDispTimeout();
			// 警報ブザーカウンタのカウント
			CheckAlmBuzzerTimeout();
			// 数値キー表示カウンタのカウント
			CheckNumericKeyTimeout();
			// 押下操作・無押下操作のタイムアウトを確認
			ReleaseTimeoutKey();
		}

		/// <summary>
		/// <para>summery name  : CheckConnectTimeout</para>
		/// <para>summery       : CU950の接続継続がタイムアウトとなっている場合、接続を強制的に閉塞する。</para>
		/// <para>rem           : 接続を閉塞するため、再接続を待つ事になる</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckConnectTimeout()
		{
			// Short timeout: the connection is dropped but the overall deadline is kept, so a
			// keypad that reconnects keeps counting toward the 180 s limit.
			if (DateTime.Now >= _linkCodeTimeout)
			{
                // Cu950通信遅延の場合
				// 接続をクローズ
				_tcpTransport.CloseTcpClient();
				// 押下キー解除
				ReleaseKeepKey(KeyType.NoAppointment);
                // 表示クリア
                InitializeFields2();
			}

			// Overall timeout: every deadline is cleared, including this one, so the error is
			// reported once per connection.
			if (DateTime.Now >= _linkCodeTimeout2)
			{
                // Cu950通信途絶の場合
				// 接続をクローズ
				_tcpTransport.CloseTcpClient();
				// 押下キー解除
				ReleaseKeepKey(KeyType.NoAppointment);
                //カウンタ初期化
				InitializeFields();

				// 上位アプリケーションにコントローラ接続タイムアウトを通知
				SendErrorToUpperLayer(ErrorType.ConnectTimeoutError);
			}
		}

		/// <summary>
		/// <para>summery name  : CheckInitDispTimeout</para>
		/// <para>summery       : 初期化表示の表示経過時間を判定し、一定時間（5秒）を経過していれば、本線画面に切り替える。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckInitDispTimeout()
		{
			if (DateTime.Now >= _initialDispTimeout)
			{
				// Disarmed first, so the switch happens only once per connection.
				_initialDispTimeout = DateTime.MaxValue;

				if (_lcdDisplay != null && _lcdDisplay.IsInitialDisp)
				{
					_lcdDisplay.ChangeMainDisplay();
					// 認識可能な桁数更新
					DIGIT_DISPLAY = _lcdDisplay.GetCountDigitDisplay();
					// 表示更新フラグON
					fFourceUpdate = true;
				}
			}
		}

		/// <summary>
		/// <para>summery name  : CheckErrDispTimeout</para>
		/// <para>summery       : エラー表示タイムアウトの判定が2秒超過の場合、エラー表示状態を解除する</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckErrDispTimeout()
		{
			if (DateTime.Now >= _errDispTimeout)
			{
				// Disarmed before clearing, so only a new error re-arms it.
				_errDispTimeout = DateTime.MaxValue;

				if (_lcdDisplay != null)
				{
					_lcdDisplay.ClearErrDisplay();
					Display1stLine();
				}
			}
		}

		/// <summary>
		/// <para>summery name  : CheckAlmBuzzerTimeout</para>
		/// <para>summery       : 警報ブザー無効時間が10秒超過の場合、警報ブザーを再び有効状態とする</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckAlmBuzzerTimeout()
		{
			if (DateTime.Now >= _almBuzzerTimeout)
			{
				// ブザータイマ停止
				AlarmBuzzerTimerStop();

				// ブザー状態更新
				AlarmBuzzerControl();
      
				// アラーム発生中なら、ブザータイマ発動
				if (_almLed == 1)
				{
					AlarmBuzzerTimerStart();
				}
			}
		}

		/// <summary>
		/// <para>summery name  : CheckNumericKeyTimeout</para>
		/// <para>summery       : 数値キー表示のタイムアウトの判定が20秒超過した場合、数値キー表示を解除する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckNumericKeyTimeout()
		{
			if (DateTime.Now >= _numericKeyTimeout)
			{
				_inputNumber = -1;
				_lcdDisplay.UpdateInputNumber(_inputNumber);
				Display1stLine();
				// Reset last. A new digit release is the only thing that re-arms it.
				_numericKeyTimeout = DateTime.MaxValue;
			}
		}

		/// <summary>
		/// <para>summery name  : ReleaseTimeoutKey</para>
		/// <para>summery       : タイムアウトしたキーの一覧を取得して、</para>
		/// <para>&#9;　　　　　　押下キー解除を実施する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void ReleaseTimeoutKey()
		{
			List<string> list = new List<string>();

			_key.MakeTimeoutList(list);

			while (list.Count > 0)
			{
				ReleaseKey(list[0]);
				list.RemoveAt(0);
			}
		}

		/// <summary>
		/// <para>summery name  : ReleaseKeepKey</para>
		/// <para>summery       : 当該種別の押下されているキーリストを取得し、解除対象のキーの開放を行う。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="type">取得対象種別（ジョグシャトル・シャトルダイヤル、プッシュスイッチ）</param>
		private void ReleaseKeepKey(KeyType type)
		{
			List<string> list = new List<string>();

			_key.MakeKeepList(type,list);

			while (list.Count > 0)
			{
				ReleaseKey(list[0]);
				list.RemoveAt(0);
			}
		}

		/// <summary>
		/// <para>summery name  : ReleaseKey</para>
		/// <para>summery       : 解除メッセージを生成して解析後、キー管理辞書から削除する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="key">リリース対象機器</param>
		private void ReleaseKey(string key)
		{
			string message;

			switch (_key.CheckKeyType(key))
			{
				case KeyType.Joystick:
					message = "B@00000";
					break;
				case KeyType.JogDial:
					message = string.Empty;
					break;
				case KeyType.Shuttling:
					message = "C00";
					break;
				case KeyType.PushSwitch:
					message = "A" + key + "-";
					break;
				default:
					message = string.Empty;
					break;
			}

			// The key is removed before parsing, so the synthetic release cannot be taken as a
			// held key again.
			_key.Remove(key);

			// Release messages go through the same parser as real keypad input. A digit release,
			// for example, restarts the numeric timeout. A JogDial release builds an empty
			// message, which ParseMessage rejects.
			if (ParseMessage(ref message))
			{
				SendMessageToUpperLayer(message);
			}
		}

		/// <summary>
		/// <para>summery name  : Display1stLine</para>
		/// <para>summery       : 1行目の表示内容を一式取得し、LCD表示を実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void Display1stLine()
		{
			StringBuilder disp = new StringBuilder(30);

			// The builder is new and empty, so this removes nothing.
			disp.Remove(0, disp.Length);
			disp.Append(_lcdDisplay.Lcd1stLine);
			_tcpTransport.Write(disp.ToString());
		}

		/// <summary>
		/// <para>summery name  : Display2ndLine</para>
		/// <para>summery       : 2行目の表示内容を一式取得し、LCD表示を実行する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void Display2ndLine()
		{
			StringBuilder disp = new StringBuilder(30);

			disp.Remove(0, disp.Length);
			disp.Append(_lcdDisplay.Lcd2ndLine);
			_tcpTransport.Write(disp.ToString());
		}

		/// <summary>
		/// <para>summery name  : DisplayLed</para>
		/// <para>summery       : LEDメッセージを生成し、LED表示を実行する</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="shuttlehold"></param>
		private void DisplayLed(string shuttlehold)
		{
			StringBuilder disp = new StringBuilder(20);

			// メッセージ生成
			disp.Remove(0, disp.Length);
			// LED frame: STX, 'c', alarm LED flag, shuttle-hold code, ten '0' fillers, ETX. An
			// empty or null code is sent as "0". Example: alarm on with hold code "2" gives STX
			// c12 0000000000 ETX.
			disp.Append(STX);
			disp.Append("c");
			if (_almLed == 1)
			{
				disp.Append("1");
			}
			else
			{
				disp.Append("0");
			}
			if (string.IsNullOrEmpty(shuttlehold))
			{
				disp.Append("0");
			}
			else
			{
				disp.Append(shuttlehold);
			}
			disp.Append("0000000000");
			disp.Append(ETX);

			//送信
			_tcpTransport.Write(disp.ToString());

			//退避
			_lastshuttlehold = shuttlehold;
		}

		/// <summary>
		/// <para>summery name  : AlarmBuzzerControl</para>
		/// <para>summery       : ブザーメッセージを生成し、ブザーを鳴動させる</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void AlarmBuzzerControl()
		{
			StringBuilder disp = new StringBuilder(4);

			// メッセージ生成
			disp.Remove(0, disp.Length);
			// Buzzer frame: STX, 'd', 'F' when the alarm LED is on, otherwise '0', then ETX.
			disp.Append(STX);
			disp.Append("d");
			if (_almLed == 1)
			{
				disp.Append("F");
			}
			else
			{
				disp.Append("0");
			}
			disp.Append(ETX);

			//送信
			_tcpTransport.Write(disp.ToString());
		}

		/// <summary>
		/// <para>summery name  : SendMessageToUpperLayer</para>
		/// <para>summery       : 受信内容を格納したイベントを、生成して上位アプリケーションへ通知する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="message">受信内容を格納した文字列</param>
		private void SendMessageToUpperLayer(string message)
		{
			if (message.Length == 0)
			{
				return;
			}

			long inputNumber;

			// -1 (nothing entered) is reported to the host as 0.
			if (_inputNumber == -1)
			{
				inputNumber = 0;
			}
			else
			{
				inputNumber = _inputNumber;
			}

			// 通知イベント生成
			Cu950InternalEventArgs e =
				new Cu950InternalEventArgs(message, inputNumber, _key.Shift, _key.ShuttleHold, ErrorType.None);

			// 上位アプリケーションへ通知
			ReceiveMessage(this, e);
		}

		/// <summary>
		/// <para>summery name  : SendErrorToUpperLayer</para>
		/// <para>summery       : エラー内容を格納した<see cref="Cu950InternalEventArgs"/>を生成して上位アプリケーションへ通知する</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="type">エラー種別</param>
		private void SendErrorToUpperLayer(ErrorType type)
		{
			Cu950InternalEventArgs e = new Cu950InternalEventArgs(null, 0, KeyStatus.Up, ShuttleHoldStatus.Off, type);

			if (Error != null)
			{
				Error(this, e);
			}
		}

		/// <summary>
		/// <para>summery name  : RecvMpuStatus</para>
		/// <para>summery       : ASC970からの状態通知を受信する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="mpusts">通知情報</param>
		public void RecvMpuStatus(Cu950MpuStatus mpusts)
		{
			try
			{
				lock (_lockObject)
				{
					_mpuStsList.Add(mpusts);
					//キュー数を読み込み周期以下に制限
					if (_mpuStsList.Count > READ_INTERVAL)
					{
						_mpuStsList.RemoveAt(0);
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Cu950ReadWriteTimer:RecvMpuStatus:Error:" + e.Message);
         }
		}

		/// <summary>
		/// <para>summery name  : RecvMpuError</para>
		/// <para>summery       : ASC970からのエラー通知を受信する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="mpuerr">通知情報</param>
		public void RecvMpuError(Cu950MpuError mpuerr)
		{
			try
			{
				lock (_lockObject)
				{
					_mpuErrList.Add(mpuerr);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("Cu950ReadWriteTimer:RecvMpuError:Error:" + e.Message);
            }
		}

        /// <summary>
        /// <para>summery name  : PushMonEscKey</para>
        /// <para>summery       : モニターESCキー押下する。</para>
        /// <para></para>
        /// </summary>
        public void PushMonEscKey()
        {
            _lcdDisplay.PushMonEscKey();
            Display2ndLine();
        }

        /// <summary>
        /// <para>summery name  : PushCamSetKey</para>
        /// <para>summery       : カメラSETキーを押下する。</para>
        /// <para></para>
        /// </summary>
        public void PushCamSetKey()
        {
            _lcdDisplay.PushCamSetKey();
            Display2ndLine();
        }

        /// <summary>
        /// <para>summery name  : DispOpeGide</para>
        /// <para>summery       : 操作案内をLCD表示する。</para>
        /// <para></para>
        /// </summary>
        public void DispOpeGide(Cu950Function function, long number)
        {
            _lcdDisplay.DispOpeGide(function, number);
            Display1stLine();
        }

		//---------------------------------------------//
		//        状態更新
		//---------------------------------------------//

		/// <summary>
		/// <para>summery name  : CheckMpuStatus</para>
		/// <para>summery       : ASC970から受信した状態通知・エラー通知を表示に反映する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		private void CheckMpuStatus()
		{
			try
			{
				if (_mpuStsList.Count > 0)
				{
					int i = 0;
					int j = i + 1;

					//最新データ以外を破棄
					while (_mpuStsList.Count > 0)
					{
						// 次のデータが無ければ最新データ
						if (j > _mpuStsList.Count - 1)
						{
							j = _mpuStsList.Count - 1;
							fFourceUpdate = true;
							break;
						}
						// diffあり
						if (!_mpuStsList[i].Equals(_mpuStsList[j]))
						{
							fFourceUpdate = true;
							break;
						}
						// diffなしなら先頭データを破棄
						_mpuStsList.RemoveAt(0);
					}

					// fFourceUpdate is also set from outside the queue (initial screen switch). It
					// is cleared only when a status entry is actually applied, or when the queue
					// is empty.
					if (fFourceUpdate)
					{
						if (_mpuStsList.Count > 0)
						{
							fFourceUpdate = false;
							// START 表示更新実行
							Cu950MpuStatus mpusts = _mpuStsList[i];
							UpdateMpuStatus(mpusts);
							_mpuStsList.RemoveAt(0);
							// END   表示更新実行
						}
					}
				}
				else
				{
					if (fFourceUpdate)
					{
						fFourceUpdate = false;
					}
				}

				//ASC970エラー受信の表示
				if (_mpuErrList.Count > 0)
				{
					Cu950MpuError mpuerr = _mpuErrList[0];
					DispMpuError(mpuerr);
					_mpuErrList.RemoveAt(0);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Cu950ReadWriteTimer:CheckMpuStatus:Error:" + e.Message);
            }
		}

		/// <summary>
		/// <para>summery name  : UpdateMpuStatus</para>
		/// <para>summery       : ASC970から受信したコマンド内容に応じて、表内情報更新と、LCD表示指示を実施する。</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		/// <param name="mpusts">ASC970からの受信情報</param>
		private void UpdateMpuStatus(Cu950MpuStatus mpusts)
		{
            _lcdDisplay.UpdateMpuStatus(mpusts);
			Display1stLine();
			Display2ndLine();
		}

		/// <summary>
		/// <para>summery name  : DispMpuError</para>
		/// <para>summery       : ASC970から受信したエラー情報から、エラー内容に応じて以下を実施する。</para>
		/// <para>rem           : 　①エラー内容に応じたエラー文言LCD表示</para>
		/// </summary>
		/// <param name="mpuerr">ASC970からの受信エラー通知</param>
		public void DispMpuError(Cu950MpuError mpuerr)
		{
			if (mpuerr.ErrorCode != 0)
			{
				// ツアー終了時の対応
				if (mpuerr.RequestType == TOURSEL_MSG_TYPE
					&& CurTourType >= 0)
				{
					// ツアーのモードをクリアする
					_lcdDisplay.ClearTourSts();
				}

				// DVR操作時の対応
				if (mpuerr.RequestType == DVRCTL_MSG_TYPE 
					|| mpuerr.RequestType == DVRSEL_MSG_TYPE)
				{
					// DVR再生中でなければ再生状態を解除する
					if (!IsDvrOrNdrPlay)
					{
						_lcdDisplay.IsDvrPlayStatus = false;
					}
				}

				// エラー表示の文言を作る
				if (_lcdDisplay.DispMpuError(mpuerr))
				{
					Display1stLine();
					_errDispTimeout = DateTime.Now.AddMilliseconds(ERRDISP_TIMEOUT);
				}

			}
		}

		/// <summary>
		/// <para>summery name  : DTSearchExit</para>
		/// <para>summery       : DTSEARCHの画面EXIT処理</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void DTSearchExit()
		{
			_lcdDisplay.DTSearchExit();
			DIGIT_DISPLAY = _lcdDisplay.GetCountDigitDisplay();
			Display1stLine();
			Display2ndLine();
		}

		/// <summary>
		/// <para>summery name  : CamMenuExit</para>
		/// <para>summery       : カメラメニューのEXIT処理</para>
		/// <para>rem           : &lt;skip/&gt;</para>
		/// </summary>
		public void CamMenuExit()
		{
			_lcdDisplay.CamMenuExit();
			DIGIT_DISPLAY = _lcdDisplay.GetCountDigitDisplay();
			Display1stLine();
			Display2ndLine();
		}

		/// <summary>
		/// <para>summery name   : GetSearchDttm</para>
		/// <para>summery        : ジョグシャトル画面の表示時刻を取得</para>
		/// <para>戻り値          : 時刻情報</para>
		/// </summary>
		public DateTime GetSearchDttm()
		{
			return _lcdDisplay.GetSearchDttm();
		}

		/// <summary>
		/// <para>summery name   : AlarmLED</para>
		/// <para>summery        : アラームLED表示/非表示の設定</para>
		/// <para>戻り値          : なし</para>
		/// </summary>
		public void AlarmLED(int onoff)
		{
			_almLed = onoff;

            // ＬＥＤ送信フラグＯＮ
            _fNeedLedControl = true;
		}

        /// <summary>
        /// <para>summery name   : UpdateLED</para>
        /// <para>summery        : アラームLED表示更新</para>
        /// <para>戻り値          : なし</para>
        /// </summary>
        public void UpdateLED()
        {
            DisplayLed(_lastshuttlehold);
        }

        /// <summary>
        /// <para>summery name   : CheckLED</para>
        /// <para>summery        : アラームLED表示更新（送信フラグONの場合）</para>
        /// <para>戻り値          : なし</para>
        /// </summary>
        private void CheckLED()
        {
            if ( _fNeedLedControl )
            {
                _fNeedLedControl = false;

                DisplayLed(_lastshuttlehold);
            }
        }

		//---------------------------------------------//
		//        警報対応
		//---------------------------------------------//

		/// <summary>
		/// <para>method name    : RecvMpuAlarm</para>
		/// <para>summery        : ASC970から警報状態を受信する</para>
		/// <para>戻り値          : なし</para>
		/// </summary>
		/// <param name="RequestID">ASC970からの要求ID</param>
		/// <param name="nAlarmIDList">ASC970から受取った警報IDリスト</param>
		/// <param name="nAlarmStateList">ASC970から受取った警報状態リスト</param>
		public void RecvMpuAlarm(int RequestID, int[] nAlarmIDList, short[] nAlarmStateList)
		{
			try
			{
				// アラーム情報が無い場合は終了。
				if ((nAlarmIDList.Length <= 0)
					|| (nAlarmStateList.Length <= 0))
				{
					return;
				}

				// The two arrays are paired by index, so a length mismatch ignores the whole
				// notification. A null array throws and is only traced.
				if (nAlarmIDList.Length != nAlarmStateList.Length)
				{
					// アラームIDと状態の件数が一致しない場合は終了。
					return;
				}

				for (int ii = 0; ii < nAlarmIDList.Length; ii++)
				{
					int AlarmId = nAlarmIDList[ii];
					int AlarmStatus = nAlarmStateList[ii];

					// Each alarm ID keeps only its latest state. Entries are never removed, so an
					// ID with state 2 or 3 keeps the alarm on until a later notification changes
					// it.
					if (_dicAlarmStatus.ContainsKey(AlarmId))
					{
						_dicAlarmStatus[AlarmId] = AlarmStatus;
					}
					else
					{
						_dicAlarmStatus.Add(AlarmId, AlarmStatus);
					}
				}

				// 状態が2または3の警報が発生しているか
				IEnumerable<KeyValuePair<int, int>> CompareAlmdata =
					from almdata in _dicAlarmStatus
					where almdata.Value == 2 ||
							almdata.Value == 3
					select almdata;

				// 警報が有ったら
				if ((CompareAlmdata != null) && (CompareAlmdata.Count() > 0))
				{
					// アラームLED表示
					AlarmLED(1);

					// アラーム発生中でなければ
					if(_fAnyAlarm == false)
					{
                        // ブザー発動
                        AlarmBuzzerTimerStart();

						// アラーム発生中
						_fAnyAlarm = true;
					}
				}
				else
				{
					// アラームLED非表示
					AlarmLED(0);

					// ブザー非発動
					AlarmBuzzerTimerStop();

					// アラーム発生なし
					_fAnyAlarm = false;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Cu950ReadWriteTimer:RecvMpuAlarm:Error:" + e.Message);
            }
		}

        /// <summary>
        /// アラームブザー鳴動
        /// </summary>
        private void AlarmBuzzerTimerStart()
        {
            // アラーム発生中でなければ
            if (_fAnyAlarm == false)
            {
                // すぐにブザー発動
                _almBuzzerTimeout = DateTime.Now;
            }
            else
            {
                // タイムアウト値セット
                _almBuzzerTimeout = DateTime.Now.AddMilliseconds(ALMBUZZER_TIMEOUT);
            }
        }

        /// <summary>
        /// アラームブザー停止
        /// </summary>
        private void AlarmBuzzerTimerStop()
        {
            // 最大値にしてタイムアウトを無効とする
            _almBuzzerTimeout = DateTime.MaxValue;
        }

		//---------------------------------------------//
		//        FunctionKey
		//---------------------------------------------//

		/// <summary>
		/// <para>method name    : ConvertFnKeyToFunc</para>
		/// <para>summery        : ナンバリングキー+[FUNC]を機能に変換する</para>
		/// <para>戻り値          : 変換後の機能</para>
		/// </summary>
		/// <param name="fnKey">+[FUNC]を押した機能</param>
		public Cu950Function ConvertFnKeyToFunc(Cu950Function fnKey)
		{
			return _lcdDisplay.ConvertFnKeyToFunc(fnKey);
		}

		/// <summary>
		/// <para>method name    : ConvertSetKeyToFunc</para>
		/// <para>summery        : SETキーを機能に変換する</para>
		/// <para>戻り値          : 変換後の機能</para>
		/// </summary>
		public Cu950Function ConvertSetKeyToFunc()
		{
			return _lcdDisplay.ConvertSetKeyToFunc();
		}
	}
}

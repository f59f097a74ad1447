/*
 * Turns mouse presses on a circular pad and eight direction buttons into pan and tilt values from
 * -64 to 64, and publishes them through onPointEvent. A press on the circle computes the values
 * from the pointer position, while each direction button presets a fixed edge or corner value.
 * Either press then starts a background thread that raises the event again every TIME_SPAN
 * milliseconds. Release, leave and move write shared volatile fields that these threads poll, and
 * release or leave also sends a final zero pair. A WinForms timer with the _isClick flag limits
 * how often a new sender thread can start, and InfoPanel must be set before any press because the
 * interval and the camera lookup read it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CALRIVEX.control.GUI.IPanel;

namespace CALRIVEX.control.GUI.CPanel
{
    public partial class CirclePad : UserControl, IDisposable
    {
        /// <summary>
        /// Starts 5000 seconds in the past so the first MouseMove after a press always passes the
        /// 500 ms throttle.
        /// </summary>
        private DateTime _sendTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(5000));
        /// <summary>
        /// Shared between the UI thread and the sender threads, and volatile so each loop sees the
        /// latest value; any press sets it, release or leave clears it, and clearing it is what
        /// ends the CircleClickSend loop.
        /// </summary>
        private volatile bool _mouseDownFlg = false;
        /// <summary>
        /// Ends the PanTiltSend loop that the direction buttons use.
        /// </summary>
        private volatile bool _threadStop = false;
        private volatile short _pan;
        private volatile short _tilt;
        /// <summary>
        /// Element that received the last press; sender threads pass it as the event source.
        /// </summary>
        private volatile object _sender;
        /// <summary>
        /// Points at the newest sender thread; an older thread leaves its loop once this no longer
        /// refers to it, so only the newest keeps sending.
        /// </summary>
        private volatile Thread _senderThread;
        /// <summary>
        /// True when a new sender thread may be started; cleared on each start and set again by the
        /// first tick of m_ClickTimer.
        /// </summary>
        private bool _isClick = true;
        private System.Windows.Forms.Timer m_ClickTimer;
        private UserCtrlInfoPart m_objInfoPanel;

        public CirclePad()
        {
            InitializeComponent();

            //円クリック用タイマーの初期化
            this.m_ClickTimer = new System.Windows.Forms.Timer();
            // The timer is only subscribed here; its interval is set each time a sender thread
            // starts.
            this.m_ClickTimer.Tick += new EventHandler(this.m_ClickTimer_Tick);

        }

        /// <summary>
        /// Raised on the UI thread by press, move, release and leave, and also on the background
        /// sender threads, so handlers must cope with calls from a non-UI thread.
        /// </summary>
        public event EventHandler<MousePointEventArg> onPointEvent;

        /// <summary>
        /// 水平・垂直の角度を送信するインターバル時間(msec)を返す。
        /// </summary>
        private int TIME_SPAN
        {
            get
            {
                // The registry is read again on every access, including once per loop pass in the
                // sender threads, so a changed value takes effect on the next pass.
                if (m_objInfoPanel.AvailableFisheyeCropCameraControl)
                {
                    CALRIVEX.Lib.RegistryAccess.ClsRegAccess objRegAccess = new CALRIVEX.Lib.RegistryAccess.ClsRegAccess();
                    // Reads CirclePadTimeSpan, passing 100, 10 and 10000 as the lookup's further
                    // arguments.
                    int ret = objRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl", "CirclePadTimeSpan",
                        100, 10, 10000);
                    return ret;
                }
                else
                {
                    // Fixed one-second interval when the fisheye crop control is unavailable.
                    return 1000;
                }
            }
        }

        public CALRIVEX.control.GUI.IPanel.UserCtrlInfoPart InfoPanel
        {
            get { return this.m_objInfoPanel; }
            set { this.m_objInfoPanel = value; }
        }

        /// <summary>
        /// 水平、垂直の角度を算出する。
        /// </summary>
        /// <param name="positionX">X座標</param>
        /// <param name="positionY">Y座標</param>
        private void getPanTilt(double positionX, double positionY)
        {
            // Maps the pointer offset from the centre at 42.5 onto the range at 33/64 pixel per
            // step, and the cast truncates toward zero; X 75.5 gives 33 / 0.515625 = 64, X 42.5
            // gives 0, and X 80 gives 72, which the clamp below lowers to 64.
            _pan = (short)((positionX - 42.5) / (33.0 / 64.0));
            short tiltJudge = (short)((positionY - 42.5) / (33.0 / 64.0));
            // Negates the value so that points above centre give positive tilt: Y 9.5 yields
            // tiltJudge -64 and tilt 64.
            _tilt = (short)(tiltJudge - tiltJudge * 2);
            // Points more than 33 pixels from centre, such as corners of the bounding box, would
            // otherwise fall outside -64..64.
            if (_pan > 64)
            {
                _pan = 64;
            }
            else if (_pan < -64)
            {
                _pan = -64;
            }
            if (_tilt > 64)
            {
                _tilt = 64;
            }
            else if (_tilt < -64)
            {
                _tilt = -64;
            }
        }

        /// <summary>
        /// 上部の円によるパン・チルト操作終了時の制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void Path_circle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing both flags ends whichever sender thread is running at its next loop check.
            _mouseDownFlg = false;
            _threadStop = true;
            _pan = 0;
            _tilt = 0;
            // The zero pair tells subscribers to stop motion.
            if (onPointEvent != null)
            {
                onPointEvent.Invoke(sender, new MousePointEventArg() { Pan = _pan, Tilt = _tilt });
            }
        }

        /// <summary>
        /// 上部の円によるパン・チルト操作開始時の制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void Path_circle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the thread starts, since CircleClickSend loops only while this is true.
            _mouseDownFlg = true;
            _threadStop = false;
            _sender = sender;
            // Computed first so the thread's first event already carries the pressed position.
            getPanTilt(e.GetPosition(Path_circle).X, e.GetPosition(Path_circle).Y);
            // Within TIME_SPAN of the previous start, this returns without starting a thread.
            circleClickThread();
        }

        /// <summary>
        /// 上部の円によるパン・チルト操作中の制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void Path_circle_MouseMove(object sender, MouseEventArgs e)
        {
            //MouseDown、MouseUpの共用スレッド停止
            _threadStop = true;
            // Only drags with the button held send values; a hover over the circle just stops the
            // direction-button thread.
            if (_mouseDownFlg)
            {
                //ここの変数とその計算は、ASM970.Lib.MSPP::ウェブブラウザにおける制御ボタン制御クラスを参照願います
                TimeSpan SpanTime = DateTime.Now.Subtract(_sendTime);
                // Throttles drag updates to at most one every 500 ms.
                if (SpanTime.TotalMilliseconds < 500)
                {
                    return;
                }
                // Recorded before the send, so the next move is measured from this update.
                _sendTime = DateTime.Now;
                getPanTilt(e.GetPosition(Path_circle).X, e.GetPosition(Path_circle).Y);
                if (onPointEvent != null)
                {
                    onPointEvent.Invoke(sender, new MousePointEventArg() { Pan = _pan, Tilt = _tilt });
                }
            }
        }

        /// <summary>
        /// 上部の円によるパン・チルト操作中の制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void Path_circle_MouseLeave(object sender, MouseEventArgs e)
        {
            // Ignored unless a press is active, so passing over the circle without a press sends
            // nothing.
            if (_mouseDownFlg == false)
            {
                return;
            }
            // Handled like a release: the zero pair stops motion when the pointer leaves during a
            // drag.
            _mouseDownFlg = false;
            //スレッドを停止
            _threadStop = true;

            _pan = 0;
            _tilt = 0;

            if (onPointEvent != null)
            {
                onPointEvent.Invoke(sender, new MousePointEventArg() { Pan = _pan, Tilt = _tilt });
            }
        }

        /// <summary>
        /// 上部の円をクリックしたときのスレッド制御
        /// </summary>
        private void CircleClickSend()
        {
            // Runs on its own thread until a button-up or leave clears _mouseDownFlg, or a newer
            // sender thread starts. It re-sends the current _pan/_tilt every TIME_SPAN.
            while (_mouseDownFlg && _senderThread == Thread.CurrentThread)
            {
                short echangePan = _pan;
                short echangeTilt = _tilt;

                if ((echangePan == _pan) && (echangeTilt == _tilt))
                {
                    if (onPointEvent != null)
                    {
                        // Sends with the press sender and whatever _pan/_tilt the move handler
                        // last wrote, so drag updates are carried into the periodic resend.
                        onPointEvent.Invoke(_sender, new MousePointEventArg() { Pan = _pan, Tilt = _tilt });
                    }
                }

                // TIME_SPAN is read again on each pass.
                System.Threading.Thread.Sleep(TIME_SPAN);
            }
            // Logs the last values once the loop has exited.
            CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog objLog = new CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog();
            objLog.OutputLog("[EVENT_CALL]onPointEvent ☆thread end☆ [Pan:" + _pan.ToString() + "][Tilt:" + _tilt.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.LV_DEBUG);
            objLog = null;
        }

        /// <summary>
        /// 上部の円をクリックしたときのスレッド制御
        /// </summary>
        private void circleClickThread()
        {
            // Limits thread starts; m_ClickTimer_Tick restores the flag one TIME_SPAN after this
            // start.
            if (_isClick == false)
            {
                return;
            }
            _isClick = false;
            m_ClickTimer.Interval = TIME_SPAN;
            this.m_ClickTimer.Start();
            Thread thread = new Thread(new ThreadStart(this.CircleClickSend));
            // Assigned before Start, so any older loop finds itself stale on its next check.
            _senderThread = thread;
            thread.Start();
            CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog objLog = new CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog();
            objLog.OutputLog("[EVENT_CALL]onPointEvent ★thread start★ [Pan:" + _pan.ToString() + "][Tilt:" + _tilt.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.LV_DEBUG);
            objLog = null;

            //操作開始のログを出力する

            try
            {
                // Writes an operation log entry only when a camera resolves; the lookup runs
                // twice, and any exception from it or from the write is caught here so it does not
                // reach the press handler.
                if (GetSelectedCameraID() != -1)
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.MozicPanelOperate, GetSelectedCameraID(), false);
                }
            }
            catch
            {

            }
        }
 
        /// <summary>
        /// 右上ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_RU_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless a handler is subscribed. Each direction button sets one of eight
            // combinations of ±64 and 0, with positive pan to the right and positive tilt upward,
            // the same signs getPanTilt produces.
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = 64;
                _tilt = 64;

                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 右ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_R_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = 64;
                _tilt = 0;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 右下ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_RD_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = 64;
                // Bottom right: full right pan with full downward tilt.
                _tilt = -64;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 下ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_D_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = 0;
                // Down: no pan, full downward tilt.
                _tilt = -64;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 左下ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_LD_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                // Bottom left: both axes at -64.
                _pan = -64;
                _tilt = -64;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 左ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_L_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = -64;
                _tilt = 0;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 左上ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_LU_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = -64;
                // Top left: full left pan with full upward tilt.
                _tilt = 64;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// 上ボタンをクリックしたときのスレッド制御
        /// </summary>
        /// <param name="sender">イベントの発生元</param>
        /// <param name="e">イベントの引数</param>
        private void path_U_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onPointEvent != null)
            {
                _mouseDownFlg = true;
                _threadStop = false;
                _sender = sender;
                _pan = 0;
                _tilt = 64;
                MouseDownSenderThread();
            }
        }
 
        /// <summary>
        /// パン・チルト操作用の送信値を不定時間おきに送信する
        /// </summary>
        private void PanTiltSend()
        {
            // Loops until _threadStop is set by a button-up, a leave or any MouseMove over the
            // circle, or until a newer sender thread starts.
            while (!_threadStop && _senderThread == Thread.CurrentThread)
            {
                // Checked on each pass, since handlers may be removed while the thread runs.
                if (onPointEvent != null)
                {
                    onPointEvent.Invoke(_sender, new MousePointEventArg() { Pan = _pan, Tilt = _tilt });
                }
                System.Threading.Thread.Sleep(TIME_SPAN);
            }
            CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog objLog = new CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog();
            objLog.OutputLog("[EVENT_CALL]onPointEvent ☆thread end☆ [Pan:" + _pan.ToString() + "][Tilt:" + _tilt.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.LV_DEBUG);
            objLog = null;
        }
 
        /// <summary>
        /// パン・チルト操作用の送信値を不定時間おきに送信するスレッドを開始する
        /// </summary>
        private void MouseDownSenderThread()
        {
            // Uses the same _isClick flag and timer as circleClickThread, so circle and button
            // presses share one rate limit.
            if (_isClick == false)
            {
                return;
            }
            _isClick = false;
            m_ClickTimer.Interval = TIME_SPAN;
            this.m_ClickTimer.Start();
            Thread thread = new Thread(new ThreadStart(this.PanTiltSend));
            _senderThread = thread;
            thread.Start();
            CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog objLog = new CALRIVEX.control.GUI.WriteLog.ClsOutputCtrLog();
            objLog.OutputLog("[EVENT_CALL]onPointEvent ★thread start★ [Pan:" + _pan.ToString() + "][Tilt:" + _tilt.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.LV_DEBUG);
            objLog = null;

            //操作開始のログを出力する

            try
            {
                if (GetSelectedCameraID() != -1)
                {
                    CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(CALRIVEX.Lib.OperationLog.clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.MozicPanelOperate, GetSelectedCameraID(), false);
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// クリックタイマー用Tickイベント
        /// クリック周期時間に1回呼ばれる。
        /// </summary>
        /// <param name="sender">呼出元オブジェクト(未使用)</param>
        /// <param name="e">空(未使用)</param>
        private void m_ClickTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on its first tick, so the timer acts as a one-shot delay.
            this.m_ClickTimer.Stop();
            _isClick = true;
        }

        /// <summary>
        /// Returns the camera number for the operation log, or -1 when it cannot be read.
        /// </summary>
        private int GetSelectedCameraID()
        {
            int CamNumber = -1;
            try
            {
                short GroupNumber = 0;
                int CNumber = 0;
                m_objInfoPanel.getCameraNumber(out GroupNumber, out CNumber);
                //ローカルカメラ番号を取得する
                CamNumber = CNumber;

                //カメラ番号を整数値に変換する
                if ((CamNumber > 0) && (m_objInfoPanel.GlobalCamNumbering.Equals("1") == true))
                {
                    // Example: group 3 with local camera 12 gives 300012 when global numbering is
                    // "1"; otherwise 12 is returned.
                    CamNumber = GroupNumber * 100000 + CamNumber;
                }
                return CamNumber;                
            }
            catch (Exception)
            {
                
            }
            // Reached only after an exception: -1 if getCameraNumber failed, or the local number
            // if the failure came after it was read.
            return CamNumber;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // マネージ状態を破棄します (マネージ オブジェクト)。
                this.m_ClickTimer.Tick -= new EventHandler(this.m_ClickTimer_Tick);
                // The handler is detached before disposal, and the field is nulled afterwards, so
                // presses that start a thread must not occur after Dispose.
                this.m_ClickTimer.Dispose();
                this.m_ClickTimer = null;
            }
        }

        public void Dispose()
        {
            // Releases the click timer through the managed branch.
            Dispose(true);
            // ファイナライザを実行しないように GC に指示します。
            GC.SuppressFinalize(this);
        }
    }
}

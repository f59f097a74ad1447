/*
 * Turns the short text messages raised by a Cu950ReadWriteTimer into public key, joystick and
 * error events. The constructor creates that timer and subscribes to its ReceiveMessage, Error and
 * ControllerEventContinues events. Each received message is routed by its first character: "A" to
 * push switches, "B" to the joystick and "C" to the jog dial and shuttle. The parsers read and
 * update display, alarm, sequence and playback flags on the timer to decide which Cu950Function to
 * raise. The last key-down and joystick arguments are cached so that the timer's continue event
 * can raise them again while a key stays down or the joystick is off center.
 */
namespace CALRIVEX.Lib.Cu950
{
    #region NameSpace Using
    using System;
    using System.Threading;
    using System.Diagnostics;
    #endregion NameSpace Using

    #region Cu950Controller Class
    
    /// <summary>
    /// Owns the Cu950ReadWriteTimer it creates and disposes it through Dispose.
    /// </summary>
    public class Cu950Controller : IDisposable
        {
        #region Private Member Variables
        /// <summary>
        /// True between a KeyDownEX that had a subscriber and the next key release; while true,
        /// each continue event from the timer raises KeyDownEX again with _controllerEventArgs.
        /// </summary>
        private bool _keydown = false;
        /// <summary>
        /// Set to this whenever a key-down or joystick event is raised; the joystick repeat in
        /// _middleLayer_ControllerEventContinues only runs once it is non-null.
        /// </summary>
        private object _sender = null;

        /// <summary>
        /// Arguments of the most recent KeyDownEX, kept so the same key can be raised again by the
        /// repeat handler.
        /// </summary>
        private Cu950KeyEventArgs _controllerEventArgs = null;
        /// <summary>
        /// Arguments of the most recent JoystickMove, kept so the same deflection can be raised
        /// again by the repeat handler.
        /// </summary>
        private Cu950JoystickEventArgs _joystickEventArgs = null;
        #endregion
        #region Public KeyPress Event

        public event EventHandler<Cu950KeyEventArgs> KeyDownEX = null;
        public event EventHandler<Cu950KeyEventArgs> KeyUpEX = null;
        public event EventHandler<Cu950KeyEventArgs> KeyPressEX = null;

        #endregion
        #region Public JoystickMove Event

        public event EventHandler<Cu950JoystickEventArgs> JoystickMove = null;

        #endregion
        #region Public Error Event

        public event EventHandler<Cu950ErrorEventArgs> Error = null;

        #endregion
        #region Private Member Variables

        /// <summary>
        /// Created in the constructor and set to null only by Dispose, so the null checks below
        /// only matter after disposal.
        /// </summary>
        private Cu950ReadWriteTimer _middleLayer = null;
        /// <summary>
        /// Previous shuttle ring position; StartShuttling reads it before ParseShuttling overwrites
        /// it, so that a return to 0 can choose between forward and rewind.
        /// </summary>
        private int _lastShuttling;
        /// <summary>
        /// The last pan, tilt and zoom raised; ParseJoystick drops a reading equal to all three,
        /// and any of them being non-zero keeps the joystick repeat running.
        /// </summary>
        private int _lastPan = 0;
        private int _lastTilt = 0;
        private int _lastZoom = 0;
        private string _lastdirect;

        /// <summary>
        /// These four values are kept here as well as forwarded, so a value set on the controller
        /// is still readable through its getter.
        /// </summary>
        int _localUnitID = 0;
        bool _isGlobal = false;
        int _myControllerID;
        string _ASC970Version;


        #endregion
        #region Public Properties

        public ushort PushSwitchInterval
        {
            get { return _middleLayer.PushSwitchInterval; }
            set { _middleLayer.PushSwitchInterval = value; }
        }

        public ushort JoystickInterval
        {
            get { return _middleLayer.JoystickInterval; }
            set { _middleLayer.JoystickInterval = value; }
        }

        public ushort JogDialInterval
        {
            get { return _middleLayer.JogDialInterval; }
            set { _middleLayer.JogDialInterval = value; }
        }

        public ushort ShuttlingInterval
        {
            get { return _middleLayer.ShuttlingInterval; }
            set { _middleLayer.ShuttlingInterval = value; }
        }

        public bool IsSelectMonitor
        {
            get { return _middleLayer.IsSelectMonitor; }
        }

        public bool IsSelectCamera
        {
            get { return _middleLayer.IsSelectCamera; }
        }

        public bool IsSelectDvr
        {
            get { return _middleLayer.IsSelectDvr; }
        }

        public bool IsDvrPlay
        {
            get { return _middleLayer.IsDvrPlay; }
        }

        public long CurrentSelID
        {
            get { return _middleLayer.CurrentSelID; }
        }

        public int CurTourType
        {
            get { return _middleLayer.CurTourType; }
        }

        public int localUnitID
        {
            get { return _localUnitID; }
            // The value is stored locally and then copied to the timer; after Dispose only the
            // local copy changes.
            set
            {
                _localUnitID = value;
                if (_middleLayer != null)
                {
                    _middleLayer.localUnitID = _localUnitID;
                }
            }
        }

        public bool IsGlobal
        {
            get { return _isGlobal; }
            set
            {
                _isGlobal = value;
                if (_middleLayer != null)
                {
                    _middleLayer.IsGlobal = _isGlobal;
                }
            }
        }

        public int MyControllerID
        {
            get { return _myControllerID; }
            set
            {
                _myControllerID = value;
                if (_middleLayer != null)
                {
                    _middleLayer.MyControllerID = _myControllerID;
                }
            }
        }

        public string ASC970Version
        {
            get { return _ASC970Version; }
            set
            {
                _ASC970Version = value;
                if (_middleLayer != null)
                {
                    _middleLayer.ASC970Version = _ASC970Version;
                }
            }
        }

        #endregion
        #region Constructor

        public Cu950Controller()
        {
            _middleLayer = new Cu950ReadWriteTimer();
            _middleLayer.ReceiveMessage += new EventHandler<Cu950InternalEventArgs>(_middleLayer_ReceiveMessage);
            _middleLayer.Error += new EventHandler<Cu950InternalEventArgs>(_middleLayer_Error);
            _middleLayer.ControllerEventContinues += new EventHandler(_middleLayer_ControllerEventContinues);
        }

        #endregion
        #region Public Methods

        public bool Start()
        {
            // A thread whose name is "CU950ReadTimerThread" is refused and gets false. A null
            // thread name compares unequal to it, so unnamed threads go through.
            if (string.Compare(Thread.CurrentThread.Name, "CU950ReadTimerThread") == 0)
                return false;

            // The cached pan, tilt, zoom and shuttle values are reset only when the timer reports
            // a successful start, so a stale reading from an earlier run can't suppress the first
            // new one.
            if (_middleLayer.Start())
            {
                InitializeFields();
                return true;
            }
            return false;
        }

        public bool Stop()
        {
            // Same thread-name guard as in Start; on that thread the timer is left running.
            if (string.Compare(Thread.CurrentThread.Name, "CU950ReadTimerThread") == 0)
                return false;

            // Resetting pan, tilt and zoom to 0 here also stops the joystick repeat in the
            // continue handler.
            if (_middleLayer.Stop())
            {
                InitializeFields();
                return true;
            }
            return false;
        }

        public void Clear()
        {
            // On the thread named "CU950ReadTimerThread" the call returns without clearing
            // anything.
            if (string.Compare(Thread.CurrentThread.Name, "CU950ReadTimerThread") == 0)
                return;

            _middleLayer.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed cleanup is done, so a finalizer call (disposing false) does nothing. The
        /// null check makes a second Dispose harmless. After disposal the Recv methods below do
        /// nothing, because they test _middleLayer for null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _middleLayer != null)
            {
                _middleLayer.Dispose();
                _middleLayer = null;
            }
        }

        #endregion
        #region Middle Layer Event Handlers

        /// <summary>
        /// The cached joystick and shuttle values are reset before subscribers hear of the error,
        /// so the joystick repeat stops. The error from the timer is wrapped in a
        /// Cu950ErrorEventArgs, and the controller, not the timer, is passed as sender.
        /// </summary>
        private void _middleLayer_Error(object sender, Cu950InternalEventArgs e)
        {
            InitializeFields();
            if (Error != null)
            {
                Cu950ErrorEventArgs args = new Cu950ErrorEventArgs(e.Error);
                Error(this, args);
            }
        }

        private void _middleLayer_ReceiveMessage(object sender, Cu950InternalEventArgs e)
        {
            // An empty message is dropped here, so Substring(0, 1) below always has a character to
            // read; messages with any other first character are ignored.
            if (e.Message.Length == 0)
                return;

            // The first character picks the input device, and the rest of the message goes to that
            // device's parser unchanged. The number, shift state and shuttle hold state come from
            // the timer alongside the text.
            switch (e.Message.Substring(0, 1))
            {
                case "A":
                    ParsePushSwitch(e.Message, e.Number, e.Shift);
                    break;
                case "B":
                    ParseJoystick(e.Message);
                    break;
                case "C":
                    ParseJogShuttle(e.Message, e.Number, e.ShuttleHold);
                    break;
            }
        }

        /// <summary>
        /// Raised by the timer to continue held inputs. The joystick is repeated only while some
        /// cached axis is non-zero and only if a JoystickMove was raised earlier, because
        /// _joystickEventArgs is filled only then. A centred reading (0, 0, 0) stops the repeats,
        /// because ParseJoystick stores those zeros.
        /// </summary>
        private void _middleLayer_ControllerEventContinues(object sender, EventArgs e)
        {
            if (_lastPan != 0 || _lastTilt != 0 || _lastZoom != 0)
            {
                if (JoystickMove != null && _sender != null && _joystickEventArgs != null)
                {
                    JoystickMove(_sender, _joystickEventArgs);
                }
            }

            // Repeats the last KeyDownEX until CallEventKeyUp clears _keydown.
            if (_keydown && KeyDownEX != null)
            {
                KeyDownEX(this, _controllerEventArgs);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// _keydown and the cached event arguments are left as they are, so a key held when Start,
        /// Stop or an error happens keeps repeating until its release message arrives.
        /// </summary>
        private void InitializeFields()
        {
            _lastShuttling = 0;
            _lastZoom = 0;
            _lastPan = 0;
            _lastTilt = 0;
        }

        /// <summary>
        /// The two characters after the leading "A" name the key and its edge, for example "D+" for
        /// a press of key D. Only p, q, r, s and O have "-" release cases; every other key acts on
        /// "+" alone. A message shorter than three characters makes Substring throw, and keys with
        /// no case are ignored. Most cases first clear the numeric entry on the timer and then
        /// check that the main display is up. Where a key has two functions, shift being
        /// KeyStatus.Up picks the first and any other state picks the second.
        /// </summary>
        private void ParsePushSwitch(string message, long number, KeyStatus shift)
        {
            if (message.Length == 0)
                return;

            string key = message.Substring(1, 2);
            Cu950Function function;

            switch (key)
            {
                // Escape first closes an open date-time search, then an open camera menu. It sends
                // Esc only when neither is showing, so one press closes one layer.
                case "A+":
                    _middleLayer.ClearNumericKey();
                    if (_middleLayer.IsDTSearchDisp)
                    {
                        _middleLayer.DTSearchExit();
                        return;
                    }
                    if (_middleLayer.IsCamMenuDisp)
                    {
                        _middleLayer.CamMenuExit();
                        return;
                    }
                    _middleLayer.PushMonEscKey();
                    CallEventKeyPress(Cu950Function.Esc, number);
                    break;

                case "B+":
                    _middleLayer.ClearNumericKey();
                    // Confirming a date-time search sends DateTimeSearch carrying the DateTime
                    // from GetSearchDttm instead of the number. It then closes the search and
                    // marks playback as running.
                    if (_middleLayer.IsDTSearchDisp)
                    {
                        CallEventKeyPress(Cu950Function.DateTimeSearch, _middleLayer.GetSearchDttm());
                        _middleLayer.DTSearchExit();
                        _middleLayer.IsDvrPlayStatus = true;
                        return;
                    }
                    if (_middleLayer.IsCamMenuDisp)
                    {
                        // Inside the camera menu the set key is translated by the timer; a result
                        // of Nop means no mapping, and no event is raised for it.
                        function = _middleLayer.ConvertSetKeyToFunc();
                        if (function != Cu950Function.Nop)
                            CallEventKeyPress(function, number);
                        return;
                    }
                    _middleLayer.PushCamSetKey();
                    CallEventKeyPress(Cu950Function.StartCamera, number);
                    break;

                case "D+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        CallEventKeyPress(Cu950Function.PresetCall, number);
                        _middleLayer.DispOpeGide(Cu950Function.PresetCall, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.PresetSetting, number);
                        _middleLayer.DispOpeGide(Cu950Function.PresetSetting, number);
                    }
                    break;

                case "G+":
                    _middleLayer.ClearNumericKey();
                    // While a sequence is paused, G and H step it back and forward; otherwise they
                    // jump back or forward, but only on the main display.
                    if (_middleLayer.IsSeqPause)
                    {
                        CallEventKeyPress(Cu950Function.DecSeqStep, number);
                        return;
                    }
                    if (_middleLayer.IsMainDisp)
                        CallEventKeyPress(Cu950Function.BackJump, number);
                    break;

                case "H+":
                    _middleLayer.ClearNumericKey();
                    if (_middleLayer.IsSeqPause)
                    {
                        CallEventKeyPress(Cu950Function.IncSeqStep, number);
                        return;
                    }
                    if (_middleLayer.IsMainDisp)
                        CallEventKeyPress(Cu950Function.Jump, number);
                    break;

                case "d+":
                    // Unlike the other cases, the numeric entry is cleared only after the main
                    // display check, so it survives a press made away from the main display.
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        _middleLayer.ClearNumericKey();
                        // A number that was entered (greater than 0) turns the key into AlarmLive
                        // for that number. With no number, arm or disarm is sent only for a
                        // selected alarm that is neither active nor acknowledged.
                        if (number > 0)
                        {
                            CallEventKeyPress(Cu950Function.AlarmLive, number);
                            return;
                        }
                        if (!_middleLayer.IsAlarmSelected || _middleLayer.IsAlarmActive)
                            return;
                        if (_middleLayer.IsAlarmAcked)
                            return;
                        if (_middleLayer.IsAlarmArm)
                            CallEventKeyPress(Cu950Function.AlarmDisarm, number);
                        else
                            CallEventKeyPress(Cu950Function.AlarmArm, number);
                    }
                    else
                    {
                        _middleLayer.ClearNumericKey();
                        // Arm-all and disarm-all alternate through the AlarmAllArmOpe flag on the
                        // timer. With the flag false the press sends AlarmAllArm and sets it, and
                        // the next shifted press sends AlarmAllDisarm and clears it.
                        if (_middleLayer.AlarmAllArmOpe)
                        {
                            CallEventKeyPress(Cu950Function.AlarmAllDisarm, number);
                            _middleLayer.AlarmAllArmOpe = false;
                        }
                        else
                        {
                            CallEventKeyPress(Cu950Function.AlarmAllArm, number);
                            _middleLayer.AlarmAllArmOpe = true;
                        }
                    }
                    break;

                case "e+":
                    _middleLayer.ClearNumericKey();
                    // Alarm playback needs the main display and a selected alarm that is active or
                    // acknowledged; otherwise the press is dropped after the numeric entry is
                    // cleared.
                    if (!_middleLayer.IsMainDisp || !_middleLayer.IsAlarmSelected ||
                        (!_middleLayer.IsAlarmActive && !_middleLayer.IsAlarmAcked))
                        return;
                    CallEventKeyPress(Cu950Function.AlarmPlay, number);
                    break;

                case "f+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        // A single reset has the same alarm conditions as e+, but the shifted
                        // all-reset is sent on the main display with no alarm selected.
                        if (!_middleLayer.IsAlarmSelected ||
                            (!_middleLayer.IsAlarmActive && !_middleLayer.IsAlarmAcked))
                            return;
                        CallEventKeyPress(Cu950Function.AlarmReset, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.AlarmAllReset, number);
                    }
                    break;

                case "X+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                        CallEventKeyPress(Cu950Function.StopSequence, number);
                    else
                        CallEventKeyPress(Cu950Function.EndSequence, number);
                    break;

                case "Y+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    // Y with no entered number while a sequence is paused restarts it. A number,
                    // or no pause, starts a sequence or, when shifted, a group sequence.
                    if (_middleLayer.IsSeqPause && number == 0)
                    {
                        CallEventKeyPress(Cu950Function.ReStartSequence, number);
                        return;
                    }
                    if (shift == KeyStatus.Up)
                        CallEventKeyPress(Cu950Function.StartSequence, number);
                    else
                        CallEventKeyPress(Cu950Function.StartGroupSequence, number);
                    break;

                case "J+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    // A CurTourType of 0 or more means a tour is running, and J ends it instead of
                    // stopping playback. The play flag is cleared only in the Stop branch.
                    if (_middleLayer.CurTourType >= 0)
                    {
                        CallEventKeyPress(Cu950Function.EndSequence, number);
                        return;
                    }
                    CallEventKeyPress(Cu950Function.Stop, number);
                    _middleLayer.IsDvrPlayStatus = false;
                    break;

                case "K+":
                    _middleLayer.ClearNumericKey();
                    // K first confirms an open date-time search the same way as B. Otherwise it
                    // toggles: while IsDvrPlayStatus is true it sends Pause and clears the flag,
                    // else Play and sets it.
                    if (_middleLayer.IsDTSearchDisp)
                    {
                        CallEventKeyPress(Cu950Function.DateTimeSearch, _middleLayer.GetSearchDttm());
                        _middleLayer.DTSearchExit();
                        _middleLayer.IsDvrPlayStatus = true;
                        return;
                    }
                    if (_middleLayer.IsDvrPlayStatus)
                    {
                        CallEventKeyPress(Cu950Function.Pause, number);
                        _middleLayer.IsDvrPlayStatus = false;
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Play, number);
                        _middleLayer.IsDvrPlayStatus = true;
                    }
                    break;

                case "L+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                        CallEventKeyPress(Cu950Function.StartRecording, number);
                    else
                        CallEventKeyPress(Cu950Function.StopRecording, number);
                    break;

                case "Z+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    CallEventKeyPress(Cu950Function.GotoLast, number);
                    // Jumping to the latest recording counts as playing, so a later K press sends
                    // Pause.
                    _middleLayer.IsDvrPlayStatus = true;
                    break;

                case "p+":
                    // Iris and focus keys go out as key-down and key-up pairs, so the held key
                    // repeats through the continue handler until its "-" message. The auto keys
                    // are single presses. None of these cases clear the numeric entry or check the
                    // display.
                    CallEventKeyDown(Cu950Function.IrisClose, number);
                    break;
                case "p-":
                    CallEventKeyUp(Cu950Function.IrisClose, number);
                    break;
                case "q+":
                    CallEventKeyDown(Cu950Function.IrisOpen, number);
                    break;
                case "q-":
                    CallEventKeyUp(Cu950Function.IrisOpen, number);
                    break;
                case "t+":
                    CallEventKeyPress(Cu950Function.AutoOn, number);
                    break;
                case "u+":
                    CallEventKeyPress(Cu950Function.AutoOff, number);
                    break;
                case "r+":
                    CallEventKeyDown(Cu950Function.FocusNear, number);
                    break;
                case "r-":
                    CallEventKeyUp(Cu950Function.FocusNear, number);
                    break;
                case "s+":
                    CallEventKeyDown(Cu950Function.FocusFar, number);
                    break;
                case "s-":
                    CallEventKeyUp(Cu950Function.FocusFar, number);
                    break;
                case "o+":
                    CallEventKeyPress(Cu950Function.FocusAuto, number);
                    break;

                case "R+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        CallEventKeyPress(Cu950Function.Aux1On, number);
                        _middleLayer.DispOpeGide(Cu950Function.Aux1On, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Aux1Off, number);
                        _middleLayer.DispOpeGide(Cu950Function.Aux1Off, number);
                    }
                    break;

                case "S+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        CallEventKeyPress(Cu950Function.Aux2On, number);
                        _middleLayer.DispOpeGide(Cu950Function.Aux2On, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.Aux2Off, number);
                        _middleLayer.DispOpeGide(Cu950Function.Aux2Off, number);
                    }
                    break;

                case "O+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    // The wiper is sent as a held key. The guide call gets 1 on press and 0 on
                    // release rather than the entered number.
                    CallEventKeyDown(Cu950Function.Wiper, number);
                    _middleLayer.DispOpeGide(Cu950Function.Wiper, 1);
                    break;

                case "O-":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    CallEventKeyUp(Cu950Function.Wiper, number);
                    _middleLayer.DispOpeGide(Cu950Function.Wiper, 0);
                    break;

                case "P+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        CallEventKeyPress(Cu950Function.DefOn, number);
                        _middleLayer.DispOpeGide(Cu950Function.DefOn, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.DefOff, number);
                        _middleLayer.DispOpeGide(Cu950Function.DefOff, number);
                    }
                    break;

                case "W+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                    {
                        CallEventKeyPress(Cu950Function.AudioOn, number);
                        _middleLayer.DispOpeGide(Cu950Function.AudioOn, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.AudioOff, number);
                        _middleLayer.DispOpeGide(Cu950Function.AudioOff, number);
                    }
                    break;

                case "U+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (shift == KeyStatus.Up)
                        CallEventKeyPress(Cu950Function.DisplayMultiScreen, number);
                    else
                        CallEventKeyPress(Cu950Function.Layout, number);
                    break;

                case "V+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    CallEventKeyPress(Cu950Function.EleZoom, number);
                    break;

                case "i+":
                    _middleLayer.ClearNumericKey();
                    // F1 to F4 are mapped by the timer to whatever function is assigned to them; a
                    // Nop mapping raises nothing.
                    function = _middleLayer.ConvertFnKeyToFunc(Cu950Function.F1Key);
                    if (function != Cu950Function.Nop)
                        CallEventKeyPress(function, number);
                    break;

                case "j+":
                    _middleLayer.ClearNumericKey();
                    function = _middleLayer.ConvertFnKeyToFunc(Cu950Function.F2Key);
                    if (function != Cu950Function.Nop)
                        CallEventKeyPress(function, number);
                    break;

                case "k+":
                    _middleLayer.ClearNumericKey();
                    function = _middleLayer.ConvertFnKeyToFunc(Cu950Function.F3Key);
                    if (function != Cu950Function.Nop)
                        CallEventKeyPress(function, number);
                    break;

                case "l+":
                    _middleLayer.ClearNumericKey();
                    function = _middleLayer.ConvertFnKeyToFunc(Cu950Function.F4Key);
                    if (function != Cu950Function.Nop)
                        CallEventKeyPress(function, number);
                    break;

                case "C+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    CallEventKeyPress(Cu950Function.StartDVR, number);
                    break;

                case "n+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    CallEventKeyPress(Cu950Function.Enter, number);
                    break;

                case "a+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    // OSD and monitor lock toggle by the state the timer reports: with OSD all on
                    // the key sends OSDAllOff, and with the monitor locked it sends MonLockOff.
                    if (_middleLayer.IsOsdAllOn)
                    {
                        CallEventKeyPress(Cu950Function.OSDAllOff, number);
                        _middleLayer.DispOpeGide(Cu950Function.OSDAllOff, number);
                    }
                    else
                    {
                        CallEventKeyPress(Cu950Function.OSDAllOn, number);
                        _middleLayer.DispOpeGide(Cu950Function.OSDAllOn, number);
                    }
                    break;

                case "Q+":
                    _middleLayer.ClearNumericKey();
                    if (!_middleLayer.IsMainDisp)
                        return;
                    if (_middleLayer.IsMonitorLocked)
                        CallEventKeyPress(Cu950Function.MonLockOff, number);
                    else
                        CallEventKeyPress(Cu950Function.MonLockOn, number);
                    break;
            }
        }

        /// <summary>
        /// The message layout is "B", a direction letter, two hex digits of pan, two hex digits of
        /// tilt and one decimal digit of zoom. A message shorter than seven characters makes
        /// Substring throw, and a bad digit makes Convert throw. Example: "Bh1A056" gives pan 26,
        /// tilt 5 and zoom 6, and after the sign rules below that becomes pan -26, tilt -5, zoom
        /// -2.
        /// </summary>
        private void ParseJoystick(string message)
        {
            if (message.Length == 0)
                return;

            string direct = message.Substring(1, 1);
            int pan = Convert.ToInt32(message.Substring(2, 2), 16);
            int tilt = Convert.ToInt32(message.Substring(4, 2), 16);
            int zoom = Convert.ToInt32(message.Substring(6, 1), 10);

            // The direction letter sets the signs: h, a and b make pan negative, f, g and h make
            // tilt negative, and h does both.
            if (direct == "h" || direct == "a" || direct == "b")
                pan = -pan;

            if (direct == "f" || direct == "g" || direct == "h")
                tilt = -tilt;

            // Zoom digits 1 to 4 stay positive, while 5 to 8 become -1 to -4, giving four speeds
            // in each direction. 0 and 9 pass through unchanged.
            switch (zoom)
            {
                case 5:
                    zoom = -1;
                    break;
                case 6:
                    zoom = -2;
                    break;
                case 7:
                    zoom = -3;
                    break;
                case 8:
                    zoom = -4;
                    break;
            }

            // Readings equal to the last one raise nothing, because the continue handler already
            // repeats the cached values. The cache below is updated even when JoystickMove has no
            // subscriber.
            if (_lastPan == pan && _lastTilt == tilt && _lastZoom == zoom)
                return;

            CallEventJoystickMove(pan, tilt, zoom, direct);
            _lastPan = pan;
            _lastTilt = tilt;
            _lastZoom = zoom;
            _lastdirect = direct;
        }

        /// <summary>
        /// The length of the message decides which parts it carries. "C1" is jog step "1" only,
        /// "C05" is shuttle position "05" only, and "C212" is jog "2" with shuttle "12". Any other
        /// length leaves both parts empty, so both parsers below return at once.
        /// </summary>
        private void ParseJogShuttle(string message, long number, ShuttleHoldStatus shuttleHold)
        {
            string jogDial;
            string shuttling;

            switch (message.Length)
            {
                case 2:
                    jogDial = message.Substring(1, 1);
                    shuttling = string.Empty;
                    break;
                case 3:
                    jogDial = string.Empty;
                    shuttling = message.Substring(1, 2);
                    break;
                case 4:
                    jogDial = message.Substring(1, 1);
                    shuttling = message.Substring(2, 2);
                    break;
                default:
                    jogDial = string.Empty;
                    shuttling = string.Empty;
                    break;
            }

            ParseJogDial(jogDial, number, shuttleHold);
            ParseShuttling(shuttling, number);
        }

        private void ParseJogDial(string data, long number, ShuttleHoldStatus shuttleHold)
        {
            if (data.Length == 0)
                return;

            // Jog and shuttle act only while the timer reports DVR or NDR playback.
            if (!_middleLayer.IsDvrOrNdrPlay)
                return;

            // Jog "1" steps forward and "2" steps back: a skip while playing, a single image while
            // paused. Any other jog value is ignored.
            if (data.CompareTo("1") == 0)
            {
                if (_middleLayer.IsDvrPlayStatus)
                    CallEventKeyPress(Cu950Function.Skip, number);
                else
                    CallEventKeyPress(Cu950Function.NextImage, number);
            }
            else if (data.CompareTo("2") == 0)
            {
                if (_middleLayer.IsDvrPlayStatus)
                    CallEventKeyPress(Cu950Function.BackSkip, number);
                else
                    CallEventKeyPress(Cu950Function.PreviousImage, number);
            }
        }

        private void ParseShuttling(string shuttling, long number)
        {
            if (shuttling.Length == 0)
                return;

            if (!_middleLayer.IsDvrOrNdrPlay)
                return;

            // The shuttle digits are parsed as decimal, so "05" gives 5 and "12" gives 12, and
            // non-digits make Convert throw. StartShuttling runs before _lastShuttling is updated,
            // so it still sees the previous position, which the timer also receives afterwards.
            int value = Convert.ToInt32(shuttling, 10);
            StartShuttling(value, number);
            _lastShuttling = value;
            _middleLayer.LastShuttling = _lastShuttling;
        }

        /// <summary>
        /// Positions 1 to 6 send Foward2 to Foward7, and 11 to 16 send Rewind2 to Rewind7. Any
        /// call, including one for a position with no case, marks playback as running.
        /// </summary>
        private void StartShuttling(int shuttling, long number)
        {
            Trace.WriteLine("##### Shuttling=" + shuttling.ToString() + " #####");
            _middleLayer.IsDvrPlayStatus = true;

            switch (shuttling)
            {
                // 0 is the centre; it sends the slowest speed in the direction the ring came from.
                // Example: previous position 3 gives Foward1, previous 12 gives Rewind1, and
                // previous 0 gives nothing.
                case 0:
                    if (_lastShuttling >= 1 && _lastShuttling <= 6)
                        CallEventKeyPress(Cu950Function.Foward1, number);
                    else if (_lastShuttling >= 11 && _lastShuttling <= 16)
                        CallEventKeyPress(Cu950Function.Rewind1, number);
                    break;
                case 1:
                    CallEventKeyPress(Cu950Function.Foward2, number);
                    break;
                case 2:
                    CallEventKeyPress(Cu950Function.Foward3, number);
                    break;
                case 3:
                    CallEventKeyPress(Cu950Function.Foward4, number);
                    break;
                case 4:
                    CallEventKeyPress(Cu950Function.Foward5, number);
                    break;
                case 5:
                    CallEventKeyPress(Cu950Function.Foward6, number);
                    break;
                case 6:
                    CallEventKeyPress(Cu950Function.Foward7, number);
                    break;
                case 11:
                    CallEventKeyPress(Cu950Function.Rewind2, number);
                    break;
                case 12:
                    CallEventKeyPress(Cu950Function.Rewind3, number);
                    break;
                case 13:
                    CallEventKeyPress(Cu950Function.Rewind4, number);
                    break;
                case 14:
                    CallEventKeyPress(Cu950Function.Rewind5, number);
                    break;
                case 15:
                    CallEventKeyPress(Cu950Function.Rewind6, number);
                    break;
                case 16:
                    CallEventKeyPress(Cu950Function.Rewind7, number);
                    break;
            }
        }

        /// <summary>
        /// The arguments are cached and _keydown is set only when someone is subscribed, so with no
        /// subscriber there is nothing to repeat.
        /// </summary>
        private void CallEventKeyDown(Cu950Function code, long number)
        {
            if (KeyDownEX != null)
            {
                _controllerEventArgs = new Cu950KeyEventArgs(code, number);
                _sender = this;
                _keydown = true;
                KeyDownEX(this, _controllerEventArgs);
            }
        }

        private void CallEventKeyUp(Cu950Function code, long number)
        {
            // The release ends the KeyDownEX repeats whether or not KeyUpEX has a subscriber.
            _keydown = false;
            if (KeyUpEX != null)
            {
                Cu950KeyEventArgs args = new Cu950KeyEventArgs(code, number);
                KeyUpEX(this, args);
            }
        }

        /// <summary>
        /// Presses are one-shot: nothing is cached, and the continue handler never repeats them.
        /// </summary>
        private void CallEventKeyPress(Cu950Function code, long number)
        {
            if (KeyPressEX != null)
            {
                Cu950KeyEventArgs args = new Cu950KeyEventArgs(code, number);
                KeyPressEX(this, args);
            }
        }

        /// <summary>
        /// Used only for a confirmed date-time search, where the event carries the chosen time
        /// instead of a number.
        /// </summary>
        private void CallEventKeyPress(Cu950Function code, DateTime searchDttm)
        {
            if (KeyPressEX != null)
            {
                Cu950KeyEventArgs args = new Cu950KeyEventArgs(code, searchDttm);
                KeyPressEX(this, args);
            }
        }

        /// <summary>
        /// The arguments are cached only when there is a subscriber, and the continue handler
        /// checks for that before repeating.
        /// </summary>
        private void CallEventJoystickMove(int pan, int tilt, int zoom, string direct)
        {
            if (JoystickMove != null)
            {
                _joystickEventArgs = new Cu950JoystickEventArgs(pan, tilt, zoom, direct);
                _sender = this;
                JoystickMove(this, _joystickEventArgs);
            }
        }

        #endregion
        #region Mpu Notifications

        /// <summary>
        /// Forwards the status to the timer. Any exception it throws is written to Trace and not
        /// passed on to the caller.
        /// </summary>
        public void RecvMpuStatus(Cu950MpuStatus mpusts)
        {
            try
            {
                if (_middleLayer != null)
                {
                    _middleLayer.RecvMpuStatus(mpusts);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cu950Controller:RecvMpuStatus:Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the error report to the timer; an exception is traced and swallowed, as in
        /// RecvMpuStatus.
        /// </summary>
        public void RecvMpuError(Cu950MpuError mpuerr)
        {
            try
            {
                if (_middleLayer != null)
                {
                    _middleLayer.RecvMpuError(mpuerr);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cu950Controller:RecvMpuError:Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Passes the request ID and the alarm ID and state arrays to the timer unchanged; an
        /// exception is traced and swallowed.
        /// </summary>
        public void RecvMpuAlarm(int RequestID, int[] nAlarmIDList, short[] nAlarmStateList)
        {
            try
            {
                if (_middleLayer != null)
                {
                    _middleLayer.RecvMpuAlarm(RequestID, nAlarmIDList, nAlarmStateList);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Cu950Controller:RecvMpuAlarm():Error:" + ex.Message);
            }
        }

        #endregion
    }

    #endregion
}

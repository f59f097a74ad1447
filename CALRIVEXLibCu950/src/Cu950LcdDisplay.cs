using System;
using System.Globalization;

namespace CALRIVEX.Lib.Cu950
{
    /// <summary>
    /// The keypad's 2-line LCD (20 characters a line) and the state behind it, driven by
    /// Cu950ReadWriteTimer. Each line goes out as a whole frame: STX 'a' text ETX for line 1 and
    /// STX 'b' text ETX for line 2.
    /// Screens: initial (until 5 s after connect), main, date/time search and camera menu. Line 1
    /// shows the selected device and the typed number, or an error (2 s) or an operation guide over
    /// them; line 2 shows the monitor's state, the search time or the camera menu item.
    /// </summary>
    internal class Cu950LcdDisplay
    {
        private const int LINE_LENGTH = 20;
        // Numbers of up to 4 digits on the main screen and the camera menu.
        private const long DIGIT_DISPLAY_MAIN = 10000;
        // The camera menu offers the camera functions that follow Nop.
        private const int CAMMENU_COUNT = (int)Cu950Function.AreaSelect - (int)Cu950Function.AutoModeSeq + 1;

        private enum Screen { Initial, Main, DTSearch, CamMenu }

        // Time jumps of shuttle positions 1-6 (forward) and 11-16 (back) on the search screen.
        private static readonly TimeSpan[] ShuttleSteps =
        {
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10), TimeSpan.FromHours(1),
            TimeSpan.FromHours(6), TimeSpan.FromDays(1), TimeSpan.FromDays(7)
        };

        private Screen _screen = Screen.Initial;
        private long _inputNumber = -1;
        private string _guide;
        private string _error;
        private DateTime _searchDttm;
        private int _camMenuIndex;

        // State taken from the last Cu950MpuStatus.
        private int _monitorID;
        private long _cameraID;
        private long _dvrID;
        private bool _dvrPlay;
        private bool _ndrPlay;
        private int _tourType = -1;
        private bool _tourPause;
        private bool _osdAllOn;
        private bool _monitorLocked;
        private int _alarmID;
        private EAlarmStatus _alarmStatus;

        public int localUnitID { get; set; }
        public bool IsGlobal { get; set; }
        public int MyControllerID { get; set; }
        public string ASC970Version { get; set; }

        /// <summary>Local play/pause state, toggled by the keys.</summary>
        public bool IsDvrPlayStatus { get; set; }

        /// <summary>Last shifted alarm key sent AlarmAllArm.</summary>
        public bool AlarmAllArmOpe { get; set; }

        public bool IsInitialDisp { get { return _screen == Screen.Initial; } }
        public bool IsMainDisp { get { return _screen == Screen.Main; } }
        public bool IsDTSearchDisp { get { return _screen == Screen.DTSearch; } }
        public bool IsCamMenuDisp { get { return _screen == Screen.CamMenu; } }

        public bool IsSelectMonitor { get { return _monitorID > 0; } }
        public bool IsSelectCamera { get { return _cameraID > 0; } }
        public bool IsSelectDvr { get { return _dvrID > 0; } }

        /// <summary>The DVR, else the camera, else the monitor selected; 0 none.</summary>
        public long CurrentSelID
        {
            get { return _dvrID > 0 ? _dvrID : _cameraID > 0 ? _cameraID : _monitorID; }
        }

        public bool IsDvrPlay { get { return _dvrPlay; } }
        public bool IsDvrOrNdrPlay { get { return _dvrPlay || _ndrPlay; } }
        public int CurTourType { get { return _tourType; } }
        public bool IsSeqPause { get { return _tourType >= 0 && _tourPause; } }
        public bool IsOsdAllOn { get { return _osdAllOn; } }
        public bool IsMonitorLocked { get { return _monitorLocked; } }

        public bool IsAlarmSelected { get { return _alarmID > 0; } }
        public bool IsAlarmDisArm { get { return IsAlarmIn(EAlarmStatus.AlarmDisarmed); } }
        public bool IsAlarmArm { get { return IsAlarmIn(EAlarmStatus.AlarmArmed); } }
        public bool IsAlarmActive { get { return IsAlarmIn(EAlarmStatus.AlarmActive); } }
        public bool IsAlarmAcked { get { return IsAlarmIn(EAlarmStatus.AlarmAcknowledge); } }
        public bool IsAlarmCleared { get { return IsAlarmIn(EAlarmStatus.AlarmCleared); } }
        public bool IsAlarmReset { get { return IsAlarmIn(EAlarmStatus.AlarmReset); } }

        public string Lcd1stLine
        {
            get
            {
                string number = _inputNumber >= 0 ? _inputNumber.ToString() : string.Empty;
                switch (_screen)
                {
                    case Screen.Initial:
                        return Frame('a', "CU-950 U" + localUnitID + " ID" + MyControllerID);
                    case Screen.DTSearch:
                        return Frame('a', _error ?? "DATE/TIME SEARCH");
                    case Screen.CamMenu:
                        return Frame('a', _error ?? Fit("MENU CAM" + _cameraID, number));
                    default:
                        return Frame('a', _error ?? _guide ?? Fit(SelectionText(), number));
                }
            }
        }

        public string Lcd2ndLine
        {
            get
            {
                switch (_screen)
                {
                    case Screen.Initial:
                        return Frame('b', "ASC970 " + ASC970Version + (IsGlobal ? " GLOBAL" : string.Empty));
                    case Screen.DTSearch:
                        return Frame('b', _searchDttm.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture));
                    case Screen.CamMenu:
                        return Frame('b', "> " + CamMenuItem());
                    default:
                        return Frame('b', StateText());
                }
            }
        }

        /// <summary>
        /// New connection: back to the initial screen with no number, guide or error.
        /// </summary>
        public void Initialize()
        {
            _screen = Screen.Initial;
            _inputNumber = -1;
            _guide = null;
            _error = null;
            _camMenuIndex = 0;
        }

        public void ChangeMainDisplay()
        {
            _screen = Screen.Main;
            _guide = null;
        }

        /// <summary>
        /// Opens the date/time search at the current minute.
        /// </summary>
        public void ChangeDTSearchDisplay()
        {
            DateTime now = DateTime.Now;
            _searchDttm = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            _screen = Screen.DTSearch;
            _guide = null;
        }

        public void DTSearchExit()
        {
            _screen = Screen.Main;
        }

        public void DTSearchInc()
        {
            _searchDttm = _searchDttm.AddMinutes(1);
        }

        public void DTSearchDec()
        {
            _searchDttm = _searchDttm.AddMinutes(-1);
        }

        public DateTime GetSearchDttm()
        {
            return _searchDttm;
        }

        /// <summary>
        /// Jog/shuttle on the search screen ("C" + jog + 2-digit shuttle, either part may be
        /// missing): the jog steps one minute, a shuttle position jumps by its step.
        /// </summary>
        public void ParseJogShuttle(string message)
        {
            string jog = message.Length == 2 || message.Length == 4 ? message.Substring(1, 1) : string.Empty;
            string shuttle = message.Length >= 3 ? message.Substring(message.Length - 2, 2) : string.Empty;
            int value;

            if (jog == "1")
                DTSearchInc();
            else if (jog == "2")
                DTSearchDec();

            if (int.TryParse(shuttle, out value))
            {
                if (value >= 1 && value <= 6)
                    _searchDttm = _searchDttm.Add(ShuttleSteps[value - 1]);
                else if (value >= 11 && value <= 16)
                    _searchDttm = _searchDttm.Subtract(ShuttleSteps[value - 11]);
            }
        }

        /// <summary>
        /// The device key (h): from the main screen with a camera selected it opens the camera
        /// menu, on the menu it steps to the next item. False where there is nothing to select.
        /// </summary>
        public bool CamMenuNext()
        {
            return CamMenuStep(1, 0);
        }

        public bool CamMenuPrev()
        {
            return CamMenuStep(-1, CAMMENU_COUNT - 1);
        }

        public void CamMenuExit()
        {
            _screen = Screen.Main;
        }

        /// <summary>
        /// The SET key on the camera menu sends the item shown; elsewhere Nop.
        /// </summary>
        public Cu950Function ConvertSetKeyToFunc()
        {
            return _screen == Screen.CamMenu ? CamMenuItem() : Cu950Function.Nop;
        }

        /// <summary>
        /// F1 to F4 pick the monitor split (1, 4, 9, 16 screens) on the main screen; elsewhere Nop.
        /// </summary>
        public Cu950Function ConvertFnKeyToFunc(Cu950Function fnKey)
        {
            if (_screen != Screen.Main)
                return Cu950Function.Nop;
            switch (fnKey)
            {
                case Cu950Function.F1Key: return Cu950Function.Display1Screen;
                case Cu950Function.F2Key: return Cu950Function.Display4Screen;
                case Cu950Function.F3Key: return Cu950Function.Display9Screen;
                case Cu950Function.F4Key: return Cu950Function.Display16Screen;
                default: return Cu950Function.Nop;
            }
        }

        /// <summary>
        /// Power of ten that limits the typed number; 0 where no number is taken.
        /// </summary>
        public long GetCountDigitDisplay()
        {
            return _screen == Screen.Main || _screen == Screen.CamMenu ? DIGIT_DISPLAY_MAIN : 0;
        }

        /// <summary>
        /// -1 means no number. A new number replaces the operation guide.
        /// </summary>
        public void UpdateInputNumber(long number)
        {
            _inputNumber = number;
            _guide = null;
        }

        /// <summary>
        /// Shows on line 1 what a key has just asked for, e.g. "PresetCall 5".
        /// </summary>
        public void DispOpeGide(Cu950Function function, long number)
        {
            if (function == Cu950Function.Wiper)
                _guide = number != 0 ? "Wiper ON" : "Wiper OFF";
            else
                _guide = number > 0 ? function + " " + number : function.ToString();
        }

        /// <summary>
        /// Shows an error on line 1 (not over the initial screen). True if line 1 changed.
        /// </summary>
        public bool DispMpuError(Cu950MpuError mpuerr)
        {
            if (_screen == Screen.Initial)
                return false;
            string before = Lcd1stLine;
            string text;
            switch (mpuerr.ErrorCode)
            {
                case 34816: text = "NOT AVAILABLE"; break;
                case 34817: text = "SELECT FAILED"; break;
                default: text = "ERROR"; break;
            }
            _error = "E" + mpuerr.ErrorCode + " " + text;
            return Lcd1stLine != before;
        }

        public void ClearErrDisplay()
        {
            _error = null;
        }

        /// <summary>
        /// ESC on the monitor: back from the camera or recorder to the monitor itself.
        /// </summary>
        public void PushMonEscKey()
        {
            _cameraID = 0;
            PushCamSetKey();
        }

        /// <summary>
        /// SET starts the camera live: the recorder and its playback are left.
        /// </summary>
        public void PushCamSetKey()
        {
            _dvrID = 0;
            _dvrPlay = false;
            _ndrPlay = false;
            IsDvrPlayStatus = false;
        }

        /// <summary>
        /// A new status replaces the operation guide.
        /// </summary>
        public void UpdateMpuStatus(Cu950MpuStatus mpusts)
        {
            _guide = null;
            _monitorID = mpusts.MonitorID;
            _cameraID = mpusts.CameraID;
            _dvrID = mpusts.DvrID;
            _dvrPlay = mpusts.DvrPlay;
            _ndrPlay = mpusts.NdrPlay;
            _tourType = mpusts.TourType;
            _tourPause = mpusts.TourPause;
            _osdAllOn = mpusts.OsdAllOn;
            _monitorLocked = mpusts.MonitorLocked;
            _alarmID = mpusts.AlarmID;
            _alarmStatus = mpusts.AlarmStatus;
        }

        public void ClearTourSts()
        {
            _tourType = -1;
            _tourPause = false;
        }

        private bool IsAlarmIn(EAlarmStatus status)
        {
            return _alarmID > 0 && _alarmStatus == status;
        }

        private bool CamMenuStep(int step, int first)
        {
            if (_screen == Screen.CamMenu)
            {
                _camMenuIndex = (_camMenuIndex + step + CAMMENU_COUNT) % CAMMENU_COUNT;
                return true;
            }
            if (_screen != Screen.Main || _cameraID <= 0)
                return false;
            _camMenuIndex = first;
            _screen = Screen.CamMenu;
            _guide = null;
            return true;
        }

        private Cu950Function CamMenuItem()
        {
            return (Cu950Function)((int)Cu950Function.AutoModeSeq + _camMenuIndex);
        }

        private string SelectionText()
        {
            if (_dvrID > 0)
                return "DVR" + _dvrID;
            if (_cameraID > 0)
                return "CAM" + _cameraID;
            return _monitorID > 0 ? "MON" + _monitorID : string.Empty;
        }

        private string StateText()
        {
            string text = "MON" + (_monitorID > 0 ? _monitorID.ToString() : "-");
            if (_tourType >= 0)
                text += " SEQ" + _tourType + (_tourPause ? " PAUSE" : string.Empty);
            else if (IsDvrOrNdrPlay)
                text += IsDvrPlayStatus ? " PLAY" : " PAUSE";
            if (_monitorLocked)
                text += " LOCK";
            // The alarm stays whole at the end; the other states give way when the line is full.
            string alarm = _alarmID > 0 ? " A" + _alarmID + ":" + AlarmText() : string.Empty;
            return text.Substring(0, Math.Min(text.Length, LINE_LENGTH - alarm.Length)) + alarm;
        }

        private string AlarmText()
        {
            switch (_alarmStatus)
            {
                case EAlarmStatus.AlarmArmed: return "ARM";
                case EAlarmStatus.AlarmActive: return "ACT";
                case EAlarmStatus.AlarmAcknowledge: return "ACK";
                case EAlarmStatus.AlarmCleared: return "CLR";
                case EAlarmStatus.AlarmReset: return "RST";
                default: return "DIS";
            }
        }

        private static string Fit(string left, string right)
        {
            return left.PadRight(LINE_LENGTH - right.Length) + right;
        }

        private static string Frame(char command, string text)
        {
            return Cu950TcpTransport.STX + command.ToString() + text.PadRight(LINE_LENGTH).Substring(0, LINE_LENGTH) + Cu950TcpTransport.ETX;
        }
    }
}

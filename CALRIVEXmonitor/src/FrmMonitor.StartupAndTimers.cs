using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: start-up settings, the periodic timers, registry changes and the health status
    /// of the recorder lines.
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        private const string REG_SYSTEM = "SOFTWARE\\Lorvolin\\ASM970\\System";
        private const string REG_MONITOR = "SOFTWARE\\Lorvolin\\ASM970\\Monitor";
        private static readonly string[] REG_DIV_NAMES = { "DIV1", "DIV4", "DIV9", "DIV16" };

        /// <summary>Frame rates asked for in live view and in playback (UserView.TransFrameRate).</summary>
        private int m_LiveRate;
        private int m_PlayRate;

        #region start-up
        /// <summary>
        /// Reads the per-division stream settings (Monitor\JpegResolution, Mpeg4Resolution,
        /// H264Resolution and H264StreamNo, values DIV1/DIV4/DIV9/DIV16), the frame rates and the
        /// privacy-mask-in-playback switch.
        /// </summary>
        private void readRegistFirst()
        {
            OutputLog.OutputLog("[CALL]readRegistFirst", LogLevel.INFO);
            ClsRegAccess reg = new ClsRegAccess();
            int[] jpegDefault = { 640, 640, 320, 320 };
            int[] h264Default = { 1920, 1280, 640, 640 };
            for (int i = 0; i < REG_DIV_NAMES.Length; i++)
            {
                m_JpegResolution[i] = reg.getRegData(REG_MONITOR + "\\JpegResolution", REG_DIV_NAMES[i], jpegDefault[i], 0, 9999);
                m_Mpeg4Resolution[i] = reg.getRegData(REG_MONITOR + "\\Mpeg4Resolution", REG_DIV_NAMES[i], jpegDefault[i], 0, 9999);
                m_H264Resolution[i] = reg.getRegData(REG_MONITOR + "\\H264Resolution", REG_DIV_NAMES[i], h264Default[i], 0, 9999);
                m_H264StreamNo[i] = reg.getRegData(REG_MONITOR + "\\H264StreamNo", REG_DIV_NAMES[i], i < 2 ? 1 : 2, 1, 4);
            }
            m_LiveRate = reg.getRegData(REG_MONITOR, "LiveRate", 0, 0, 30);
            m_PlayRate = reg.getRegData(REG_MONITOR, "PlayRate", 0, 0, 30);
            blnPrivacyMaskOnPlay = reg.getRegData(REG_MONITOR, "PrivacyMaskOnPlay", 0, 0, 1) == 1;
        }

        /// <summary>Gives each tile two receive ports of its own, distinct across the monitor windows.</summary>
        private void initializeMpeg4H264Port()
        {
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                _mpeg4PortNumber[i] = IniSettings.StreamBasePort + ((MonitorWindowNumber - 1) * MAX_COUNT_VIEW + i) * 2;
            }
        }

        /// <summary>The folder of the window's INI files, reported to the control process at start-up.</summary>
        private string GetIniFileDirPath()
        {
            return Path.GetDirectoryName(IniSettings.FilePath);
        }

        /// <summary>Keeps the Windows version (major, minor, build); hardware decoding needs 6.1 or later.</summary>
        private void GetOSVersion()
        {
            Version version = Environment.OSVersion.Version;
            _osVersion[0] = version.Major;
            _osVersion[1] = version.Minor;
            _osVersion[2] = version.Build;
            OutputLog.OutputLog("[CALL]GetOSVersion " + version, LogLevel.INFO);
        }

        /// <summary>An exception nothing caught is logged, and the window goes on.</summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            OutputLog.OutputLog("[Error]Dispatcher_UnhandledException " + e.Exception, LogLevel.ERROR);
            e.Handled = true;
        }
        #endregion

        #region timers
        /// <summary>Restarts the live tiles that failed (error mark shown, not connected, a camera assigned).</summary>
        private void RetryTimer_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                UserView uv = UserViewCtrls[i];
                if (uv.IsVisible && !uv.ConnectFlg && !uv.bgwIsBusy && !uv.blackPicture
                    && uv.getPlayIconState == (int)ENUM_PLAYICON.STOP
                    && uv.ErrorMarkVisible == Visibility.Visible
                    && !string.IsNullOrEmpty(uv.ViewPSAPISet.IPAddress))
                {
                    OutputLog.OutputLog("RetryTimer_Tick: viewNum[" + i + "] restart live", LogLevel.INFO);
                    restartLive(i);
                }
            }
        }

        /// <summary>
        /// Watches the state of each tile and reports a change to the CGI side: the play icon
        /// state of a connected tile, "STOP" for a tile without connection.
        /// </summary>
        private void chkMonTimer_Tick(object sender, EventArgs e)
        {
            if (CgiDecoeder == null)
            {
                return;
            }
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                UserView uv = UserViewCtrls[i];
                int state = uv.ConnectFlg ? uv.getPlayIconState : CgiDecoeder.CGIPLAYStatus.Length - 1;
                UsrViewVisible[i] = uv.IsVisible ? 1 : 0;
                UsrViewConnecting[i] = uv.ConnectFlg ? 1 : 0;
                UsrViewSync[i] = uv.getSyncMarkVisible == Visibility.Visible ? 1 : 0;
                UserViewPlayStep[i] = uv.getPlayStep;
                if (UsrViewPlayState[i] != state && 0 <= state && state < CgiDecoeder.CGIPLAYStatus.Length)
                {
                    UsrViewPlayState[i] = state;
                    CgiDecoeder.setPlayState(i, CgiDecoeder.CGIPLAYStatus[state]);
                }
            }
        }

        /// <summary>Sends the tile selection that a click started (the tile is in the timer's Tag).</summary>
        private void NoticeMonitorTimer_Tick(object sender, EventArgs e)
        {
            NoticeMonitorTimer.Stop();
            if (!(NoticeMonitorTimer.Tag is int) || mc == null)
            {
                return;
            }
            EventObj eo = new EventObj();
            eo.FunctionNo = clsCommon.PROTOCOL.FunctionNo.MonSelectNotice;
            eo.MonSelectNotice = new clsMonitorSelectNotification();
            eo.MonSelectNotice.MonitorCh = (int)NoticeMonitorTimer.Tag + 1;
            eo.MonSelectNotice.MonitorSelectState = 1;
            eo.MonitorWindowNumber = MonitorWindowNumber;
            flgNoticeMonSelect = mc.sendmessage(eo);
        }

        /// <summary>Restarts every live tile (registry Monitor\RestartPlayLiveTimerInterval, seconds).</summary>
        private void RestartPlayLiveTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]RestartPlayLiveTimer_Tick", LogLevel.INFO);
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                if (UserViewCtrls[i].ConnectFlg && UserViewCtrls[i].getPlayIconState == (int)ENUM_PLAYICON.STOP)
                {
                    opeStopDispView(i);
                }
            }
            opeStartDispView();
        }
        #endregion

        #region registry changes
        /// <summary>A registry value the control process changed is read again and applied.</summary>
        private void opeReflectChgRegist(string registryName)
        {
            opeRegistryChgPerf(new List<string> { registryName });
        }

        /// <summary>
        /// Several changed registry values: every value the window reads is read again once and
        /// applied to the tiles once (date/time format, OSD font size, decoder buffers, smooth
        /// live/playback, stream settings).
        /// </summary>
        private void opeRegistryChgPerf(List<string> registryNames)
        {
            OutputLog.OutputLog("[CALL]opeRegistryChgPerf [" + string.Join(",", registryNames) + "]", LogLevel.INFO);
            ClsRegAccess reg = new ClsRegAccess();
            m_DayFormat = reg.getRegData(REG_SYSTEM, "Day Format", 0, 0, 4);
            m_TimeFormat = reg.getRegData(REG_SYSTEM, "Time Format", 0, 0, 1);
            if (MonitorWindowNumber == 1)
            {
                mSmoothFastPlay = reg.getRegData(REG_MONITOR, "SmoothFastPlayback", 0, 1, 16);
            }
            mSmoothFastLive = reg.getRegData(REG_MONITOR, "ASR500SmoothLive", 9, 0, 16);
            mDecBufferNum = reg.getRegData(REG_MONITOR, "DecBufferNum", 0, 0, 20);
            int[] fontDefault = { 20, 20, 11, 11 };
            for (int i = 0; i < REG_DIV_NAMES.Length; i++)
            {
                _intOsdFontSize[i] = reg.getRegData(REG_MONITOR + "\\OsdFontSize", REG_DIV_NAMES[i], fontDefault[i], 10, 200);
            }
            readRegistFirst();

            foreach (UserView uv in UserViewCtrls)
            {
                uv.m_DayFormat = m_DayFormat;
                uv.m_TimeFormat = m_TimeFormat;
                if (uv.ConnectFlg)
                {
                    opeSetDecBufferNum(uv.viewNum);
                    opeSetSmoothLive(uv.viewNum);
                }
            }
            DivChangedSetup();
        }

        /// <summary>
        /// The language was changed: the culture and the title follow the registry Language value,
        /// and the tiles are laid out again.
        /// </summary>
        private void chgFormSize()
        {
            OutputLog.OutputLog("[CALL]chgFormSize", LogLevel.INFO);
            ChgCalutureName(new ClsRegAccess().getRegData(REG_SYSTEM, "Language", 0, 0, 3));
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(m_CaltureName);
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            Title = Properties.Resources.msg0000;
            foreach (UserView uv in UserViewCtrls)
            {
                uv.m_CaltureName = m_CaltureName;
            }
            LayoutViews();
        }
        #endregion

        #region health status
        /// <summary>The health state of a recorder line ("IP:port"); 0 (normal) when none was reported.</summary>
        private int GetHlsStsFromRecStatusList(string ipAddress, int port)
        {
            int state;
            return _HlsChkRecStatusList.TryGetValue(ipAddress + ":" + port, out state) ? state : 0;
        }

        /// <summary>Records the line each connected tile plays from, for the health status notices.</summary>
        private void UpdateIPAforHlsCheck()
        {
            _HlsChkIPAPortList.Clear();
            foreach (UserView uv in UserViewCtrls)
            {
                if (uv.ConnectFlg && !string.IsNullOrEmpty(uv.IPAddr))
                {
                    _HlsChkIPAPortList[uv.viewNum] = uv.IPAddr + ":" + uv.HttpPort;
                }
            }
        }

        /// <summary>
        /// A health notice for one line: it is kept, handed to the tiles of that line, and a live
        /// tile of a line back to normal that is not playing is started again.
        /// </summary>
        private void UpdateHlsStatus(string ipaPort, int hlsState)
        {
            OutputLog.OutputLog("[CALL]UpdateHlsStatus [" + ipaPort + "] HlsState[" + hlsState + "]", LogLevel.INFO);
            if (string.IsNullOrEmpty(ipaPort))
            {
                return;
            }
            _HlsChkRecStatusList[ipaPort] = hlsState;
            UpdateIPAforHlsCheck();
            foreach (UserView uv in UserViewCtrls)
            {
                string tileLine = uv.ViewPSAPISet.IPAddress + ":" + uv.ViewPSAPISet.PortNo;
                if (ipaPort != tileLine && !(_HlsChkIPAPortList.ContainsKey(uv.viewNum) && _HlsChkIPAPortList[uv.viewNum] == ipaPort))
                {
                    continue;
                }
                uv.HlsState = hlsState;
                uv.ViewPSAPISet.HlsState = hlsState;
                if (hlsState == 0 && !uv.ConnectFlg && uv.IsVisible && !uv.blackPicture
                    && uv.getPlayIconState == (int)ENUM_PLAYICON.STOP && !string.IsNullOrEmpty(uv.ViewPSAPISet.IPAddress))
                {
                    restartLive(uv.viewNum);
                }
            }
        }
        #endregion
    }
}

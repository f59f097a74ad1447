using System;
using System.Collections.Generic;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: the HTTP/CGI requests (ClsCGIDecode) and the cameras or recorders they assign.
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>
        /// Describe:
        ///          CGI受信サーバ作成. LoadViewSetting gives it its address and port and starts it.
        /// </summary>
        private void opeStartServer()
        {
            CgiDecoeder = new ClsCGIDecode(MonitorWindowNumber);
            CgiDecoeder.CGIErrorEvent += new MyErrorHandler(CGI_ErrorEvent);
            CgiDecoeder.PSAPISettingEvent += new MyPSAPISetHandler(CgiDecoeder_PSAPISettingEvent);
            CgiDecoeder.MonDivEvent += new MyMonitorSetHandler(CgiDecoeder_MonDivEvent);
            CgiDecoeder.MonInfoEvent += new MyMonitorInfoHandler(CgiDecoeder_MonInfoEvent);
            CgiDecoeder.SyncPlayInfoEvent += new MySyncPlayInfoHandler(CgiDecoeder_SyncPlayInfoEvent);
            CgiDecoeder.AVMDInfoEvent += new MyAVMDInfoHandler(CgiDecoeder_AVMDInfoEvent);
            CgiDecoeder.MonitorOffEvent += new MyMonitorOffHandler(CgiDecoeder_MonitorOffEvent);
            CgiDecoeder.AudioEvent += new MyAudioHandler(CgiDecoeder_AudioEvent);
            CgiDecoeder.TourStatusEvent += new MyTourStatusHandler(CgiDecoeder_TourStatusEvent);
        }

        /// <summary>
        /// Describe:
        ///          カメラ/レコーダ設定受信ハンドラ (LIVE, PLAY)
        /// </summary>
        private void CgiDecoeder_PSAPISettingEvent(object sender, Dictionary<int, ClsPSAPISetting> MonSetInf)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_PSAPISettingEvent", LogLevel.DEBUG);
            // The decoder empties the dictionary afterwards, so the views are set synchronously.
            if (this.Dispatcher.CheckAccess())
            {
                opePSAPISetting(MonSetInf);
                return;
            }
            Action act = delegate
            {
                opePSAPISetting(MonSetInf);
            };
            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Describe:
        ///          Gives each view its camera or recorder: the view's connection is released, the
        ///          settings applied, and live (no PLAYCMD) or playback from TIME started by
        ///          opeStartDispView. A view not shown starts when the division shows it.
        /// </summary>
        private void opePSAPISetting(Dictionary<int, ClsPSAPISetting> MonSetInf)
        {
            foreach (KeyValuePair<int, ClsPSAPISetting> pair in MonSetInf)
            {
                int viewNum = pair.Key;
                ClsPSAPISetting setting = pair.Value;
                UserView Control = UserViewCtrls[viewNum];

                // Parameters without a position (PORT, HEALTH, ... alone) assign nothing.
                if (string.IsNullOrEmpty(setting.IPAddress))
                {
                    OutputLog.OutputLog("[Error]CgiDecoeder_PSAPISettingEvent viewNum[" + viewNum + "] without address", LogLevel.DEBUG);
                    continue;
                }

                if (Control.ConnectFlg) DisConnect(viewNum);
                SettingDisp(viewNum);

                Control.ViewPSAPISet = setting;
                setStreamNum(Now_Div_Id, viewNum, setting.StreamFormat, setting.IPAddress, setting.CHNo);
                setQuickSyncVideo(viewNum);
                setDispMode(viewNum);
                setH264ColorRangeMode(viewNum);
                Control.setPSAPI(setting);
                setDecResolutionMode(viewNum);

                // A LIVE request carries neither PLAYCMD nor TIME.
                int playIcon;
                switch (setting.PLAYCMD)
                {
                    case STR_BPLAY:
                        playIcon = (int)ENUM_PLAYICON.REVERSE;
                        break;
                    case STR_PAUSE:
                        playIcon = (int)ENUM_PLAYICON.PAUSE;
                        break;
                    case STR_FF:
                        playIcon = (int)ENUM_PLAYICON.FOWARDSTEP;
                        break;
                    case STR_REW:
                        playIcon = (int)ENUM_PLAYICON.REVERSESTEP;
                        break;
                    default:
                        playIcon = (setting.PLAYCMD == null && setting.TIME == null) ? (int)ENUM_PLAYICON.STOP : (int)ENUM_PLAYICON.NORMAL;
                        break;
                }
                // Without TIME, playback goes on from the frame time DisConnect kept.
                if (!string.IsNullOrEmpty(setting.TIME)) Control.SpecialPlayTime = setting.TIME;
                Control.setPlayIconState(playIcon, setting.STEP);
                Control.BeforeConnectFlg = true;
            }
            opeStartDispView();
        }
    }
}

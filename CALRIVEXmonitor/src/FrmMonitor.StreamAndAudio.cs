using System;
using System.Windows;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: the stream and decoder settings handed to a tile before it plays, the release
    /// of a live connection, and audio (tile 1 only).
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        private const int STREAM_FORMAT_H264 = 3;

        #region stream settings
        /// <summary>The JPEG/MPEG-4/H.264 resolutions of the current division.</summary>
        private void setResolutionALL(int viewNum)
        {
            int idx = ClsMonitorLayout.DivIndex(Now_Div_Id);
            UserViewCtrls[viewNum].JPEGResolution = m_JpegResolution[idx];
            UserViewCtrls[viewNum].MPEG4Resolution = m_Mpeg4Resolution[idx];
            UserViewCtrls[viewNum].H264Resolution = m_H264Resolution[idx];
        }

        /// <summary>
        /// The stream the tile asks for: for H.264 the division's stream (Monitor\H264StreamNo), at
        /// most the number of streams the camera has (ImageInfoList); stream 1 otherwise.
        /// </summary>
        private void setStreamNum(DIV div, int viewNum, int streamFormat, string ipAddress, int channel)
        {
            int stream = streamFormat == STREAM_FORMAT_H264 ? m_H264StreamNo[ClsMonitorLayout.DivIndex(div)] : 1;
            ClsImageInfo info = ImageInfoList == null ? null : ImageInfoList.Find(x => x.IPAddress == ipAddress && x.Channel == channel);
            if (info != null && 0 < info.MaxStreamNum && info.MaxStreamNum < stream)
            {
                stream = info.MaxStreamNum;
            }
            UserViewCtrls[viewNum].StreamNumber = stream;
        }

        private void setDispMode(int viewNum)
        {
            UserViewCtrls[viewNum].DispMode = IniSettings.DispMode;
        }

        private void setH264ColorRangeMode(int viewNum)
        {
            UserViewCtrls[viewNum].H264ColorRangeMode = IniSettings.H264ColorRangeMode;
        }

        private void setDecResolutionMode(int viewNum)
        {
            UserViewCtrls[viewNum].DecResolutionMode = IniSettings.DecResolutionMode;
        }

        private void setLiveRate(int viewNum)
        {
            UserViewCtrls[viewNum].TransFrameRate = m_LiveRate;
        }

        private void setPlayRate(int viewNum)
        {
            UserViewCtrls[viewNum].TransFrameRate = m_PlayRate;
        }

        /// <summary>The tile's own receive ports: MPEG-4 on the first, H.264 on the second.</summary>
        private void setMpeg4H264Port(int viewNum)
        {
            UserViewCtrls[viewNum].MPEG4Port = _mpeg4PortNumber[viewNum];
            UserViewCtrls[viewNum].H264Port = _mpeg4PortNumber[viewNum] + 1;
        }

        /// <summary>Hardware H.264 decoding when the INI file asks for it and Windows is 6.1 or later.</summary>
        private void setQuickSyncVideo(int viewNum)
        {
            bool osOk = _osVersion[0] > 6 || (_osVersion[0] == 6 && _osVersion[1] >= 1);
            UserViewCtrls[viewNum].H264DecType = (IniSettings.QuickSyncVideo == 1 && osOk) ? 1 : 0;
        }

        /// <summary>Software decoding (synchronised playback).</summary>
        private void clearQuickSyncVideo(int viewNum)
        {
            UserViewCtrls[viewNum].H264DecType = 0;
        }

        private void opeSetSmoothLive(int viewNum)
        {
            UserViewCtrls[viewNum].FastLiveMode = mSmoothFastLive;
        }

        private void opeSetSmoothFastPlay(int viewNum)
        {
            UserViewCtrls[viewNum].FastPlayMode = mSmoothFastPlay;
        }

        private void opeSetDecBufferNum(int viewNum)
        {
            UserViewCtrls[viewNum].DecBufferNum = mDecBufferNum;
        }

        /// <summary>The privacy masks of the camera; a failure is logged and live view goes on.</summary>
        private void usrViewWrap_opeSetPrivacyMask(UserView uv, string ipAddress, int channel)
        {
            try
            {
                uv.opeSetPrivacyMask(ipAddress, channel);
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[Error]usrViewWrap_opeSetPrivacyMask viewNum[" + uv.viewNum + "] " + ex.Message, LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Releases the tile's live connection, shared per camera address with opeLiveLocal: a tile
        /// of several on one address only disconnects, the last one closes it.
        /// </summary>
        private void DisConnectHDR(int viewNum)
        {
            UserView uv = UserViewCtrls[viewNum];
            string ip = uv.IPAddr;
            OutputLog.OutputLog("[CALL]DisConnectHDR viewNum[" + viewNum + "] IPA[" + ip + "]", LogLevel.DEBUG);
            if (ip != null && LiveHDRManageIPA.ContainsKey(ip) && LiveHDRManageIPA[ip] > 0)
            {
                uv.DisConnect();
                LiveHDRManageIPA[ip]--;
                return;
            }
            uv.Close();
            if (ip != null)
            {
                LiveHDRManageIPA.Remove(ip);
                LiveHDRManageUID.Remove(ip);
            }
        }
        #endregion

        #region audio
        /// <summary>Audio of tile 1: what its camera allows shows on the toolbar; reception starts muted.</summary>
        private void opeAudioCheck(int viewNum)
        {
            if (viewNum != 0)
            {
                return;
            }
            UserView uv = UserViewCtrls[viewNum];
            bool recep = uv.AudioRecep != null && uv.checkAudioRecep();
            bool trans = uv.AudioTrans != null && uv.checkAudioTrans();
            uv.AudioRcvEnable = recep ? 1 : 0;
            uv.AudioRcvMute = 1;
            uv.AudioRcvMarkVisible = Visibility.Hidden;
            uv.AudioRcvErrorMarkVisible = Visibility.Hidden;
            uv.AudioSndMarkVisible = Visibility.Hidden;
            uv.AudioSndErrorMarkVisible = Visibility.Hidden;
            Btn_AudioRcvMarkVisible = recep ? Visibility.Visible : Visibility.Hidden;
            Btn_AudioSndMarkVisible = trans ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>Stops sending and mutes reception of the tile.</summary>
        private void opeAudioStop(int viewNum)
        {
            UserView uv = UserViewCtrls[viewNum];
            if (uv.AudioSndMarkVisible == Visibility.Visible)
            {
                uv.AudioSend(0);
                uv.AudioSndMarkVisible = Visibility.Hidden;
            }
            if (uv.AudioRcvMarkVisible == Visibility.Visible)
            {
                uv.AudioRcvMute = 1;
                uv.AudioRcvMarkVisible = Visibility.Hidden;
            }
            uv.AudioRcvErrorMarkVisible = Visibility.Hidden;
            uv.AudioSndErrorMarkVisible = Visibility.Hidden;
        }

        /// <summary>Reception failed (true: error mark) or is not possible (false: no mark); either way muted.</summary>
        private void opeAudioRcvError(UserView uv, bool isError)
        {
            uv.AudioRcvMute = 1;
            uv.AudioRcvMarkVisible = Visibility.Hidden;
            uv.AudioRcvErrorMarkVisible = isError ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>Sending failed (true: error mark) or is not possible (false: no mark); either way stopped.</summary>
        private void opeAudioSndErrorMark(UserView uv, bool isError)
        {
            if (uv.AudioSndMarkVisible == Visibility.Visible)
            {
                uv.AudioSend(0);
            }
            uv.AudioSndMarkVisible = Visibility.Hidden;
            uv.AudioSndErrorMarkVisible = isError ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>No sending in playback: sending stops and the send buttons go.</summary>
        private void opeAudioSendBtnHidden(int viewNum)
        {
            if (viewNum != 0)
            {
                return;
            }
            opeAudioSndErrorMark(UserViewCtrls[viewNum], false);
            Btn_AudioSndMarkVisible = Visibility.Hidden;
        }

        /// <summary>The reception mark follows what the tile's camera allows.</summary>
        private void opeAudioRcvBtnVisible(int viewNum)
        {
            if (viewNum != 0)
            {
                return;
            }
            UserView uv = UserViewCtrls[viewNum];
            Btn_AudioRcvMarkVisible = (uv.AudioRecep != null && uv.checkAudioRecep()) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>Starts sending audio to the camera of tile 1 (live only).</summary>
        private void Btn_AudioSend_On_Click(object sender, RoutedEventArgs e)
        {
            UserView uv = UserViewCtrls[0];
            if (Btn_AudioSndMarkVisible != Visibility.Visible || !uv.ConnectFlg || uv.getPlayIconState != (int)ENUM_PLAYICON.STOP)
            {
                return;
            }
            if (uv.AudioSend(1) == 0)
            {
                uv.AudioSndMarkVisible = Visibility.Visible;
                uv.AudioSndErrorMarkVisible = Visibility.Hidden;
            }
            else
            {
                opeAudioSndErrorMark(uv, true);
            }
        }

        private void Btn_AudioSend_Off_Click(object sender, RoutedEventArgs e)
        {
            opeAudioSndErrorMark(UserViewCtrls[0], false);
        }
        #endregion
    }
}

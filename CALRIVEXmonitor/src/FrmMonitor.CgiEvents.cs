/*
 * Applies commands decoded from the CGI interface to the monitor window: OSD text and alarm
 * borders per view, division and pattern changes, synchronized playback requests, AVMD detection,
 * monitor off, audio marks, tour status and error forwarding. Most handlers re-run themselves on
 * the window's Dispatcher with a synchronous Invoke, so the raising thread waits until the views
 * are updated. A division change rebuilds the layout and then calls opeStartDispView, which
 * restarts each visible view whose BeforeConnectFlg was set, as opeStopDispView does when it stops
 * a view, so stop and start work as a pair. Synchronized playback shares state across views:
 * SyncPlayManageIPAddr counts the extra views attached to one IP's connection, MaskTable
 * accumulates a channel mask per IP, and OnSyncPlayViewList and SyncPlayReadyViewList pick the
 * view whose play mode is applied to the rest. Sync requests and errors leave through
 * mc.sendmessage, stamped with MonitorWindowNumber.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.XML;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.RemoteTransObject;
using System.Collections.Generic;
using CALRIVEX.monitor.WriteLog;
using System.Windows.Documents;
using System.Management;
using System.Windows.Controls;

namespace CALRIVEX.monitor
{
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>
        /// Describe:
        ///          UserView情報受信ハンドラ
        /// </summary>
        private void CgiDecoeder_MonInfoEvent(object sender, Dictionary<int, clsMonDisp> MonDispList)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_MonInfoEvent", LogLevel.DEBUG);
            // The whole update is built as one delegate and run on the window's dispatcher at the
            // end of the method, so every UserView call below happens on the window thread.
            Action act = delegate
            {
                // Each key of MonDispList is used directly as the view index into UserViewCtrls.
                foreach (var vType in MonDispList.Keys)
                {
                    // When flgUseMonToCon is false the loop stops before the first view, so no OSD
                    // or alarm change from this event is applied.
                    if (!flgUseMonToCon)
                    {
                        break;
                    }

                    // The try wraps one view at a time, so an exception on one key is logged and
                    // the remaining keys are still processed.
                    try
                    {
                        //Title
                        if (!string.IsNullOrEmpty(MonDispList[vType].TITLE))
                        {
                            // OSD slot 1 carries the title; slots 2 and 3 below carry the screen
                            // ID and the camera title in the same pattern.
                            UserViewCtrls[vType].setOSDonView(1, MonDispList[vType].TITLE);
                        }
                        else
                        {
                            // An empty incoming title clears slot 1 only when the view currently
                            // shows one, so no TitleOperation call is made for an already empty
                            // slot.
                            string nowTitle = UserViewCtrls[vType].GetTitle(1);
                            if (!String.IsNullOrEmpty(nowTitle))
                            {
                                // TitleOperation with an empty string and zero values serves as
                                // the clear for slot 1, keeping the view's current osdFontSize.
                                UserViewCtrls[vType].TitleOperation(1, 0, "", 0, 0, 0, "Arial", UserViewCtrls[vType].osdFontSize, 0, 0, 0);
                            }
                        }

                        //ScreenID
                        if (!string.IsNullOrEmpty(MonDispList[vType].ScreenID))
                        {
                            // Same rule as the title: a non-empty screen ID is written to slot 2.
                            UserViewCtrls[vType].setOSDonView(2, MonDispList[vType].ScreenID);
                        }
                        else
                        {
                            // An empty screen ID clears slot 2 only if the view currently shows
                            // text there.
                            string nowScreenID = UserViewCtrls[vType].GetTitle(2);
                            if (!String.IsNullOrEmpty(nowScreenID))
                            {
                                UserViewCtrls[vType].TitleOperation(2, 0, "", 0, 0, 0, "Arial", UserViewCtrls[vType].osdFontSize, 0, 0, 0);
                            }
                        }

                        //CameraTitle
                        if (!string.IsNullOrEmpty(MonDispList[vType].CameraTitle))
                        {
                            // A non-empty camera title is written to slot 3.
                            UserViewCtrls[vType].setOSDonView(3, MonDispList[vType].CameraTitle);
                        }
                        else
                        {
                            // An empty camera title clears slot 3 only if the view currently shows
                            // text there.
                            string nowCameraTitle = UserViewCtrls[vType].GetTitle(3);
                            if (!String.IsNullOrEmpty(nowCameraTitle))
                            {
                                UserViewCtrls[vType].TitleOperation(3, 0, "", 0, 0, 0, "Arial", UserViewCtrls[vType].osdFontSize, 0, 0, 0);
                            }
                        }

                        //Alarm
                        if (!string.IsNullOrEmpty(MonDispList[vType].ALARM))
                        {
                            // Unlike the three OSD slots, an empty ALARM is not cleared: the
                            // current border is left as it is.
                            setAlarmBorder(vType, MonDispList[vType].ALARM);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged at DEBUG level and the loop continues with the next
                        // view.
                        OutputLog.OutputLog("[Error]CgiDecoeder_MonInfoEvent occured Exception" + ex.Message, LogLevel.DEBUG);
                    }
                }
            };

            // Invoke is synchronous, so the handler returns only after every view in MonDispList
            // has been handled.
            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Describe:
        ///           分割パターン受信ハンドラ
        /// </summary>
        private void CgiDecoeder_MonDivEvent(object sender, clsCGIParts MonDivState)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_MonDivEvent", LogLevel.DEBUG);
            // The CGI events arrive on the listener thread; the tiles are changed on the window's.
            if (!this.Dispatcher.CheckAccess())
            {
                // Re-enters this same method on the dispatcher thread and returns, so everything
                // below runs on the window thread.
                this.Dispatcher.Invoke(new Action(() => CgiDecoeder_MonDivEvent(sender, MonDivState)));
                return;
            }

            // Set only when the division is actually switched; passed to Chg_DispPattern as its
            // second argument.
            var isChgDivide_Count = false;

            // In face mode the face frames on view 0 are cleared before any layout change.
            if (this._isFace) this.UserViewCtrls[0].ClearAllFaceFrame();

            int divNonUseViewNo_Temp;
            // SCREEN is parsed as an integer and mapped to a DIV by chgDIVID; a non-numeric or
            // empty SCREEN skips the division change but the pattern below is still handled.
            if (int.TryParse(MonDivState.SCREEN, out divNonUseViewNo_Temp))
            {
                DIV nextDiv = chgDIVID(divNonUseViewNo_Temp);

                // Div_Show runs only when the division differs from Now_Div_Id, so repeating the
                // current division changes nothing here.
                if (Now_Div_Id != nextDiv)
                {
                    isChgDivide_Count = true;
                    Div_Show(nextDiv);
                    // The decoder's stored SCREEN is updated only on an actual change.
                    CgiDecoeder.MonDivInfo.SCREEN = MonDivState.SCREEN;
                }
            }

            if (!string.IsNullOrEmpty(MonDivState.PATTERN))
            {
                // An empty PATTERN is not applied to the view layout.
                Chg_DispPattern(MonDivState.PATTERN, isChgDivide_Count);
            }
            // PATTERN is stored in MonDivInfo even when empty, so an empty pattern overwrites the
            // previously stored one, unlike SCREEN.
            CgiDecoeder.MonDivInfo.PATTERN = MonDivState.PATTERN;

            // The layout is updated before the fisheye and setup steps and before
            // opeStartDispView, which chooses by IsVisible which views to restart.
            CallUpdateLayout();

            DivChangeFisheye();

            DivChangedSetup();

            if (this.Dispatcher.CheckAccess())
            {
                opeStartDispView();

                return;
            }
            Action act = delegate
             {
                opeStartDispView();
            };
            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Runs UpdateLayout on the window thread, directly when already there, otherwise through a
        /// synchronous Invoke.
        /// </summary>
        private void CallUpdateLayout()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.UpdateLayout();
                return;
            }

            Action act = delegate
             {
                 this.UpdateLayout();
             };

            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Describe:
        ///          再生UserView通知(停止)
        /// </summary>
        private void opeStopDispView(int viewNum)
        {

            OutputLog.OutputLog("[Call]opeStopDispView", LogLevel.DEBUG);
            // viewNum indexes UserViewCtrls directly.
            UserView Control = this.UserViewCtrls[viewNum];

            // Hidden views are left untouched, including their ConnectFlg and BeforeConnectFlg, so
            // they are not restarted later either.
            if (!(Control.IsVisible)) return;

            // The STOP icon marks a live view; any other icon state is treated as playback.
            int playIconState = Control.getPlayIconState;

            //ライブ
            if (playIconState == (int)ENUM_PLAYICON.STOP)
            {
                // A live view that is not connected returns without setting BeforeConnectFlg, so
                // opeStartDispView will not reconnect it.
                if (Control.ConnectFlg)
                {
                    opeAudioStop(Control.viewNum);
                    Control.PlayControl(1, 1, 0);
                    OutputLog.OutputLog("opeStopDispView:viewNum[" + viewNum + "] DisConnectHDR()", LogLevel.DEBUG);
                    // The order is audio stop, play control, HDR disconnect, then image clear.
                    DisConnectHDR(viewNum);
                    Control.ClearImage();
                    Control.ConnectFlg = false;
                    // BeforeConnectFlg marks the view for reconnection by the next
                    // opeStartDispView call, which clears the flag again.
                    Control.BeforeConnectFlg = true;
                }
                return;
            }

            //再生
            if (!(Control.ConnectFlg))
            {
                // A playback view that is not connected returns without setting BeforeConnectFlg.
                return;
            }
            // The play timer is stopped before the frame time is read for resuming.
            Control.playTimerEnabled(false);

            //再開用に現在のフレーム時刻を保持
            if (flgUseMonToCon)
            {
                // Only when flgUseMonToCon is set: the frame time is cut to the length of
                // TIME_FORMAT_TEXT. Example: with a format of N characters and a longer frame
                // time, the first N characters are kept; a shorter frame time sets SpecialPlayTime
                // to null, and opeStartDispView then skips restarting playback for this view.
                string frameTime = Control.GetFrameTime;
                if (frameTime.Length >= TIME_FORMAT_TEXT.Length)
                {
                    Control.SpecialPlayTime = frameTime.Substring(0, TIME_FORMAT_TEXT.Length);
                    // For ASR500 and VISVR devices every space in the kept time is replaced by
                    // 'U'; other device types keep the spaces.
                    if (Control.DeviceType == DeviceType_ASR500)
                    {
                        Control.SpecialPlayTime = Control.SpecialPlayTime.Replace(' ', 'U');
                        OutputLog.OutputLog("### ASR500: SpecialPlayTime" + Control.SpecialPlayTime, LogLevel.DEBUG);
                    }
                    else if (Control.DeviceType == DeviceType_VISVR)
                    {
                        Control.SpecialPlayTime = Control.SpecialPlayTime.Replace(' ', 'U');
                        OutputLog.OutputLog("### VISVR: SpecialPlayTime" + Control.SpecialPlayTime, LogLevel.DEBUG);
                    }
                }
                else
                {
                    Control.SpecialPlayTime = null;
                }
            }

            //同時再生->Stop
            if (Control.getSyncMarkVisible == System.Windows.Visibility.Visible)
            {
                // A view in synchronized playback shares one connection per IP address, and
                // SyncPlayManageIPAddr holds how many extra views are attached to it.
                Control.PlayControl((int)ENUM_PSAPI.STOP, 1, (int)ENUM_PLAY.PLAY);
                Control.ClearImage();

                var playIPAddr = Control.IPAddr;
                if (SyncPlayManageIPAddr.ContainsKey(playIPAddr))
                {
                    // Example: with a count of 2 this view only disconnects and the count drops to
                    // 1; with 0 it is the last view, so the connection is closed and the IP entry
                    // removed.
                    if (SyncPlayManageIPAddr[playIPAddr] > 0)
                    {
                        Control.DisConnect();
                        SyncPlayManageIPAddr[playIPAddr] = SyncPlayManageIPAddr[playIPAddr] - 1;
                    }
                    else
                    {
                        Control.Close();
                        SyncPlayManageIPAddr.Remove(playIPAddr);
                    }
                }
                else
                {
                    // An IP without an entry is closed outright.
                    Control.Close();
                }
            }
            //単独再生->Stop
            else
            {
                // Single playback always closes its own connection.
                Control.PlayControl((int)ENUM_PSAPI.STOP, 1, (int)ENUM_PLAY.PLAY);
                Control.ClearImage();
                Control.Close();
            }

            // Both playback paths end with the view marked for restart by opeStartDispView.
            Control.BeforeConnectFlg = true;
            Control.ConnectFlg = false;
        }

        /// <summary>
        /// Describe:
        ///          再生UserView通知(開始)
        /// </summary>
        private void opeStartDispView()
        {
            // tmpStart holds the current view's Open or Connect result, where -1 or below means
            // failure; after the loop it is reused as a view index for the sync-play restart.
            int tmpStart = -1;
            // Set when any view takes the synchronized playback path, which enables the second
            // pass after the loop.
            bool blnSyncPlay = false;
            OutputLog.OutputLog("[Call]opeStartDispView", LogLevel.DEBUG);
            
            // Maps each IP opened in this call to the handle Open returned, so later views of the
            // same IP attach with Connect instead of opening again; a failed handle is stored too,
            // and those later views then fail without trying.
            Dictionary<string,int> idicip = new Dictionary<string, int>();

            foreach (UserView Control in UserViewCtrls)
            {
                // The view's layout is updated before IsVisible is read.
                Control.UpdateLayout();
                // Only visible views flagged through BeforeConnectFlg are restarted, and the flag
                // is cleared at once so a later call does not restart them again.
                if (!(Control.IsVisible) || !(Control.BeforeConnectFlg)) continue;

                Control.BeforeConnectFlg = false;

                int playIconState = Control.getPlayIconState;

                //ライブ
                if (playIconState == (int)ENUM_PLAYICON.STOP)
                {
                    // Live path: resolution, rate and port are set before opeLiveLocal, and the
                    // loop then moves to the next view.
                    setResolutionALL(Control.viewNum);
                    setLiveRate(Control.viewNum);
                    setMpeg4H264Port(Control.viewNum);

                    // Multicast(AutoStart)/InetMode設定
                    Control.setMulticastAutoStartAndInetMode();

                    // The privacy mask is applied with the view's IP and display channel before
                    // live start.
                    usrViewWrap_opeSetPrivacyMask(Control, Control.IPAddr, Control.DispCH);
                    opeLiveLocal(Control.viewNum, false);

                    continue;
                }

                //再生日時が未設定の場合は再生しない
                if (string.IsNullOrEmpty(Control.SpecialPlayTime))
                    continue;

                // Playback without the sync mark opens its own connection.
                if (Control.getSyncMarkVisible != System.Windows.Visibility.Visible)
                {
                    //特殊再生時のプライバシーマスク
                    if (blnPrivacyMaskOnPlay) Control.opeSetPrivacyMaskOnPlay();

                    opeSetSmoothFastPlay(Control.viewNum);
                    // Open returns a handle; values above -1 mean success.
                    tmpStart = Control.Open();
                }
                else
                {
                    //同時再生
                    blnSyncPlay = true;

                    // The first view of an IP opens the connection and registers the IP with a
                    // count of 0 in SyncPlayManageIPAddr.
                    if (!idicip.ContainsKey(Control.IPAddr))
                    {
                        //新規IP
                        opeSetSmoothFastPlay(Control.viewNum);
                        tmpStart = Control.Open();
                        idicip[Control.IPAddr] = tmpStart;

                        if (tmpStart > -1)
                        {
                            this.SyncPlayManageIPAddr[Control.IPAddr] = 0;
                            Control.ConnectFlg = true;

                            // Builds this IP's channel mask: the character at position DispCH-1 is
                            // set to ASCII '1'. Example: DispCH 3 sets the third character; a
                            // DispCH beyond the mask length leaves the mask unchanged.
                            var strMask = STR_SYNC_PLAYMASK;
                            var bytMask = System.Text.Encoding.ASCII.GetBytes(strMask);
                            if ((Control.DispCH - 1) < bytMask.Length)
                                bytMask[Control.DispCH - 1] = 0x31;
                            strMask = System.Text.Encoding.ASCII.GetString(bytMask);
                            //1開始の表示画面CH-1が同時再生順番CH(0開始)に対応する
                            this.MaskTable[Control.IPAddr] = strMask;
                        }
                    }
                    else
                    {
                        //登録済みIP=別CH表示
                        var handle = idicip[Control.IPAddr];
                        // A later view of the same IP reuses the stored handle; if the first Open
                        // failed, tmpStart takes that failure value and nothing is connected.
                        tmpStart = handle;
                        if (handle > -1)
                        {
                            opeSetSmoothFastPlay(Control.viewNum);
                            // Connect attaches this view to the existing connection; on success
                            // the IP's count rises by one, matching the decrement in
                            // opeStopDispView and MonitorOff.
                            tmpStart = Control.Connect(handle);

                            if (tmpStart > -1)
                            {

                                this.SyncPlayManageIPAddr[Control.IPAddr]++;
                                Control.ConnectFlg = true;

                                // This view's channel is added to the mask already stored for the
                                // IP, so all channels shown for that IP accumulate in one string.
                                var strMask = MaskTable[Control.IPAddr];
                                var bytMask = System.Text.Encoding.ASCII.GetBytes(strMask);
                                if ((Control.DispCH - 1) < bytMask.Length)
                                    bytMask[Control.DispCH - 1] = 0x31;
                                strMask = System.Text.Encoding.ASCII.GetString(bytMask);
                                this.MaskTable[Control.IPAddr] = strMask;
                            }
                        }
                    }

                }

                //正常に再生が行えてから設定などを行う
                if (tmpStart > -1)
                {
                    // Resolution, play rate and port are set for every successfully started
                    // playback view, sync or not.
                    setResolutionALL(Control.viewNum);
                    setPlayRate(Control.viewNum);
                    setMpeg4H264Port(Control.viewNum);

                    // Only non-sync views start playing here; sync views are played in the second
                    // pass after the loop.
                    if (Control.getSyncMarkVisible != System.Windows.Visibility.Visible)
                    {
                        VEStart(Control.viewNum, false);
                        // For VISVR the camera ID is looked up with the current UTC time before
                        // Play.
                        if (Control.DeviceType == DeviceType_VISVR) Control.curVISVRCamID = RecRdd_GetVISVRCamID(Control.IPAddr, Control.HttpPort, Control.DispCH, System.DateTime.UtcNow);
                        // Playback starts at SpecialPlayTime on the view's display channel.
                        Control.Play(Control.DispCH, Control.SpecialPlayTime, 0);

                        //再生時のアイコン設定
                        if (Control.DeviceType == 0)
                        {
                            // Device type 0 always restarts in normal forward play and reports
                            // CGIPLAYStatus[1] to the decoder, whatever icon state was held before
                            // stopping.
                            UserViewCtrls[Control.viewNum].setPlayIconState((int)ENUM_PLAYICON.NORMAL, 0);
                            CgiDecoeder.setPlayState(Control.viewNum, CgiDecoeder.CGIPLAYStatus[1]);
                        }
                        else
                        {
                            // Other devices restore the icon state held before stopping: VEStop
                            // for reverse and step states, VEStart with true for pause, then the
                            // matching PlayControl; NORMAL falls to default and keeps the forward
                            // play started by Play.
                            if (playIconState == (int)ENUM_PLAYICON.REVERSE || playIconState == (int)ENUM_PLAYICON.REVERSESTEP || playIconState == (int)ENUM_PLAYICON.FOWARDSTEP) VEStop(Control.viewNum);
                            if (playIconState == (int)ENUM_PLAYICON.PAUSE) VEStart(Control.viewNum, true);

                            switch (playIconState)
                            {
                                case (int)ENUM_PLAYICON.REVERSE:
                                    Control.PlayControl((int)ENUM_PSAPI.REVERSE, 1, (int)ENUM_PLAY.PLAY);
                                    break;
                                case (int)ENUM_PLAYICON.PAUSE:
                                    Control.PlayControl((int)ENUM_PSAPI.PAUSE, 1, (int)ENUM_PLAY.PLAY);
                                    break;
                                case (int)ENUM_PLAYICON.FOWARDSTEP:
                                    // Step modes pass the view's step size instead of 1.
                                    Control.PlayControl((int)ENUM_PSAPI.FOWORD, Control.getPlayStep, (int)ENUM_PLAY.PLAY);
                                    break;
                                case (int)ENUM_PLAYICON.REVERSESTEP:
                                    Control.PlayControl((int)ENUM_PSAPI.REVERSE, Control.getPlayStep, (int)ENUM_PLAY.PLAY);
                                    break;
                                default:
                                    break;
                            }
                        }

                        // SpecialPlayTime is cleared once used, so a later call does not restart
                        // from the same time unless opeStopDispView stores a new one.
                        Control.SpecialPlayTime = null;
                        Control.playTimerEnabled(true);

                        Control.ConnectFlg = true;
                    }

                    // A started view skips the PSAPI steps below.
                    continue;
                }

                // Reached when the start failed: a view with a PSAPI IP address is reconfigured
                // from ViewPSAPISet and started with opeLiveLocal; without one it is left as is.
                if (string.IsNullOrEmpty(Control.ViewPSAPISet.IPAddress))
                    continue;

                // The stream number is set for the current division from the view's PSAPI format,
                // IP and channel.
                setStreamNum(Now_Div_Id, Control.viewNum, Control.ViewPSAPISet.StreamFormat, Control.ViewPSAPISet.IPAddress, Control.ViewPSAPISet.CHNo);

                setQuickSyncVideo(Control.viewNum);
                setDispMode(Control.viewNum);
                // RGBレンジ設定
                setH264ColorRangeMode(Control.viewNum);

                // The PSAPI settings are applied after the display and color range modes and
                // before the decoder resolution mode and opeLiveLocal.
                Control.setPSAPI(Control.ViewPSAPISet);

                setDecResolutionMode(Control.viewNum);

                opeLiveLocal(Control.viewNum);
            }

            //同時複数再生
            if (blnSyncPlay)
            {
                // Second pass: each connected view that still has a SpecialPlayTime is played;
                // non-sync views started above have already cleared theirs.
                foreach (UserView Control in UserViewCtrls)
                {
                    if (Control.ConnectFlg)
                    {
                        if (!string.IsNullOrEmpty(Control.SpecialPlayTime))
                        {
                            // The accumulated mask is applied once per IP, to the first view found
                            // for it, then removed so other views of that IP do not set it again.
                            if (this.MaskTable.ContainsKey(Control.IPAddr))
                            {
                                var tmpStr = MaskTable[Control.IPAddr];
                                Control.MultiScreenChannel = tmpStr;//指定CH以外の画面を黒くする設定
                                this.MaskTable.Remove(Control.IPAddr);
                            }

                            // VEStart, the VISVR camera lookup and Play follow the same order as
                            // in single playback.
                            VEStart(Control.viewNum, false);
                            if (Control.DeviceType == DeviceType_VISVR) Control.curVISVRCamID = RecRdd_GetVISVRCamID(Control.IPAddr, Control.HttpPort, Control.DispCH, System.DateTime.UtcNow);
                            Control.Play(Control.DispCH, Control.SpecialPlayTime, 0);

                            Control.playTimerEnabled(true);
                        }
                    }
                }

                // The reference view is the first entry of OnSyncPlayViewList, otherwise of
                // SyncPlayReadyViewList; with both empty the method logs and returns without
                // restoring play modes.
                if (OnSyncPlayViewList.Count > 0)
                    tmpStart = OnSyncPlayViewList[0];
                else if (SyncPlayReadyViewList.Count > 0)
                    tmpStart = SyncPlayReadyViewList[0];
                else{
                    OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay Not SyncPlay", LogLevel.DEBUG);
                    return;
                }

                // The reference view's icon state is applied to the sync views; REVERSE and
                // REVERSESTEP give gyakuStep 1, every other state 0, and both values go to
                // opeGetRestrtTime.
                var gyaku = UserViewCtrls[tmpStart].getPlayIconState;

                var gyakuStep = 0;
                if (gyaku == (int)ENUM_PLAYICON.REVERSE || gyaku == (int)ENUM_PLAYICON.REVERSESTEP)
                    gyakuStep = 1;

                opeGetRestrtTime(gyaku, gyakuStep);

                // Only views in OnSyncPlayViewList are set here; unlike the single-view path,
                // NORMAL sends an explicit forward PlayControl, and each case reports its
                // CGIPLAYStatus entry, 1 to 5, to the decoder.
                foreach (var ctrlID in this.OnSyncPlayViewList)
                {
                    if (gyaku == (int)ENUM_PLAYICON.REVERSE || gyaku == (int)ENUM_PLAYICON.REVERSESTEP || gyaku == (int)ENUM_PLAYICON.FOWARDSTEP) VEStop(ctrlID);
                    if (gyaku == (int)ENUM_PLAYICON.PAUSE) VEStart(ctrlID, true);
                    switch (gyaku)
                    {
                        case (int)ENUM_PLAYICON.NORMAL:
                            UserViewCtrls[ctrlID].PlayControl((int)ENUM_PSAPI.FOWORD, 1, (int)ENUM_PLAY.PLAY);
                            CgiDecoeder.setPlayState(ctrlID, CgiDecoeder.CGIPLAYStatus[1]);
                            break;
                        case (int)ENUM_PLAYICON.REVERSE:
                            UserViewCtrls[ctrlID].PlayControl((int)ENUM_PSAPI.REVERSE, 1, (int)ENUM_PLAY.PLAY);
                            CgiDecoeder.setPlayState(ctrlID, CgiDecoeder.CGIPLAYStatus[2]);
                            break;
                        case (int)ENUM_PLAYICON.PAUSE:
                            UserViewCtrls[ctrlID].PlayControl((int)ENUM_PSAPI.PAUSE, 1, (int)ENUM_PLAY.PLAY);
                            CgiDecoeder.setPlayState(ctrlID, CgiDecoeder.CGIPLAYStatus[3]);
                            break;
                        case (int)ENUM_PLAYICON.FOWARDSTEP:
                            UserViewCtrls[ctrlID].PlayControl((int)ENUM_PSAPI.FOWORD, UserViewCtrls[ctrlID].getPlayStep, (int)ENUM_PLAY.PLAY);
                            CgiDecoeder.setPlayState(ctrlID, CgiDecoeder.CGIPLAYStatus[4]);
                            break;
                        case (int)ENUM_PLAYICON.REVERSESTEP:
                            UserViewCtrls[ctrlID].PlayControl((int)ENUM_PSAPI.REVERSE, UserViewCtrls[ctrlID].getPlayStep, (int)ENUM_PLAY.PLAY);
                            CgiDecoeder.setPlayState(ctrlID, CgiDecoeder.CGIPLAYStatus[5]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 同期再生指示受信ハンドラ
        /// </summary>
        private void CgiDecoeder_SyncPlayInfoEvent(object sender, clsSyncPlayInfo SyncPlayInfo)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_SyncPlayInfoEvent", LogLevel.DEBUG);
            // Re-enters on the dispatcher thread so the requests and the stop run on the window
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => CgiDecoeder_SyncPlayInfoEvent(sender, SyncPlayInfo)));
                return;
            }
            // One EventObj is filled per request and sent to mc with this window's
            // MonitorWindowNumber.
            EventObj eObj = new EventObj();

            //対象モニタ指定なし
            if (string.IsNullOrEmpty(SyncPlayInfo.targetMon))
            {
                // Without a target monitor, STOP ends sync play locally and START sends TVIEW_STOP
                // with OnOff false; any other value is only logged.
                if (SyncPlayInfo.SYNCPLAY.Equals(STR_SYNC_STOP))
                {
                    opeSyncPlayStop();
                }
                else if (SyncPlayInfo.SYNCPLAY.Equals(STR_SYNC_START))
                {
                    eObj.FunctionNo = (int)ENUM_CGI_MONITOR_SYNC_PLAY_O.TVIEW_STOP;
                    eObj.OnOff = false;
                    eObj.MonitorWindowNumber = this.MonitorWindowNumber;
                    mc.sendmessage(eObj);
                    eObj = null;
                }
                else
                {
                    OutputLog.OutputLog("[Error]SyncPlay:Invalid Param", LogLevel.ERROR);
                }
            }
            else
            {
                //対象モニタ指定あり
                eObj.SyncTargetMonList = new List<int>();
                if (SyncPlayInfo.SYNCPLAY.Equals(STR_SYNC_STOP))
                {
                    opeSyncPlayStop();
                }
                else if (SyncPlayInfo.SYNCPLAY.Equals(STR_SYNC_START))
                {
                    // targetMon is read as a flag string: each '1' adds its zero-based position as
                    // a monitor index. Example: "0110" yields monitors 1 and 2.
                    for (int idx = 0; idx < SyncPlayInfo.targetMon.Length; idx++)
                    {
                        if (SyncPlayInfo.targetMon[idx].Equals('1'))
                        {
                            eObj.SyncTargetMonList.Add(idx);
                        }
                    }

                    // With no '1' in targetMon, START sends the same TVIEW_STOP message as an
                    // untargeted START.
                    if (eObj.SyncTargetMonList.Count > 0)
                    {
                        eObj.FunctionNo = (int)ENUM_CGI_MONITOR_SYNC_PLAY_O.SyncPlayRequest;
                        eObj.MonitorWindowNumber = this.MonitorWindowNumber;
                        mc.sendmessage(eObj);
                        eObj = null;
                    }
                    else
                    {
                        eObj.FunctionNo = (int)ENUM_CGI_MONITOR_SYNC_PLAY_O.TVIEW_STOP;
                        eObj.OnOff = false;
                        eObj.MonitorWindowNumber = this.MonitorWindowNumber;
                        mc.sendmessage(eObj);
                        eObj = null;
                    }
                }
                else
                {
                    OutputLog.OutputLog("[Error]SyncPlay:Invalid Param", LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// 同期再生停止
        /// </summary>
        private void opeSyncPlayStop()
        {

            OutputLog.OutputLog("[CALL]opeSyncPlayStop", LogLevel.DEBUG);

            int tmpSync;
            // Each view in the active and ready sync lists gets its record status reset to NORMAL
            // before the lists are cleared, since the indexes come from those lists.
            for (int idx = 0; idx < OnSyncPlayViewList.Count; idx++)
            {
                tmpSync = OnSyncPlayViewList[idx];
                UserViewCtrls[tmpSync].OnRecordStatusEnable = (int)ENUM_OnRecordStatus.NORMAL;
            }

            for (int idx = 0; idx < SyncPlayReadyViewList.Count; idx++)
            {
                tmpSync = SyncPlayReadyViewList[idx];
                UserViewCtrls[tmpSync].OnRecordStatusEnable = (int)ENUM_OnRecordStatus.NORMAL;
            }

            // nextDateDic, both lists and the connection state are reset; SyncPlayManageIPAddr and
            // MaskTable are not changed here.
            nextDateDic.Clear();

            OnSyncPlayViewList.Clear();

            SyncPlayReadyViewList.Clear();

            nSyncConnectState = SyncConnectState.NDR;
        }

        /// <summary>
        /// AVMD検知情報受信ハンドラ
        /// </summary>
        private void CgiDecoeder_AVMDInfoEvent(object sender, clsAVMDInfo AVMDInfo)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_AVMDInfoEvent", LogLevel.DEBUG);

            // Only channel 0 is handled; other channels are ignored without a log.
            if (AVMDInfo.chnl == 0)
            {
                // Each det entry switches one intelligent-view area numbered from 1: "TRUE" gives
                // 1, any other string 0. Example: det {"FALSE","TRUE"} sets area 1 to 0 and area 2
                // to 1.
                for (var i = 0; i < AVMDInfo.det.Length; i++)
                {
                    int intCMD = 0;

                    if (AVMDInfo.det[i].Equals("TRUE")) intCMD = 1;

                    // Uses view 0's own dispatcher; the Invoke is synchronous, so the delegate
                    // runs with this iteration's i and intCMD.
                    if (UserViewCtrls[AVMDInfo.chnl].Dispatcher.CheckAccess())
                    {
                        UserViewCtrls[AVMDInfo.chnl].SetIntelligentView(i + 1, intCMD);
                    }
                    else
                    {
                        Action act2 = delegate
                                      {
                                          UserViewCtrls[AVMDInfo.chnl].SetIntelligentView(i + 1, intCMD);
                                      };
                        UserViewCtrls[AVMDInfo.chnl].Dispatcher.Invoke(act2, null);
                    }
                }
            }
        }

        /// <summary>
        /// Describe:
        /// モニタオフ受信ハンドラ
        /// </summary>
        private void CgiDecoeder_MonitorOffEvent(object sender, List<int> OffMonList)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_MonitorOffEvent", LogLevel.DEBUG);

            // Runs MonitorOff on the window thread, directly or through a synchronous Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                MonitorOff(OffMonList);
                return;
            }

            Action act = delegate
            {
                MonitorOff(OffMonList);
            };

            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Describe:
        /// モニタオフ
        /// </summary>
        private void MonitorOff(List<int> OffMonList)
        {
            OutputLog.OutputLog("[Call]MonitorOff", LogLevel.DEBUG);

            int tmpPlay = 0;

            // Each entry is a view index; every listed view ends with its image cleared and
            // blackPicture set, even if it was not connected or stopping failed.
            foreach (int vType in OffMonList)
            {
                if (UserViewCtrls[vType].ConnectFlg)
                {
                    //ライブ
                    if (UserViewCtrls[vType].getPlayIconState == (int)ENUM_PLAYICON.STOP)
                    {
                        // Live view: audio is stopped first, and only a successful PlayControl
                        // leads to the HDR disconnect and a cleared ConnectFlg.
                        opeAudioStop(vType);
                        tmpPlay = UserViewCtrls[vType].PlayControl(1, 1, (int)ENUM_PLAY.PLAY);
                        if (tmpPlay == (int)RESPONCE_ERRPR.RESPONCE_SUECESS)
                        {
                            OutputLog.OutputLog("MonitorOff:viewNum[" + vType + "] DisConnectHDR()", LogLevel.DEBUG);
                            DisConnectHDR(vType);
                            UserViewCtrls[vType].ConnectFlg = false;
                        }
                        else
                        {
                            // The error code is rebuilt from the return value as its quotient by
                            // 10000000 times 1000 plus its last three digits. Example: 123004567
                            // gives 12 * 1000 + 567 = 12567.
                            int errNo = (int)(tmpPlay / 10000000 * 1000 + tmpPlay % 1000);
                            OutputLog.OutputLog("MonitorOff:viewNum[" + vType + "] PlayControl Error err=" + errNo, LogLevel.DEBUG);
                            if (errNo == (int)RESPONCE_ERRPR.CONNECT_ERROR)
                            {
                                // Clearing the PSAPI IP address also keeps opeStartDispView from
                                // reconfiguring this view from ViewPSAPISet; the worker is started
                                // only when not already busy.
                                UserViewCtrls[vType].ViewPSAPISet.IPAddress = null;
                                if (!UserViewCtrls[vType].bgwIsBusy)
                                {
                                    UserViewCtrls[vType].bgw_start();
                                }
                                UserViewCtrls[vType].NowSetting = false;
                                OutputLog.OutputLog("MonitorOff:viewNum[" + vType + "] ForceBlack Video. bgw_start()", LogLevel.DEBUG);
                            }
                        }
                    }
                    //再生
                    else
                    {
                        // Playback view: the icon is set to STOP whatever the result, but the
                        // connection state changes only on success.
                        tmpPlay = UserViewCtrls[vType].PlayControl((int)ENUM_PSAPI.STOP, 1, (int)ENUM_PLAY.PLAY);
                        UserViewCtrls[vType].setPlayIconState((int)ENUM_PLAYICON.STOP, 0);

                        if (tmpPlay == (int)RESPONCE_ERRPR.RESPONCE_SUECESS)
                        {
                            UserViewCtrls[vType].ConnectFlg = false;
                            UserViewCtrls[vType].playTimerEnabled(false);

                            // Sync views release the shared connection by the same count rule as
                            // opeStopDispView, then get HttpTimeout 5, SkipRecordGap 1 and NORMAL
                            // record status.
                            if (UserViewCtrls[vType].getSyncMarkVisible == System.Windows.Visibility.Visible)
                            {
                                UserViewCtrls[vType].setSyncMarkVisible(System.Windows.Visibility.Hidden);

                                var playIPAddr = UserViewCtrls[vType].IPAddr;
                                if (SyncPlayManageIPAddr.ContainsKey(playIPAddr))
                                {
                                    if (SyncPlayManageIPAddr[playIPAddr] > 0)
                                    {
                                        UserViewCtrls[vType].DisConnect();
                                        SyncPlayManageIPAddr[playIPAddr] = SyncPlayManageIPAddr[playIPAddr] - 1;
                                    }
                                    else
                                    {
                                        UserViewCtrls[vType].Close();
                                        SyncPlayManageIPAddr.Remove(playIPAddr);
                                    }
                                }
                                else
                                {
                                    UserViewCtrls[vType].Close();
                                }

                                UserViewCtrls[vType].HttpTimeout = 5;
                                UserViewCtrls[vType].SkipRecordGap = 1;
                                UserViewCtrls[vType].OnRecordStatusEnable = (int)ENUM_OnRecordStatus.NORMAL;
                            }
                            else
                                UserViewCtrls[vType].Close();
                        }
                    }
                }

                UserViewCtrls[vType].ClearImage();
                UserViewCtrls[vType].blackPicture = true;
            }
        }

        /// <summary>
        /// Describe:
        ///          Audio通知
        /// </summary>
        private void CgiDecoeder_AudioEvent(object sender, clsAudio AudioInfo)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoeder_AudioEvent", LogLevel.DEBUG);
            // Runs opeAudio on the window thread, directly or through a synchronous Invoke.
            if (this.Dispatcher.CheckAccess())
            {
                opeAudio(AudioInfo);
                return;
            }
            Action act = delegate
            {
                opeAudio(AudioInfo);
            };
            this.Dispatcher.Invoke(act, null);
        }

        /// <summary>
        /// Describe:
        ///          Audio通知処理
        /// </summary>
        private void opeAudio(clsAudio AudioInfo)
        {
            OutputLog.OutputLog("[Call]opeAudio", LogLevel.DEBUG);

            // Only channel 0 is accepted; any other channel is logged and ignored.
            if (AudioInfo.chnl == 0)
            {
                // AudioOnOff is compared with string.Equals, which is ordinal and case-sensitive,
                // so "Start" is treated as undefined.
                if (AudioInfo.AudioOnOff.Equals("start"))
                {
                    // On start, a visible view loses its receive-error mark and, when the receive
                    // button mark is visible, is unmuted and shows the receive mark.
                    if (UserViewCtrls[AudioInfo.chnl].IsVisible)
                    {
                        if (UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible == System.Windows.Visibility.Visible)
                        {
                            UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible = System.Windows.Visibility.Hidden;
                        }

                        if (Btn_AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                        {
                            UserViewCtrls[AudioInfo.chnl].AudioRcvMute = 0;
                            UserViewCtrls[AudioInfo.chnl].AudioRcvMarkVisible = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else if (AudioInfo.AudioOnOff.Equals("stop"))
                {
                    // On stop, mute is set only when not already 1, and the error mark is hidden
                    // whether or not the view is visible.
                    if (Btn_AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                    {
                        if (UserViewCtrls[AudioInfo.chnl].AudioRcvMute != 1)
                        {
                            UserViewCtrls[AudioInfo.chnl].AudioRcvMute = 1;
                            UserViewCtrls[AudioInfo.chnl].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                        }
                    }

                    if (UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible == System.Windows.Visibility.Visible)
                    {
                        UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible = System.Windows.Visibility.Hidden;
                    }

                }
                else
                {
                    OutputLog.OutputLog("[Error]Recieved command is Undefine.", LogLevel.DEBUG);
                    return;
                }
            }
            else
            {
                OutputLog.OutputLog("[Error]The channel outside the range is specified. ", LogLevel.DEBUG);
                return;
            }
        }


        /// <summary>
        /// Describe:
        ///          ツアーステータス受信ハンドラ
        /// </summary>
        private void CgiDecoeder_TourStatusEvent(object sender, Dictionary<int, string> TourStatusList)
        {
            // Re-enters on the dispatcher thread so VEStart and VEStop run on the window thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => CgiDecoeder_TourStatusEvent(sender, TourStatusList)));
                return;
            }
            // Collects indexes of views whose tour state changed in this event.
            List<int> blnARList = new List<int>();
            int tmpLog;

                foreach (KeyValuePair<int, string> pair in TourStatusList)
                {
                    // Keys outside 0 to MAX_COUNT_VIEW-1 are ignored.
                    if (pair.Key >= 0 && MAX_COUNT_VIEW > pair.Key)
                    {
                        tmpLog = 0;
                        // "TR" and "GR" both count as in tour (1); any other value is 0. Example:
                        // view 0 receiving "GR" changes to 1 and is listed; receiving "TR" next
                        // leaves it at 1, so it is not listed.
                        if (pair.Value.Equals("TR")) //In Tour
                        {
                            tmpLog = 1;
                        }
                        else if (pair.Value.Equals("GR")) //In Tour
                        {
                            tmpLog = 1;
                        }
                        else
                        {
                            tmpLog = 0;
                        }

                        // Only changes are acted on, so repeated status reports neither restart
                        // nor stop anything.
                        if (UsrViewTourStatus[pair.Key] != tmpLog)
                        {
                            UsrViewTourStatus[pair.Key] = tmpLog;
                            blnARList.Add(pair.Key);
                        }
                    }
                }

                // Leaving a tour restarts with VEStart(true); entering one runs VEStop and stops
                // cropping with notification, and cropping info is refreshed once after all
                // changed views.
                for (int intCount = 0; intCount < blnARList.Count; intCount++)
                {
                    int intID = blnARList[intCount];

                    //ツアー外
                    if (UsrViewTourStatus[intID] == 0)
                    {
                        VEStart(intID, true);
                    }
                    //ツアー中
                    else
                    {
                        VEStop(intID);
                        CroppingStopAndNotify(intID);
                    }
                }

                //Tourの値が変わったViewがあればトリミング情報を更新
                if (blnARList.Count > 0) UpdateCroppingInfoFromMonitor("");
        }

        /// <summary>
        /// Describe:
        ///          Ctrlからのエラーイベントハンドラ
        /// </summary>
        private void CGI_ErrorEvent(object sender, EventObj sendMes)
        {
            OutputLog.OutputLog("[EVENT]CGI_ErrorEvent", LogLevel.DEBUG);
            // The error object from the control is stamped with this window's number and forwarded
            // through mc.
            sendMes.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage(sendMes);
            sendMes = null;
        }
    }
}

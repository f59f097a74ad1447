/*
 * Handles two kinds of timer ticks in the monitor window: shutting the window down, and
 * synchronised playback across several view cells. SyncPlayTimer_Tick is the entry point for sync
 * play. A list of set notifications connects each listed view through opeConnectSyncPlay and then
 * starts playback through opePlaySyncPlay. A single command notification goes to
 * opeSyncSpecilicePlayinSyncPlay. Two shared lists track the views: OnSyncPlayViewList holds views
 * that are playing in sync, and SyncPlayReadyViewList holds views still waiting. Before a PLAY,
 * BPLAY, FF, REW or GOTODATE command, opeGetRestrtTime pauses every view and picks one reference
 * frame time. opeMultiSyncTime converts that time to UTC, pushes it to each view and moves the
 * waiting views into the playing list. opeConnectSyncPlay also sets nSyncConnectState from the
 * device types it connected, and opeGetViewNumOnSyncPlay reads that state to choose a
 * representative view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.monitor
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class FrmMonitor : Window
	{
        #region イベント関数
        /// <summary>
        /// Shutdown sequence run by processTimer. It stops and releases each periodic timer first,
        /// so that none of their tick handlers can run against a window that is going away, then
        /// closes message dialogs and ends the application.
        /// </summary>
        void processTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]processTimer_Elapsed", LogLevel.INFO);

            // The timer is stopped first, so this handler runs only once even though the shutdown
            // below takes time.
            processTimer.Stop();	// タイマーストップ

            // Unhooking the handler and clearing the field releases the retry timer; anything that
            // uses RetryTimer after this point would meet null.
            RetryTimer.Stop();
            RetryTimer.Tick -= new EventHandler(RetryTimer_Tick);
            RetryTimer = null;

            // The monitor-status timer is released the same way as the retry timer, so its tick
            // cannot fire during shutdown.
            chkMonStatusTimer.Stop();	//Monitor状態確認用追加
            chkMonStatusTimer.Tick -= new EventHandler(chkMonTimer_Tick);
            chkMonStatusTimer = null;

            // RecRddControlTimer is only stopped, not unhooked or cleared, unlike the two timers
            // above.
            RecRddControlTimer.Stop();

            // Walks from the last index down, so the remaining indices stay valid if closing a
            // dialog shrinks the owned-window collection; owned windows that are not msgDialog are
            // left open.
            for (int n = OwnedWindows.Count - 1; n >= 0; n--)
            {
                if (OwnedWindows[n] as msgDialog == null)
                    continue;
                ((msgDialog)OwnedWindows[n]).Close();
            }
            // Shutdown comes last, after the timers are stopped and the dialogs are closed.
            Application.Current.Shutdown();
        }
        #endregion

        #region プライベート関数

        #region Sync再生イベント
        /// <summary>
        /// Chooses the view number that stands for the whole sync group, falling back to
        /// beforeViewNum when nothing better is found or when either list is null.
        /// </summary>
        private Int32 opeGetViewNumOnSyncPlay(Int32 beforeViewNum)
        {
            OutputLog.OutputLog("[Call]opeGetViewNumOnSyncPlay beforeViewNum[" + beforeViewNum.ToString() + "]", LogLevel.INFO);

            // The caller's view is the default result, so an empty group leaves the choice
            // unchanged.
            Int32 retViewNum = beforeViewNum;
            if ((OnSyncPlayViewList != null) && (SyncPlayReadyViewList != null))
            {
                // An unset state or the HDR state takes the first playing view, or else the first
                // waiting view. For example, with OnSyncPlayViewList [4, 2] the result is 4; with
                // it empty and SyncPlayReadyViewList [7] the result is 7.
                if ((nSyncConnectState == default(SyncConnectState)) || (nSyncConnectState == SyncConnectState.HDR))
                {
                    if (OnSyncPlayViewList.Count > 0)
                    {
                        retViewNum = OnSyncPlayViewList[0];
                    }
                    else if (SyncPlayReadyViewList.Count > 0)
                    {
                        retViewNum = SyncPlayReadyViewList[0];
                    }
                }
                else
                {
                    // For the NDR and NDRHDR states, only the playing list is searched, for the
                    // first view whose device type is 1, ASR500 or VISVR. These are the same three
                    // types that opeConnectSyncPlay counts as NDR.
                    Int32 viewNum = -1;
                    if (OnSyncPlayViewList.Count > 0)
                    {
                        for (Int32 i = 0; i < OnSyncPlayViewList.Count; i++)
                        {
                            viewNum = OnSyncPlayViewList[i];
                            // viewNum comes straight from the playing list and indexes
                            // UserViewCtrls, so every entry must be a valid cell index.
                            if ((UserViewCtrls[viewNum].DeviceType == 1) || (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500) || (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR))
                            {
                                retViewNum = viewNum;
                                break;
                            }
                        }
                        // If no matching device is found and beforeViewNum was -1, the first
                        // playing view is used instead; otherwise the earlier result stands.
                        if (retViewNum == -1)
                        {
                            retViewNum = OnSyncPlayViewList[0];
                        }
                    }
                }
            }
            return retViewNum;
        }

        /// <summary>
        /// One-shot tick handler for sync play. The payload sits in the timer's Tag: a list of set
        /// notifications starts a new sync group, and a single command notification drives the
        /// running group. Any other Tag is ignored.
        /// </summary>
        void SyncPlayTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]SyncPlayTimer_Tick", LogLevel.INFO);
            Int32 ret;
            DispatcherTimer timer;
            timer = sender as DispatcherTimer;
            // A sender that is not a DispatcherTimer is ignored without any action.
            if (timer != null)
            {
                // The timer is stopped at once, so each scheduled Tag is handled exactly once.
                timer.Stop();
                if (timer.Tag != null)
                {
                    //SyncPlayが呼ばれた場合実行
                    if (timer.Tag is List<clsSyncPlaySetNotification>)
                    {
                        // A new sync group always starts from empty lists, so views from an
                        // earlier group no longer take part.
                        OutputLog.OutputLog("[Call]SyncPlayStart", LogLevel.INFO);
                        OnSyncPlayViewList.Clear();
                        SyncPlayReadyViewList.Clear();
                        List<clsSyncPlaySetNotification> SyncPlaySetList = timer.Tag as List<clsSyncPlaySetNotification>;
                        if (SyncPlaySetList != null)
                        {
                            // The list is passed by ref, so RecRdd_SetRedundant may replace or
                            // edit it; everything below, including opePlaySyncPlay, uses the list
                            // after that call.
                            RecRdd_SetRedundant(ref SyncPlaySetList);
                            // viewList collects only the views that get reconfigured here. A view
                            // whose stop fails is skipped by continue and never reaches
                            // opeConnectSyncPlay.
                            List<Int32> viewList = new List<int>(SyncPlaySetList.Count);
                            for (Int32 i = 0; i < SyncPlaySetList.Count; i++)
                            {
                                Int32 viewNum = SyncPlaySetList[i].ChNo;
                                // Icon state 0 with a live connection is stopped with
                                // PlayControl(1,1,0). When that succeeds, the HDR connection is
                                // dropped and ConnectFlg cleared, so opeConnectSyncPlay opens a
                                // fresh session. Every other state is stopped with
                                // PlayControl(0,1,0) and the view is closed.
                                if (UserViewCtrls[viewNum].getPlayIconState == 0)
                                {
                                    if (UserViewCtrls[viewNum].ConnectFlg)
                                    {
                                        opeAudioStop(viewNum);

                                        // The PSAPI settings are saved on both the success and
                                        // failure paths; only success also disconnects.
                                        ret = UserViewCtrls[viewNum].PlayControl(1, 1, 0);
                                        if (ret == 0)
                                        {
                                            UserViewCtrls[viewNum].savePSAPISettingData();

                                            OutputLog.OutputLog("SyncPlayTimer_Tick:viewNum[" + i.ToString() + "] DisConnectHDR()", LogLevel.INFO);
                                            
                                            DisConnectHDR(viewNum);
                                            UserViewCtrls[viewNum].ConnectFlg = false;
                                        }
                                        else
                                        {
                                            UserViewCtrls[viewNum].savePSAPISettingData();
                                        }
                                    }
                                }
                                else
                                {
                                    ret = UserViewCtrls[viewNum].PlayControl(0, 1, 0);
                                    // A failed stop leaves this view untouched and out of
                                    // viewList, so it takes no part in the sync group.
                                    if (ret != 0) continue;

                                    UserViewCtrls[viewNum].Close();
                                    UserViewCtrls[viewNum].ConnectFlg = false;
                                }

                                // After the view is stopped, the audio-send button is hidden, and
                                // the receive button is shown only for a nonzero device type.
                                OutputLog.OutputLog("SyncPlayTimer_Tick:viewNum[" + viewNum.ToString() + "] opeAudioSendBtnHidden()", LogLevel.INFO);
                                opeAudioSendBtnHidden(viewNum);
                                if (UserViewCtrls[viewNum].DeviceType != 0)
                                {
                                    opeAudioRcvBtnVisible(viewNum);
                                }

                                // Privacyマスク設定送信
                                if (blnPrivacyMaskOnPlay == false)
                                {
                                    // The privacy mask is cleared or reapplied from
                                    // blnPrivacyMaskOnPlay before new playback settings are
                                    // written.
                                    UserViewCtrls[viewNum].OpeClearPrivacyMask();
                                }
                                else
                                {
                                    UserViewCtrls[viewNum].opeSetPrivacyMaskOnPlay();
                                }

                                UserViewCtrls[viewNum].opeClearDragzoom();

                                // Connection parameters come from the notification and overwrite
                                // the view's previous target; opeConnectSyncPlay and Play read
                                // them later.
                                UserViewCtrls[viewNum].IPAddr = SyncPlaySetList[i].IPAddress;
                                UserViewCtrls[viewNum].DeviceType = SyncPlaySetList[i].DeviceType;
                                UserViewCtrls[viewNum].HttpPort = SyncPlaySetList[i].PortNum;
                                UserViewCtrls[viewNum].DispCH = SyncPlaySetList[i].DispCH;
                                UserViewCtrls[viewNum].UserName = SyncPlaySetList[i].UserName;
                                UserViewCtrls[viewNum].Password = SyncPlaySetList[i].PassWD;
                                // Multicast auto configuration is switched on only for views 1 to
                                // MAX_COUNT_VIEW-1; view 0 keeps its current value.
                                if (viewNum > 0 && viewNum < MAX_COUNT_VIEW)
                                {
                                    UserViewCtrls[viewNum].MulticastAutoConf = 1;
                                }

                                System.Int32 lHlsSts = 0;
                                // The HLS state is looked up by address and port from the recorder
                                // status list and then passed to the view.
                                lHlsSts = GetHlsStsFromRecStatusList(SyncPlaySetList[i].IPAddress, SyncPlaySetList[i].PortNum);
                                UserViewCtrls[viewNum].HlsState = lHlsSts;
                                // The HTTP timeout defaults to 1 and is raised to 5 for ASR500 and
                                // VISVR devices. Skipping record gaps is turned off so that
                                // missing-frame marks are not shown during high-speed play.
                                UserViewCtrls[viewNum].HttpTimeout = 1;
                                UserViewCtrls[viewNum].SkipRecordGap = 0; //ハイスピード再生で欠番表示しない
                                UserViewCtrls[viewNum].OnRecordStatusEnable = 1;
                                if (SyncPlaySetList[i].DeviceType == DeviceType_ASR500)
                                {
                                    UserViewCtrls[viewNum].HttpTimeout = 5;
                                }
                                if (SyncPlaySetList[i].DeviceType == DeviceType_VISVR)
                                {
                                    UserViewCtrls[viewNum].HttpTimeout = 5;
                                }
                                // The view is added only after all its settings are written, so
                                // every view in viewList is fully configured before the connect
                                // step.
                                viewList.Add(viewNum);

                                // The sync mark is shown here in advance; the failure branch below
                                // hides it again if the connect step fails.
                                UserViewCtrls[viewNum].setSyncMarkVisible(Visibility.Visible);
                                setFisheyeCropStyle(viewNum, null, false);
                                setFisheyeCropSizePos( viewNum, false,null);
                                UserViewCtrls[viewNum].QuadPTZSelectAreaVisible = false;// Quad View mode clear for PTZ control when filp
                                UserViewCtrls[viewNum].opeSetImageInfo(UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                UserViewCtrls[viewNum].SetDevMaxChannel();
                                UserViewCtrls[viewNum].FCropZoomClear();

                                // Quick-sync video state for the view is reset last, after the
                                // fisheye and crop state are cleared.
                                clearQuickSyncVideo(viewNum);

                            }


                            // Returns true only if at least one view opened a new session; that
                            // decides whether playback starts or the group is rolled back.
                            Boolean opeRet = opeConnectSyncPlay(viewList);

                            if (opeRet)
                            {
                                // On success, each connected view is told to play at its requested
                                // time, and the views that start become OnSyncPlayViewList.
                                opePlaySyncPlay(SyncPlaySetList);
                            }
                            else
                            {
                                // On failure, each listed view gets its normal settings back
                                // (timeout 5, gap skipping on, record-status events off) and loses
                                // its sync mark.
                                for (Int32 i = 0; i < SyncPlaySetList.Count; i++)
                                {
                                    Int32 viewNum = SyncPlaySetList[i].ChNo;
                                    UserViewCtrls[viewNum].HttpTimeout = 5;
                                    UserViewCtrls[viewNum].SkipRecordGap = 1; //2012.06.12 bug187583 , connect error skip checrecordgap issue
                                    UserViewCtrls[viewNum].OnRecordStatusEnable = 0;
                                    //syncの他のグループにまだ残っている場合syncTimerのなかがまだ走っている可能があるので処理する
                                    UserViewCtrls[viewNum].setSyncMarkVisible(Visibility.Hidden);
                                }
                                //まだ待っているクライアントがいればいちに登録しないといけない。
                                //並ばないクライアントがいた場合の救済
                                EventObj MultiSyncObj = new EventObj();
                                // A FunctionNo 18 message with OnOff true goes to the client so
                                // that clients still waiting can register again; the window number
                                // tells the client which monitor sent it.
                                MultiSyncObj.FunctionNo = 18;
                                MultiSyncObj.OnOff = true;
                                MultiSyncObj.MonitorWindowNumber = MonitorWindowNumber;
                                mc.sendmessage(MultiSyncObj);
                            }
                        }
                        //IPが切り替わり約20分後に、定期的に再生されているHLS状態の確認をする
                        UpdateIPAforHlsCheck( );

                        // UpdateIPAforHlsCheck runs on both the success and failure paths before
                        // the handler returns.
                        return;
                    }
                    //SyncPlayCmdが呼ばれた場合実行
                    else if (timer.Tag is clsSyncPlayCmdNotification)
                    {
                        // A command payload is forwarded whole; the command string selects the
                        // action in opeSyncSpecilicePlayinSyncPlay.
                        clsSyncPlayCmdNotification PlayCmd = timer.Tag as clsSyncPlayCmdNotification;
                        if (PlayCmd != null)
                        {
                            OutputLog.OutputLog("[Call]SyncPlay-SpecilicePlay Cmd:[" + PlayCmd.PlayCmd + "]", LogLevel.INFO);

                            opeSyncSpecilicePlayinSyncPlay(PlayCmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one playback command to every view in the sync group. PAUSE, NEXTFRAME and
        /// PREVFRAME return from inside the switch. PLAY, BPLAY, FF, REW and GOTODATE first realign
        /// every view to a common time and then act on OnSyncPlayViewList. Any other command does
        /// nothing.
        /// </summary>
        private void opeSyncSpecilicePlayinSyncPlay(clsSyncPlayCmdNotification lPlayCmd)
        {
            //PLAY,PAUSE,BPLAY,FF,REW,[NEXTFRAME,PREVFRAME],GOTODATE
            OutputLog.OutputLog("[Call]opeSyncSpecilicePlayinSyncPlay", LogLevel.INFO);

            Int32 i, viewNum;
            List<Int32> onSyncPlayViewList;
            List<Int32> readyList;

            switch (lPlayCmd.PlayCmd)
            {
                case STR_PAUSE:
                    // Copies of both lists are iterated, so calls made inside the loops cannot
                    // change the sequence being walked.
                    onSyncPlayViewList = new List<int>(OnSyncPlayViewList);
                    readyList = new List<int>(SyncPlayReadyViewList);

                    for (i = 0; i < onSyncPlayViewList.Count; i++)
                    {
                        viewNum = onSyncPlayViewList[i];
                        // Only cells shown in MonitorGrid get the pause control (3). Every playing
                        // view still gets pause icon 3 and CGI state 3, so hidden cells report
                        // paused too.
                        if (MonitorGrid.Children[viewNum].Visibility == Visibility.Visible)
                        {
                            UserViewCtrls[viewNum].PlayControl(3, 1, 0);
                        }
                        UserViewCtrls[viewNum].setPlayIconState(3, 0);
                        CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[3]);
                        VEStart(viewNum, true);
                        UserViewCtrls[viewNum].SetFCropStyle(UserViewCtrls[viewNum].GetFCropStyle());
                    }

                    //まだ、SyncPlayが完了していないクライアントのPlayButtonのPauseをかける。
                    if (readyList.Count > 0)
                    {
                        for (i = 0; i < readyList.Count; i++)
                        {
                            viewNum = readyList[i];
                            // Waiting views are paused without a visibility check, so a view that
                            // has not yet joined also stops.
                            UserViewCtrls[viewNum].PlayControl(3, 1, 0);
                            UserViewCtrls[viewNum].setPlayIconState(3, 0);
                            CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[3]);
                            VEStart(viewNum,true);
                            UserViewCtrls[viewNum].SetFCropStyle(UserViewCtrls[viewNum].GetFCropStyle());
                        }
                    }

                    return;

                case STR_NEXTFRAME:
                case STR_PREVFRAME:
                    // Frame stepping needs the whole group paused. A single playing view whose
                    // icon state is not 3 aborts the command for all views.
                    for (i = 0; i < OnSyncPlayViewList.Count; i++)
                    {
                        viewNum = OnSyncPlayViewList[i];

                        Int32 stat = UserViewCtrls[viewNum].getPlayIconState;
                        if (stat != 3)
                        {
                            OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay PlayCommand[" + lPlayCmd.PlayCmd + "] does not work in this playstate.", LogLevel.INFO);
                            return;			//NEXT,PREVはPAUSE状態にあるクライアント以外は何もしない
                        }
                    }

                    if (lPlayCmd.PlayCmd.Equals(STR_NEXTFRAME))
                    {
                        // Next frame steps the single view that holds the oldest frame time
                        // (direction 0) with PlayControl(6), moving that view toward the others.
                        Int32 viewFrameNumForPrev = opeGetTimeinSyncPlay(0);		//古い時刻を保持している
                        if (viewFrameNumForPrev != -1)
                        {
                            // Only that one view moves; the other views stay paused on their
                            // frames.
                            UserViewCtrls[viewFrameNumForPrev].PlayControl(6, 1, 0);
                            VEStart(viewFrameNumForPrev, true);
                            UserViewCtrls[viewFrameNumForPrev].SetFCropStyle(UserViewCtrls[viewFrameNumForPrev].GetFCropStyle());
                            return;
                        }
                        else
                        {
                            OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay[It does not get oldest time in SyncPlayView for NextFrame.]", LogLevel.INFO);
                            return;
                        }
                    }
                    else
                    {
                        // Previous frame steps the view holding the newest time (direction 1) with
                        // PlayControl(7). It returns -1 when no view reported a time, and that
                        // case is logged and ignored.
                        Int32 viewFrameNumForNext = opeGetTimeinSyncPlay(1);		//新しい時刻を保持している
                        if (viewFrameNumForNext != -1)
                        {
                            UserViewCtrls[viewFrameNumForNext].PlayControl(7, 1, 0);
                            VEStart(viewFrameNumForNext, true);
                            UserViewCtrls[viewFrameNumForNext].SetFCropStyle(UserViewCtrls[viewFrameNumForNext].GetFCropStyle());
                            return;
                        }
                        else
                        {
                            OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay[It does not get Newest time in SyncPlayView for PrevFrame.]", LogLevel.INFO);
                            return;
                        }
                    }

                case STR_PLAY:
                case STR_BPLAY:
                case STR_FF:
                case STR_REW:
                case STR_GOTODATE:
                    // A reference view is needed only to read the current icon state: the first
                    // playing view if there is one, else the first waiting view. Without either,
                    // the group is not in sync play and the command is dropped.
                    if (OnSyncPlayViewList.Count > 0)
                    {
                        viewNum = OnSyncPlayViewList[0];
                    }
                    else
                    {
                        if (SyncPlayReadyViewList.Count > 0)
                        {
                            viewNum = SyncPlayReadyViewList[0];
                        }
                        else
                        {
                            OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay Not SyncPlay", LogLevel.INFO);
                            return;
                        }
                    }
                    break;

                // Unrecognised command strings return at once and change nothing.
                default:
                    return;
            }

            // A repeated PLAY while already in state 1, or BPLAY while in state 2, is ignored, so
            // playing views are not realigned for nothing.
            Int32 playStat = UserViewCtrls[viewNum].getPlayIconState;
            if (lPlayCmd.PlayCmd.Equals(STR_PLAY) && playStat == 1)
            {
                return;
            }
            if (lPlayCmd.PlayCmd.Equals(STR_BPLAY) && playStat == 2)
            {
                return;
            }

            // Backward commands (BPLAY, REW) set direction 1, so realignment takes the newest
            // frame time; forward commands take the oldest. For example, with views showing times
            // 10:00:05 and 10:00:02, PLAY restarts both at 10:00:02.
            Int32 dir = 0;

            if (lPlayCmd.PlayCmd.Equals(STR_BPLAY) || lPlayCmd.PlayCmd.Equals(STR_REW))
            {
                dir = 1;
            }
            // Pauses all views, pushes the common time and moves every waiting view into
            // OnSyncPlayViewList, so the loops below also cover views that were still waiting.
            opeGetRestrtTime(playStat, dir);

            if (lPlayCmd.PlayCmd.Equals(STR_PLAY))
            {
                // Hidden views are not started, but every view still gets icon state 1, CGI state
                // 1 and a play-confirm start, so the group's state stays the same everywhere.
                foreach (Int32 i2 in OnSyncPlayViewList)
                {
                    if (UserViewCtrls[i2].IsVisible)
                    {
                        VEStart(i2,false);
                        UserViewCtrls[i2].PlayControl(4, 1, 0);
                    }//if (UserViewCtrls[i2].IsVisible)                
                    UserViewCtrls[i2].setPlayIconState(1, 0);
                    CgiDecoeder.setPlayState(i2, CgiDecoeder.CGIPLAYStatus[1]);
                    UserViewCtrls[i2].setPlayConfirmStart();
                }//foreach (Int32 i2 in OnSyncPlayViewList)                

            }//if (lPlayCmd.PlayCmd.Equals(STR_PLAY))
            else if (lPlayCmd.PlayCmd.Equals(STR_BPLAY))
            {
                foreach (Int32 i2 in OnSyncPlayViewList)
                {
                    if (UserViewCtrls[i2].IsVisible)
                    {
                        VEStop(i2);
                        UserViewCtrls[i2].PlayControl(5, 1, 0);
                    }//if (UserViewCtrls[i2].IsVisible)
                    UserViewCtrls[i2].setPlayIconState(2, 0);
                    CgiDecoeder.setPlayState(i2, CgiDecoeder.CGIPLAYStatus[2]);
                    UserViewCtrls[i2].setPlayConfirmStart();
                }//foreach (Int32 i2 in OnSyncPlayViewList)

            }//else if (lPlayCmd.PlayCmd.Equals(STR_BPLAY))
            else if (lPlayCmd.PlayCmd.Equals(STR_FF))
            {
                foreach (Int32 i2 in OnSyncPlayViewList)
                {
                    if (UserViewCtrls[i2].IsVisible)
                    {
                        VEStop(i2);
                        // FF and REW pass the command's STEP as the speed argument (control 4
                        // forward, 5 backward). The icon then takes the speed the view reports,
                        // not the STEP sent.
                        UserViewCtrls[i2].PlayControl(4, lPlayCmd.STEP, 0);
                    }
                    Int32 tmpSpd = UserViewCtrls[i2].GetPlaySpeed;
                    UserViewCtrls[i2].setPlayIconState(4, tmpSpd);
                    CgiDecoeder.setPlayState(i2, CgiDecoeder.CGIPLAYStatus[4]);
                    UserViewCtrls[i2].setPlayConfirmStart();
                }//foreach (Int32 i2 in OnSyncPlayViewList)

            }//else if (lPlayCmd.PlayCmd.Equals(STR_FF))
            else if (lPlayCmd.PlayCmd.Equals(STR_REW))
            {
                foreach (Int32 i2 in OnSyncPlayViewList)
                {
                    if (UserViewCtrls[i2].IsVisible)
                    {
                        VEStop(i2);
                        UserViewCtrls[i2].PlayControl(5, lPlayCmd.STEP, 0);
                    }
                    Int32 tmpSpd = UserViewCtrls[i2].GetPlaySpeed;
                    UserViewCtrls[i2].setPlayIconState(5, tmpSpd);
                    CgiDecoeder.setPlayState(i2, CgiDecoeder.CGIPLAYStatus[5]);
                    UserViewCtrls[i2].setPlayConfirmStart();
                }//foreach (Int32 i2 in OnSyncPlayViewList)

            }//else if (lPlayCmd.PlayCmd.Equals(STR_REW))
            else if (lPlayCmd.PlayCmd.Equals(STR_GOTODATE))
            {
                // GOTODATE restarts each visible view at PlayDateTime, refreshing the camera ID
                // first for VISVR devices; every view, shown or hidden, is marked as playing.
                for (i = 0; i < OnSyncPlayViewList.Count; i++)
                {
                    viewNum = OnSyncPlayViewList[i];
                    if (UserViewCtrls[viewNum].Visibility == Visibility.Visible)
                    {
                        VEStart(viewNum,false);
                        if (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                        {
                            //cameraIDを更新。
                            UserViewCtrls[viewNum].curVISVRCamID = RecRdd_GetVISVRCamID(UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].HttpPort, UserViewCtrls[viewNum].DispCH, DateTime.UtcNow);
                        }
                        // The Play result is not checked here, so the icon is set to playing even
                        // if the request failed.
                        Int32 ret = UserViewCtrls[viewNum].Play(UserViewCtrls[viewNum].DispCH, lPlayCmd.PlayDateTime, 0);

                    }
                    UserViewCtrls[viewNum].setPlayIconState(1, 0);
                    CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[1]);
                }
            }
        }
        //閲覧時刻から到達の古い時刻のビューフレーム番号取得
        private Int32 opeGetTimeinSyncPlay(Int32 direction)
        {
            // Finds the view holding the oldest frame time (direction 0) or the newest (direction
            // 1) across both lists, returning its view number or -1 if no view reported a time.
            OutputLog.OutputLog("[Call]opeGetTimeinSyncPlay", LogLevel.INFO);

            // -1 is the result when no view reports a usable time, for example when both lists are
            // empty.
            Int32 retnum = -1;
            Int32 num;
            // This fixed time marks "nothing chosen yet". The first usable view is taken as is,
            // and later views are compared with it.
            DateTime default_viewtime = new DateTime(1999, 12, 31, 23, 59, 59);
            DateTime get_viewtime = new DateTime(1999, 12, 31, 23, 59, 59);
            Boolean opeRet = false;

            DateTime tmp_viewtime;

            // Playing views are scanned first and waiting views after, and both feed the same
            // running minimum or maximum. For example, with times 10:00:05 and 10:00:02, direction
            // 0 returns the second view.
            if (OnSyncPlayViewList.Count > 0)
            {
                for (Int32 i = 0; i < OnSyncPlayViewList.Count; i++)
                {
                    num = OnSyncPlayViewList[i];

                    // A time is counted only when opeRet comes back false, which this code treats
                    // as a successful read.
                    tmp_viewtime = UserViewCtrls[num].GetFrameTimeForSync(out opeRet);
                    if (opeRet == false)//getTIme が成功していたらを処理している
                    {
                        if (get_viewtime.Equals(default_viewtime))
                        {
                            get_viewtime = tmp_viewtime;
                            retnum = num;
                        }
                        else
                        {
                            // Strict comparisons keep the earlier view on ties, so when times are
                            // equal the first view scanned wins.
                            if (direction == 0)
                            {
                                //下の行のデータを含んで取得
                                if (get_viewtime > tmp_viewtime)
                                {
                                    get_viewtime = tmp_viewtime;
                                    retnum = num;
                                }
                            }
                            else
                            {
                                if (direction == 1)
                                {
                                    //上の行のデータ取得
                                    if (get_viewtime < tmp_viewtime)
                                    {
                                        get_viewtime = tmp_viewtime;
                                        retnum = num;
                                    }
                                }
                            }
                        }
                    }//if (opeRet == false)
                }//for
            }//if (OnSyncPlayViewList.Count > 0)


            // The waiting views take part in the same comparison, so a waiting view can be chosen
            // for a frame step.
            if (SyncPlayReadyViewList.Count > 0)
            {
                for (Int32 i = 0; i < SyncPlayReadyViewList.Count; i++)
                {
                    num = SyncPlayReadyViewList[i];

                    tmp_viewtime = UserViewCtrls[num].GetFrameTimeForSync(out opeRet);
                    if (opeRet == false)//getTIme が成功していたらを処理している
                    {

                        if (get_viewtime.Equals(default_viewtime))
                        {
                            get_viewtime = tmp_viewtime;
                            retnum = num;
                        }
                        else
                        {
                            if (direction == 0)
                            {
                                //下の行のデータを含んで取得
                                if (get_viewtime > tmp_viewtime)
                                {
                                    get_viewtime = tmp_viewtime;
                                    retnum = num;
                                }
                            }
                            else
                            {
                                if (direction == 1)
                                {
                                    //上の行のデータ取得
                                    if (get_viewtime < tmp_viewtime)
                                    {
                                        get_viewtime = tmp_viewtime;
                                        retnum = num;
                                    }
                                }
                            }
                        }
                    }//if (opeRet == false)
                }//for
            }//if (SyncPlayReadyViewList.Count > 0)			
            return (retnum);
        }//private Int32 opeGetTimeinSyncPlay(Int32 direction)

        /// <summary>
        /// Pauses every view in both lists, finds a reference frame time and passes it to
        /// opeMultiSyncTime. It returns the UTC string that was sent, or null when no usable time
        /// was found.
        /// </summary>
        private string opeGetRestrtTime(int PlayState, int direction)
        {
            OutputLog.OutputLog("[Call]opeGetRestrtTime playState[" + PlayState.ToString() + "]　direction[" + direction.ToString() + "]", LogLevel.INFO);

            // The parse pattern must match the display format of the time text read from the
            // views. For example, m_DayFormat 4 with m_TimeFormat 0 gives "yyyy/MM/dd HH:mm:ss".
            string formatstr = null;
            switch (m_DayFormat)
            {
                case 0:
                    formatstr = "dd/MM/yyyy";
                    break;
                case 1:
                    formatstr = "dd/MMM/yyyy";
                    break;
                case 2:
                    formatstr = "MM/dd/yyyy";
                    break;
                case 3:
                    formatstr = "MMM/dd/yyyy";
                    break;
                case 4:
                    formatstr = "yyyy/MM/dd";
                    break;
            }
            string timeformatstr = null;
            // Values outside the listed cases leave the part null, and string concatenation treats
            // null as empty, so the pattern is shorter and text with that part will not parse.
            switch (m_TimeFormat)
            {
                case 0:
                    timeformatstr = " HH:mm:ss";
                    break;
                case 1:
                    timeformatstr = " hh:mm:ss tt";
                    break;
            }

            // Every view is paused before the time is read, so the frame times compared below stop
            // changing while they are being read.
            foreach (Int32 viewNum in OnSyncPlayViewList)
            {
                UserViewCtrls[viewNum].MultiSyncPause();//ViewCellを止める。
            }
            foreach (Int32 viewNum in SyncPlayReadyViewList)
            {
                UserViewCtrls[viewNum].MultiSyncPause();//ViewCellを止める。
            }
            {
                // direction decides whether the earliest (0) or the latest (1) displayed time is
                // chosen.
                string syncFrameTimeStr = opeGetSyncFramTime(direction, formatstr+timeformatstr);

                string synctime = null;
                if (string.IsNullOrEmpty(syncFrameTimeStr) == false)
                {

                    // An empty or null reference time skips the send step entirely, leaving all
                    // views paused and the waiting list unchanged.
                    synctime = opeMultiSyncTime(syncFrameTimeStr, formatstr+timeformatstr, PlayState);
                }
                return synctime;
            }
        }//private void opeGetRestrtTime(int PlayState, int direction)
        /// <summary>
        /// Parses the displayed time, converts it to a UTC token and sends it to every view. Each
        /// waiting view is then moved into OnSyncPlayViewList.
        /// </summary>
        private string opeMultiSyncTime(string framTime,string DateTimeFormat, int playState)
        {
            OutputLog.OutputLog("[Call]opeMultiSyncTime framTime[" + framTime + "] DateTimeFormat[" + DateTimeFormat + "] playState[" + playState.ToString() + "]", LogLevel.INFO);

            DateTime time;
            // If the shown time does not match the pattern, nothing is sent and null is returned.
            if (DateTime.TryParseExact(framTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out time) == false)
            {
                return null;
            }
            // The parsed time has no kind, so ToUniversalTime treats it as local time. In a custom
            // format, "/" and ":" output the current culture's separators, which is why they are
            // normalised below.
            string UTC = time.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss");
            // Splitting on the single space gives exactly two parts, date and time, because the
            // fixed pattern has one space.
            string[] UTCs = UTC.Split(' ');
            DateTimeFormatInfo CurrInfo = DateTimeFormatInfo.CurrentInfo;
            // Culture separators are swapped for the invariant "/" and ":". For example, a culture
            // whose date separator is "." would otherwise send dots in the date part.
            if (CurrInfo.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
            {
                UTCs[0] = UTCs[0].Replace(CurrInfo.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
            }
            if (CurrInfo.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
            {
                UTCs[1] = UTCs[1].Replace(CurrInfo.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
            }
            // The date and time parts are joined with "U" in place of the space, giving a token
            // shaped like yyyy/MM/ddUHH:mm:ss.
            UTC = UTCs[0] + "U" + UTCs[1];
            UTCs = null;

            // Each playing view is sent the token, and any pending next-date entry is removed so
            // that an older scheduled date cannot override the new position.
            foreach (Int32 viewNum in OnSyncPlayViewList)
            {
                UserViewCtrls[viewNum].MultiSyncTime(UTC, 0);
                // The ContainsKey check is not needed for Dictionary.Remove, which returns false
                // for a missing key; it only keeps the intent visible.
                if (nextDateDic.ContainsKey(viewNum))
                {
                    nextDateDic.Remove(viewNum);
                }
                //onsyncviewりすとへの挿入は、playtimerが止まないといけないので、syncplaytimerないで実施するようにかえた。
            }

            //PauseViewList
            Int32 viewNumPauseList;
            // Drains the waiting list from the front until it is empty. Each view gets the same
            // token and joins the playing list once, so there are no duplicates.
            while (SyncPlayReadyViewList.Count > 0)
            {
                viewNumPauseList = SyncPlayReadyViewList[0];
                UserViewCtrls[viewNumPauseList].MultiSyncTime(UTC, 0);
                SyncPlayReadyViewList.Remove(viewNumPauseList);
                OutputLog.OutputLog("Remove viewNum[" + viewNumPauseList.ToString() + "] From SyncPlayReadyViewList", LogLevel.INFO);

                // The Contains check keeps OnSyncPlayViewList free of duplicates when a view sits
                // in both lists.
                if (OnSyncPlayViewList.Contains(viewNumPauseList) == false)
                {
                    OnSyncPlayViewList.Add(viewNumPauseList);
                    OutputLog.OutputLog("Add viewNum[" + viewNumPauseList.ToString() + "] To OnSyncPlayList", LogLevel.INFO);
                }
                if (nextDateDic.ContainsKey(viewNumPauseList))
                {
                    nextDateDic.Remove(viewNumPauseList);
                }

            }
            // The returned token is the value that was sent to every view.
            return UTC;
        }//private string opeMultiSyncTime(string framTime, string DateTimeFormat, int playState)

        /// <summary>
        /// Returns the earliest (direction 0) or latest (direction 1) displayed time text among the
        /// playing views. Waiting views are used only when no playing view has one. It returns null
        /// when none is usable.
        /// </summary>
        private string opeGetSyncFramTime(int direction, string DateTimeFormat)
        {
            OutputLog.OutputLog("[Call]opeGetSyncFramTime direction[" + direction.ToString() + "] DateTimeFormat[" + DateTimeFormat + "]", LogLevel.INFO);

            // reFramTime holds the current best time text; null means nothing has been chosen yet.
            string reFramTime = null;
            foreach (Int32 viewNum in OnSyncPlayViewList) //SyncView
            {
                {
                    // getNowTime is the time text shown on the view; empty text means the view has
                    // no frame yet and it is skipped.
                    string nowFramTime = UserViewCtrls[viewNum].getNowTime;
                    if (string.IsNullOrEmpty(nowFramTime) == false)
                    {
                        //*が含まれているかどうかを確認と除去する
                        if (nowFramTime.Contains("*") == true)
                        {
                            // An asterisk can appear in the displayed time and would stop the
                            // exact parse, so it is stripped before the comparison.
                            nowFramTime = nowFramTime.Replace("*", "");
                        }
                        // The first non-empty text is taken without parsing and is checked only
                        // when a second view is compared with it.
                        if (string.IsNullOrEmpty(reFramTime))
                        {
                            reFramTime = nowFramTime;
                        }
                        else
                        {
                            DateTime reFramTimeDatetime;
                            DateTime nowFramTimeDatetime;
                            // When both texts parse, the earlier (direction 0) or later (direction
                            // 1) one is kept; when only the new text parses, it becomes the best;
                            // when neither parses, the best is reset to null.
                            if (DateTime.TryParseExact(reFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out reFramTimeDatetime) == true)
                            {
                                if (DateTime.TryParseExact(nowFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowFramTimeDatetime) == true)
                                {
                                    if (direction == 0)
                                    {
                                        if (reFramTimeDatetime > nowFramTimeDatetime)
                                        {
                                            reFramTime = nowFramTime;
                                        }
                                    }
                                    else
                                    {
                                        if (direction == 1)
                                        {
                                            if (reFramTimeDatetime < nowFramTimeDatetime)
                                            {
                                                reFramTime = nowFramTime;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unparsable best is replaced by the new text if that parses,
                                // so one bad string cannot win against a good one.
                                if (DateTime.TryParseExact(nowFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowFramTimeDatetime) == true)
                                {
                                    reFramTime = nowFramTime;
                                }
                                else
                                {
                                    reFramTime = null;
                                }
                            }
                        }
                    }//if (string.IsNullOrEmpty(nowFramTime) == false)
                }
            }//foreach (Int32 viewNum in OnSyncPlayViewList)	

            // Waiting views are consulted only when no playing view produced a usable time, using
            // the same rules as above.
            if (string.IsNullOrEmpty(reFramTime) == true)
            {

                foreach (Int32 viewNum in SyncPlayReadyViewList) //fPauseView
                {
                    string nowFramTime = UserViewCtrls[viewNum].getNowTime;
                    if (string.IsNullOrEmpty(nowFramTime) == false)
                    {
                        //*が含まれているかどうかを確認と除去する
                        if (nowFramTime.Contains("*") == true)
                        {
                            nowFramTime = nowFramTime.Replace("*", "");
                        }
                        if (string.IsNullOrEmpty(reFramTime))
                        {
                            reFramTime = nowFramTime;
                        }
                        else
                        {
                            DateTime reFramTimeDatetime;
                            DateTime nowFramTimeDatetime;
                            if (DateTime.TryParseExact(reFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out reFramTimeDatetime) == true)
                            {
                                if (DateTime.TryParseExact(nowFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowFramTimeDatetime) == true)
                                {
                                    if (direction == 0)
                                    {
                                        if (reFramTimeDatetime > nowFramTimeDatetime)
                                        {
                                            reFramTime = nowFramTime;
                                        }
                                    }
                                    else
                                    {
                                        if (direction == 1)
                                        {
                                            if (reFramTimeDatetime < nowFramTimeDatetime)
                                            {
                                                reFramTime = nowFramTime;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (DateTime.TryParseExact(nowFramTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowFramTimeDatetime) == true)
                                {
                                    reFramTime = nowFramTime;
                                }
                                else
                                {
                                    reFramTime = null;
                                }
                            }
                        }
                    }//if (string.IsNullOrEmpty(nowFramTime) == false)
                }
            }
            // This text is parsed again by opeMultiSyncTime with the same format, so only text
            // that matches the format goes on to be sent.
            return reFramTime;
        }//private string opeGetSyncFramTime(int direction, string DateTimeFormat)


        //IPアドレスについてセッション接続し、リスナポート情報、映像設定情報送信関数
        private Boolean opeConnectSyncPlay(List<Int32> viewList)
        {
            // Connects every visible view with an address. The first view for an address opens a
            // session; later views with that address reuse its socket. It also builds a
            // per-address channel mask and sets nSyncConnectState.
            OutputLog.OutputLog("[Call]opeConnectSyncPlay", LogLevel.INFO);

            Boolean ret = false;

            Int32 vCount = 0;
            Int32 ndrCount=0;
            // The address-to-socket map is local to this call, so sharing covers only views in the
            // same viewList.
            Dictionary<String, Int32> sockHandle = new Dictionary<string, Int32>();

            for (Int32 i = 0; i < viewList.Count; i++)
            {
                Int32 viewNum = viewList[i];
                // Hidden views and views without an address are left unconnected and are not
                // counted in vCount or ndrCount.
                if (UserViewCtrls[viewNum].Visibility == Visibility.Visible)
                {
                    string connectTargetIP = UserViewCtrls[viewNum].IPAddr;
                    if( (string.IsNullOrEmpty( connectTargetIP) ==false) )
                    {
                        // The first view seen for an address opens a session, and the result is
                        // stored even on failure. A socket value of -1 or less makes later views
                        // with that address skip the connect.
                        if (sockHandle.ContainsKey(connectTargetIP) == false)
                        {
                            //accuracy queue resume time when IP changed. Need to accuracy after IP and port received.
                            opeSetSmoothFastPlay(viewNum);
                        
                            //未接続
                            Int32 sock = UserViewCtrls[viewNum].Open();
                            sockHandle[connectTargetIP] = sock;
                            if (sock > -1)
                            {
                                if (UserViewCtrls[viewNum].ErrorMarkVisible == Visibility.Visible)
                                {
                                    UserViewCtrls[viewNum].ErrorMarkVisible = Visibility.Hidden;
                                }
                                // The reuse counter starts at 0 for the opening view and is raised
                                // by one for each view that reuses the socket.
                                SyncPlayManageIPAddr[connectTargetIP] = 0;
                                //マルチスクリーン表示変数初期化
                                string MultiViewMask = this.STR_SYNC_PLAYMASK;
                                // The mask starts from the sync play template. The character at
                                // position DispCH-1 is set to '1' (0x31), marking that channel;
                                // for example, DispCH 3 marks the third character.
                                Byte[] maskbyte = System.Text.Encoding.ASCII.GetBytes(MultiViewMask);

                                // Only channel positions that fit inside the template are marked;
                                // higher channels leave the mask unchanged.
                                if ((UserViewCtrls[viewNum].DispCH - 1) < maskbyte.Length)
                                {
                                    maskbyte[UserViewCtrls[viewNum].DispCH - 1] = 0x31;
                                }
                                MultiViewMask = System.Text.Encoding.ASCII.GetString(maskbyte);

                                // MaskTable holds the combined mask per address until
                                // opePlaySyncPlay hands it to a view.
                                MaskTable[UserViewCtrls[viewNum].IPAddr] = MultiViewMask;

                                UserViewCtrls[viewNum].ConnectFlg = true;
                                // MultiReplayMode用フラグセット
                                UserViewCtrls[viewNum].SyncConnect = true;
                                // 再生レート送信
                                setPlayRate(viewNum);
                                //ポート通知
                                setMpeg4H264Port(viewNum);
                                //録画日時取得
                                UserViewCtrls[viewNum].GetRecorderTime();


                                // vCount counts every connected view, and ndrCount those of device
                                // type 1, ASR500 or VISVR. Together they decide the connection
                                // state below.
                                vCount++;

                                if ((UserViewCtrls[viewNum].DeviceType == 1) || (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500) || (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR))
                                {
                                    ndrCount++;
                                }
                                // ret becomes true only when a new session opens; views that only
                                // reuse a socket do not change it.
                                ret = true;
                            }
                        }//if (sockHandle.ContainsKey(UserViewCtrls[viewNum].IPAddr) == false)
                        else
                        {
                            //すでに繋がっているIPアドレスは再利用して接続
                            Int32 sock = sockHandle[connectTargetIP];
                            // Later views with the same address connect over the stored socket,
                            // and their channel bit is added to the same mask entry.
                            if (sock > -1)
                            {
                                //accuracy queue resume time when IP changed. Need to accuracy after IP and port received.
                                opeSetSmoothFastPlay(viewNum);
                            
                                Int32 ret2=0;

                                //繰り返し処理
                                ret2 = UserViewCtrls[viewNum].Connect(sock);

                                // A failed connect leaves the view out of the counters and the
                                // mask, and its error mark unchanged.
                                if (ret2 > -1)
                                {
                                    if (UserViewCtrls[viewNum].ErrorMarkVisible == Visibility.Visible)
                                    {
                                        UserViewCtrls[viewNum].ErrorMarkVisible = Visibility.Hidden;
                                    }

                                    // Increments the reuse count for this address, started at 0
                                    // when the session was opened.
                                    SyncPlayManageIPAddr[connectTargetIP]++;
                                    //記録されたマスクを呼出
                                    string MultiViewMask = MaskTable[UserViewCtrls[viewNum].IPAddr];
                                    Byte[] maskbyte = System.Text.Encoding.ASCII.GetBytes(MultiViewMask);
                                    if ((UserViewCtrls[viewNum].DispCH - 1) < maskbyte.Length)
                                    {
                                        maskbyte[UserViewCtrls[viewNum].DispCH - 1] = 0x31;
                                    }
                                    MultiViewMask = System.Text.Encoding.ASCII.GetString(maskbyte);
                                    MaskTable[UserViewCtrls[viewNum].IPAddr] = MultiViewMask;

                                    UserViewCtrls[viewNum].ConnectFlg = true;
                                    UserViewCtrls[viewNum].SyncConnect = true;			// MultiReplayModeセット
                                    setPlayRate(viewNum);					// 再生レート送信
                                    setMpeg4H264Port(viewNum);				// ポート通知

                                    UserViewCtrls[viewNum].GetRecorderTime();		// 録画日時取得

                                    vCount++;

                                    if ((UserViewCtrls[viewNum].DeviceType == 1) || (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500) || (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR))
                                    {
                                        ndrCount++;
                                    }
                                }
                            }//if (sock > -1)
                        }//else if (sockHandle.ContainsKey(UserViewCtrls[viewNum].IPAddr) == false)
                    }//if( (string.IsNullOrEmpty( connectTargetIP) ==false)
                }//if( UserViewCtrls[viewNum].Visibility == Visibility.Visible)
            }//for (Int32 i = 0; i < viewList.Count; i++)
            // Clearing the map drops the address-to-socket lookup only; the sockets stay with the
            // views that opened or joined them.
            sockHandle.Clear();
            sockHandle = null;

            // Equal counts mean all connected views are NDR-type and give NDR, including the case
            // where nothing connected. Some NDR views give NDRHDR, and none give HDR. For example,
            // 3 connected with 1 NDR gives NDRHDR.
            if (vCount == ndrCount)
            {
                nSyncConnectState =  SyncConnectState.NDR;
            }
            else if (ndrCount > 0)
            {
                nSyncConnectState = SyncConnectState.NDRHDR;
            }
            else
            {
                nSyncConnectState = SyncConnectState.HDR;
            }

            return ret;
        }

        /// <summary>
        /// Starts playback at each entry's requested time for the views that were sync-connected,
        /// and registers each view that starts in OnSyncPlayViewList.
        /// </summary>
        private void opePlaySyncPlay(List<clsSyncPlaySetNotification> SyncPlaySetList)
        {
            OutputLog.OutputLog("[Call]opePlaySyncPlay", LogLevel.INFO);

            for(Int32 i=0;i<SyncPlaySetList.Count;i++)
            {
                Int32 viewNum = SyncPlaySetList[i].ChNo;

                string preiPAddr = UserViewCtrls[viewNum].IPAddr;
                // The combined mask for an address goes to the first listed view with that address
                // and is then removed. Later views with the same address do not get it.
                if ((string.IsNullOrEmpty(preiPAddr) == false) && (MaskTable.ContainsKey(preiPAddr) == true))
                {
                    string MultiViewMask = MaskTable[preiPAddr];
                    UserViewCtrls[viewNum].MultiScreenChannel = MultiViewMask;
                    MaskTable.Remove(preiPAddr);
                }

                // Only views flagged SyncConnect by opeConnectSyncPlay are played; the rest are
                // skipped without any change.
                if (UserViewCtrls[viewNum].SyncConnect)
                {
                    VEStart(viewNum, false);
                    if (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                    {
                        //cameraIDを更新。
                        UserViewCtrls[viewNum].curVISVRCamID = RecRdd_GetVISVRCamID(UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].HttpPort, UserViewCtrls[viewNum].DispCH, DateTime.UtcNow);
                    }

                    // Play receives the view's display channel and the requested time; a return of
                    // 0 means the request was sent successfully.
                    Int32 ret = UserViewCtrls[viewNum].Play(
                        UserViewCtrls[viewNum].DispCH, 
                        SyncPlaySetList[i].PlayDateTime, 
                        0);

                    //ret==0　再生指示が正常にそうしんされた時
                    //諸表示（up/down/onsync/nextsync/error)を動画シーク開始前の状態を保持する。
                    UserViewCtrls[viewNum].SyncConnect = false;
                    // SyncConnect is cleared whatever Play returned. The playing icon, play timer
                    // and CGI state are set only when Play succeeded.
                    if (ret == 0)
                    {
                        UserViewCtrls[viewNum].setPlayIconState(1, 0);
                        //再生中の場合
                        UserViewCtrls[viewNum].playTimerEnabled(true);

                        CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[1]);
                        // Only views whose Play succeeded join OnSyncPlayViewList, which the sync
                        // commands act on later.
                        OnSyncPlayViewList.Add(viewNum);
                        OutputLog.OutputLog("Add viewNum[" + viewNum.ToString() + "] to OnSyncPlayList", LogLevel.INFO);

                        // A FunctionNo 3 message with state "SYNC" tells the client that this
                        // channel is now in sync play.
                        EventObj Obj = new EventObj();
                        Obj.FunctionNo = 3;
                        Obj.MonitorStateNotice = new clsMonitorStateNotification();
                        Obj.MonitorStateNotice.chNo = viewNum;
                        Obj.MonitorStateNotice.MonitorState = "SYNC";

                        // The message is skipped when mc is null; the view stays in the sync group
                        // either way.
                        if (mc != null)
                        {
                            Obj.MonitorWindowNumber = MonitorWindowNumber;
                            mc.sendmessage(Obj);			// クライアントへメッセージを送信する
                        }
                        
                        Obj = null;
                    }
                }//if (UserViewCtrls[viewNum].SyncConnect)
            }
        }
        #endregion
        #endregion
    }
}

/*
 * Starts live display on one viewing window and, when that fails, tears down its connection and
 * marks it as failed. opeLiveLocal connects to the camera first, keyed by IP address: the first
 * window for an IP opens a connection and stores the returned unit ID in LiveHDRManageUID with a
 * count of 0 in LiveHDRManageIPA, and each later window on that IP reuses the unit ID and adds one
 * to the count. It then applies stream settings, starts playback and sends a "LIVE" state notice.
 * Any negative connect result or nonzero PlayLive result goes to opePlayLiveFailed. That method
 * uses the same tables, or SyncPlayManageIPAddr for synchronized playback, to decide whether to
 * close the shared connection or only disconnect this window and the other windows on that camera.
 */
#region USING

using System;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Collections.Generic;

using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.OperationLog;
using CALRIVEX.Lib.RegistryAccess;

using System.Net;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.Lib.Common;
using System.Diagnostics;
using System.Xml.Linq;
using CALRIVEX.Lib.XML;
#endregion

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        #region プライベート メソッド
        #region ライブ再生

        /// <summary>
        /// ライブ再生操作
        /// </summary>
        /// <param name="viewNum">制御側表示番号</param>
        /// <param name="nesProcSend">処理要求通知文内容を送信する/しない (true:送信する/false:送信しない)</param>
        private void opeLiveLocal(int viewNum, bool nesProcSend = true)
        {
            try
            {
                OutputLog.OutputLog("[call]opeLiveLocal:viewNum[" + viewNum + "]nesProcSend[" + nesProcSend + "]", LogLevel.TRACE);
                
                // Reset before any other step, so the flag is already cleared even if a later step
                // throws or connecting fails.
                UserViewCtrls[viewNum].blackPicture = false;


                // Face-frame clearing has its own try, so a failure there is only logged and live
                // start still continues.
                try
                {
                    // Frames are cleared only for window 0 in face mode, only for devices other
                    // than ASR500 and VISVR, and only when no privacy mask is shown.
                    if (_isFace && viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500 && UserViewCtrls[viewNum].DeviceType != DeviceType_VISVR && !UserViewCtrls[viewNum].MaskShow)
                    {
                        UserViewCtrls[viewNum].ClearAllFaceFrame();
                    }
                }
                catch (Exception ex)
                {
                    OutputLog.OutputLog("[Error]opeInsMultiPlay:[" + ex.ToString() + "]", LogLevel.TRACE);
                }





                // 引数の視聴ウィンドウが可視状態であるかを判断する
                if (UserViewCtrls[viewNum].IsVisible)
                {
                    // PS/API用の設定内容をUserViewに保持させる
                    UserViewCtrls[viewNum].savePSAPISettingData();
                    
                    if (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500 && UserViewCtrls[viewNum].IsASR500Visible())
                    {
                        // 起動後、設定が設定される前にボタンを押下できる為
                        // CLOSEしてから処理続行
                        UserViewCtrls[viewNum].Close();
                    }

                    if (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR && UserViewCtrls[viewNum].IsVISVRVisible())
                    {
                        // 起動後、設定が設定される前にボタンを押下できる為
                        // CLOSEしてから処理続行
                        UserViewCtrls[viewNum].Close();
                    }


                    #region ライブビューに表示するIPカメラに接続してデータの受信を開始する
                    // 引数の視聴ウィンドウへライブ表示する為に前準備
                    if (UserViewCtrls[viewNum].DeviceType == 4
                    || UserViewCtrls[viewNum].DeviceType == 1
                    || UserViewCtrls[viewNum].DeviceType == 0
                    || UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500
                    || UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                    {
                        // The IP address is the key for both connection tables, so every window
                        // showing the same camera shares one unit ID and one counter.
                        string IPAddress = UserViewCtrls[viewNum].IPAddr;
                        int connectResult;
                        // No stored unit ID means no window holds a connection to this camera yet,
                        // so a new one must be opened instead of reused.
                        if (LiveHDRManageUID.ContainsKey(IPAddress) == false)
                        {
                            // HTTPサーバへのログイン要求を行い、接続先のビューワに、自身が制御するビューワのチャンネルよりライブデータの送信要求を行なう。
                            int nConnect;
                            if (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500)
                            {
                                // ASR500 opens no connection here; 0 is not negative, so it does
                                // not count as a failure, but it is also not stored, so every
                                // ASR500 start comes back to this branch.
                                nConnect = 0;
                            }
                            else if (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                            {
                                // VISVR and the remaining device types both get their unit ID from
                                // Open; a negative value is treated as failure further down.
                                nConnect = UserViewCtrls[viewNum].Open();
                            }
                            else
                            {
                                nConnect = UserViewCtrls[viewNum].Open();
                            }
                            connectResult = nConnect;
                            
                            // Only a positive result is a usable unit ID; 0 continues without a
                            // table entry and a negative value falls through to the failure check
                            // below.
                            if (nConnect > 0)
                            {
                                //------------------クライアント視聴用CGIコール管理テーブル追加
                                //　カメラのIPアドレスをキーにカメラに接続したUIDのKeyValuePaieをテーブルに追加する。
                                LiveHDRManageUID[IPAddress] = nConnect;

                                //------------------クライアント視聴用連番コールインデックス管理テーブル追加
                                //　カメラのIPアドレスをキーにライブ表示中のカメラの接続カウントを初期化(0で初期化)
                                LiveHDRManageIPA[IPAddress] = 0;
                                // Logs the new window count (always 0 here), not the unit ID.
                                OutputLog.OutputLog("###opeLiveLocal viewNum[" + viewNum + "] IPAddress[" + IPAddress + "] nConnect[" + LiveHDRManageIPA[IPAddress] + "]", LogLevel.TRACE);
                            }
                        }
                        else
                        {
                            // Reuses the unit ID of the first window on this camera; the result of
                            // Connect alone decides whether this window failed.
                            int nConnect = LiveHDRManageUID[IPAddress];
                            //　既存の接続ユニットIDを使用して、制御側表示番号に対応するコントロールを接続する。
                            connectResult = UserViewCtrls[viewNum].Connect(nConnect);

                            // The counter counts extra windows beyond the first; for example three
                            // windows on one IP leave UID stored once and the count at 0, then 1,
                            // then 2, which opePlayLiveFailed counts down again.
                            if (LiveHDRManageIPA.ContainsKey(IPAddress))
                            {
                                //------------------クライアント視聴用連番コールインデックス管理テーブル更新
                                // カメラのIPアドレスをキーにライブ表示中のカメラの接続カウントをカウントアップ
                                LiveHDRManageIPA[IPAddress]++;
                                // The counter has already been raised at this point, whether or
                                // not Connect succeeded.
                                OutputLog.OutputLog("opeLiveLocal viewNum[" + viewNum + "] IPAddress[" + IPAddress + "] nConnect[" + LiveHDRManageIPA[IPAddress] + "]", LogLevel.TRACE);
                            }
                            else
                            {
                                OutputLog.OutputLog("[call]opeLiveLocal Add時,Keyなし", LogLevel.TRACE);
                                // A unit ID with no counter is repaired by starting the counter at
                                // 1, as this window is at least the second on the camera.
                                LiveHDRManageIPA[IPAddress] = 1;
                            }
                        }

                        // 接続に失敗した場合は接続状態を遷移させて終了する
                        if (connectResult < 0)
                        {
                            // Returning here skips the stream settings, VEStart and PlayLive, so a
                            // window whose connection failed is never started.
                            opePlayLiveFailed(viewNum, connectResult);
                            return;
                        }
                    }

                    //---------------------送信要求設定処理-------------------
                    opeSetSmoothLive(viewNum);
                    // Smoothing and decode-buffer settings are applied after the connection exists
                    // and before VEStart and PlayLive start the stream.
                    opeSetDecBufferNum(viewNum);

                    //---------------------送信要求設定処理-ここまで-----------
                    VEStart(viewNum, false);

                    // For VISVR the camera ID for the display channel is looked up at the current
                    // UTC time and stored on the window before playback starts.
                    if (UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                    {
                        // 送信前に、カメラIDの情報を確保しておく
                        UserViewCtrls[viewNum].curVISVRCamID = RecRdd_GetVISVRCamID(UserViewCtrls[viewNum].IPAddr,
                                                                                    UserViewCtrls[viewNum].HttpPort,
                                                                                    UserViewCtrls[viewNum].DispCH,
                                                                                    DateTime.UtcNow);
                    }

                    // 制御側視聴ウィンドウの受信状態・動画像描写状態をONにして、ライブ動画の受信・描画を実行する。
                    int n = UserViewCtrls[viewNum].PlayLive(UserViewCtrls[viewNum].DispCH, 1);

                    // PlayLiveの戻り値が0なら
                    if (n == 0)
                    {
                        // 以下、正常に表示を開始できた場合の処理
                        // 再生状態を表示中に変更する。
                        UserViewCtrls[viewNum].setPlayIconState(0, 0);
                        // ConnectFlg tells opePlayLiveFailed whether this window has a running
                        // stream that must be stopped and whose image must be cleared.
                        UserViewCtrls[viewNum].ConnectFlg = true;
                        // An error mark left by an earlier failure is hidden once live display
                        // starts.
                        if (UserViewCtrls[viewNum].ErrorMarkVisible == System.Windows.Visibility.Visible)
                        {
                            UserViewCtrls[viewNum].ErrorMarkVisible = System.Windows.Visibility.Hidden;
                        }

                        // ビューワ制御CGIコールクラスに処理状態を設定する。
                        CgiDecoeder.setPlayState(viewNum, CgiDecoeder.CGIPLAYStatus[0]);
                        // Clearing this stops opePlayLiveFailed from clearing the image again for
                        // a start that succeeded.
                        UserViewCtrls[viewNum].SettingBlackDisp = false;

                        // 引数の処理要求通知文の送信フラグがTrueの場合
                        if (nesProcSend == true)
                        {
                            // 自ウィンドウのライブ開始を通知する命令を、制御対象ウィンドウに通知する
                            EventObj eo = new EventObj();
                            // Function number 3 carries a state notice for channel viewNum with
                            // state "LIVE"; it is sent only when nesProcSend is true.
                            eo.FunctionNo = 3; // 状態通知
                            eo.MonitorStateNotice = new clsMonitorStateNotification();
                            eo.MonitorStateNotice.chNo = viewNum;
                            eo.MonitorStateNotice.MonitorState = "LIVE";
                            eo.MonitorWindowNumber = this.MonitorWindowNumber;
                            //---外部通信モジュールとの送受信について----
                            mc.sendmessage(eo);

                            // Dropping the references once sent; the message object is not reused.
                            eo.MonitorStateNotice =null;
                            eo = null;
                        }

                        // Snapshots are enabled only after PlayLive returns 0.
                        Btn_SnapshotIsEnable = true;
                    }
                    else
                    {
                        // The nonzero PlayLive result is passed on unchanged, so a -99 here gets
                        // the full teardown in opePlayLiveFailed.
                        opePlayLiveFailed(viewNum, n);

                    }
                    #endregion
                }
            }
            catch (Exception he)
            {
                // Any exception ends the start at ERROR level; table entries or counters already
                // changed above are not rolled back.
                OutputLog.OutputLog("opeLiveLocal " +
                        "viewNum[" + viewNum + "] " +
                        "occered exception " +
                        "Message[" + he.Message + "] " +
                        "staceTrace [" + he.StackTrace + "]", LogLevel.ERROR);
            }
        }

        /// <summary>
        /// ライブ再生に失敗した場合の接続状態遷移
        /// </summary>
        /// <param name="viewNum">エラーが発生したウインドウ番号</param>
        /// <param name="contRet">接続・再生処理の戻り値</param>
        private void opePlayLiveFailed(int viewNum, int contRet)
        {
            // Every failure shows the error mark and, when this window is selected, closes the
            // fisheye view; only a result of -99 also releases connections, resets audio and mask,
            // and recovers.
            OutputLog.OutputLog("[call]opePlayLiveFailed:viewNum[" + viewNum + "]", LogLevel.TRACE);
            // A black-screen display still pending on this window is cleared first, so no stale
            // image remains behind the error mark.
            if (UserViewCtrls[viewNum].SettingBlackDisp == true)
            {
                UserViewCtrls[viewNum].ClearImage();
                UserViewCtrls[viewNum].SettingBlackDisp = false;
            }
            // For -99 ConnectFlg is kept as it was, because the live branch below reads it to
            // decide whether a stream must be stopped.
            if (contRet != -99)
            {
                UserViewCtrls[viewNum].ConnectFlg = false;
            }
            UserViewCtrls[viewNum].ErrorMarkVisible = System.Windows.Visibility.Visible;
            // Other codes end here with the error mark shown; the cleanup that follows runs only
            // for -99.
            if (contRet == -99)
            {
                if (UserViewCtrls[viewNum] == null)
                {
                    return;
                }
                // Incoming audio is muted with AudioRcvMute = 1 and its icon is swapped for the
                // error icon; outgoing audio gets only the icon swap.
                if (UserViewCtrls[viewNum].AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                {
                    UserViewCtrls[viewNum].AudioRcvMute = 1;
                    UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                    UserViewCtrls[viewNum].AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                }
                if (UserViewCtrls[viewNum].AudioSndMarkVisible == System.Windows.Visibility.Visible)
                {
                    UserViewCtrls[viewNum].AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                    UserViewCtrls[viewNum].AudioSndErrorMarkVisible = System.Windows.Visibility.Visible;
                }
                // The privacy mask and drag-zoom are cleared before the playback mode is checked,
                // so each of the three branches below starts without them.
                if (UserViewCtrls[viewNum].MaskShow == true)
                {
                    UserViewCtrls[viewNum].OpeClearPrivacyMask(false);
                }
                UserViewCtrls[viewNum].opeClearDragzoom();

                // Icon state 0 is the state opeLiveLocal sets after a successful live start, so it
                // selects the live branch; otherwise the sync mark separates normal playback from
                // synchronized playback.
                int nOpenKind = UserViewCtrls[viewNum].getPlayIconState;
            
                if (nOpenKind == 0)
                {   // ライブビューの表示
                    UserViewCtrls[viewNum].ErrorMarkVisible = System.Windows.Visibility.Visible;
                    OutputLog.OutputLog("lView.ConnectFlg[" + UserViewCtrls[viewNum].ConnectFlg + "]", LogLevel.TRACE);
                
                    // A window still connected has its playback stopped with PlayControl(1, 1, 0)
                    // and its remaining image buffer cleared; snapshots are disabled only if it is
                    // the selected window.
                    if (UserViewCtrls[viewNum].ConnectFlg == true)
                    {
                        UserViewCtrls[viewNum].PlayControl(1, 1, 0);
                        // 接続状態がつながっている。を解除
                        UserViewCtrls[viewNum].ConnectFlg = false;
                        // 画像バッファがのこっていたということなので消す
                        UserViewCtrls[viewNum].ClearImage();
                        if (UserViewCtrls[viewNum].viewNum == NowSelectViewNum)
                        {
                            Btn_SnapshotIsEnable = false;
                        }
                    }

                    // These are the same device types that opeLiveLocal connects through the
                    // shared tables, so only these have entries to release.
                    if (UserViewCtrls[viewNum].DeviceType == 4
                        || UserViewCtrls[viewNum].DeviceType == 1
                        || UserViewCtrls[viewNum].DeviceType == 0
                        || UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500
                        || UserViewCtrls[viewNum].DeviceType == DeviceType_VISVR)
                    {
                        // Removing the unit ID first makes the next opeLiveLocal for this IP open
                        // a new connection instead of reusing the failed one.
                        if (LiveHDRManageUID.ContainsKey(UserViewCtrls[viewNum].IPAddr))
                        {
                            OutputLog.OutputLog("LiveHDRManageUID key IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);
                            LiveHDRManageUID.Remove(UserViewCtrls[viewNum].IPAddr);
                            OutputLog.OutputLog("LiveHDRManageUID Remove IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);

                            //LiveHDRManage存在確認後、連番コネクトが存在するか確認する。
                            if (LiveHDRManageIPA.ContainsKey(UserViewCtrls[viewNum].IPAddr))
                            {
                                // A count of 0 means this was the only window on the camera, so it
                                // closes the connection; a positive count means other windows
                                // still share it.
                                int nConnect = LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr];
                                OutputLog.OutputLog("MyOnError LiveHDRManageIPA[" + UserViewCtrls[viewNum].IPAddr + "] nConnect数[" + nConnect + "]", LogLevel.TRACE);
                                if (nConnect == 0)
                                {
                                    UserViewCtrls[viewNum].Close();
                                    LiveHDRManageIPA.Remove(UserViewCtrls[viewNum].IPAddr);
                                    OutputLog.OutputLog("LiveHDRManageIPA.Remove IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);
                                }
                                else if (nConnect > 0)
                                {
                                    //コネクトが残っている時は同一のIPで残っている他のライブを探す。
                                    UserViewCtrls[viewNum].DisConnect();
                                    // After disconnecting this window, the loop below goes through
                                    // the other visible live windows on the same IP; each one is
                                    // disconnected and the count lowered until it reaches 0. The
                                    // window found at count 0 closes the connection and removes
                                    // the entry.
                                    LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr]--;

                                    //UserViewCtrls中でLiveHDRManageのIPAdressと同一のIPを探す。
                                    foreach (UserView subViewCtrl in UserViewCtrls)
                                    {
                                        //同じはずのusrViewを除外。
                                        if (UserViewCtrls[viewNum].Equals(subViewCtrl))
                                            continue;

                                        // Only visible windows in the live icon state on the same
                                        // IP count as sharers; synchronized or hidden windows on
                                        // that camera are skipped.
                                        int nGetPlayIconState = subViewCtrl.getPlayIconState;
                                        if (subViewCtrl.IPAddr.Equals(UserViewCtrls[viewNum].IPAddr) && subViewCtrl.IsVisible && nGetPlayIconState == 0)
                                        {
                                            //IPAddressが同じ視聴ウィンドウでライブビューでコントローラが表示されているもの
                                            //- IP-Addressが同じ
                                            //- ライブ中
                                            //- ウィンドウが開いている。
                                            if (LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr] == 0)
                                            {
                                                // As for the failing window, a still-connected
                                                // sibling has its playback stopped, its mask cleared
                                                // and its image cleared before it is disconnected or
                                                // closed.
                                                if (subViewCtrl.ConnectFlg)
                                                {
                                                    subViewCtrl.PlayControl(1, 1, 0);
                                                    subViewCtrl.ConnectFlg = false;
                                                    if (subViewCtrl.MaskShow)
                                                    {
                                                        subViewCtrl.OpeClearPrivacyMask(false);
                                                    }
                                                    subViewCtrl.ClearImage();
                                                }
                                                OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + UserViewCtrls[viewNum].IPAddr + "] nConnect数[" + LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr] + "]", LogLevel.TRACE);
                                                // Example with count 2: this window brings it to 1,
                                                // the first sibling is disconnected and brings it to
                                                // 0, and the second sibling lands here and closes
                                                // the connection.
                                                subViewCtrl.Close();
                                                LiveHDRManageIPA.Remove(UserViewCtrls[viewNum].IPAddr);
                                                OutputLog.OutputLog("###LiveHDRManageIPA.Remove IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);
                                                if (subViewCtrl.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                {
                                                    subViewCtrl.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                }
                                                // The break is needed because the entry was just
                                                // removed, and the next match would read
                                                // LiveHDRManageIPA[...] for a missing key.
                                                break;
                                            }
                                            else
                                            {
                                                // While the count is above 0 a sibling only
                                                // disconnects from the shared unit ID; the last
                                                // window found is left to close it.
                                                if (subViewCtrl.ConnectFlg)
                                                {
                                                    subViewCtrl.PlayControl(1, 1, 0);
                                                    subViewCtrl.ConnectFlg = false;
                                                    if (subViewCtrl.MaskShow)
                                                    {
                                                        subViewCtrl.OpeClearPrivacyMask(false);
                                                    }
                                                    subViewCtrl.ClearImage();
                                                }
                                                OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + UserViewCtrls[viewNum].IPAddr + "] nConnect数[" + LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr] + "]", LogLevel.TRACE);
                                                subViewCtrl.DisConnect();
                                                // Decremented only after DisConnect, so the count
                                                // always matches the number of windows still
                                                // attached beyond the one that will close.
                                                LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr]--;
                                                OutputLog.OutputLog("###LiveHDRManage Delete IPA[" + UserViewCtrls[viewNum].IPAddr + "] Count[" + LiveHDRManageIPA[UserViewCtrls[viewNum].IPAddr] + "]", LogLevel.TRACE);
                                                if (subViewCtrl.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                {
                                                    subViewCtrl.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                }

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A negative count has no meaningful sharers, so the window
                                    // closes directly and the entry is dropped.
                                    UserViewCtrls[viewNum].Close();
                                    LiveHDRManageIPA.Remove(UserViewCtrls[viewNum].IPAddr);
                                    OutputLog.OutputLog("###[Error]LiveHDRManageIPA.Remove IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);
                                }
                            }
                            else
                            {
                                // A unit ID with no counter is treated as a single owner: this
                                // window closes without touching other windows.
                                UserViewCtrls[viewNum].Close();
                            }
                        }
                        else
                        {
                            // Without a stored unit ID this window owns no shared connection, so
                            // nothing is closed here.
                            OutputLog.OutputLog("LiveHDRManageUID no key IPA[" + UserViewCtrls[viewNum].IPAddr + "]", LogLevel.TRACE);
                        }
                    }
                }
                else if (UserViewCtrls[viewNum].getSyncMarkVisible != System.Windows.Visibility.Visible)
                {   // 同期再生の表示
                    // Normal (non-synchronized) playback: playback is stopped with PlayControl(0,
                    // 1, 0), the window is closed and reset to the live state, and live display is
                    // started again when saved settings exist.
                    UserViewCtrls[viewNum].playTimerEnabled(false);
                    // 再生ボタンの表示を変える

                    UserViewCtrls[viewNum].PlayControl(0, 1, 0);
                    UserViewCtrls[viewNum].Close();

                    UserViewCtrls[viewNum].ConnectFlg = false;

                    if (UserViewCtrls[viewNum].AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                    {
                        UserViewCtrls[viewNum].AudioRcvMute = 1;
                        UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                        UserViewCtrls[viewNum].AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                    }

                    // Icon and CGI play state are set to live before the retry, so the window is
                    // already in the live state when opeLiveLocal runs.
                    UserViewCtrls[viewNum].setPlayIconState(0, 0);
                    CgiDecoeder.setPlayState(UserViewCtrls[viewNum].viewNum, CgiDecoeder.CGIPLAYStatus[0]);

                    // The settings saved by savePSAPISettingData in opeLiveLocal are the only
                    // source for the retry; a window with none is simply cleared.
                    if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                    {   // 設定を再適用してライブ再生をやり直す。
                        // Resolution, stream, display mode, color range, PS/API, decode
                        // resolution, rate and port are applied in this order before opeLiveLocal
                        // connects again.
                        setResolutionALL(UserViewCtrls[viewNum].viewNum);
                        setStreamNum(Now_Div_Id, UserViewCtrls[viewNum].viewNum,
                                     UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat,
                                     UserViewCtrls[viewNum].ViewPSAPISet.IPAddress,
                                     UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                        setDispMode(viewNum); // VSET_TSFMT_SET_SVMODE_NOT
                        setH264ColorRangeMode(viewNum);
                        UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);
                        setDecResolutionMode(UserViewCtrls[viewNum].viewNum);
                        setLiveRate(UserViewCtrls[viewNum].viewNum);

                        setMpeg4H264Port(UserViewCtrls[viewNum].viewNum);

                        // The audio check runs only for window 0, as the face-frame handling does.
                        if (UserViewCtrls[viewNum].viewNum == 0)
                        {
                            opeAudioCheck(UserViewCtrls[viewNum].viewNum);
                        }
                        // The privacy mask is set again for the camera's IP and channel before
                        // live display restarts, because it was cleared above.
                        usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                        opeLiveLocal(UserViewCtrls[viewNum].viewNum);
                    }
                    else
                    {
                        UserViewCtrls[viewNum].ClearImage();
                    }
                }
                else
                {
                    // Synchronized playback: the incoming audio is muted, the sync mark hidden,
                    // the timer and playback stopped and the window reset to the live state before
                    // the shared connection is released.
                    if (UserViewCtrls[viewNum].AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                    {
                        UserViewCtrls[viewNum].AudioRcvMute = 1;
                        UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                        UserViewCtrls[viewNum].AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                    }
                    // 同期再生中でMPEG-4エラーの場合はエラー表示
                    UserViewCtrls[viewNum].setSyncMarkVisible(System.Windows.Visibility.Hidden);
                    UserViewCtrls[viewNum].playTimerEnabled(false);
                    UserViewCtrls[viewNum].PlayControl(0, 1, 0);
                    UserViewCtrls[viewNum].ClearImage();

                    UserViewCtrls[viewNum].ConnectFlg = false;

                    UserViewCtrls[viewNum].setPlayIconState(0, 0);
                    CgiDecoeder.setPlayState(UserViewCtrls[viewNum].viewNum, CgiDecoeder.CGIPLAYStatus[0]);

                    string ipAddress = UserViewCtrls[viewNum].IPAddr;

                    // SyncPlayManageIPAddr counts windows sharing a synchronized connection per
                    // IP, with the same count-down as the live table; siblings are matched by a
                    // visible sync mark instead of the live icon state.
                    if (SyncPlayManageIPAddr.ContainsKey(ipAddress))
                    {
                        int nConnect = SyncPlayManageIPAddr[ipAddress];
                        // A count of 0 or below means no sharers remain, so the else branch closes
                        // this window and drops the entry.
                        if (nConnect > 0)
                        {
                            // レコード送信中のカメラの接続数が1以上なら、
                            // コネクト切断処理は行うが、GAP処理は行わない。
                            UserViewCtrls[viewNum].DisConnect();
                            SyncPlayManageIPAddr[ipAddress]--;

                            //UserViewCtrls中でSyncPlayManageのIPAdressと同一のIPを探す。
                            foreach (UserView subViewCtrl in UserViewCtrls)
                            {
                                //同じはずのusrViewを除外。
                                if (subViewCtrl.Equals(UserViewCtrls[viewNum]))
                                    continue;

                                //リストで選定したポートと設定済みの視聴ポートを確認し
                                // 同じIPアドレスの視聴ポートが存在していれば、対象のポートだけ処理を実行
                                if (subViewCtrl.IPAddr.Equals(ipAddress)
                                && subViewCtrl.IsVisible
                                && subViewCtrl.getSyncMarkVisible == System.Windows.Visibility.Visible)
                                {
                                    //IPAddressが同じ視聴ウィンドウで同期表示のものがあった場合
                                    if (SyncPlayManageIPAddr[ipAddress] == 0)
                                    {
                                        if (subViewCtrl.ConnectFlg)
                                        {
                                            subViewCtrl.PlayControl(0, 1, 0);
                                            subViewCtrl.ConnectFlg = false;
                                            if (subViewCtrl.MaskShow)
                                            {
                                                subViewCtrl.OpeClearPrivacyMask(false);
                                            }
                                            subViewCtrl.ClearImage();
                                        }
                                        OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + ipAddress + "] nConnect数[" + SyncPlayManageIPAddr[UserViewCtrls[viewNum].IPAddr] + "]", LogLevel.TRACE);
                                        // This sibling closes the shared synchronized connection;
                                        // its timeout and gap-skip settings are reset to 5 and 1
                                        // right after.
                                        subViewCtrl.Close();
                                        SyncPlayManageIPAddr.Remove(ipAddress);
                                        // タイムアウトの値をクリア
                                        subViewCtrl.HttpTimeout = 5;
                                        subViewCtrl.SkipRecordGap = 1;
                                        OutputLog.OutputLog("SyncPlayManageIPAddr.Remove IPA[" + ipAddress + "]", LogLevel.TRACE);

                                        if (subViewCtrl.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                        {
                                            subViewCtrl.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                        }

                                        // The break again avoids reading the entry just removed on
                                        // the next matching sibling.
                                        break;
                                    }
                                    else
                                    {
                                        if (subViewCtrl.ConnectFlg)
                                        {
                                            subViewCtrl.PlayControl(0, 1, 0);
                                            subViewCtrl.ConnectFlg = false;
                                            if (subViewCtrl.MaskShow)
                                            {
                                                subViewCtrl.OpeClearPrivacyMask(false);
                                            }
                                            subViewCtrl.ClearImage();
                                        }
                                        OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + ipAddress + "] nConnect数[" + SyncPlayManageIPAddr[ipAddress] + "]", LogLevel.TRACE);
                                        // Siblings that stay attached are disconnected, get the
                                        // same timeout and gap reset, and lower the count by one.
                                        subViewCtrl.DisConnect();
                                        subViewCtrl.HttpTimeout = 5;
                                        subViewCtrl.SkipRecordGap = 1;
                                        SyncPlayManageIPAddr[ipAddress]--;
                                        OutputLog.OutputLog("SyncPlayManageIPAddr Delete IPA[" + ipAddress + "] Count[" + SyncPlayManageIPAddr[ipAddress] + "]", LogLevel.TRACE);
                                        if (subViewCtrl.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                        {
                                            subViewCtrl.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This closes the connection when the count was 0 or negative and
                            // drops the entry.
                            UserViewCtrls[viewNum].Close();
                            SyncPlayManageIPAddr.Remove(ipAddress);
                        }
                    }
                    else
                    {
                        // この対象をCloseする。
                        UserViewCtrls[viewNum].Close();
                    }
                    // The timeout and gap-skip reset is applied to the failing window on every
                    // synchronized path, including when the IP had no entry.
                    UserViewCtrls[viewNum].HttpTimeout = 5;
                    UserViewCtrls[viewNum].SkipRecordGap = 1;

                    // 同期再生の停止を通知する。
                    EventObj eo = new EventObj();
                    // Function number 18 with OnOff false reports that synchronized playback has
                    // stopped; it is sent even when other windows were not affected.
                    eo.FunctionNo = 18; // ライブ録画状態通知
                    eo.OnOff = false;
                    eo.MonitorWindowNumber = this.MonitorWindowNumber;
                    mc.sendmessage(eo);

                    eo = null;
                }
            }
            // 選択中の画面で魚眼補正画面が開かれていたら閉じる。
            if (viewNum == NowSelectViewNum &&  fisheyeControl != null && fisheyeControl.Visible)
            {
                // This runs for every failure code, not only -99, but only when the failing window
                // is the selected one.
                fisheyeControl.Close();
            }
        }
        #endregion
        #endregion
    }
}

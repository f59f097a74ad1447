using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows;
using System.Diagnostics;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.monitor.WriteLog;
using System.Windows.Threading;
using CALRIVEX.Lib.XML;
using LogLevel = CALRIVEX.Lib.WriteLog.LogLevel;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// UserView.xaml の相互作用ロジック
    /// </summary>
    public partial class UserView : UserControl, IDisposable
    {
        /// <summary>
        /// Returns -1 when the host matching the device type has no child control, and -99 when
        /// name resolution fails or HlsState is non-zero. Otherwise it returns the result of Open()
        /// for ASR500 and VISVR, or UserPsapi.Connect(uid) for other types.
        /// </summary>
        public int Connect(int uid)
        {
            // Stays -1 on the early returns, so a missing child control is reported as -1. The
            // error log lines below also print this -1, because they run before any call has set
            // ret.
            int ret = -1;

            //ASM500判定
            if (this.DeviceType == DeviceType_ASR500)
            {
                lOutLog.OutputLog("### Connect: ASR500", LogLevel.Debug);
                if (windowsFormsHost2.Child == null) return ret;
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                lOutLog.OutputLog("### Connect: VISVR", LogLevel.Debug);
                if (windowsFormsHost3.Child == null) return ret;
            }
            else
            {
                //上記以外はNVR
                if (windowsFormsHost1.Child == null) return ret;
            }

            // Filled by ResolveHostName from the host in IPAddr; the call passes 5000 as its
            // second argument.
            string resolvedAddress = "";
            //ASM500用の場合
            if (this.DeviceType == DeviceType_ASR500)
            {
                if (true != libResolveHost.ResolveHostName(IPAddr, 5000, ref resolvedAddress))
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Error ret[" + ret.ToString() + "]", LogLevel.Debug);
                    userEvAPI.IPAddr = "0.0.0.0";
                    return -99;//Scrapでエラー(DNSレゾ失敗)
                }
                // The address is stored before the health check. If HlsState then rejects the
                // connection, the player still holds the newly resolved address.
                userEvAPI.IPAddr = resolvedAddress;
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Set IPAddr = [" + resolvedAddress + "] (Host=" + this.IPAddr + ")", LogLevel.Debug);
                
                // Any non-zero health state refuses the connection with the same -99 code used for
                // a resolution failure, so a caller cannot tell the two apart from the return
                // value.
                if (this.HlsState != 0)
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                    return -99;//Scrapでエラー
                }

                ret = 0;
                
                // An already opened player is closed first, so Open always starts from a closed
                // player. This Close() also hides the ASR500 pane and closes any UserPsapi session
                // whose UID is not -1.
                if (userEvAPI.IsOpened())
                {
                    this.Close();
                }

                // The 0 assigned above is replaced here, so the method returns Open's own result
                // code.
                ret = this.Open();

                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Open[" + uid +"] ret[" + ret.ToString() + "]", LogLevel.Debug);
                
            }//VISVR用の場合
            else if (this.DeviceType == DeviceType_VISVR)
            {
                // Same sequence as the ASR500 branch, applied to userViAPI: resolve, store the
                // address, check health, close if already open, then Open.
                if (true != libResolveHost.ResolveHostName(IPAddr, 5000, ref resolvedAddress))
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Error ret[" + ret.ToString() + "]", LogLevel.Debug);
                    userViAPI.IPAddr = "0.0.0.0";
                    return -99;//Scrapでエラー(DNSレゾ失敗)
                }
                userViAPI.IPAddr = resolvedAddress;
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Set IPAddr = [" + resolvedAddress + "] (Host=" + this.IPAddr + ")", LogLevel.Debug);

                if (this.HlsState != 0)
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                    return -99;//Scrapでエラー
                }

                ret = 0;
                
                if (userViAPI.IsOpened())
                {
                    lOutLog.OutputLog("$$$ IsOpened -> Close -> Open $$$", LogLevel.Debug);
                    this.Close();
                }

                ret = this.Open();

                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Open[" + uid + "] ret[" + ret.ToString() + "]", LogLevel.Debug);
            }//NVR用の場合
            else
            {
                // For other device types the resolved address is written to the UserPsapi control
                // hosted in windowsFormsHost1, which must be that type or the cast throws.
                if (true != libResolveHost.ResolveHostName(IPAddr, 5000, ref resolvedAddress))
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Error ret[" + ret.ToString() + "]", LogLevel.Debug);
                    ((UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = "0.0.0.0";
                    return -99;//Scrapでエラー(DNSレゾ失敗)
                }
                ((UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = resolvedAddress;
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ResolveHostName: Set IPAddr = [" + resolvedAddress + "] (Host=" + this.IPAddr + ")", LogLevel.Debug);

                if (this.HlsState != 0)
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                    return -99;//Scrapでエラー
                }

                // Only this branch passes uid to the player. In the ASR500 and VISVR branches uid
                // appears only in the log.
                ret = ((UserPsapi)(this.windowsFormsHost1.Child)).Connect(uid);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Connect uid:[" + uid +"] ret[" + ret.ToString() + "]", LogLevel.Debug);

            }
            return ret;
        }

        /// <summary>
        /// For ASR500 and VISVR, first closes the UserPsapi session if its UID is not -1. It then
        /// hides the live pane, which makes host1 visible again through PSAPIVisible(true), and
        /// closes the events or VI player. For other types it closes the UserPsapi control. A null
        /// child host makes the matching step a no-op.
        /// </summary>
        public void Close()
        {
            //ASM500用の場合
            if (this.DeviceType == DeviceType_ASR500)
            {
                //ASM500再生用
                if ((windowsFormsHost1.Child != null) && (((UserPsapi)(windowsFormsHost1.Child)).UID != -1))
                {
                    ((UserPsapi)(windowsFormsHost1.Child)).Close();
                    lOutLog.OutputLog("ASR500 Close viewNum:" + viewNum, LogLevel.Debug);
                }

                //ASM500ライブ用
                if (windowsFormsHost2.Child != null)
                {
                    //見えなくする
                    this.ASR500Visible(false);

                    //ASM500コンボ一覧にアイテム追加される
                    userEvAPI.Close();
                    lOutLog.OutputLog("ASR500: Close viewNum:" + viewNum, LogLevel.Debug);
                }
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                if ((windowsFormsHost1.Child != null) && (((UserPsapi)(windowsFormsHost1.Child)).UID != -1))
                {
                    ((UserPsapi)(windowsFormsHost1.Child)).Close();
                    lOutLog.OutputLog("ASR500 Close viewNum:" + viewNum, LogLevel.Debug);
                }
                //VISVRライブ用
                if (windowsFormsHost3.Child != null)
                {
                    //見えなくする
                    this.VISVRVisible(false);
                    userViAPI.Close();
                    lOutLog.OutputLog("VISVR: Close viewNum:" + viewNum, LogLevel.Debug);
                }

            }
            //NVRレコーダー用(NVR.NVRを使用せず。)またはVIVERの場合
            else if (windowsFormsHost1.Child != null)
            {
                ((UserPsapi)(windowsFormsHost1.Child)).Close();
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Close", LogLevel.Debug);
            }
        }

        /// <summary>
        /// ASR500 and VISVR have no separate disconnect and reuse Close(). Other types call
        /// UserPsapi.DisConnect, and nothing happens when host1 has no child.
        /// </summary>
        public void DisConnect()
        {
            if (this.DeviceType == DeviceType_ASR500)
            {
                //ASM500の開放処理はClose()メソッドをそのまま利用する
                this.Close();
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:ASR500" + viewNum + " Close", LogLevel.Debug);
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                //VISVRの開放処理はClose()メソッドをそのまま利用する
                this.Close();
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:VISVR" + viewNum + " Close", LogLevel.Debug);
            }
            else if (windowsFormsHost1.Child != null)
            {
                //ASM970 PSAPIでは以下処理になる
                ((UserPsapi)(windowsFormsHost1.Child)).DisConnect();
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " DisConnect", LogLevel.Debug);
            }
        }

        /// <summary>
        /// Always goes to the UserPsapi control in host1, whatever the DeviceType, and returns -1
        /// when host1 has no child.
        /// </summary>
        public int RecCtrl(int channel, int Command, int mode)
        {
            int ret = -1;
            if (windowsFormsHost1.Child != null)
            {
                ret = ((UserPsapi)(windowsFormsHost1.Child)).RecCtrl(channel, Command, mode);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " RecCtrl ret[" + ret.ToString() + "]", LogLevel.Debug);

            }
            return ret;
        }

        /// <summary>
        /// Returns the current frame time string from the player that matches DeviceType, or null
        /// when that player's host has no child.
        /// </summary>
        public string GetFrameTime
        {
            get
            {
                // Stays null when the relevant host is empty, and callers receive null in that
                // case.
                string axFrameTime = null;

                //ASM500の場合
                if (this.DeviceType == DeviceType_ASR500)
                {
                    // When getPlayIconState is 0, MonitorInfoUpdate refreshes ASR500MonitorInfo
                    // before it is read, so the time matches the state shown by the play icon.
                    if (windowsFormsHost2.Child != null)
                    {
                        //再生アイコンの表示と不整合を起こさない為、ここでリフレッシュする
                        if (this.getPlayIconState == 0)
                        {
                            //EvubAxで再生中に他のコントロールを再生を行うと
                            //ペインでは再生されているが
                            //axFrameTimeが空になる事象を修正したので
                            //有効
                            MonitorInfoUpdate();

                            // The monitor info's frame time is used only when that info belongs to
                            // this pane's control, checked by comparing window handles. Otherwise
                            // the control's own FrameTime is read.
                            if (ASR500MonitorInfo.WindowHandle == ((System.Windows.Forms.Control)userEvAPI).Handle)
                            {
                                axFrameTime = ASR500MonitorInfo.FrameTime;
                            }
                            else
                            {
                                axFrameTime = userEvAPI.FrameTime;
                            }
                        }
                        else
                        {
                            axFrameTime = userEvAPI.FrameTime;
                        }
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " GetFrameTime ret:[" + axFrameTime + "]", LogLevel.Debug);
                    }
                }
                //VISVRの場合
                else if (this.DeviceType == DeviceType_VISVR)
                {
                    if (windowsFormsHost3.Child != null)
                    {
                        //再生アイコンの表示と不整合を起こさない為、ここでリフレッシュする
                        if (this.getPlayIconState == 0)
                        {
                            // Same handle comparison as the ASR500 branch, but VISVRMonitorInfo is
                            // read without a refresh call first.
                            if (VISVRMonitorInfo.WindowHandle == ((System.Windows.Forms.Control)userViAPI).Handle)
                            {
                                axFrameTime = VISVRMonitorInfo.FrameTime;
                            }
                            else
                            {
                                axFrameTime = userViAPI.FrameTime;
                            }
                        }
                        else
                        {
                            axFrameTime = userViAPI.FrameTime;
                        }

                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " GetFrameTime ret:[" + axFrameTime + "]", LogLevel.Debug);
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {

                    // The UserPsapi control in host1 supplies the time for every other device
                    // type.
                    axFrameTime = ((UserPsapi)(windowsFormsHost1.Child)).GetFrameTime;
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " GetFrameTime ret:[" + axFrameTime + "]", LogLevel.Debug);

                }

                return axFrameTime;
            }
        }

        /// <summary>
        /// Starts live video on the player that matches DeviceType and returns its result. The
        /// result is -1 when that player's host is empty and -99 on a health or resolution failure.
        /// The mode argument is only logged outside the UserPsapi branch.
        /// </summary>
        public int PlayLive(int channel, int mode)
        {
            int ret = -1;

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive DeviceType:[" + this.DeviceType + "]", LogLevel.Debug);

            //ASR500の場合
            if (this.DeviceType == DeviceType_ASR500)
            {
                // Order matters. VISVRVisible(false) hides host3 and shows host1;
                // ASR500Visible(true) then shows host2, clears the host1 image and hides host1.
                // Only host2 is left visible. In the reverse order host1 would end up visible.
                if (windowsFormsHost2.Child != null)
                {
                    //VISVRを見えなくする
                    this.VISVRVisible(false);
                    //ASR500にカメラを見える
                    this.ASR500Visible(true);

                    // The health check runs after the panes are switched, so on -99 the ASR500
                    // pane is still shown.
                    if (this.HlsState != 0)
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                        return -99;//Scrapでエラー
                    }

                    // When the evPlayLive handler is set, it replaces StartLive entirely and the result is
                    // the play status it leaves (-1 when the stream did not open or start).
                    if (evPlayLive != null)
                    {
                        evPlayLive(this, new EventArgs());
                        ret = ASR500PlayStatus;
                    }
                    else
                    {
                        // Channels are 1-based here: channel 3 gives index 2 unless the XML lookup
                        // below supplies a camera ID.
                        uint camIdx = (uint)(channel - 1);

                        //xmlのカメラIDからネット経由のIndexを検索し、ネット経由のIndexのカメラを表示する
                        string xmlCameraID = XMLServerInfo.getASR500CameraID((short)channel,userEvAPI.IPAddr,nowASR500CamID);
                        // A non-empty ID from the XML server info is converted with
                        // Convert.ToUInt32 and mapped to the player's index. A non-numeric ID
                        // makes Convert.ToUInt32 throw, and this method does not catch it.
                        if (!string.IsNullOrEmpty(xmlCameraID))
                        {
                            camIdx = (uint)userEvAPI.CameraID2Index(System.Convert.ToUInt32(xmlCameraID));
                            lOutLog.OutputLog("### CameraID2Index ASC970 ch: " + channel.ToString() + "-> UserEvAPI Index: " + camIdx.ToString() , LogLevel.Trace);
                        }
                        //ImgspcApi.dll User_EvAPI.cs
                        ret = userEvAPI.StartLive(camIdx);
                    }

                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " ASR500 PlayLive channel:[" + channel.ToString() + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);

                }
            }
            //VISVRの場合
            else if (this.DeviceType == DeviceType_VISVR)
            {
                // The VISVR player is started on curVISVRCamID; channel and mode are only written
                // to the log.
                if (windowsFormsHost3.Child != null)
                {
                    //ASR500を見えなくする
                    this.ASR500Visible(false);
                    //VISVRにカメラを見える
                    this.VISVRVisible(true);

                    // As with ASR500, the VISVR pane has already been made visible when this check
                    // returns -99.
                    if (this.HlsState != 0)
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                        return -99;//Scrapでエラー
                    }

                    //ImgspcApi.dll User_VIAPI.cs
                    ret = userViAPI.StartLive((uint)curVISVRCamID);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " VISVR PlayLive channel:[" + channel.ToString() + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);

                }
            }
            //NVRレコーダー用(NVR.NVRを使用せず。)またはVIVERの場合
            else if (windowsFormsHost1.Child != null)
            {
                //ASR500・VISVRを見えなくする
                this.ASR500Visible(false);
                this.VISVRVisible(false);

                //ASM970 psAPI.cs
                if (((UserPsapi)(windowsFormsHost1.Child)).UID == -1)
                {
                    // Resolution and the health check run only when the UserPsapi UID is -1. An
                    // existing session goes straight to PlayLive without re-resolving the host.
                    string resolvedAddress = "";
                    //ユーザ特権再生時だけここに来る
                    if (true != libResolveHost.ResolveHostName(IPAddr, 5000, ref resolvedAddress))
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive ResolveHostName Error ret[" + ret.ToString() + "]", LogLevel.Debug);
                        ((UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = "0.0.0.0";
                        return -99;//Scrapでエラー(DNSレゾ失敗)
                    }
                    ((UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = resolvedAddress;
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive ResolveHostName: Set IPAddr = [" + resolvedAddress + "] (Host=" + this.IPAddr + ")", LogLevel.Debug);


                    if (this.HlsState != 0)
                    {
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive ERROR: Health Check State NG ret[" + ret.ToString() + "]", LogLevel.Debug);
                        return -99;//Scrapでエラー
                    }
                }
                // These three flags are reset before every UserPsapi start; Play sets the same
                // values before its own start.
                OnImageRefreshEnable = 1;
                _OccuredChangeResolution = false;
                _InhibitGetBitmapImage = true;
                ret = ((UserPsapi)(windowsFormsHost1.Child)).PlayLive(channel, mode);
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " PlayLive channel:[" + channel.ToString() + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);
            }

            // Still -1 when the matching host had no child, because no branch body ran.
            return ret;
        }

        /// <summary>
        /// ASR500を見える状態か判定する
        /// </summary>
        /// <returns></returns>
        public bool IsASR500Visible()
        {
            // Only Visibility.Visible counts as visible, so Hidden and Collapsed both give false.
            if (windowsFormsHost2.Visibility == Visibility.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ASR500表示させるのはここだけ
        /// 他では表示しない
        /// </summary>
        /// <param name="bASR500"></param>
        private void ASR500Visible(bool bASR500)
        {
            //windowFormHostはUIが乗っているスレッドからしか参照できないので
            //Dispatcher.CheckAccessでチェック
            if (this.windowsFormsHost2.Dispatcher.CheckAccess() == false)
            {
                //UIスレッド以外から参照されたら
                //Dispatcher.Invokeで強引に同期参照
                Action<bool> currentMethod = ASR500Visible;
                // Invoke runs this same method on the UI thread and waits for it to finish, so
                // callers on other threads see the change done on return.
                this.windowsFormsHost2.Dispatcher.Invoke(currentMethod, new object[] { bASR500 });
                // Returning here stops the body from also running on the calling thread after the
                // dispatched call.
                return;
            }

            //こちらで表示オンしたときにPSでタイマ開始は行っていないので違う
            if (bASR500 == true)
            {
                windowsFormsHost2.Visibility = Visibility.Visible;
            }
            else
            {
                windowsFormsHost2.Visibility = Visibility.Hidden;
            }
            // Host1 is always set to the opposite of host2, so showing the ASR500 pane hides the
            // UserPsapi pane and hiding it shows the UserPsapi pane.
            PSAPIVisible(!bASR500);
        }

        /// <summary>
        /// VISVRを見える状態か判定する
        /// </summary>
        /// <returns></returns>
        public bool IsVISVRVisible()
        {
            if (windowsFormsHost3.Visibility == Visibility.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// VISVR表示させるのはここだけ
        /// 他では表示しない
        /// </summary>
        /// <param name="bVISVR"></param>
        private void VISVRVisible(bool bVISVR)
        {
            //windowFormHostはUIが乗っているスレッドからしか参照できないので
            //Dispatcher.CheckAccessでチェック
            if (this.windowsFormsHost3.Dispatcher.CheckAccess() == false)
            {
                //UIスレッド以外から参照されたら
                //Dispatcher.Invokeで強引に同期参照
                Action<bool> currentMethod = VISVRVisible;
                // Same dispatch pattern as ASR500Visible, for host3.
                this.windowsFormsHost3.Dispatcher.Invoke(currentMethod, new object[] { bVISVR });
                return;
            }

            //こちらで表示オンしたときにPSでタイマ開始は行っていないので違う
            if (bVISVR == true)
            {
                windowsFormsHost3.Visibility = Visibility.Visible;
            }
            else
            {
                windowsFormsHost3.Visibility = Visibility.Hidden;
            }
            // Pairs host1 with host3 the same way ASR500Visible pairs it with host2.
            PSAPIVisible(!bVISVR);
        }

        /// <summary>
        /// PSAPI表示させるのはここだけ
        /// 他では表示しない
        /// </summary>
        /// <param name="bPSAPI"></param>
        private void PSAPIVisible(bool bPSAPI)
        {
            //windowFormHostはUIが乗っているスレッドからしか参照できないので
            //Dispatcher.CheckAccessでチェック
            if (this.windowsFormsHost1.Dispatcher.CheckAccess() == false)
            {
                //UIスレッド以外から参照されたら
                //Dispatcher.Invokeで強引に同期参照
                Action<bool> currentMethod = PSAPIVisible;
                // The UI-thread check uses host1's dispatcher, since this method changes host1.
                this.windowsFormsHost1.Dispatcher.Invoke(currentMethod, new object[] { bPSAPI });
                return;
            }

            // The image is cleared before host1 is hidden. This casts host1's child to UserPsapi,
            // so a hide needs a UserPsapi child in host1.
            if (bPSAPI == false)
            {
                //表示がOFFの時にClearImageを行う。
                ((UserPsapi)(windowsFormsHost1.Child)).ClearImage();
                lOutLog.OutputLog("###viewNum:" + viewNum + ", PS-API visibility is false ->ClearImage", LogLevel.Debug);
            }

            if (bPSAPI == true)
            {
                // Showing host1 does not restore the image cleared when it was hidden.
                windowsFormsHost1.Visibility = Visibility.Visible;
            }
            else
            {
                windowsFormsHost1.Visibility = Visibility.Hidden;
               
            }
        }

        /// <summary>
        /// Copies the playback search, cache and frame-threshold settings for normal, high-speed
        /// and frame playback from the registry into userEvAPI. Play calls it before every ASR500
        /// timed playback, so registry changes take effect on the next Play.
        /// </summary>
        private void ReadRegDataSetPlayInterval()
        {
            // Each read passes the key path, the value name and three numbers. For
            // PlaySearchInterval these are 3600, 1 and int.MaxValue.
            try
            {
                //再生系検索間隔が入っているレジストリを参照する
                ClsRegAccess rdata = new ClsRegAccess();

                //再生用
                this.userEvAPI.PlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "PlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.PlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "PlayCacheInterval", 7200, 1, int.MaxValue);
                this.userEvAPI.PlayStartFrameThresh = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "PlayStartFrameThresh", 90, 1, int.MaxValue);
                this.userEvAPI.RevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "RevPlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.RevPlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "RevPlayCacheInterval", 60, 1, int.MaxValue);

                this.userEvAPI.HispeedPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "HispeedPlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.HispeedPlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "HispeedPlayCacheInterval", 7200, 1, int.MaxValue);
                this.userEvAPI.HispeedPlayStartFrameThresh = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "HispeedPlayStartFrameThresh", 90, 1, int.MaxValue);
                this.userEvAPI.HispeedRevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "HispeedRevPlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.HispeedRevPlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "HispeedRevPlayCacheInterval", 60, 1, int.MaxValue);

                this.userEvAPI.FramePlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "FramePlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.FramePlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "FramePlayCacheInterval", 7200, 1, int.MaxValue);
                this.userEvAPI.FrameRevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "FrameRevPlaySearchInterval", 3600, 1, int.MaxValue);
                this.userEvAPI.FrameRevPlayCacheInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "FrameRevPlayCacheInterval", 60, 1, int.MaxValue);

                // Unlike the reads above, this one passes 0 as its second number.
                this.userEvAPI.SetFrameFullrateTimerIntervalReversePlay = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "SetFrameFullrateTimerIntervalReversePlay", 60, 0, int.MaxValue);
            }
            catch (Exception)
            {
                //デフォルト値
                this.userEvAPI.PlaySearchInterval = 3600;
                // If any read throws, the catch block overwrites even the values already read with
                // fixed numbers. Some differ from the numbers passed above, such as 300 here for
                // PlayStartFrameThresh against 90. SetFrameFullrateTimerIntervalReversePlay is not
                // assigned in the catch block.
                this.userEvAPI.PlayCacheInterval = 7200;
                this.userEvAPI.PlayStartFrameThresh = 300;
                this.userEvAPI.RevPlaySearchInterval = 3600;
                this.userEvAPI.RevPlayCacheInterval = 300;

                this.userEvAPI.HispeedPlaySearchInterval = 3600;
                this.userEvAPI.HispeedPlayCacheInterval = 7200;
                this.userEvAPI.HispeedPlayStartFrameThresh = 300;
                this.userEvAPI.HispeedRevPlaySearchInterval = 3600;
                this.userEvAPI.HispeedRevPlayCacheInterval = 300;

                this.userEvAPI.FramePlaySearchInterval = 3600;
                this.userEvAPI.FramePlayCacheInterval = 7200;
                this.userEvAPI.FrameRevPlaySearchInterval = 3600;
                this.userEvAPI.FrameRevPlayCacheInterval = 60;
            }
        }

        /// <summary>
        /// Reads six search intervals for userViAPI, each passed 86400, 1 and int.MaxValue. If
        /// anything throws, all six are set to 86400.
        /// </summary>
        private void VIReadRegDataPlayInterval()
        {
            try
            {
                //再生系検索間隔が入っているレジストリを参照する
                ClsRegAccess rdata = new ClsRegAccess();

                //再生用
                this.userViAPI.PlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIPlaySearchInterval", 86400, 1, int.MaxValue);
                this.userViAPI.RevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIRevPlaySearchInterval", 86400, 1, int.MaxValue);

                this.userViAPI.HispeedPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIHispeedPlaySearchInterval", 86400, 1, int.MaxValue);
                this.userViAPI.HispeedRevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIHispeedRevPlaySearchInterval", 86400, 1, int.MaxValue);

                this.userViAPI.FramePlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIFramePlaySearchInterval", 86400, 1, int.MaxValue);
                this.userViAPI.FrameRevPlaySearchInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VIFrameRevPlaySearchInterval", 86400, 1, int.MaxValue);

            }
            catch (Exception)
            {
                //デフォルト値
                this.userViAPI.PlaySearchInterval = 86400;
                this.userViAPI.RevPlaySearchInterval = 86400;

                this.userViAPI.HispeedPlaySearchInterval = 86400;
                this.userViAPI.HispeedRevPlaySearchInterval = 86400;

                this.userViAPI.FramePlaySearchInterval = 86400;
                this.userViAPI.FrameRevPlaySearchInterval = 86400;
            }
        }

        //日付指定
        public int Play(int channel, string timedate, int mode)
        {
            // Starts timed playback from timedate on the player that matches DeviceType and
            // returns that player's result, or -1 when its host has no child.
            int ret = -1;

            //ASM500判定
            if (this.DeviceType == DeviceType_ASR500)
            {
                if (windowsFormsHost2.Child != null)
                {
                    //with再生系検索間隔をセットする
                    this.ReadRegDataSetPlayInterval();

                    // Same 1-based channel-to-index mapping and XML camera ID override as in
                    // PlayLive.
                    uint camIdx = (uint)(channel - 1);

                    //xmlのカメラIDからネット経由のIndexを検索し、ネット経由のIndexのカメラを表示する
                    string xmlCameraID = XMLServerInfo.getASR500CameraID((short)channel, userEvAPI.IPAddr, nowASR500CamID);
                    if (!string.IsNullOrEmpty(xmlCameraID))
                    {
                        camIdx = (uint)userEvAPI.CameraID2Index(System.Convert.ToUInt32(xmlCameraID));
                        lOutLog.OutputLog("### CameraID2Index ASC970 ch: " + channel.ToString() + "-> UserEvAPI Index: " + camIdx.ToString(), LogLevel.Trace);
                    }

                    //ImgspcApi.dll User_EvAPI.cs
                    ret = userEvAPI.Play(camIdx, timedate);
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " ASR500 Play channel:[" + channel.ToString() + "] timedate:[" + timedate + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);
                }
            }
            //VISVRの場合
            else if (this.DeviceType == DeviceType_VISVR)
            {
                if (windowsFormsHost3.Child != null)
                {
                    //with再生系検索間隔をセットする
                    this.VIReadRegDataPlayInterval();

                    ClsRegAccess rdata = new ClsRegAccess();
                    // Read with 60 and the bounds 1 and 3600; this read and the two below sit
                    // outside any try block, so anything they throw reaches the caller.
                    int goToLastGoBackInterval = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "GoToLastGoBackInterval", 60, 1, 3600);
                    userViAPI.GoToLastGoBackInterval = goToLastGoBackInterval;
                    // These two reads use the shorter form with one number, 10 and 60
                    // respectively.
                    int playbackFrameCacheMaxNum = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "PlaybackFrameCacheMaxNum", 10);
                    userViAPI.PlaybackFrameCacheMaxNum = playbackFrameCacheMaxNum;
                    int visearchResultFilterEndTime = rdata.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor\Play", "VISearchResultFilterEndTime", 60);
                    userViAPI.SearchResultFilterEndTime = visearchResultFilterEndTime;

                    //ImgspcApi.dll User_VIAPI.cs
                    ret = userViAPI.Play((uint)curVISVRCamID, timedate);

                    // Playback uses curVISVRCamID; channel and mode appear only in the log.
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " VISVR Play channel:[" + channel.ToString() + "] timedate:[" + timedate + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);
                }
            }
            //NVRレコーダー用(NVR.NVRを使用せず。)またはVIVERの場合
            else if (windowsFormsHost1.Child != null)
            {
                // stime holds the time actually passed to UserPsapi, and timedate stays unchanged
                // for the log and as a fallback.
                String stime = timedate;
                // The UTC conversion is done only when DeviceType is 0 and the string is not
                // empty. Other types pass timedate through unchanged.
                if (this.DeviceType == 0 && !String.IsNullOrEmpty(stime))
                {
                    //日付に"U"が含まれていればUTC時刻なので、ローカル時刻に変換する
                    try
                    {
                        const Char cU = 'U';
                        // Every 'U' in the string is replaced by a space, not only the first one.
                        if (stime.Contains(cU)) //Cut UTC "U"
                        {
                            stime = stime.Replace('U', ' ');
                            DateTime utcTime = new DateTime();
                            // DateTime.Parse gives an Unspecified kind for a string without an
                            // offset, and ToLocalTime treats Unspecified as UTC. The result is
                            // then formatted as "yyyy/MM/dd HH:mm:ss". If parsing fails, the catch
                            // block restores the original timedate.
                            utcTime = DateTime.Parse(stime);
                            DateTime localTime = utcTime.ToLocalTime();
                            stime = localTime.ToString("yyyy/MM/dd HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        //元の日付を使う
                        stime = timedate;
                    }
                }
                // Same flag reset as in PlayLive, done before the UserPsapi start.
                OnImageRefreshEnable = 1;
                _OccuredChangeResolution = false;
                _InhibitGetBitmapImage = true;
                ret = ((UserPsapi)(windowsFormsHost1.Child)).Play(channel, stime, mode);
                // Logs the caller's timedate, not the converted stime that was passed to the
                // player.
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " Play channel:[" + channel.ToString() + "] timedate:[" + timedate + "] mode:[" + mode.ToString() + "] ret[" + ret.ToString() + "]", LogLevel.Debug);

            }
            // Stays -1 when the matching host had no child control.
            return ret;
        }
    }
}

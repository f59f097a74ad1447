/*
 * Handles the commands that a remote monitor-control process sends to this monitor window, and the
 * view-state changes those commands cause. ms_Setup opens a server channel, and each message it
 * receives reaches ms_MyProcRecved. That method runs opeMyProcRecved on the UI thread and waits
 * for it to finish, and opeMyProcRecved dispatches REQ events by FunctionNo, updating the
 * UserViewCtrls views and CgiDecoeder and replying through mc. Shared state includes
 * flgUseMonToCon (set by LoadViewSetting, cleared by Finish, read by DisConnect), the per-view
 * SelectState codes written by setAlarmBorder and by the selection notice, and NowSelectViewNum.
 * Play-time replies are built by opeInstantSendTime and opeGetPlayTimeInView, which parses a
 * view's displayed time text back into a DateTime.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Threading;

// DLL追加 2012.03.30
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.RemoteTransObject;
using CALRIVEX.monitor.ImageWindow.Supplement;
using CALRIVEX.Lib.Common;
using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.RemoteTransObject;
// 2012.07.09-- (A.11.00.02) 編映対応(IPROSプロトコル)
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.Lib.ipropsapi;
// 2012.07.09++ (A.11.00.02) 編映対応(IPROSプロトコル)
using CALRIVEX.Lib.OperationLog;

//* 2014.12.05 Add For RelayRec
using CALRIVEX.Lib.RegistryAccess;
//* 2014.12.05

using System.Xml.Linq;                                      // 2014.10.22 Add ASM970改修対応
using CALRIVEX.Lib.XML;                                       // 2014.10.22 Add ASM970改修対応

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {

        #region function
        /// <summary>
        /// ヘッダバーの色を変更する処理
        /// </summary>
        /// <param name="i"></param>
        /// <param name="strColor"></param>
        private void setAlarmBorder(int i, string strColor)
        {
            // Updates the header bar of view i for an alarm color change. SelectState packs two
            // flags into 0 to 3: odd values mean the view is selected, and 2 and 3 mean an alarm
            // color is showing. The literal "off" clears the alarm, and any other string is passed
            // on as a color and raises it. i must be a valid index into UserViewCtrls.
            OutputLog.OutputLog("[CALL]setAlarmBorder strColor [" + strColor + "]", LogLevel.Trace);
            // Clearing drops the alarm flag and repaints the bar in the plain color for the
            // selection. So 2 becomes 0 and 3 becomes 1, while 0 and 1 keep their value. A state
            // outside 0 to 3 only gets the border hidden.
            if (strColor == "off")
            {
                UserViewCtrls[i].AlarmBorderVisible = Visibility.Hidden;
                //選択状態に戻す
                switch (UserViewCtrls[i].SelectState)
                {
                    case 0:
                        // Unselected states (0 and 2) get this bar color with a false font flag.
                        // This is the same pair the selection notice uses when it deselects a
                        // view.
                        UserViewCtrls[i].InformationBarColorChange("#FF808080");
                        UserViewCtrls[i].InformationFontColorChange(false);
                        UserViewCtrls[i].SelectState = 0;
                        break;
                    case 1:
                        // Selected states (1 and 3) get the other bar color with a true font flag,
                        // so a cleared alarm returns the view to its selected look.
                        UserViewCtrls[i].InformationBarColorChange("#FFFF7C00");
                        UserViewCtrls[i].InformationFontColorChange(true);
                        UserViewCtrls[i].SelectState = 1;
                        break;
                    case 2:
                        UserViewCtrls[i].InformationBarColorChange("#FF808080");
                        UserViewCtrls[i].InformationFontColorChange(false);
                        UserViewCtrls[i].SelectState = 0;
                        break;
                    case 3:
                        UserViewCtrls[i].InformationBarColorChange("#FFFF7C00");
                        UserViewCtrls[i].InformationFontColorChange(true);
                        UserViewCtrls[i].SelectState = 1;
                        break;
                }
            }
            else
            {
                // 警報色情報発行部署に色渡す
                UserViewCtrls[i].InformationBarColorChange(strColor);
                // The alarm color goes to both the bar and the alarm frame. The font flag is
                // forced to false whatever the selection, so a selected view under alarm is told
                // apart only through SelectState.
                UserViewCtrls[i].AlarmColorChange(strColor);

                // 2010/09/01 Add
                UserViewCtrls[i].AlarmBorderVisible = Visibility.Visible;

                // #Appendix.8 2010/10/04 ボーダーの色変更を追加
                UserViewCtrls[i].InformationFontColorChange(false);

                // 2010/10/06 Add MANTIS：家庭用CL-02516
                // 選択状態を更新する
                switch (UserViewCtrls[i].SelectState)
                {
                    // Raising an alarm keeps the selection flag and adds the alarm flag: 0 becomes
                    // 2 and 1 becomes 3. States 2 and 3 keep their value, so repeated alarm colors
                    // do not change the state.
                    case 0:
                        UserViewCtrls[i].SelectState = 2;
                        break;
                    case 1:
                        UserViewCtrls[i].SelectState = 3;
                        break;
                    case 2:
                        UserViewCtrls[i].SelectState = 2;
                        break;
                    case 3:
                        UserViewCtrls[i].SelectState = 3;
                        break;
                }
            }
        }

        /// <summary>
        /// 設定のオーバーレイ画面を表示
        /// </summary>
        /// <param name="i"></param>
        private void SettingDisp(int i)
        {
            // Only sets the SettingDisp flag on view i; nothing else in this window is changed by
            // the call.
            OutputLog.OutputLog("[CALL]SettingDisp", LogLevel.Error);

            UserViewCtrls[i].SettingDisp = true;
        }

        /// <summary>
        /// 指定したカメラとの接続を解除
        /// </summary>
        /// <param name="viewNum"></param>
        private void DisConnect(int viewNum)
        {
            // Detaches view viewNum from its camera along one of three paths, chosen by its play
            // icon state and sync mark: single playback, synchronized playback or live display.
            // Whichever path runs, the method ends by copying ConnectFlg into BeforeConnectFlg and
            // clearing ConnectFlg, unless the view's background connect worker is still busy.
            OutputLog.OutputLog("[CALL]DisConnect ViewNum[" + viewNum.ToString() + "]", LogLevel.Trace);

            int lRet;
            string strNowTime;
            string IPA;

            // A play icon state other than NULL means the view is showing recorded playback or a
            // still image, not live video.
            if (UserViewCtrls[viewNum].getPlayIconState != (int)ENUM_PLAY_STATUS.NULL)
            {
                // 2012.06.20 同期中のカメラを強制的に切断した場合、SettingDispが起動しないので再生および静止画状態を解除
                if (UserViewCtrls[viewNum].getSyncMarkVisible == System.Windows.Visibility.Hidden)
                {
                    // モニタ制御STATをモニタ独立時に戻すため、SpecialPlayの設定を無効化
                    if (flgUseMonToCon)
                    {
                        // While monitor control is active (flgUseMonToCon), the shown frame time
                        // is saved in SpecialPlayTime, cut to the length of TIME_FORMAT_TEXT. Text
                        // shorter than that template stores null instead.
                        strNowTime = UserViewCtrls[viewNum].GetFrameTime;   //「ホールド中」の場合は フレーム時刻の「ホールド中」が返却される
                        // The length check keeps Substring from throwing
                        // ArgumentOutOfRangeException. A longer time string is trimmed to the
                        // template length, and one of equal length is kept whole.
                        if (strNowTime.Length >= TIME_FORMAT_TEXT.Length)
                        {
                            UserViewCtrls[viewNum].SpecialPlayTime = strNowTime.Substring(0, TIME_FORMAT_TEXT.Length);
                        }
                        else
                        {
                            UserViewCtrls[viewNum].SpecialPlayTime = null;
                        }
                    }

                    // PLAYタイマストップ
                    UserViewCtrls[viewNum].playTimerEnabled(false);

                    // The view is closed only when PlayControl returns 0 for the switch back to
                    // NULL; a nonzero result leaves the connection open.
                    lRet = UserViewCtrls[viewNum].PlayControl((int)ENUM_PLAY_STATUS.NULL, 1, 0);
                    if (lRet == 0)
                    {
                        UserViewCtrls[viewNum].Close();
                    }
                }
                else
                {
                    // 同期再生解除処理の追加（フリーズが発生するのでエラー処理、切断処理は行わない）2011/09/06 AddSTART

                    // 2012.06.20 +.NET4.0対応
                    var view = UserViewCtrls[viewNum];
                    // A synchronized view is reset without checking PlayControl's result. The sync
                    // mark is hidden, the play timer stopped, playback set to NULL and the image
                    // cleared, all before the shared connection is dealt with.
                    view.setSyncMarkVisible(Visibility.Hidden);
                    // PLAYタイマストップ
                    view.playTimerEnabled(false);
                    view.PlayControl((int)ENUM_PLAY_STATUS.NULL, 1, 0);
                    view.ClearImage();
                    IPA = view.IPAddr;
                    // SyncPlayManageIPAddr holds, per camera address, how many more disconnects
                    // may happen before the connection is closed. With a count of 1, the first
                    // view to leave calls DisConnect and drops the count to 0. The next view with
                    // that address finds 0, closes the connection and removes the key. An address
                    // missing from the map is closed at once.
                    if (this.SyncPlayManageIPAddr.ContainsKey(IPA))
                    {
                        if (this.SyncPlayManageIPAddr[IPA] > 0)
                        {
                            view.DisConnect();
                            this.SyncPlayManageIPAddr[IPA] = this.SyncPlayManageIPAddr[IPA] - 1;
                        }
                        else
                        {
                            view.Close();
                            this.SyncPlayManageIPAddr.Remove(IPA);
                        }
                    }
                    else
                    {
                        view.Close();
                    }
                    // These three settings are written only on the synchronized path; the
                    // single-playback path leaves them as they were.
                    view.HttpTimeout = 5; //2012.09.20 Add 5秒間再接続しないタイムアウト値を設定する。
                    view.SkipRecordGap = 1;
                    view.OnRecordStatusEnable = 0;

                    // 一時再生状態を未再生状態にする
                    UserViewCtrls[viewNum].setPlayIconState((int)ENUM_PLAY_STATUS.NULL, (int)ENUM_SPECIAL_PLAY_STATUS.NULL);

                    // CgiDecoeder is checked for null before it is told about the new state. It
                    // receives the CGIPLAYStatus entry for NULL under this view number.
                    if (this.CgiDecoeder != null)
                    {
                        this.CgiDecoeder.setPlayState(viewNum, this.CgiDecoeder.CGIPLAYStatus[(int)ENUM_PLAY_STATUS.NULL]);
                    }
                    // 2011/09/06 Add END
                }
            }
            else
            {
                // Live path: it runs only when the background worker is idle, so a view that is
                // still connecting is left alone. Audio is stopped first, then the view is
                // switched to RECORD status.
                if (!UserViewCtrls[viewNum].bgwIsBusy)
                {
                    // 再生・静止画以外のステータスに変わったということは、どちらかは既に停止させているはずなので
                    // 音声の送受信を即停止する
                    opeAudioStop(viewNum);

                    // A nonzero result is decoded below as a reconnect time. A result of 0 means
                    // the switch worked, and the HDR disconnect follows.
                    lRet = UserViewCtrls[viewNum].PlayControl((int)ENUM_PLAY_STATUS.RECORD, 1, 0);
                    if (lRet != 0)
                    {
                        long lReConnetTime;
                        //再接続までの時間取得
                        lReConnetTime = (lRet / (long)1E7 * 1000 + lRet % 1000);

                        //2011.09.20 再接続までの時間がマイナス値であり、接続処理中では無い場合再接続処理を行う
                        if (lReConnetTime == (int)ENUM_DISCONNECT_TIME.LIVE)
                        {
                            // The busy state is read again right before bgw_start, so the worker
                            // is started only when it is idle at that moment.
                            if (!UserViewCtrls[viewNum].bgwIsBusy)
                            { UserViewCtrls[viewNum].bgw_start(); }
                        }
                    }
                    else
                    {
                        OutputLog.OutputLog("DisConnect:viewNum[" + viewNum.ToString() + "] DisConnectHDR()", LogLevel.Trace);
                        DisConnectHDR(viewNum);
                    }
                }
            }
            //2011.07.29　モニター制御からの切断による暗号化処理の終了　start
            UserViewCtrls[viewNum].BeforeConnectFlg = UserViewCtrls[viewNum].ConnectFlg;
            //暗号化接続フラグを未接続状態にする
            if (!UserViewCtrls[viewNum].bgwIsBusy)
            {
                // ConnectFlg stays set while the worker is busy, so a connect still in progress
                // keeps its flag. BeforeConnectFlg is written on every call, whichever branch ran.
                UserViewCtrls[viewNum].ConnectFlg = false;
            }
            //2011.07.29　モニター制御からの切断による暗号化処理の終了　end
        }

        /// <summary>
        /// 言語の切替
        /// </summary>
        /// <param name="lng"></param>
        /// <remarks>ASM930現行どおりの実装</remarks>
        private void ChgCalutureName(int lng)
        {
            // Maps the language code to a culture name in m_CaltureName: 0 gives "en-US", 1 gives
            // "zh-cn" and 3 gives "en-GB". Code 2, and any other value, falls back to "en-US".
            // Only the field changes; the culture itself is not applied here.
            OutputLog.OutputLog("[CALL]ChgCalutureName", LogLevel.Trace);

            switch (lng)
            {
                // 英語
                case 0:
                    m_CaltureName = "en-US";
                    break;

                // 中国語
                case 1:
                    m_CaltureName = "zh-cn";
                    break;

                // 2012.01.07 ASM950 SP1 追加対応 -S-
                // 英国
                case 3:
                    m_CaltureName = "en-GB";
                    break;
                // 2012.01.07 ASM950 SP1 追加対応 -E-

                default:
                    m_CaltureName = "en-US";
                    break;
            }

        }

        #region 操作メソッド

        /// <summary>
        /// サーバソケット作成
        /// </summary>
        private void ms_Setup(string param)
        {
            // Creates the server that receives monitor-control messages. The handler is attached
            // before create_server_channel opens the channel, so it is already in place when the
            // first message arrives. param is passed to the channel as given.
            this.ms = new ClsServer();
            this.ms.SendReceiveMessage +=
                new CallEventHandler(ms_MyProcRecved);
            this.ms.create_server_channel(param);
        }

        /// <summary>
        /// メッセージ受信処理
        /// </summary>
        /// <param name="eventMsg"></param>
        private void ms_MyProcRecved(EventObj eventMsg)
        {
            Action MyAction = null;
            // The server may raise this callback on any thread. On the UI thread the message is
            // handled directly. Otherwise Dispatcher.Invoke with DispatcherPriority.Send queues
            // opeMyProcRecved ahead of normal-priority UI work and blocks the receiving thread
            // until it returns.
            if (this.Dispatcher.CheckAccess())
            {
                // UI スレッドから呼び出された。
                opeMyProcRecved(eventMsg);
            }
            else
            {
                // 非 UI スレッドから呼び出された。 
                MyAction = () => this.opeMyProcRecved(eventMsg);
                // Because Invoke is synchronous, the server's thread cannot deliver its next
                // message until this one has been fully processed.
                this.Dispatcher.Invoke(DispatcherPriority.Send, MyAction);
            }
        }

        /// <summary>
        /// 受信処理の実態
        /// </summary>
        /// <param name="eventMsg"></param>
        private void opeMyProcRecved(EventObj eventMsg)
        {
            // Dispatches one request by FunctionNo. Any exception inside is caught by the outer
            // handler and logged with its message. The rest of the failing case is then skipped,
            // including a reply not yet sent.
            try
            {
                // Only REQ events are handled; any other EventNo is dropped without a log entry.
                if (eventMsg.EventNo == CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.EventNo.REQ)
                {
                    // PlayTimeRequest is kept out of the trace log, so only the other function
                    // numbers are logged on arrival.
                    if (eventMsg.FunctionNo != CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.PlayTimeRequest)
                    {
                        OutputLog.OutputLog("[CALL]ms_MyProcRecved", LogLevel.Trace);
                        OutputLog.OutputLog("FunctionNo:" + eventMsg.FunctionNo.ToString(), LogLevel.Trace);
                    }

                    EventObj clientMsg;

                    switch (eventMsg.FunctionNo)
                    {
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.LoadViewSetting:

                            // LoadViewSetting applies the whole start-up configuration, but only
                            // when StartNotice is present; without it the message has no effect.
                            // Setting flgUseMonToCon makes DisConnect save SpecialPlayTime until a
                            // Finish message clears the flag.
                            if (eventMsg.StartNotice != null)
                            {
                                this.flgUseMonToCon = true;

                                if (eventMsg.MultiCastAutoStart != null)
                                {
                                    // The loop starts at 0, so every view gets the multicast
                                    // auto-start setting.
                                    for (int i = 0; i < UserViewCtrls.Count; i++)
                                    {
                                        UserViewCtrls[i].m_MultiCastAutoStart = eventMsg.MultiCastAutoStart;
                                    }
                                }

                                // Audio receive and send settings go to view 0 only; the other
                                // views keep theirs.
                                if (eventMsg.AudioRecep != null)
                                {
                                    UserViewCtrls[0].AudioRecep = eventMsg.AudioRecep;
                                }

                                if (eventMsg.AudioTrans != null)
                                {
                                    UserViewCtrls[0].AudioTrans = eventMsg.AudioTrans;
                                }
                                //2012.08.22 プライバシーマスク対応 Start

                                if (eventMsg.PrivacyMask.Count > 0)
                                {
                                    foreach (ImageWindow.UserView view in this.UserViewCtrls)
                                    {
                                        view.PrivacyMaskInView = eventMsg.PrivacyMask;
                                    }
                                }

                                // 2012.07.09-- (A.11.00.02) 編映対応(IPROSプロトコル)
                                if (eventMsg.IproForDragzoom != null)
                                {
                                    foreach (ImageWindow.UserView uv in this.UserViewCtrls)
                                    {
                                        uv.IproForDragzoom = eventMsg.IproForDragzoom;
                                    }
                                }
                                // 2012.07.09++ (A.11.00.02) 編映対応(IPROSプロトコル)

                                //2012.08.22 プライバシーマスク対応 End

                                //受信したサーバへの接続情報をASC970ASMLink.cgi変数にそのまま格納
                                this.CgiDecoeder.CGIServerPortNum = eventMsg.StartNotice.PortNo;
                                //DSVR追加対応 2012.06.11
                                this.CgiDecoeder.CGIServerLocalIPA = eventMsg.StartNotice.LocalIPAddress;
                                this.CgiDecoeder.CGIServerIPAddress = eventMsg.StartNotice.ASC970ServerIPAddress;
                                // The CGI server is started only after its port, local address and
                                // server address have been filled in from StartNotice. An
                                // ASMAddressNotice can later replace the server address.
                                this.CgiDecoeder.CGIServerStart();
                                this.UserID = eventMsg.StartNotice.UserID;
                                // 2012.06.20 顔認識対応 +.NET4.0対応
                                this._isFace = eventMsg.IsFace && eventMsg.IsFaceSearch;
                                // Face features are initialized only when both IsFace and
                                // IsFaceSearch are set. IsFaceReg goes to FaceDetectInitialize,
                                // and IsFaceKnowWho is set on view 0 only.
                                if (this._isFace)
                                {
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        this.FaceDetectInitialize(eventMsg.IsFaceReg);
                                        UserViewCtrls[0].IsFaceKnowWho = eventMsg.IsFaceKnowWho; //SerialNo.1265704 2015/11/17
                                    }
                                    else
                                    {
                                        // 非 UI スレッドから呼び出された。 
                                        Action FaceDetectInit = () =>
                                        {
                                            this.FaceDetectInitialize(eventMsg.IsFaceReg);
                                            UserViewCtrls[0].IsFaceKnowWho = eventMsg.IsFaceKnowWho; //SerialNo.1265704 2015/11/17
                                        };
                                        this.Dispatcher.Invoke(FaceDetectInit);
                                        FaceDetectInit = null;
                                    }
                                }
                                // 2012.06.20 顔認識対応 +.NET4.0対応

                                // 2012.06.01 魚眼補正 -S-
                                this._isFisheye = eventMsg.IsFisheyeCamera;
                                // Fisheye initialization follows the same pattern and depends on
                                // IsFisheyeCamera alone; a false value skips it without undoing an
                                // earlier initialization.
                                if (this._isFisheye)
                                {
                                    // UIスレッド
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        this.FisheyeInitialize(eventMsg.IsFisheyeCamera);
                                    }
                                    // 非UIスレッド
                                    else
                                    {
                                        // 非 UI スレッドから呼び出された。 
                                        Action fisheyeInit = () =>
                                        {
                                            this.FisheyeInitialize(eventMsg.IsFisheyeCamera);
                                        };
                                        this.Dispatcher.Invoke(fisheyeInit);
                                        fisheyeInit = null;
                                    }
                                }
                                // 2012.06.01 魚眼補正 -E-

                                // 2014.09.24 VE対応 -S-
                                this._isVisibilityEnhancementLicense = eventMsg.IsVisibilityEnhancementLicense;
                                this._isVisibilityEnhancementAuthority = eventMsg.IsVisibilityEnhancementAuthority;
                                // Visibility enhancement is initialized when either the license
                                // flag or the authority flag is set. Both flags are passed on, and
                                // both are kept in fields whatever their values.
                                if (this._isVisibilityEnhancementLicense || this._isVisibilityEnhancementAuthority)
                                {
                                    // UIスレッド
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        this.VisibilityEnhancementInitialize(this._isVisibilityEnhancementLicense, this._isVisibilityEnhancementAuthority);
                                    }
                                    // 非UIスレッド
                                    else
                                    {
                                        // 非 UI スレッドから呼び出された。 
                                        Action visibilityEnhancementInit = () =>
                                        {
                                            this.VisibilityEnhancementInitialize(this._isVisibilityEnhancementLicense, this._isVisibilityEnhancementAuthority);
                                        };
                                        this.Dispatcher.Invoke(visibilityEnhancementInit);
                                        visibilityEnhancementInit = null;
                                    }
                                }
                                // 2014.09.24 VE対応 -E-

                                // 2014.10.01 台数追加対応 -S-
                                if (eventMsg.CroppingInfos != null)
                                {
                                    // Cropping data from this message is stored directly. A later
                                    // CroppingInfo message goes through UpdateCroppingInfos
                                    // instead.
                                    this.CroppingInfos = eventMsg.CroppingInfos;
                                }
                                if (eventMsg.CroppingCommonInfo != null)
                                {
                                    this.CroppingCommonInfo = eventMsg.CroppingCommonInfo;
                                }
                                // 2014.10.01 台数追加対応 -E-
                                //* 2014.12.05 Add For RelayRec
                                try
                                {
                                    // Double quotes are stripped before the text is split on
                                    // commas. clsMonOpeLog.Init runs only for exactly five fields:
                                    // the text "a","b","c","d","e" gives a to e. A null
                                    // OperationLogParam throws inside this try, is swallowed, and
                                    // also skips the folder-path step.
                                    string[] option = eventMsg.OperationLogParam.Replace("\"", string.Empty).Split(',');

                                    if (option.Length == 5)
                                    {
                                        clsMonOpeLog.Init(option[0], option[1], option[2], option[3], option[4]);
                                    }

                                    // 2015.01.15 モニタ操作ログのフォルダパス ADD START
                                    if (!string.IsNullOrEmpty(eventMsg.OpeLogFolderPath))
                                    {
                                        // The folder path is applied whenever it is non-empty,
                                        // whether or not Init ran.
                                        clsMonOpeLog.SetOpeLogFolderPath(eventMsg.OpeLogFolderPath);
                                    }
                                    // 2015.01.15 モニタ操作ログのフォルダパス ADD END
                                }
                                catch
                                { }

                                // 2014.11.06 カメラ制御対応 -S-
                                if (eventMsg.ASR500CamID != null)
                                {
                                    // Each view is given the ASR500CamID data first, and the
                                    // window then keeps the result of Copy(). ASR500CamIDNotify
                                    // repeats the same steps.
                                    for (int i = 0; i < this.UserViewCtrls.Count; ++i)
                                    {
                                        this.UserViewCtrls[i].updateASR500CamID(eventMsg.ASR500CamID);
                                    }
                                    if (this.ASR500CamID != null)
                                    {
                                        this.ASR500CamID = null;
                                    }
                                    this.ASR500CamID = eventMsg.ASR500CamID.Copy();
                                }

                                // VISVRCamID is kept only on the window; no view is given it.
                                if (eventMsg.VISVRCamID != null)
                                {
                                    if (this.VISVRCamID != null)
                                    {
                                        this.VISVRCamID = null;
                                    }
                                    this.VISVRCamID = eventMsg.VISVRCamID.Copy();
                                }
                                // 2014.11.06 カメラ制御対応 -E-

                                // 2016.01.08 -S- SerialNo.1258698 W!-dis切替メモリ不足対応
                                if (eventMsg.ImageInfoList != null && eventMsg.ImageInfoList.Count > 0)
                                {
                                    // The image info and fisheye model lists are applied only when
                                    // non-null and non-empty, so an empty list never clears what
                                    // the views already hold.
                                    foreach (ImageWindow.UserView uv in this.UserViewCtrls)
                                    {
                                        uv.ImageInfoList = eventMsg.ImageInfoList;
                                    }
                                    this.ImageInfoList = eventMsg.ImageInfoList;
                                }
                                // 2016.01.08 -E-

                                // 2016.02.01 SerialNo.1211146 ③イメージ無しの復旧タイミング一致対応
                                if (eventMsg.FisheyeSupportModelList != null && eventMsg.FisheyeSupportModelList.Count > 0)
                                {
                                    foreach (ImageWindow.UserView uv in this.UserViewCtrls)
                                    {
                                        uv.FisheyeSupportModel = eventMsg.FisheyeSupportModelList;
                                    }
                                }
                                // 2016.02.01

                                if (eventMsg.MonDivNotice != null)
                                {
                                    // The division ID is converted to a DIV value and shown, and
                                    // SCREEN records the raw ID. The display pattern is applied
                                    // only for DIV_1 or DIV_4, but PATTERN is stored for every
                                    // layout.
                                    DIV e = chgDIVID(eventMsg.MonDivNotice.MonitorDivID);

                                    //画面分割
                                    Div_Show(e);
                                    CgiDecoeder.MonDivInfo.SCREEN = eventMsg.MonDivNotice.MonitorDivID.ToString();

                                    if (e == DIV.DIV_1 || e == DIV.DIV_4)
                                    {
                                        Chg_DispPattern(eventMsg.MonDivNotice.MonitorDispPattern.ToString(), true);
                                    }
                                    //許可されたPATTERN情報を保持する
                                    CgiDecoeder.MonDivInfo.PATTERN = eventMsg.MonDivNotice.MonitorDispPattern.ToString();
                                    //レイアウト再調整
                                    CallUpdateLayout();

                                    //Add For 魚眼 2012/07/12
                                    DivChangeFisheye();

                                    //3画面時の制御追加 2012.08.29
                                    DivChangedSetup();

                                    // The layout, fisheye and three-screen setups above finish
                                    // before this reply is built, so monitor control hears back
                                    // only after the new division is shown. The reply uses
                                    // FunctionNo 2 and is sent only when mc exists.
                                    clientMsg = new EventObj();

                                    // 補正モードの画面開始通知 2012.08.27
                                    clientMsg.FunctionNo = 2;

                                    if (this.mc != null)
                                    {
                                        // 送信用モニタ番号を返す
                                        clientMsg.MonitorWindowNumber = MonitorWindowNumber;
                                        // モニタ制御へモニタ画面関数受付完了通知
                                        mc.sendmessage(clientMsg);
                                    }

                                    clientMsg = null;
                                }
                            }

                            break;

                        // モニタ制御としてのstop通信：「model.xmlへ設定保存」ボタン
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.Finish:

                            // Finish ends monitor-controlled mode: DisConnect stops saving
                            // SpecialPlayTime, and the process watch timer is started if there is
                            // one.
                            this.flgUseMonToCon = false;

                            // プロセスウォッチタイマのスタート
                            if (this.processTimer != null)
                            {
                                this.processTimer.Start();
                            }
                            break;

                        case clsCommon.PROTOCOL.FunctionNo.RegistryNameChanged:

                            // A single RegistryName takes priority. The name list is used only
                            // when no single name is given, and a message with neither does
                            // nothing.
                            if (string.IsNullOrEmpty(eventMsg.RegistryName) == false)
                            {
                                //Registryの内容が反映されるよう変更を加えたとする
                                opeReflectChgRegist(eventMsg.RegistryName);
                            }
                            else if (eventMsg.RegistryNameList != null && eventMsg.RegistryNameList.Count > 0)
                            {
                                //Registryの内容が反映されるよう変更を加えたとする
                                //2012.07.18 パフォーマンス向上させるために変更
                                opeRegistryChgPerf(eventMsg.RegistryNameList);
                            }
                            break;

                        // 言語が変更された
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.LngChanged:

                            // A language change only triggers chgFormSize; m_CaltureName is not
                            // touched by this case.
                            if (this.Dispatcher.CheckAccess())
                            {
                                chgFormSize();
                            }
                            else
                            {
                                // 非 UI スレッドから呼び出された。 
                                Action MyAction = () =>
                                {
                                    chgFormSize();
                                };
                                this.Dispatcher.Invoke(MyAction);

                                MyAction = null;
                            }

                            break;

                        // モニタ番号の受信
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.MonSelectNotice:

                            if (eventMsg.MonSelectNotice != null)
                            {
                                if (eventMsg.MonitorWindowNumber == this.MonitorWindowNumber)
                                {
                                    // MonitorCh is 1-based in the message and becomes a 0-based
                                    // view index, so channel 1 selects UserViewCtrls[0]. The
                                    // selection is applied only when the notice carries this
                                    // window's MonitorWindowNumber.
                                    int ChNo = eventMsg.MonSelectNotice.MonitorCh - 1;
                                    int State = eventMsg.MonSelectNotice.MonitorSelectState;

                                    Action MyAction = () =>
                                        {
                                            opeMonitorSelectAction(ChNo, State);
                                        };
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        this.opeMonitorSelectAction(ChNo, State);
                                    }
                                    else
                                    {
                                        this.Dispatcher.Invoke(MyAction);
                                        MyAction = null;
                                    }
                                }
                                else
                                {
                                    //自ビューのモニタ番号と違っていたら選択状態を解除する
                                    for (int i = 0; i < MAX_COUNT_VIEW; ++i)
                                    {
                                        // A notice for another window deselects every view here.
                                        // State 1 becomes 0 and gets the unselected bar back.
                                        // State 3 becomes 2 and keeps its alarm-colored bar.
                                        // States 0 and 2 are already unselected and stay as they
                                        // are.
                                        switch (UserViewCtrls[i].SelectState)
                                        {
                                            case 1:
                                                UserViewCtrls[i].InformationBarColorChange("#FF808080");
                                                UserViewCtrls[i].InformationFontColorChange(false);
                                                UserViewCtrls[i].SelectState = 0;
                                                break;
                                            case 3:
                                                UserViewCtrls[i].SelectState = 2;
                                                break;
                                        }
                                    }

                                    //2011/04/11 メッセージID8対応 start =================================================
                                    //モニタ選択情報を受け取ったのでクリック操作後が入ることを確認
                                    this.NowSelectViewNum = -1;
                                    // NowSelectViewNum of -1 means no view is selected, and the
                                    // CameraControl case ignores messages in that state.
                                    flgNoticeMonSelect = false;
                                    //2011/04/11 メッセージID8対応 end   =================================================
                                }
                            }

                            break;

                        // 同期再生通知
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.SyncPlayNotice:

                            // The notice list reaches SyncPlayTimer through its Tag, and the timer
                            // is then started. Nothing happens without a non-empty list and a
                            // timer. A null list throws and is logged by the outer handler.
                            if (eventMsg.SyncPlayNoticeList.Count > 0 && this.SyncPlayTimer != null)
                            {
                                this.SyncPlayTimer.Tag = eventMsg.SyncPlayNoticeList;
                                this.SyncPlayTimer.Start();
                            }

                            break;

                        // 再生時刻通知要求
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.PlayTimeRequest:

                            // Replies use PlayMode 0 with DateTime.Now for live views or
                            // unreadable times, 1 for single playback and 2 for synchronized
                            // playback. Exceptions in this case are swallowed without a log entry.
                            if (eventMsg.PlayTimeNotice != null)
                            {
                                try
                                {
                                    //同期再生中か
                                    if (eventMsg.PlayTimeNotice.SyncMode == 1)
                                    {
                                        // With SyncMode 1 the window answers for the view playing
                                        // in sync. A result of -1 from opeGetViewNumOnSyncPlay is
                                        // treated as no such view, and the reply then echoes the
                                        // requested chNo with PlayMode 0 and the current time.
                                        int syncViewnum = opeGetViewNumOnSyncPlay(-1);

                                        clientMsg = new EventObj();
                                        clientMsg.PlayTimeNotice = new clsTimeNotification();
                                        clientMsg.FunctionNo = clsCommon.PROTOCOL.FunctionNo.PlayTimeRequest;

                                        if (syncViewnum != -1)
                                        {
                                            clientMsg.PlayTimeNotice.PlayMode = 2;
                                            DateTime readTime;
                                            readTime = new DateTime();
                                            int lRet = opeGetPlayTimeInView(syncViewnum, ref readTime);
                                            // If the sync view's time text cannot be parsed, the
                                            // reply falls back to PlayMode 0 with the current time
                                            // but still names that view.
                                            if (lRet == 0)
                                            {
                                                clientMsg.PlayTimeNotice.PlayDateTime = readTime;
                                            }
                                            else
                                            {
                                                clientMsg.PlayTimeNotice.PlayMode = 0;
                                                clientMsg.PlayTimeNotice.PlayDateTime = DateTime.Now;
                                            }
                                        }
                                        else
                                        {
                                            syncViewnum = eventMsg.PlayTimeNotice.chNo;
                                            clientMsg.PlayTimeNotice.PlayMode = 0;
                                            clientMsg.PlayTimeNotice.PlayDateTime = DateTime.Now;
                                        }
                                        clientMsg.PlayTimeNotice.SyncMode = eventMsg.PlayTimeNotice.SyncMode;
                                        clientMsg.PlayTimeNotice.chNo = syncViewnum;
                                        clientMsg.MonitorWindowNumber = this.MonitorWindowNumber;       // 送信用モニタ番号を返す
                                        this.mc.sendmessage(clientMsg);
                                        clientMsg.PlayTimeNotice = null;
                                        clientMsg = null;
                                    }
                                    else
                                    {
                                        // For any other SyncMode the channel must lie in 0 to
                                        // MAX_COUNT_VIEW - 1; a request outside that range gets no
                                        // reply.
                                        int chno = eventMsg.PlayTimeNotice.chNo;
                                        if ((chno >= 0) &&
                                            (chno <= (MAX_COUNT_VIEW - 1)))
                                        {
                                            opeInstantSendTime(chno, eventMsg.PlayTimeNotice.SyncMode);
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                            break;

                        // 同期再生通知（要求元にも）
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.SyncPlayCmdNotice:

                            // SyncPlayCmdNotice shares SyncPlayTimer.Tag with SyncPlayNotice, so
                            // the Tag may hold either kind of object when the timer runs.
                            if (eventMsg.SyncPlayCmdNotice != null && this.SyncPlayTimer != null)
                            {
                                this.SyncPlayTimer.Tag = eventMsg.SyncPlayCmdNotice;
                                this.SyncPlayTimer.Start();
                            }
                            break;

                        // モニタの画面分割パターン要求送信通知
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.MonDivRequest:

                            clientMsg = new EventObj();
                            clientMsg.FunctionNo = clsCommon.PROTOCOL.FunctionNo.MonDivRequest;

                            clientMsg.MonDivNotice = new clsMonitorDivNotification();
                            // The reply reports the current division ID and display pattern, each
                            // cast to short.
                            clientMsg.MonDivNotice.MonitorDivID = (short)this.Now_Div_Id;
                            clientMsg.MonDivNotice.MonitorDispPattern = (short)Now_Disp_Pattern;

                            if (this.mc != null)
                            {
                                clientMsg.MonitorWindowNumber = MonitorWindowNumber;       // 送信用モニタ番号を返す
                                mc.sendmessage(clientMsg);
                            }

                            clientMsg.MonDivNotice = null;
                            clientMsg = null;
                            break;

                        // 映像正常確認通知
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.HealthStatusNotice:

                            // A single health notice updates the display straight away through
                            // UpdateHlsStatus, with HlsState cast to int.
                            if (eventMsg.HealthStatusNotice != null)
                            {
                                Action MyAction = () =>
                                        {
                                            this.UpdateHlsStatus(eventMsg.HealthStatusNotice.IPAPort, (int)eventMsg.HealthStatusNotice.HlsState);
                                        };

                                if (this.Dispatcher.CheckAccess())
                                {
                                    this.UpdateHlsStatus(eventMsg.HealthStatusNotice.IPAPort, (int)eventMsg.HealthStatusNotice.HlsState);
                                }
                                else
                                {
                                    // 非 UI スレッドから呼び出された。 
                                    this.Dispatcher.Invoke(MyAction);
                                    MyAction = null;
                                }
                            }
                            break;

                        // 映像正常確認通知(複数回線分)
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.HealthStatusNoticeList:
                            if (eventMsg.HealthStatusNoticeList != null)
                            {
                                // Multi-line health states are only recorded in
                                // _HlsChkRecStatusList, keyed by IPAPort. A new address is added,
                                // a known one overwritten and an empty address skipped. Within one
                                // list, a later entry for the same address wins.
                                foreach (ClsHealthStatus lstHealthStatusNotice in eventMsg.HealthStatusNoticeList)
                                {
                                    if (!string.IsNullOrEmpty(lstHealthStatusNotice.IPAPort))
                                    {
                                        if (!_HlsChkRecStatusList.ContainsKey(lstHealthStatusNotice.IPAPort))
                                        {
                                            _HlsChkRecStatusList.Add(lstHealthStatusNotice.IPAPort, lstHealthStatusNotice.HlsState);
                                        }
                                        else
                                        {
                                            _HlsChkRecStatusList[lstHealthStatusNotice.IPAPort] = lstHealthStatusNotice.HlsState;
                                        }
                                    }
                                }
                                // The incoming list is emptied and released once its values are
                                // copied into the dictionary.
                                eventMsg.HealthStatusNoticeList.Clear();
                                eventMsg.HealthStatusNoticeList = null;
                            }

                            break;

                        case clsCommon.PROTOCOL.FunctionNo.ASMAddressNotice:
                            //BEGIN 2012.02.16 1200291 .Net4.0対応により、バインドポートにIPv6とIPv4の２つが登録されるようになった
                            //                         2つ目に登録されるIPv4では接続が失敗する。
                            if (!string.IsNullOrEmpty(eventMsg.ServerIPA))
                            {
                                // A non-empty ServerIPA replaces the CGI server address set by
                                // LoadViewSetting; an empty one leaves it as it was.
                                if (this.CgiDecoeder != null)
                                {
                                    this.CgiDecoeder.CGIServerIPAddress = eventMsg.ServerIPA;
                                }
                            }
                            //END 2012.02.16 1200291 .Net4.0対応により、バインドポートにIPv6とIPv4の２つが登録されるようになった
                            eventMsg.ServerIPA = null;
                            break;

                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.RecRddNotify:
                            // The cast to object forces a reference comparison with null,
                            // bypassing any == operator the notification type may define. The five
                            // values then go to RecRdd_UpdateInfo in a fixed order.
                            if ((object)eventMsg.RecRddNotify != null)
                            {
                                RecRdd_UpdateInfo(eventMsg.RecRddNotify.xml_unitNumber, eventMsg.RecRddNotify.xmlStr_MainRecorder, eventMsg.RecRddNotify.xmlStr_RecRddStatus, eventMsg.RecRddNotify.xmlStr_RecRddHistory, eventMsg.RecRddNotify.xmlStr_BackupRecorder);
                                eventMsg.RecRddNotify = null;
                            }
                            break;

                        // 2014.11.06 カメラ制御対応 -S-
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.ASR500CamIDNotify:

                            if (eventMsg.ASR500CamID != null)
                            {
                                for (int i = 0; i < this.UserViewCtrls.Count; ++i)
                                {
                                    this.UserViewCtrls[i].updateASR500CamID(eventMsg.ASR500CamID);
                                }
                                if (this.ASR500CamID != null)
                                {
                                    this.ASR500CamID = null;
                                }
                                this.ASR500CamID = eventMsg.ASR500CamID.Copy();
                            }

                            break;

                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.VISVRCamIDNotify:

                            if (eventMsg.VISVRCamID != null)
                            {
                                if (this.VISVRCamID != null)
                                {
                                    this.VISVRCamID = null;
                                }
                                this.VISVRCamID = eventMsg.VISVRCamID.Copy();
                            }

                            break;
                        // 2014.11.06 カメラ制御対応 -E-

                        // 2012.06.01 魚眼補正 -S-
                        // パンチルト一時カメ制データ受信
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.CameraControl:
                            // Pan, tilt and zoom apply only to the selected view, and only when it
                            // is a fisheye camera in SHAPETYPE_1PTZ mode. With no selection
                            // (NowSelectViewNum below 0) the message is ignored.
                            if ((eventMsg.CameraControlInfo != null) && (0 <= this.NowSelectViewNum))
                            {
                                if (this.UserViewCtrls[this.NowSelectViewNum].IsFisheyeCamera() == true)
                                {
                                    if (this.FisheyeModeCheck(this.NowSelectViewNum) == (int)Supplement.FISHEYE.SHAPETYPE_1PTZ)
                                    {
                                        UserView uv = this.UserViewCtrls[this.NowSelectViewNum];

                                        int Zoom = eventMsg.CameraControlInfo.Zoom;
                                        // A Zoom of 1000 skips the zoom step. Pan and tilt are
                                        // applied only when neither equals 1000, so zoom can
                                        // change alone, together with pan and tilt, or not at all.
                                        if (Zoom != 1000)
                                        {
                                            uv.FCropZoom(Zoom);
                                        }

                                        int Pan = eventMsg.CameraControlInfo.Pan;
                                        int Tilt = eventMsg.CameraControlInfo.Tilt;

                                        if ((Pan != 1000) && (Tilt != 1000))
                                        {
                                            // Crop coordinates are redisplayed only after a
                                            // pan/tilt change, not after a zoom alone.
                                            uv.FCropPanTilt(Pan, Tilt);

                                            // 座標表示
                                            FisheyeCropInfoUpdateAfterPanTilt(uv);
                                        }
                                    }
                                }
                            }
                            break;
                        // 2012.06.01 魚眼補正 -E-

                        // 2012.10.15 画像スナップショット対応 -S-
                        // モニタ画像スナップショット情報
                        case clsCommon.PROTOCOL.FunctionNo.MonitorImageSnapShot:
                            if (eventMsg.MonitorImageSnapShot != null)
                            {
                                int pos = eventMsg.MonitorImageSnapShot.MonitorPos;
                                int mode = eventMsg.MonitorImageSnapShot.SnapShotMode;

                                // The position must be a valid view index, or no reply is sent.
                                // The reply is also built only when mc exists.
                                if (0 <= pos && pos < MAX_COUNT_VIEW)
                                {
                                    clientMsg = new EventObj();

                                    if (mc != null)
                                    {
                                        clientMsg.FunctionNo = clsCommon.PROTOCOL.FunctionNo.MonitorImageSnapShot;

                                        // モニター画像スナップショット応答を構築
                                        clientMsg.MonitorImageSnapShot = new ClsMonitorImageSnapShot();

                                        // １枚表示の画面位置
                                        clientMsg.MonitorImageSnapShot.MonitorPos = pos;

                                        // スナップショットの状態
                                        clientMsg.MonitorImageSnapShot.SnapShotMode = mode;

                                        int width = 0;
                                        int height = 0;

                                        // スナップショット用の画像を構築する。
                                        if(CroppingCommonInfo != null)
                                        clientMsg.MonitorImageSnapShot.SnapShotImage = GetByteArrayImage(pos, mode, CroppingCommonInfo.ImageDispWidth, out width, out height);
                                        else
                                            clientMsg.MonitorImageSnapShot.SnapShotImage = GetByteArrayImage(pos, mode, 0, out width, out height);

                                        clientMsg.MonitorImageSnapShot.ImageWidth = width;

                                        clientMsg.MonitorImageSnapShot.ImageHeight = height;

                                        // スナップショットを送信するカメラのIPアドレスを格納。
                                        clientMsg.MonitorImageSnapShot.CameraIPA = UserViewCtrls[pos].IPAddr;

                                        // スナップショットを送信するカメラのチャネルを格納。
                                        clientMsg.MonitorImageSnapShot.CameraCh = UserViewCtrls[pos].DispCH;

                                        // 送信用モニタ番号を返す
                                        clientMsg.MonitorWindowNumber = MonitorWindowNumber;

                                        // モニター制御へ送信
                                        mc.sendmessage(clientMsg);
                                    }

                                    clientMsg.MonitorImageSnapShot = null;
                                    clientMsg = null;

                                }

                            }
                            break;

                        // 2012.10.15 画像スナップショット対応 -E-

                        // 2014.06.XX パノラマ関連 -S-
                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.CroppingInfo:
                            if (eventMsg.CroppingInfos != null)
                            {
                                UpdateCroppingInfos(eventMsg.CroppingInfos);
                            }
                            break;

                        case CALRIVEX.Lib.RemoteTransObject.clsCommon.PROTOCOL.FunctionNo.IsDisplayableAllCroppingSetupRequest:

                            clientMsg = new EventObj();

                            if (mc != null)
                            {
                                clientMsg.FunctionNo = clsCommon.PROTOCOL.FunctionNo.IsDisplayableAllCroppingSetupRequest;

                                // The view checked defaults to the selected one and is replaced by
                                // MonitorImageSnapShot.MonitorPos when the request carries one.
                                // The answer from CheckDisplayableCroppingSetup is sent only if mc
                                // exists.
                                int viewnum = this.NowSelectViewNum;
                                if (eventMsg.MonitorImageSnapShot != null)
                                {
                                    viewnum = eventMsg.MonitorImageSnapShot.MonitorPos;
                                }

                                // 切出し設定にできるかどうかを返す。
                                clientMsg.IsDisplayableCroppingSetup = this.CheckDisplayableCroppingSetup(viewnum);

                                // 送信用モニタ番号を返す
                                clientMsg.MonitorWindowNumber = MonitorWindowNumber;

                                // モニター制御へ送信
                                mc.sendmessage(clientMsg);
                            }
                            clientMsg = null;
                            break;

                    }
                }
                eventMsg = null;
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[Error]ms_MyProcRecved :" + ex.Message, LogLevel.Error);
            }
        }

        #endregion
        /// <summary>
        /// Sends view viewNum's play time to monitor control. A playing view reports PlayMode 2
        /// when its sync mark is visible and PlayMode 1 when it is not. A live view, or a time that
        /// cannot be read, gives PlayMode 0 with DateTime.Now.
        /// </summary>
        private void opeInstantSendTime(int viewNum, int SyncMode)
        {
            int lStatus = UserViewCtrls[viewNum].getPlayIconState;

            EventObj clientMsg;
            clientMsg = new EventObj();
            clientMsg.PlayTimeNotice = new clsTimeNotification();
            clientMsg.FunctionNo = clsCommon.PROTOCOL.FunctionNo.PlayTimeRequest;

            if (lStatus != (int)ENUM_PLAY_STATUS.NULL)
            {
                //同期再生中か
                if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                {
                    //「自カメラが同期の表示器」
                    clientMsg.PlayTimeNotice.PlayMode = 2;
                    clientMsg.PlayTimeNotice.SyncMode = 1;
                    // viewNum is replaced here, so both the time read and the chNo in the reply
                    // refer to the view that opeGetViewNumOnSyncPlay returns.
                    viewNum = opeGetViewNumOnSyncPlay(viewNum);
                }
                else
                {
                    //「自カメラが一時の表示器」
                    clientMsg.PlayTimeNotice.PlayMode = 1;
                    clientMsg.PlayTimeNotice.SyncMode = 0;
                }
                DateTime readTime;
                readTime = new DateTime();
                int lRet = opeGetPlayTimeInView(viewNum, ref readTime);
                // A parse failure keeps the view number but downgrades the reply to PlayMode 0
                // with the current time.
                if (lRet == 0)
                {
                    clientMsg.PlayTimeNotice.PlayDateTime = readTime;
                }
                else
                {
                    clientMsg.PlayTimeNotice.PlayMode = 0;
                    clientMsg.PlayTimeNotice.PlayDateTime = DateTime.Now;
                }
            }
            else
            {
                //「ライブ表示」
                clientMsg.PlayTimeNotice.PlayMode = 0;
                clientMsg.PlayTimeNotice.PlayDateTime = DateTime.Now;
            }
            clientMsg.PlayTimeNotice.SyncMode = SyncMode;
            clientMsg.PlayTimeNotice.chNo = viewNum;
            // The message is built even without mc but is sent only when mc exists.
            if (this.mc != null)
            {
                clientMsg.MonitorWindowNumber = MonitorWindowNumber;       // 送信用モニタ番号を返す
                this.mc.sendmessage(clientMsg);
            }
            clientMsg.PlayTimeNotice = null;

            clientMsg = null;
        }

        //↓獲得指定的视图号的播放开始时间
        /// <summary>
        /// 指定view番号の再生開始時刻を取得する。
        /// </summary>
        /// <param name="viewNum">VIEWナンバー</param>
        /// <param name="lTime">DateTimeしフォーマットで戻す</param>
        /// <returns></returns>
        private int opeGetPlayTimeInView(int viewNum, ref DateTime lTime)
        {
            // Reads the time text that view viewNum shows and parses it with the view's date and
            // time formats. Returns 0 with lTime set on success, or -1 when the text is empty or
            // does not match.
            OutputLog.OutputLog("[Call]opeGetPlayTimeInView viewNum[" + viewNum.ToString() + "]", LogLevel.Trace);

            int iRet = -1;

            string lstrTime = UserViewCtrls[viewNum].getNowTime;

            if (!string.IsNullOrEmpty(lstrTime))
            {

                //2011.11.02 メッセージに「*」を付けて、メインカメラと差別化した表示を行う
                //           このままだとリターンできないので付けられたものを取り除く
                if (lstrTime.Contains("*"))
                {
                    lstrTime = lstrTime.Replace("*", "");
                }

                string strDayFormat = null;

                //日付フォーマット
                switch (UserViewCtrls[viewNum].m_DayFormat)
                {
                    case 0:
                        strDayFormat = "dd/MM/yyyy";
                        break;
                    case 1:
                        strDayFormat = "dd/MMM/yyyy";
                        break;
                    case 2:
                        strDayFormat = "MM/dd/yyyy";
                        break;
                    case 3:
                        strDayFormat = "MMM/dd/yyyy";
                        break;
                    //2011.08.08 yyyy/MM/ddが変更できていなかった不具合を修正。
                    case 4:
                        strDayFormat = "yyyy/MM/dd";
                        break;
                }

                //時刻フォーマット
                string strTimeFormat = null;
                // The time pattern begins with a space, which separates it from the date pattern
                // when the two are joined.
                switch (UserViewCtrls[viewNum].m_TimeFormat)
                {
                    case 0:
                        strTimeFormat = " HH:mm:ss";
                        break;
                    case 1:
                        strTimeFormat = " hh:mm:ss tt";
                        break;
                }

                try
                {
                    // A null provider means the current culture supplies the month names for MMM,
                    // the AM/PM text for tt and the "/" date separator. On failure, TryParseExact
                    // sets lTime to DateTime.MinValue, so callers must check the return value, as
                    // both callers in this class do.
                    bool sts = DateTime.TryParseExact(lstrTime, strDayFormat + strTimeFormat, null, DateTimeStyles.None, out lTime);
                    if (sts == true)
                    {
                        iRet = 0;
                    }
                }
                catch (ArgumentException ae)
                {
                    OutputLog.OutputLog("[Error]opeGetPlayTimeInView " + ae.Message, LogLevel.Error);
                }
            }
            // iRet stays -1 unless the parse succeeded, including when the text was empty and no
            // parse was tried.
            return iRet;
        }
        //↑获得view序号来开始播放的
    }
    #endregion
}

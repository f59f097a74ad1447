/*
 * Exposes a WPF view's display and input settings by forwarding them to one of three hosted
 * Windows Forms video controls. windowsFormsHost1 holds a UserPsapi control used by the default
 * device branch, windowsFormsHost2 pairs with userEvAPI for DeviceType_ASR500, and
 * windowsFormsHost3 pairs with userViAPI for DeviceType_VISVR. Getters mostly choose a host by
 * DeviceType and fall back to -1, 0 or the host's size when that host has no Child, while several
 * setters send the value to every host that has one. Crop setters first read back the current crop
 * and send only on a difference. Title-bar mark visibilities are marshalled onto the UI thread,
 * and picture-position getters switch to cached monitor info while playback is stopped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Management;
using System.Windows.Threading;
using System.Xml;            //XML用

using System.Windows.Forms;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.EvApi;
using Microsoft.Win32;

#region designerからコード
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using System.Windows.Forms.Integration;
#endregion

using CALRIVEX.monitor.WriteLog;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.VIApi;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// UserView.xaml の相互作用ロジック
    /// </summary>
    public partial class UserView : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Plain wrapper over _SelectState with no validation and no change notification, so any
        /// int is stored as given.
        /// </summary>
        public int SelectState
        {
            set { _SelectState = value; }
            get { return _SelectState; }
        }

        /// <summary>
        /// Standard dispose pattern entry point: the Dispose(bool) overload does the actual
        /// release, and suppressing finalization afterwards keeps the finalizer from running
        /// cleanup a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Called only after Dispose(true) returns, so if that overload throws, the finalizer
            // stays registered.
            GC.SuppressFinalize(this);
        }

        #region --表示モニタの切り替え時にイベント通知--
        /******************************************************/
        /* @brief   モニタ切り替わり時に イベント通知*/
        /*																										 */
        /* @param																							 */
        /******************************************************/
        public event EventHandler<PlayControlArgs> evPlayControl;
        #endregion

        public event EventHandler<EventArgs> evPlayLive;

        //Handle取得
        public IntPtr GetUserControlHandle()
        {
            // Always returns the handle of the userEvAPI control (the ASR500 host), whatever
            // DeviceType is set.
            IntPtr ptr = userEvAPI.Handle;
            return ptr;
        }

        /******************************************************/
        /* @brief   モニタ情報更新時にイベントを通知  */
        /*                                                    */
        /* @param                                             */
        /******************************************************/
        public event EventHandler<EventArgs> evMonitorInfoUpdate;

        /// <summary>
        /// Raises evMonitorInfoUpdate synchronously and reports whether anyone was listening: 0
        /// after the handlers ran, -1 when there were no subscribers.
        /// </summary>
        private int MonitorInfoUpdate()
        {
            // A null delegate means no handler is attached, and raising it would throw, so this
            // test is required before the call.
            if (evMonitorInfoUpdate != null)
            {
                evMonitorInfoUpdate(this, new EventArgs());
            }
            else
            {
                // -1 tells the caller the update was not delivered, not that a handler failed; an
                // exception thrown by a handler propagates instead of producing a return code.
                return -1; ;
            }

            return 0;
        }

        /******************************************************/
        /* @brief   Get PicturePosition イベント通知			  */
        /*                                                    */
        /* @param   なし                                      */
        /******************************************************/
        public event EventHandler<EventArgs> evGetPicturePosition;

        /******************************************************/
        /* @brief   Bmp出力 イベント通知			          */
        /*                                                    */
        /* @param   なし                                      */
        /******************************************************/
        public event EventHandler<EventArgsString> evSaveImage;

        /******************************************************/
        /* @brief   画像クリア イベント通知			          */
        /*                                                    */
        /* @param   なし                                      */
        /******************************************************/
        public event EventHandler<EventArgs> evClearImage;

        /// <summary>
        /// CropのFCropSize設定
        /// </summary>
        /// <param name="cropWidth"></param>
        /// <param name="cropHeight"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        public int SetFCropSize(int cropWidth, int cropHeight, int imageWidth, int imageHeight)
        {
            // -1 is the result when host1 has no child or when the requested crop already matches,
            // so callers cannot tell "nothing sent" apart from a failing send that also returns
            // -1.
            int ret = -1;

            // For ASR500 and VISVR nothing is sent and 0 is returned, so callers see success even
            // though no crop is applied to those controls.
            if (this.DeviceType == DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                ret = 0;
            }
            else // ASR400はFormsHost1が使用される
            {
                // The UserPsapi control lives only in windowsFormsHost1; without a child there is
                // nothing to query or update and the method returns -1.
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).GetFCropSize();
                    // GetFCropSize refreshes the FCropSize* properties read here, so it must run
                    // first. For example, if the control already holds a 640x360 crop of a
                    // 1920x1080 image, a call with (640, 360, 1920, 1080) sends nothing and
                    // returns -1, while (800, 450, 1920, 1080) is sent.
                    if (((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropSizeCropW == cropWidth &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropSizeCropH == cropHeight &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropSizeImageW == imageWidth &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropSizeImageH == imageHeight)
                    {
                        // 差分がなければ送信しない
                    }
                    else
                    {
                        // The control's own return code becomes this method's result, and it is
                        // logged below together with every argument and the view number.
                        ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).SetFCropSize(cropWidth, cropHeight, imageWidth, imageHeight);
                        // Logged only when a send happens; calls skipped because the values
                        // matched leave no log entry.
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() +
                            " SetFCropSize cropWidth:[" + cropWidth.ToString() +
                            "] cropHeight:[" + cropHeight.ToString() +
                            "] imageWidth:[" + imageWidth.ToString() +
                            "] imageHeight:[" + imageHeight.ToString() +
                            "] ret:[" + ret.ToString() + "]",
                            LogLevel.INFO);
                    }
                }
            }

            // Possible results: 0 for ASR500/VISVR, -1 when skipped, or the UserPsapi result after
            // a send.
            return ret;
        }

        /// <summary>
        /// CropのFCropPosを設定
        /// </summary>
        /// <param name="cropID"></param>
        /// <param name="xPos"></param>
        /// <param name="yPos"></param>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        public int SetFCropPos(int cropID, int xPos, int yPos, int imageWidth, int imageHeight)
        {
            // Same contract as SetFCropSize: -1 means no child or no change, 0 means ASR500/VISVR,
            // and anything else comes from the control.
            int ret = -1;

            // Only the default branch talks to a device; the two other device types return 0
            // without sending.
            if (this.DeviceType == DeviceType_ASR500)
            {
                //未実装
                ret = 0;
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                //未実装
                ret = 0;
            }
            else // ASR400はFormsHost1が使用される
            {
                // Without a UserPsapi child in host1 nothing is read or sent and -1 is returned.
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).GetFCropPos(cropID);
                    // GetFCropPos(cropID) loads the stored position for this crop ID into
                    // FCropPos*, so the comparison is made per crop ID. For example, if crop 1 is
                    // stored at (100, 50) on 1920x1080, SetFCropPos(1, 100, 50, 1920, 1080) is
                    // skipped, while moving it to (120, 50) is sent.
                    if (((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropPosX == xPos &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropPosY == yPos &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropPosImageW == imageWidth &&
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).FCropPosImageH == imageHeight)
                    {
                        // 差分がなければ送信しない
                    }
                    else
                    {
                        // The send and the log both carry cropID, so a log line identifies which
                        // crop region changed.
                        ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).SetFCropPos(cropID, xPos, yPos, imageWidth, imageHeight);
                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() +
                            " SetFCropPos cropID:[" + cropID.ToString() +
                            "] xPos:[" + xPos.ToString() +
                            "] yPos:[" + yPos.ToString() +
                            "] imageWidth:[" + imageWidth.ToString() +
                            "] imageHeight:[" + imageHeight.ToString() +
                            "] ret:[" + ret.ToString() + "]",
                            LogLevel.INFO);
                    }
                }
            }

            // Result is 0, -1 or the control's return code, as in SetFCropSize.
            return ret;
        }

        #region --callback function--
        /******************************************************/
        /* @brief   IProps 本体からエラーを受け取るコールバック関数        */
        /*                                                    */
        /* @param   無し                                      */
        /******************************************************/
        public event EventHandler<EventArgs> evCheckMonitorInfoRegisterd;

        /// <summary>
        /// Forwards straight to ASR500_OnError on the caller's thread with the same sender and
        /// data, so error handling can run without going through an event subscription.
        /// </summary>
        public void ASR500_OnErrorDirectCall(object sender, CALRIVEX.Lib.EvApi.ErrorArgs data)
        {
            // Runs on whatever thread invokes this callback; any UI work inside ASR500_OnError
            // must do its own dispatching.
            ASR500_OnError(sender, data);
        }

        /******************************************************/
        /* @brief   IProps 本体から再生状態を受け取るコールバック関数        */
        /*                                                    */
        /* @param   無し                                      */
        /******************************************************/
        public void ASR500_OnPlayStatusDirectCall(object sender, CALRIVEX.Lib.EvApi.PSAPIPlayStatusArgs data)
        {
            // Passes play status to ASR500_OnPlayStatus synchronously on the calling thread, with
            // sender and data unchanged.
            ASR500_OnPlayStatus(sender, data);
        }

        #endregion --Communicate SV3AMP.OCX--

        #region ミュート選択ボタン押下時通知
        /*********************************************************/
        /* @brief   ミュート選択ボタン押下時通知						       */
        /*                                                       */
        /* @param   無し                                         */
        /*********************************************************/
        public event EventHandler<EventArgs> evMute;

        #endregion

        /// <summary>
        /// エラーマークの表示/非表示を指定
        /// </summary>
        /// <param name="flg"></param>
        public Visibility ErrorMarkVisible
        {
            // The getter reads UsrViewTitle with no dispatcher check, so it must be called on the
            // UI thread.
            get { return this.UsrViewTitle.ErrorMark_Visible; }
            set
            {
                // Setters may be called from device callback threads; CheckAccess picks a direct
                // assignment on the UI thread and a marshalled one otherwise.
                if (this.Dispatcher.CheckAccess())
                {
                    this.UsrViewTitle.ErrorMark_Visible = value;
                }
                else
                {
                    // Invoke is synchronous: the caller waits until the mark has been updated at
                    // Render priority, so the change is visible when the setter returns. If the UI
                    // thread is itself blocked waiting on this caller, the two wait on each other.
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.UsrViewTitle.ErrorMark_Visible = value;
                    }));
                }
            }
        }

        /// <summary>
        /// AudioRcvMarkを指定
        /// </summary>
        /// <param name="flg"></param>
        public Visibility AudioRcvMarkVisible
        {
            // Same marshalling as ErrorMarkVisible, but the check and the Invoke use
            // UsrViewTitle's dispatcher rather than this control's.
            get { return this.UsrViewTitle.AudioRcvMark_Visible; }
            set
            {
                // CheckAccess on the title control's dispatcher decides between a direct set and a
                // synchronous Invoke.
                if (this.UsrViewTitle.Dispatcher.CheckAccess())
                {
                    this.UsrViewTitle.AudioRcvMark_Visible = value;
                }
                else
                {
                    // Blocks the calling thread until the title control's UI thread has applied
                    // the value at Render priority.
                    this.UsrViewTitle.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.UsrViewTitle.AudioRcvMark_Visible = value;
                    }));
                }
            }
        }

        /// <summary>
        /// AudioSndMarkを指定
        /// </summary>
        /// <param name="flg"></param>
        public Visibility AudioSndMarkVisible
        {
            // Getter reads straight from UsrViewTitle, so it carries the same UI-thread
            // requirement as the other mark getters.
            get { return this.UsrViewTitle.AudioSndMark_Visible; }
            set
            {
                // Each set writes an INFO log line with the view number and the requested
                // visibility before the dispatch, so the request is logged even if the dispatched
                // update later fails.
                this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " setAudioRcvMarkVisible Visible[" + value.ToString() + "]", LogLevel.INFO);
                // Same pattern as the other marks: direct set on the UI thread, otherwise a
                // synchronous Render-priority Invoke.
                if (this.Dispatcher.CheckAccess())
                {
                    this.UsrViewTitle.AudioSndMark_Visible = value;
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.UsrViewTitle.AudioSndMark_Visible = value;
                    }));
                }
            }
        }

        /// <summary>
        /// AudioRcvErrorMarkを指定
        /// </summary>
        /// <param name="flg"></param>
        public Visibility AudioRcvErrorMarkVisible
        {
            // Reads the receive-error mark from the title control; call on the UI thread.
            get { return this.UsrViewTitle.AudioRcvErrorMark_Visible; }
            set
            {
                // Direct set when already on the UI thread, otherwise the synchronous Invoke
                // below.
                if (this.Dispatcher.CheckAccess())
                {
                    this.UsrViewTitle.AudioRcvErrorMark_Visible = value;
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.UsrViewTitle.AudioRcvErrorMark_Visible = value;
                    }));
                }
            }
        }

        /// <summary>
        /// AudioSndErrorMarkを指定
        /// </summary>
        /// <param name="flg"></param>
        public Visibility AudioSndErrorMarkVisible
        {
            // Same synchronous Render-priority marshalling as the other error and audio mark
            // setters.
            get { return this.UsrViewTitle.AudioSndErrorMark_Visible; }
            set
            {
                if (this.Dispatcher.CheckAccess())
                {
                    this.UsrViewTitle.AudioSndErrorMark_Visible = value;
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        this.UsrViewTitle.AudioSndErrorMark_Visible = value;
                    }));
                }
            }
        }

        /// <summary>
        /// 設定フラグプロパティデータ
        /// </summary>
        /// <param name="flg"></param>
        public bool SettingDisp
        {
            // Backing-field flag only; setting it changes no UI by itself, so readers elsewhere in
            // the class decide what it affects.
            get { return this._SettingDisp; }
            set { this._SettingDisp = value; }
        }
        /// <summary>
        /// 黒画面時、設定ボタンを無効化する事を指定
        /// </summary>
        /// <param name="flg"></param>
        public bool SettingBlackDisp
        {
            // Stores the flag and nothing else; no dispatcher or UI update happens here.
            set { this._SettingBlackDisp = value; }
            get { return this._SettingBlackDisp; }
        }

        /// <summary>
        /// 接続している監視CH数のストック
        /// </summary>
        /// <param name="flg"></param>
        public int DispCH
        {
            // Plain int field access with no range check; zero or negative counts are stored as
            // given.
            get { return this._CH; }
            set { this._CH = value; }
        }
        /// <summary>
        /// ユーザーコントロールの枠
        /// </summary>
        /// <param name="flg"></param>
        public Visibility AlarmBorderVisible
        {
            // Unlike the mark properties, both accessors touch AlarmBorder directly without a
            // dispatcher check, so callers must already be on the UI thread or WPF rejects the
            // access.
            set
            {
                this.AlarmBorder.Visibility = value;
            }
            get
            {
                return this.AlarmBorder.Visibility;
            }
        }
        /// <summary>
        /// 接続を行っているか
        /// </summary>
        /// <param name="flg"></param>
        public bool ConnectFlg
        {
            // Stores the flag only; it does not open or close a connection itself.
            get { return this._Connect; }
            set
            {
                this._Connect = value;
            }
        }

        /// <summary>
        /// 接続を行う前か
        /// </summary>
        /// <param name="flg"></param>
        public bool BeforeConnectFlg
        {
            // Auto-property defaulting to false until something sets it.
            set;
            get;
        }

        ///<summary>
        /// PlayIconステータスの取得
        ///</summary>
        public int getPlayIconState
        {
            // Read-only view of the title control's play status; the picture-position getters
            // below treat 0 as stopped.
            get { return this.UsrViewTitle.PlayStatus; }
        }

        ///<summary>
        /// 再生ボタンステップの取得
        ///</summary>
        public int getPlayStep
        {
            // Read-only pass-through of the title control's PlayStep with no caching.
            get { return this.UsrViewTitle.PlayStep; }
        }

        ///<summary>
        /// 画面縦サイズ取得
        ///</summary>
        public int DisplayHeight
        {
            // Screen.GetBounds(Control) gives the bounds of the display holding the host1 child,
            // so this is the monitor's pixel height, not the view's; it uses host1's child for
            // every device type.
            get { return Screen.GetBounds(this.windowsFormsHost1.Child).Height; }
        }

        ///<summary>
        /// 画面横サイズ取得
        ///</summary>
        public int DisplayWidth
        {
            // Monitor width in pixels for the screen containing host1's child, taken from the same
            // Screen.GetBounds call as DisplayHeight.
            get { return Screen.GetBounds(this.windowsFormsHost1.Child).Width; }
        }

        #region --[menu]User defined methods   define menu call method--

        //[Description]メニューからの呼び出しメソッド

        /// <summary>
        /// AudioSendMute表示切替
        /// </summary>
        /// <returns> AudioSendMute状態 </returns>
        public Int32 AudioSendMute
        {
            // Getter and setter use only the UserPsapi control in host1; hosts 2 and 3 are never
            // consulted.
            get
            {
                // With no child, the getter returns -1 as a "not available" value, and the setter
                // silently drops the assignment.
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).AudioSendMute;
                }
                else
                {
                    // -1 is the sentinel shared by all the int pass-through getters here when the
                    // relevant host is empty.
                    return -1;
                }
            }
            // A set with no host1 child is ignored without error, so a later get still returns -1.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).AudioSendMute = value;
                }
            }
        }

        /// <summary>
        /// マウスアップ表示切替
        /// </summary>
        /// <returns> マウスアップ状態 </returns>
        public Int32 MouseUpEnable
        {
            // The getter reads host1 only, even when the value was set while only host2 or host3
            // had a child, so it can return -1 after a successful set.
            get
            {
                // Returns the UserPsapi flag when host1 has a child, else -1.
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseUpEnable;
                }
                else
                {
                    return -1;
                }
            }
            // Applies the value to each host that currently has a child, independently of
            // DeviceType, so a value set before a host gets its child is not applied to it later
            // by this setter.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseUpEnable = value;
                }
                // The check is on windowsFormsHost2's child, but the value goes to userEvAPI,
                // which the control pairs with that host.
                if (this.windowsFormsHost2.Child != null)
                {
                    this.userEvAPI.MouseUpEnable = value;
                }
                // Same pairing for VISVR: windowsFormsHost3's child is checked and userViAPI
                // receives the value.
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.MouseUpEnable = value;
                }
            }
        }

        /// <summary>
        /// マウスダウン表示切替
        /// </summary>
        /// <returns> マウスダウン状態 </returns>
        public Int32 MouseDownEnable
        {
            // Like MouseUpEnable: reads host1 only and falls back to -1.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseDownEnable;
                }
                else
                {
                    return -1;
                }
            }
            // Fans the value out to every populated host, in host order 1, 2, 3.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseDownEnable = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    this.userEvAPI.MouseDownEnable = value;
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.MouseDownEnable = value;
                }
            }
        }

        /// <summary>
        /// マウスWheel表示切替
        /// </summary>
        /// <returns> マウスWheel状態 </returns>
        public Int32 MouseWheelEnable
        {
            // Reads from host1's UserPsapi only; -1 when it has no child.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseWheelEnable;
                }
                else
                {
                    return -1;
                }
            }
            // Same fan-out as the other mouse flags: each host with a child receives the value.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseWheelEnable = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    this.userEvAPI.MouseWheelEnable = value;
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.MouseWheelEnable = value;
                }
            }
        }

        /// <summary>
        /// ダブルクリック表示切替
        /// </summary>
        /// <returns> ダブルクリック状態 </returns>
        public Int32 DblClickEnable
        {
            // Host1-only getter with the -1 fallback.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DblClickEnable;
                }
                else
                {
                    return -1;
                }
            }
            // Writes the flag to every populated host; the EvAPI and VIAPI properties are spelled
            // DblclickEnable.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DblClickEnable = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    // userEvAPI is updated only if windowsFormsHost2 holds a child at this moment.
                    this.userEvAPI.DblclickEnable = value;
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.DblclickEnable = value;
                }
            }
        }

        /// <summary>
        /// マウスムーブ表示切替
        /// </summary>
        /// <returns> マウスムーブ状態 </returns>
        public Int32 MouseMoveEnable
        {
            // Reports host1's value or -1, never the EvAPI or VIAPI setting.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseMoveEnable;
                }
                else
                {
                    return -1;
                }
            }
            // Propagates to hosts 1 to 3 wherever a child exists, matching the other mouse flags.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).MouseMoveEnable = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    this.userEvAPI.MouseMoveEnable = value;
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.MouseMoveEnable = value;
                }
            }
        }

        /// <summary>
        /// デコード時の画像の最大サイズを最大に拡大するかどうかのモード表示切替
        /// </summary>
        /// <returns> デコード時の画像の最大サイズを最大に拡大するかどうかの状態 </returns>
        public Int32 DecResolutionMode
        {
            // Meaningful only for the UserPsapi control; ASR500 and VISVR views get -1 unless
            // host1 also has a child.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DecResolutionMode;
                }
                else
                {
                    return -1;
                }
            }
            // Ignored unless host1 has a child; hosts 2 and 3 never receive it.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DecResolutionMode = value;
                }
            }
        }

        /// <summary>
        /// 画像のX座標値の表示位置取得し、返します。
        /// </summary>
        /// <returns> Int32 X座標値の表示位置 </returns>		
        public Int32 PicturePosTopX
        {
            // Picks the source by DeviceType. For ASR500 or VISVR with a populated host, the value
            // comes from cached monitor info while stopped and from the live control while
            // playing; otherwise it comes from host1's UserPsapi, or 0 if host1 is empty.
            get
            {
                // If DeviceType is ASR500 but host2 has no child, control falls through to the
                // host1 branch rather than returning a sentinel.
                if ((DeviceType == DeviceType_ASR500) && (this.windowsFormsHost2.Child != null))
                {
                    // Play status 0 is treated as stopped; only then can the cached monitor info
                    // be used instead of the live control.
                    if (this.getPlayIconState == 0)//停止時
                    {
                        // The cached values count only when they were recorded for this control's
                        // window handle; if the handle differs (for example, the info belongs to
                        // another view), the live control value is used.
                        if (this.ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            return this.ASR500MonitorInfo.PicturePosTopX;
                        }
                        else
                        {
                            return this.userEvAPI.PicturePosTopX;
                        }
                    }
                    else
                    {
                        return this.userEvAPI.PicturePosTopX;
                    }
                }
                else if ((DeviceType == DeviceType_VISVR) && (this.windowsFormsHost3.Child != null))
                {
                    // Same stopped-state rule for VISVR, using VISVRMonitorInfo and userViAPI.
                    if (this.getPlayIconState == 0)//停止時
                    {
                        // Cache is used only if VISVRMonitorInfo was recorded for userViAPI's
                        // handle.
                        if (this.VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            return this.VISVRMonitorInfo.PicturePosTopX;
                        }
                        else
                        {
                            return this.userViAPI.PicturePosTopX;
                        }
                    }
                    else
                    {
                        return this.userViAPI.PicturePosTopX;
                    }
                }
                else if (this.windowsFormsHost1.Child != null)
                {
                    // Default device branch: the UserPsapi control reports the position directly,
                    // with no stopped-state special case.
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PicturePosTopX;
                }
                else
                {
                    // With no usable host, the top-left defaults to 0, which pairs with the bottom
                    // getters returning the host size.
                    return 0;
                }
            }
        }

        /// <summary>
        /// 画像のY座標値の表示位置取得し、返します。
        /// </summary>
        /// <returns> Int32 Y座標値の表示位置 </returns>		
        public Int32 PicturePosTopY
        {
            // Same source selection as PicturePosTopX, applied to the Y coordinate.
            get
            {
                if ((DeviceType == DeviceType_ASR500) && (this.windowsFormsHost2.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            return this.ASR500MonitorInfo.PicturePosTopY;
                        }
                        else
                        {
                            return this.userEvAPI.PicturePosTopY;
                        }
                    }
                    else
                    {
                        return this.userEvAPI.PicturePosTopY;
                    }
                }
                else if ((DeviceType == DeviceType_VISVR) && (this.windowsFormsHost3.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            return this.VISVRMonitorInfo.PicturePosTopY;
                        }
                        else
                        {
                            return this.userViAPI.PicturePosTopY;
                        }
                    }
                    else
                    {
                        return this.userViAPI.PicturePosTopY;
                    }
                }
                else if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PicturePosTopY;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 画像のX座標値の表示位置取得し、返します。
        /// </summary>
        /// <returns> Int32 X座標値の表示位置 </returns>		
        public Int32 PicturePosBottomX
        {
            // Same source selection as the top getters, but with nothing hosted the bottom edge
            // falls back to host1's rendered width rather than 0.
            get
            {
                if ((DeviceType == DeviceType_ASR500) && (this.windowsFormsHost2.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            return this.ASR500MonitorInfo.PicturePosBottomX;
                        }
                        else
                        {
                            return this.userEvAPI.PicturePosBottomX;
                        }
                    }
                    else
                    {
                        return this.userEvAPI.PicturePosBottomX;
                    }
                }
                else if ((DeviceType == DeviceType_VISVR) && (this.windowsFormsHost3.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            return this.VISVRMonitorInfo.PicturePosBottomX;
                        }
                        else
                        {
                            return this.userViAPI.PicturePosBottomX;
                        }
                    }
                    else
                    {
                        return this.userViAPI.PicturePosBottomX;
                    }
                }
                else if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PicturePosBottomX;
                }
                else
                {
                    // ActualWidth is a double in WPF units and the cast truncates: a width of
                    // 639.6 yields 639. Together with a top of 0, an empty view reports the whole
                    // host area as the picture.
                    return (int)this.windowsFormsHost1.ActualWidth;
                }
            }
        }

        /// <summary>
        /// 画像のY座標値の表示位置取得し、返します。
        /// </summary>
        /// <returns> Int32 Y座標値の表示位置 </returns>		
        public Int32 PicturePosBottomY
        {
            // Bottom-Y counterpart, following the same stopped/cached and device-type rules.
            get
            {
                if ((DeviceType == DeviceType_ASR500) && (this.windowsFormsHost2.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            return this.ASR500MonitorInfo.PicturePosBottomY;
                        }
                        else
                        {
                            return this.userEvAPI.PicturePosBottomY;
                        }
                    }
                    else
                    {
                        return this.userEvAPI.PicturePosBottomY;
                    }
                }
                else if ((DeviceType == DeviceType_VISVR) && (this.windowsFormsHost3.Child != null))
                {
                    if (this.getPlayIconState == 0)//停止時
                    {
                        if (this.VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            return this.VISVRMonitorInfo.PicturePosBottomY;
                        }
                        else
                        {
                            return this.userViAPI.PicturePosBottomY;
                        }
                    }
                    else
                    {
                        return this.userViAPI.PicturePosBottomY;
                    }
                }
                else if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PicturePosBottomY;
                }
                else
                {
                    // Truncated ActualHeight of host1 is the fallback, e.g. 359.9 becomes 359.
                    return (int)this.windowsFormsHost1.ActualHeight;
                }
            }
        }

        /// <summary>
        /// fitモード表示切替
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> fitモード状態 </returns>
        public Int32 PictureFitMode
        {
            // The getter follows DeviceType strictly: each branch reads only its own host and
            // returns -1 if that host is empty, with no fall-through to host1.
            get
            {
                // For ASR500 only userEvAPI is consulted, even if host1 also has a child.
                if (DeviceType == DeviceType_ASR500)
                {
                    if (this.windowsFormsHost2.Child != null)
                    {
                        return this.userEvAPI.PictureFitMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (DeviceType == DeviceType_VISVR)
                {
                    if (this.windowsFormsHost3.Child != null)
                    {
                        return this.userViAPI.PictureFitMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PictureFitMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            // The setter ignores DeviceType and writes to every populated host, so the mode stays
            // consistent if the active host changes later.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).PictureFitMode = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    this.userEvAPI.PictureFitMode = value;
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.PictureFitMode = value;
                }
            }
        }

        /// <summary>
        /// ネット接続向けリソース確保有無表示切替
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> 有効/無効 </returns>
        public Int32 InternetMode
        {
            // Only the UserPsapi control exposes this mode; -1 when host1 is empty, for every
            // device type.
            get
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).InternetMode;
                }
                else
                {
                    return -1;
                }
            }
            // Applied to host1 only; the setter does nothing for ASR500 or VISVR views without a
            // host1 child.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).InternetMode = value;
                }
            }
        }

        /// <summary>
        /// H264のデコード方式表示切替
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> ソフト/ハード </returns>
        public Int32 H264DecType
        {
            // Returns 1 for hardware and 0 for software decoding on VISVR, the UserPsapi value for
            // the default branch, and -1 for ASR500 or when the relevant host is empty.
            get
            {
                // ASR500 offers no decode-type setting here, so -1 is returned even if other hosts
                // have children.
                if (DeviceType == DeviceType_ASR500)
                {
                    return -1;
                }
                else if (DeviceType == DeviceType_VISVR)
                {
                    // The VIAPI control keeps decoding as a bool, which the branch below maps to
                    // the int convention 1 = hardware, 0 = software.
                    if (this.windowsFormsHost3.Child != null)
                    {
                        // true ハード false ソフト
                        if (((UserVIAPI)this.windowsFormsHost3.Child).HardwareDecoding == false)
                        {
                            // HardwareDecoding false becomes 0 (software).
                            return 0;
                        }
                        else
                        {
                            // HardwareDecoding true becomes 1 (hardware).
                            return 1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).H264DecType;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            // Writes to host1 as an int and to host3 as a bool; host2 is deliberately left
            // untouched.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).H264DecType = value;
                }
                // The EvAPI control receives no decode-type setting, so this branch has no effect.
                if (this.windowsFormsHost2.Child != null)
                {
                    // 何もしない
                }
                // Any value other than 1 (0, -1 or 2) turns hardware decoding off on the VIAPI
                // control.
                if (this.windowsFormsHost3.Child != null)
                {
                    // 1:ハード 0:ソフト
                    if (value == 1)
                    {
                        ((UserVIAPI)this.windowsFormsHost3.Child).HardwareDecoding = true;
                    }
                    else
                    {
                        ((UserVIAPI)this.windowsFormsHost3.Child).HardwareDecoding = false;
                    }
                }
            }
        }

        /// <summary>
        /// 表示切り替え処理
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> CUT/Letterbox </returns>
        public Int32 DispMode
        {
            // Read from userViAPI for VISVR and from UserPsapi in the default branch; ASR500
            // always reports -1.
            get
            {
                if (DeviceType == DeviceType_ASR500)
                {
                    return -1;
                }
                else if (DeviceType == DeviceType_VISVR)
                {
                    if (this.windowsFormsHost3.Child != null)
                    {
                        return this.userViAPI.DispMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DispMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            // Sent to host1 and host3 when they have children; the EvAPI host has no display mode
            // and is skipped.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).DispMode = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    // 何もしない
                }
                // VISVR receives the same int value without conversion, unlike H264DecType.
                if (this.windowsFormsHost3.Child != null)
                {
                    this.userViAPI.DispMode = value;
                }
            }
        }

        /// <summary>
        /// H264の色域変換モード表示切替
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> ソフト/ハード </returns>
        public Int32 H264ColorRangeMode
        {
            // Supported only by the UserPsapi control; both other device types return -1 whatever
            // their hosts contain.
            get
            {
                if (DeviceType == DeviceType_ASR500)
                {
                    return -1;
                }
                else if (DeviceType == DeviceType_VISVR)
                {
                    return -1;
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).H264ColorRangeMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            // Only host1 is written; the host2 and host3 branches are intentionally empty.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).H264ColorRangeMode = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    // 何もしない
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    // 何もしない
                }
            }
        }

        /// <summary>
        /// リソース軽減モード表示切替
        /// </summary>
        /// <param name="flg"></param>
        /// <returns> OFF/Display/Play </returns>
        public Int32 ResourceReductionMode
        {
            // Like H264ColorRangeMode: -1 for ASR500 and VISVR, otherwise the UserPsapi value or
            // -1 when host1 is empty.
            get
            {
                if (DeviceType == DeviceType_ASR500)
                {
                    return -1;
                }
                else if (DeviceType == DeviceType_VISVR)
                {
                    return -1;
                }
                else
                {
                    if (this.windowsFormsHost1.Child != null)
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).ResourceReductionMode;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            // Forwarded to host1 only; the EvAPI and VIAPI hosts have no equivalent mode.
            set
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    ((CALRIVEX.Lib.ipropsapi.UserPsapi)this.windowsFormsHost1.Child).ResourceReductionMode = value;
                }
                if (this.windowsFormsHost2.Child != null)
                {
                    // 何もしない
                }
                if (this.windowsFormsHost3.Child != null)
                {
                    // 何もしない
                }
            }
        }

        /// <summary>
        /// ヨコサイズ　得る
        /// </summary>
        /// <param name=""></param>
        /// <returns> ヨコサイズ </returns>
        public Double ImageWidth
        {
            // Rendered width of host1 in WPF device-independent units, used for every device type;
            // it stays 0 until layout has run.
            get { return this.windowsFormsHost1.ActualWidth; }
        }

        /// <summary>
        /// 縦サイズ　得る
        /// </summary>
        /// <param name=""></param>
        /// <returns> 縦サイズ </returns>
        public Double ImageHeight
        {
            // Rendered height of host1, which is also 0 before the first layout pass.
            get { return this.windowsFormsHost1.ActualHeight; }
        }
        #endregion
    }
}

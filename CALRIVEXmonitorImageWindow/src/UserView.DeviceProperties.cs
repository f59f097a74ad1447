/*
 * Exposes a UserView's camera-device settings as properties and routes each one to up to three
 * backends: the UserPsapi control inside windowsFormsHost1, userEvAPI for the ASR500 device type
 * (gated by windowsFormsHost2's child or by the object being non-null), and userViAPI for VISVR
 * (gated by windowsFormsHost3's child or by the object being non-null). Most getters pick one
 * backend by DeviceType. When that backend is missing or the setting does not apply, they return
 * ERR_NO_INSTANCE, PASR_NOTSUPPORT, null, 0 or a fixed value. Most setters push the value to every
 * backend that is present, and some drop it for ASR500 or VISVR. Reading DeviceType can itself
 * refresh the cached _DeviceType from UserPsapi, so many getters hit UserPsapi before choosing a
 * branch. The file also holds a timer handler that hides visible masks through BoxOperation and
 * retries while a decoded result of -1003 reports that another process holds the resource.
 */
using System;
using System.Globalization;
using System.Linq;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.XML;
using CALRIVEX.monitor.InformationBar;
using CALRIVEX.monitor.WriteLog;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// UserViewのクラス
    /// <para>表示制御用のデータを保持しているクラス</para>
    /// <para>ユーザ用と管理者用のUserControlクラスを継承している</para>
    /// </summary>
    /// 
    // 2017/10/03 WPFへ移行
    public partial class UserView : System.Windows.Controls.UserControl, IDisposable
    {

        /// <summary>
        /// Tick handler that clears every mask still marked visible in MaskVisible by calling
        /// BoxOperation with all-zero arguments. A zero result marks the key hidden. A decoded
        /// -1003 restarts the timer for a bounded number of retries. Any other failure leaves the
        /// key marked visible and moves on to the next key.
        /// </summary>
        private void MaskHiddenTimer_Tick(object sender, EventArgs e)
        {
            // A sender that is not a DispatcherTimer makes the handler do nothing. The timer is
            // stopped first, so it stays stopped after this tick unless the retry path below
            // restarts it.
            if (sender is DispatcherTimer timer)
            {
                timer.Stop();
                // Keys are read by index through ElementAt rather than by an enumerator. The loop
                // only changes values of existing keys, so Keys.Count stays the same for the whole
                // walk.
                for (int ch = 0; ch < MaskVisible.Keys.Count; ch++)
                {
                    var key = MaskVisible.Keys.ElementAt(ch);
                    if (MaskVisible[key])
                    {
                        // Only entries whose value is true are sent to BoxOperation. Entries
                        // already false are skipped and keep their value.
                        int method = BoxOperation(key, 0, 0, 0, 0, 0, 0, 0);
                        if (method == 0)
                        {
                            MaskVisible[key] = false;
                        }
                        else
                        {
                            // Keeps the digits above the seventh as thousands and the last three
                            // digits. Integer division and remainder truncate toward zero and keep
                            // the sign. For example, -10000003 gives -1 * 1000 + (-3) = -1003. A
                            // bare -1003 gives 0 * 1000 + (-3) = -3, which falls to the default
                            // case.
                            int errorcode = method / 10000000 * 1000 + method % 1000;
                            switch (errorcode)
                            {
                                case -1003:	// 他のプロセスが占有しているのでやり直し
                                    // nMaskHiddenRetryCount is a field, so the count carries over
                                    // between ticks and is shared by all keys. Retries stop once
                                    // it passes MIN_TIMER_INTERVAL.
                                    if (++nMaskHiddenRetryCount <= MIN_TIMER_INTERVAL)
                                    {
                                        // The returning branch restarts the timer and ends this
                                        // tick without visiting the remaining keys. On the next
                                        // tick the walk starts again from index 0, and hidden keys
                                        // are skipped because their value is now false. Tag is
                                        // written here but not read by this handler.
                                        timer.Tag = key;
                                        timer.Start();
                                        return;
                                    }
                                    // When retries run out, the counter is reset for the next
                                    // failure. The key stays marked visible, and the loop
                                    // continues with the following key.
                                    nMaskHiddenRetryCount = 0;
                                    break;
                                // Every other non-zero decoded code is ignored. The mask stays
                                // marked visible, and no retry is scheduled for it.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        // 2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
        /// <summary>
        /// カメラ端末のタイプを保持したメンバー変数にアクセスするためのプロパティ
        /// </summary>
        public int DeviceType
        {
            // ASR500 and VISVR values are answered from the cached _DeviceType field. Any other
            // cached value is replaced by the UserPsapi value whenever that control is hosted, so
            // this getter has a side effect. Without a hosted child it returns ERR_NO_INSTANCE and
            // leaves _DeviceType unchanged.
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (_DeviceType == UserView.DeviceType_ASR500)
                {
                    return _DeviceType;
                }
                else if (_DeviceType == UserView.DeviceType_VISVR)
                {
                    return _DeviceType;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    // The cast assumes windowsFormsHost1's child is a UserPsapi. The same cast is
                    // used by every UserPsapi access in this file.
                    _DeviceType = ((UserPsapi)windowsFormsHost1.Child).DeviceType;
                    return _DeviceType;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // The setter always caches the value. It forwards the value to UserPsapi only for
            // types other than ASR500 and VISVR, because those two types are answered from the
            // cache alone.
            set
            {
                _DeviceType = value;
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((_DeviceType != UserView.DeviceType_ASR500) &&
                    (_DeviceType != UserView.DeviceType_VISVR) &&
                    windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).DeviceType = value;
                }
            }
        }


        /// <summary>
        /// Host name or address stored only in _strHostName. This property does not forward it to
        /// any backend.
        /// </summary>
        public string IPAddr
        {
            get
            {
                return _strHostName;
            }
            set
            {
                _strHostName = value;
            }
        }

        /// <summary>
        /// The getter reads only from UserPsapi, even when an EV or VI backend is in use. The
        /// setter writes every present backend.
        /// </summary>
        public int HttpPort
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).HttpPort;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // The EV and VI branches test the host's child but write userEvAPI or userViAPI. A
            // non-null child therefore serves as the signal that the matching API object is in
            // use.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).HttpPort = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    // The (ushort) cast keeps only the low 16 bits in an unchecked context. For
                    // example, 65536 becomes 0 and -1 becomes 65535.
                    userEvAPI.Port = (ushort)value;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.Port = (ushort)value;
                }

            }
        }

        /// <summary>
        /// The getter returns the UserPsapi timeout or ERR_NO_INSTANCE. The EV and VI timeouts are
        /// not read back here.
        /// </summary>
        public int HttpTimeout
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).HttpTimeout;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // UserPsapi and userEvAPI receive the value passed in. userViAPI ignores it and takes
            // its timeout from the registry instead.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).HttpTimeout = value;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.HttpTimeout = value;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    // The VI timeout comes from the VIDisconnectTimeout registry value. The
                    // arguments follow the default, min, max order noted at the other getRegData
                    // call: default 60, range 1 to 3600. A new ClsRegAccess is created on each
                    // set.
                    ClsRegAccess pRegAccess = new ClsRegAccess();
                    userViAPI.HttpTimeout =
                        pRegAccess.getRegData(
                        "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Play",
                        "VIDisconnectTimeout",
                        60,
                        1,
                        3600);
                }

            }
        }

        /// <summary>
        /// Read-only user ID from UserPsapi. There is no EV or VI equivalent, so it returns
        /// ERR_NO_INSTANCE whenever UserPsapi is not hosted.
        /// </summary>
        public int psapi_Uid
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).UID;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
        }

        /// <summary>
        /// The getter reports only the UserPsapi user name and returns null without it. The setter
        /// copies the name to each backend whose host has a child.
        /// </summary>
        public string UserName
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).UserName;
                }
                return null;
            }
            // The three writes are independent. A value set while only an EV or VI backend exists
            // cannot be read back through this getter.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).UserName = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.UserName = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.UserName = value;
                }
            }
        }

        /// <summary>
        /// Same routing as UserName. The read comes from UserPsapi only and returns null when it is
        /// absent. The write goes to every hosted backend.
        /// </summary>
        public string Password
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).Password;
                }
                return null;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).Password = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.Password = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.Password = value;
                }
            }
        }

        /// <summary>
        /// The error-event switch is read from UserPsapi and written to all hosted backends. On the
        /// EV and VI objects the property is named ErrorEnable.
        /// </summary>
        public int OnErrorEnable
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).OnErrorEnable;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).OnErrorEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.ErrorEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.ErrorEnable = value;
                }
            }
        }

        /// <summary>
        /// The getter reports 0 for ASR500 and VISVR instead of ERR_NO_INSTANCE. That getter and
        /// this setter call DeviceType, which can refresh its cache from UserPsapi first.
        /// </summary>
        public int MPEG4Port
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) ||
                    (DeviceType == UserView.DeviceType_VISVR) )
                {
                    return 0;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).MPEG4Port;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // Writes are dropped for ASR500 and VISVR. For other types the value reaches UserPsapi
            // only if it is hosted.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) ||
                    (DeviceType == UserView.DeviceType_VISVR) )
                {
                    return;
                }
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).MPEG4Port = value;
                }
            }
        }

        /// <summary>
        /// The getter matches MPEG4Port. It returns 0 for ASR500 and VISVR and otherwise uses the
        /// UserPsapi port or ERR_NO_INSTANCE.
        /// </summary>
        public int H264Port
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) ||
                    (DeviceType == UserView.DeviceType_VISVR) )
                {
                    return 0;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).H264Port;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // Unlike the getter, the setter decides by whether userEvAPI or userViAPI is non-null
            // rather than by DeviceType. If either object exists, the value is not passed to
            // UserPsapi.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                { 
                    return;
                }
                if (userViAPI != null)
                { 
                    return;
                }
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).H264Port = value;
                }
            }
        }

        /// <summary>
        /// The multicast address is handled by UserPsapi only. The getter returns null and the
        /// setter does nothing when UserPsapi is not hosted.
        /// </summary>
        public string MulticastAddr
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).MulticastAddr;
                }
                return null;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).MulticastAddr = value;
                }
            }
        }

        /// <summary>
        /// For ASR500 and VISVR this returns the image width, not an MPEG-4-specific value. When
        /// getPlayIconState is 0, it prefers the cached monitor info only if that info belongs to
        /// the same window handle as the live API object.
        /// </summary>
        public int MPEG4Resolution
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    // Any non-zero getPlayIconState skips the cache and asks userEvAPI directly.
                    if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                    {
                        // The ASR500 path refreshes ASR500MonitorInfo before comparing handles.
                        // The VISVR path below has no such call, so it compares against whatever
                        // VISVRMonitorInfo already holds.
                        MonitorInfoUpdate();
                        // A handle mismatch means the cached info describes another window, so the
                        // live userEvAPI width is used instead.
                        if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                        {
                            return ASR500MonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userEvAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userEvAPI.ResolutionWidth;
                    }
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    // Same choice as the ASR500 branch but for userViAPI, with no refresh of
                    // VISVRMonitorInfo beforehand.
                    if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                    {
                        if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                        {
                            return VISVRMonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userViAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userViAPI.ResolutionWidth;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).MPEG4Resolution;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // The setter reaches UserPsapi only. Values written for ASR500 or VISVR have no effect
            // on what the getter returns for them.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).MPEG4Resolution = value;
                }
            }
        }

        /// <summary>
        /// For ASR500 and VISVR this returns the same width as MPEG4Resolution, chosen the same
        /// way. Only the UserPsapi branch reads an H.264-specific value.
        /// </summary>
        public int H264Resolution
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                    {
                        MonitorInfoUpdate();
                        if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                        {
                            return ASR500MonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userEvAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userEvAPI.ResolutionWidth;
                    }
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    // When getPlayIconState is 0, the cached VISVRMonitorInfo width is used if its
                    // window handle matches userViAPI.Handle. Otherwise, the live width is used.
                    if (getPlayIconState == 0) //LIVEのとき、
                    {//ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                        {
                            return VISVRMonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userViAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userViAPI.ResolutionWidth;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).H264Resolution;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).H264Resolution = value;
                }
            }
        }

        /// <summary>
        /// Same width selection as MPEG4Resolution, but each EV or VI branch first requires its
        /// host to have a child. Without it, the getter returns PASR_NOTSUPPORT rather than
        /// ERR_NO_INSTANCE.
        /// </summary>
        public int JPEGResolution
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    // windowsFormsHost2's child guards the ASR500 branch. With the child present,
                    // the result comes from userEvAPI or the matching cached ASR500MonitorInfo.
                    if (windowsFormsHost2.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        {
                            MonitorInfoUpdate();
                            if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                            {
                                return ASR500MonitorInfo.ResolutionWidth;
                            }
                            else
                            {
                                return userEvAPI.ResolutionWidth;
                            }
                        }
                        else
                        {
                            return userEvAPI.ResolutionWidth;
                        }
                    }

                    // ASR500 without a hosted EV child does not fall through to UserPsapi. The
                    // getter ends here with PASR_NOTSUPPORT.
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (windowsFormsHost3.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        { 
                            if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                            {
                                return VISVRMonitorInfo.ResolutionWidth;
                            }
                            else
                            {
                                return userViAPI.ResolutionWidth;
                            }
                        }
                        else
                        {
                            return userViAPI.ResolutionWidth;
                        }
                    }
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).JPEGResolution;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).JPEGResolution = value;
                }
            }
        }

        /// <summary>
        /// Read-only resolution value with the same width selection as MPEG4Resolution for ASR500
        /// and VISVR. No host-child guard is applied on those two paths.
        /// </summary>
        public int GetImageResolution
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                    {
                        MonitorInfoUpdate();
                        if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                        {
                            return ASR500MonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userEvAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userEvAPI.ResolutionWidth;
                    }
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                    {
                        if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                        {
                            return VISVRMonitorInfo.ResolutionWidth;
                        }
                        else
                        {
                            return userViAPI.ResolutionWidth;
                        }
                    }
                    else
                    {
                        return userViAPI.ResolutionWidth;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).GetImageResolution;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
        }

        /// <summary>
        /// Image width with the same guarded selection as JPEGResolution. ASR500 or VISVR without a
        /// hosted child returns PASR_NOTSUPPORT, and other types read UserPsapi.
        /// </summary>
        public int ImageResolutionWidth
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (windowsFormsHost2.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        {
                            MonitorInfoUpdate();
                            if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                            {
                                return ASR500MonitorInfo.ResolutionWidth;
                            }
                            else
                            {
                                return userEvAPI.ResolutionWidth;
                            }
                        }
                        else
                        {
                            return userEvAPI.ResolutionWidth;
                        }
                    }
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (windowsFormsHost3.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        { 
                            if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                            {
                                return VISVRMonitorInfo.ResolutionWidth;
                            }
                            else
                            {
                                return userViAPI.ResolutionWidth;
                            }
                        }
                        else
                        {
                            return userViAPI.ResolutionWidth;
                        }
                    }
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).ImageResolutionWidth;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
        }

        /// <summary>
        /// Height counterpart of ImageResolutionWidth. It uses the same guards, the same choice
        /// between cache and live value, and the same error codes, but reads ResolutionHeight
        /// fields.
        /// </summary>
        public int ImageResolutionHeight
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (windowsFormsHost2.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジで再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                        {
                            MonitorInfoUpdate();
                            if (ASR500MonitorInfo.WindowHandle == userEvAPI.Handle)
                            {
                                // The handle comparison works as in the width getters. The cached
                                // height is used only when ASR500MonitorInfo belongs to
                                // userEvAPI's window.
                                return ASR500MonitorInfo.ResolutionHeight;
                            }
                            else
                            {
                                return userEvAPI.ResolutionHeight;
                            }
                        }
                        else
                        {
                            return userEvAPI.ResolutionHeight;
                        }
                    }
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (windowsFormsHost3.Child != null)
                    {
                        if (getPlayIconState == 0) //LIVEのとき、ウィンドウサイズチェンジ
                        {//で再取得だと不正な値が返ってくるのでキャッシュを参照するよう変更。
                            if (VISVRMonitorInfo.WindowHandle == userViAPI.Handle)
                            {
                                return VISVRMonitorInfo.ResolutionHeight;
                            }
                            else
                            {
                                return userViAPI.ResolutionHeight;
                            }
                        }
                        else
                        {
                            return userViAPI.ResolutionHeight;
                        }
                    }
                    return (int)PSAPIResult.PASR_NOTSUPPORT;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).ImageResolutionHeight;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
        }

        /// <summary>
        /// ASR500 and VISVR report JPEG whenever their host has a child. If that child is missing,
        /// the getter falls through to UserPsapi rather than returning PASR_NOTSUPPORT.
        /// </summary>
        public int StreamFormat
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) && (windowsFormsHost2.Child != null))
                {
                    return (int)PSAPIStreamFormat.JPEG;
                }
                else if ((DeviceType == UserView.DeviceType_VISVR) && (windowsFormsHost3.Child != null))
                {
                    return (int)PSAPIStreamFormat.JPEG;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).StreamFormat;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // The format is written to UserPsapi only. EV and VI report JPEG regardless of what is
            // set here.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).StreamFormat = value;
                }
            }
        }

        /// <summary>
        /// Multicast auto-configuration exists only on UserPsapi. The getter returns
        /// ERR_NO_INSTANCE and the setter does nothing when UserPsapi is not hosted.
        /// </summary>
        public int MulticastAutoConf
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).MulticastAutoConf;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).MulticastAutoConf = value;
                }
            }
        }

        /// <summary>
        /// This property exists only on the EV and VI backends. The getter reads userEvAPI if
        /// non-null, else userViAPI, and returns ERR_NO_INSTANCE when neither exists. It checks
        /// object references, not host children or DeviceType.
        /// </summary>
        public int FastLiveMode
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    return userEvAPI.FastLiveMode;
                }
                else if (userViAPI != null)
                {
                    return userViAPI.FastLiveMode;
                }

                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // Both non-null API objects are written, unlike the getter, which reads just one.
            // UserPsapi does not receive this setting.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.FastLiveMode = value;
                }
                if (userViAPI != null)
                {
                    userViAPI.FastLiveMode = value;
                }
            }
        }

        /// <summary>
        /// Same routing as FastLiveMode. userEvAPI takes precedence when reading, and every
        /// non-null EV or VI object is written.
        /// </summary>
        public int SleepMilliseconds
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    return userEvAPI.SleepMilliseconds;
                }
                else if (userViAPI != null)
                {
                    return userViAPI.SleepMilliseconds;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.SleepMilliseconds = value;
                }
                if (userViAPI != null)
                {
                    userViAPI.SleepMilliseconds = value;
                }

            }
        }


        /// <summary>
        /// Same EV/VI-only routing as FastLiveMode. With neither API object present, reads return
        /// ERR_NO_INSTANCE and writes are dropped.
        /// </summary>
        public int AutoLowRateModeTime
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    return userEvAPI.AutoLowRateModeTime;
                }
                else if (userViAPI != null)
                {
                    return userViAPI.AutoLowRateModeTime;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.AutoLowRateModeTime = value;
                }
                if (userViAPI != null)
                {
                    userViAPI.AutoLowRateModeTime = value;
                }

            }
        }

        /// <summary>
        /// Another EV/VI-only setting. Reads prefer userEvAPI, and writes go to both API objects
        /// when they are non-null.
        /// </summary>
        public int SetFrameFullrateTimerIntervalReversePlay
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    return userEvAPI.SetFrameFullrateTimerIntervalReversePlay;
                }
                else if (userViAPI != null)
                {
                    return userViAPI.SetFrameFullrateTimerIntervalReversePlay;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.SetFrameFullrateTimerIntervalReversePlay = value;
                }
                if (userViAPI != null)
                {
                    userViAPI.SetFrameFullrateTimerIntervalReversePlay = value;
                }

            }
        }

        /// <summary>
        /// The getter reads UserPsapi only. The setter writes UserPsapi and whichever EV or VI host
        /// has a child.
        /// </summary>
        public int FastPlayMode
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).FastPlayMode;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).FastPlayMode = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.FastPlayMode = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.FastPlayMode = value;
                }
            }
        }

        /// <summary>
        /// Without UserPsapi the getter returns TransIntervalModes.NORMAL, not an error code.
        /// Callers therefore see NORMAL for EV and VI devices.
        /// </summary>
        public int TransIntervalMode
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).TransIntervalMode;
                }
                return (int)TransIntervalModes.NORMAL;
            }
            // ASR500 and VISVR ignore writes. Other types forward the value to UserPsapi when it
            // is hosted.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) ||
                    (DeviceType == UserView.DeviceType_VISVR) )
                {
                    return;
                }
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).TransIntervalMode = value;
                }
            }
        }

        /// <summary>
        /// For VISVR the getter returns userViAPI.BufferNum, which can be the scaled count the
        /// setter stores. For example, setting 5 with EnableRecvFrmBuffering 1 and BufferNumRate
        /// 2.0 reads back 10. For other types it returns the UserPsapi count or 0.
        /// </summary>
        public int DecBufferNum
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_VISVR)
                {
                    // This test checks the host itself rather than its Child, unlike the other VI
                    // checks.
                    if (windowsFormsHost3 != null)
                    {
                        return userViAPI.BufferNum;
                    }
                    return 0;
                }
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).DecBufferNum;
                }
                return 0;
            }
            // ASR500 ignores the buffer count entirely. VISVR stores it on userViAPI, possibly
            // scaled. The value then also reaches UserPsapi when hosted, because the VISVR branch
            // does not return.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    return;
                }
                if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (windowsFormsHost3.Child != null)
                    {
                        userViAPI.BufferNum = value;
                    }

                    // The registry value decides whether receive-frame buffering is on. Per the
                    // inline note, the arguments are default 0, minimum 1 and maximum 999. This
                    // block runs on each VISVR set, even when windowsFormsHost3 has no child.
                    var pRegAccess = new ClsRegAccess();
                    var basicValue = pRegAccess.getRegData(
                        "SOFTWARE\\Lorvolin\\ASM970\\Monitor",
                        "EnableRecvFrmBuffering",
                        0, 1, 999); // default, min, max
                    lOutLog.OutputLog("$$$ m_EnableRecvFrmBuffering: " + basicValue.ToString(), LogLevel.DEBUG);
                    // The rate is read as a string with default "2.0". The string is parsed below.
                    var retStr = pRegAccess.getRegData(
                        "SOFTWARE\\Lorvolin\\ASM970\\Monitor",
                        "BufferNumRate",
                        "2.0");
                    // InvariantCulture makes "." the decimal separator whatever the system locale
                    // is. A registry string that is not a number makes double.Parse throw a
                    // FormatException out of this setter.
                    var dbBufferNumRate = double.Parse(retStr, CultureInfo.InvariantCulture);

                    userViAPI.EnableRecvFrmBuffering = basicValue == 1 ? true : false;
                    if (basicValue == 1)
                    {
                        // Multiplies the count by the rate and overwrites the raw value assigned
                        // above. The int cast truncates toward zero, so value 3 with rate 1.5
                        // gives 4.5, stored as 4. With buffering off, the raw value set above is
                        // kept.
                        userViAPI.BufferNum = (int)(value * dbBufferNumRate);
                    }
                    lOutLog.OutputLog("$$$ m_BufferNumRate: " + dbBufferNumRate.ToString() + ", userViAPI.BufferNum: " + userViAPI.BufferNum.ToString(), LogLevel.DEBUG);
                }
                // UserPsapi receives the unscaled value. For non-VISVR types this is the only
                // write.
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).DecBufferNum = value;
                }
            }
        }

        /// <summary>
        /// ASR500 with a hosted child always reports one stream. VISVR with a hosted child reports
        /// 2 when Use2ndStream is set and 1 otherwise. Other cases read UserPsapi or return
        /// ERR_NO_INSTANCE.
        /// </summary>
        public int StreamNumber
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) && (windowsFormsHost2.Child != null))
                {
                    lOutLog.OutputLog("$$$ ASR500 StreamNum=1 only", LogLevel.DEBUG);
                    return (int)1;
                }
                else if ((DeviceType == UserView.DeviceType_VISVR) && (windowsFormsHost3.Child != null))
                {
                    // The stream count is rebuilt from the single Use2ndStream flag, so only 1 and
                    // 2 can come back on this path.
                    int streamNum = userViAPI.Use2ndStream ? 2 : 1;
                    lOutLog.OutputLog("$$$ get Use2ndStream -> StreamNum: " + streamNum.ToString(), LogLevel.DEBUG);
                    return streamNum;
                }
                else
                {
                    // This debug line is written for every type that misses the two branches
                    // above, including ordinary UserPsapi devices, before UserPsapi is queried.
                    lOutLog.OutputLog("$$$ DeviceType illegal", LogLevel.DEBUG);
                }

                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).StreamNumber;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    // Any value other than 1 turns on the second stream. For example, 2 and 0 both
                    // set Use2ndStream to true. The flag is written whenever windowsFormsHost3 has
                    // a child, whatever DeviceType is.
                    userViAPI.Use2ndStream = value == 1 ? false : true;
                    lOutLog.OutputLog("$$$ Use2ndStream: " + userViAPI.Use2ndStream.ToString(), LogLevel.INFO);
                }

                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).StreamNumber = value;
                }
            }
        }

        /// <summary>
        /// ASR500 and VISVR with a hosted child report the fixed Rate6_10. Only UserPsapi receives
        /// writes, so setting this does not change the EV or VI answer.
        /// </summary>
        public int TransFrameRate
        {
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) && (windowsFormsHost2.Child != null))
                {
                    return (int)PSAPISendFrRate.Rate6_10;
                }
                else if ((DeviceType == UserView.DeviceType_VISVR) && (windowsFormsHost3.Child != null))
                {
                    return (int)PSAPISendFrRate.Rate6_10;
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).TransFrameRate;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).TransFrameRate = value;
                }
            }
        }

        /// <summary>
        /// ASR500 and VISVR with a hosted child report a fixed zoom of 10. Other types read
        /// UserPsapi, and the getter returns ERR_NO_INSTANCE when UserPsapi is not hosted.
        /// </summary>
        public int DigitalZoom
        {
            get
            {
                int ret;
                try {
                    //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                    if ((DeviceType == UserView.DeviceType_ASR500) &&
                        (windowsFormsHost2.Child != null))
                    {
                        ret = 10;
                    }
                    else if ((DeviceType == UserView.DeviceType_VISVR) &&
                        (windowsFormsHost3.Child != null))
                    {
                        ret = 10;
                    }
                    else if (windowsFormsHost1.Child != null)
                    {
                        ret = ((UserPsapi)windowsFormsHost1.Child).DigitalZoom;
                    }
                    else
                    {
                        ret = (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                catch
                {
                    // A bare throw rethrows the caught exception with its original stack trace.
                    // Any failure from the UserPsapi read reaches the caller unchanged.
                    throw;
                }
                return ret;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).DigitalZoom = value;
                }
            }
        }

        /// <summary>
        /// The getter reads UserPsapi only. The setter converts the value for EV and VI as it
        /// forwards it.
        /// </summary>
        public int SkipRecordGap
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).SkipRecordGap;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).SkipRecordGap = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    // The EV and VI backends receive -1 for an input of 1 and 0 for anything else.
                    // For example, 1 becomes -1 and 2 becomes 0. UserPsapi gets the raw value.
                    userEvAPI.SkipRecordGap = (value == 1 ? -1 : 0);
                    //ASR500表示上不要と判断
                    userEvAPI.GapClearImage = 0;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.SkipRecordGap = (value == 1 ? -1 : 0);
                    // The VI backend turns on gap image clearing, while the EV backend above has
                    // it turned off.
                    userViAPI.GapClearImage = 1;
                }
            }
        }

        /// <summary>
        /// The getter reads UserPsapi only and returns null without it.
        /// </summary>
        public string MultiScreenChannel
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).MultiScreenChannel;
                }
                return null;
            }
            // Writes are dropped when the device is ASR500 with userEvAPI present, or VISVR with
            // userViAPI present. Otherwise they reach UserPsapi when it is hosted.
            set
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if ((DeviceType == UserView.DeviceType_ASR500) &&
                    (userEvAPI != null))
                {
                    return;
                }
                else if ((DeviceType == UserView.DeviceType_VISVR) &&
                    (userViAPI != null))
                {
                    return;
                }
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).MultiScreenChannel = value;
                }
            }
        }

        /// <summary>
        /// Play-status event switch. It is read from UserPsapi only and written to every hosted
        /// backend, where the EV and VI property is PSAPIPlayStatusEnable.
        /// </summary>
        public int OnPlayStatusEnable
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).OnPlayStatusEnable;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).OnPlayStatusEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.PSAPIPlayStatusEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.PSAPIPlayStatusEnable = value;
                }
            }
        }

        /// <summary>
        /// Same routing as OnPlayStatusEnable. On the EV and VI backends the property is named
        /// RecordStatusEnable.
        /// </summary>
        public int OnRecordStatusEnable
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).OnRecordStatusEnable;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).OnRecordStatusEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost2.Child != null)
                {
                    userEvAPI.RecordStatusEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (windowsFormsHost3.Child != null)
                {
                    userViAPI.RecordStatusEnable = value;
                }
            }
        }

        /// <summary>
        /// The image-refresh event switch exists on UserPsapi only. The getter returns
        /// ERR_NO_INSTANCE and the setter does nothing without UserPsapi.
        /// </summary>
        public int OnImageRefreshEnable
        {
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).OnImageRefreshEnable;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).OnImageRefreshEnable = value;
                }
            }
        }

        //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
        /// <summary>
        /// 受信音声の有効/無効状態を取得、設定するプロパティ
        /// </summary>
        public int AudioRcvEnable
        {
            // The getter chooses the backend by DeviceType and then checks that the API object
            // exists. A missing object returns ERR_NO_INSTANCE without falling back to UserPsapi.
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (userEvAPI != null)
                    {
                        return userEvAPI.AudioRcvEnable;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (userViAPI != null)
                    {
                        return userViAPI.AudioRcvEnable;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).AudioRcvEnable;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            // Writes go to UserPsapi when it is hosted and to each non-null API object. These
            // checks use object references rather than host children.
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).AudioRcvEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.AudioRcvEnable = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userViAPI != null)
                {
                    userViAPI.AudioRcvEnable = value;
                }
            }
        }

        /// <summary>
        /// 受信音声の音量を取得、設定するプロパティ
        /// </summary>
        public int AudioRcvVolume
        {
            // The volume is read from the backend matching DeviceType, which is the Volume
            // property on EV and VI. ERR_NO_INSTANCE is returned when that backend is missing.
            get
            {
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (userEvAPI != null)
                    {
                        return userEvAPI.Volume;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (userViAPI != null)
                    {
                        return userViAPI.Volume;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).AudioRcvVolume;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).AudioRcvVolume = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.Volume = value;
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userViAPI != null)
                {
                    userViAPI.Volume = value;
                }
            }
        }

        /// <summary>
        /// 受信音声のミュート状態を取得、設定するプロパティ
        /// </summary>
        public int AudioRcvMute
        {
            get
            {                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                // Selects the mute state by DeviceType as the other audio getters do. For ASR500
                // or VISVR, a missing API object returns ERR_NO_INSTANCE.
                if (DeviceType == UserView.DeviceType_ASR500)
                {
                    if (userEvAPI != null)
                    {
                        return userEvAPI.Mute;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                else if (DeviceType == UserView.DeviceType_VISVR)
                {
                    if (userViAPI != null)
                    {
                        return userViAPI.Mute;
                    }
                    else
                    {
                        return (int)PSAPIResult.ERR_NO_INSTANCE;
                    }
                }
                else if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).AudioRcvMute;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).AudioRcvMute = value;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userEvAPI != null)
                {
                    userEvAPI.Mute = value;
                }

                //2014/05/29 シルバー開発-計画NO:02-003-000の対応 (シルバー営業要望対応MatroxOGI対応)
                if (userViAPI != null)
                {
                    userViAPI.Mute = value;
                }

                // The evMute notification is raised only after every backend has the new mute value,
                // so handlers see the updated state. It is raised only for ASR500 when viewNum is
                // 0.
                if ((DeviceType == UserView.DeviceType_ASR500) &&
                    (viewNum == 0))
                {
                    // The null check skips raising the event when no handler is attached, which
                    // avoids a NullReferenceException.
                    if (evMute != null)
                        evMute(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// 音声送信レベルを取得、設定するプロパティ
        /// </summary>
        public int AudioSendVolume
        {
            // The send level exists on UserPsapi only. EV and VI backends never see this value,
            // and the getter returns ERR_NO_INSTANCE without UserPsapi.
            get
            {
                if (windowsFormsHost1.Child != null)
                {
                    return ((UserPsapi)windowsFormsHost1.Child).AudioSendVolume;
                }
                return (int)PSAPIResult.ERR_NO_INSTANCE;
            }
            set
            {
                if (windowsFormsHost1.Child != null)
                {
                    ((UserPsapi)windowsFormsHost1.Child).AudioSendVolume = value;
                }
            }
        }

    }
}

/*
 * Keeps one monitor view's title bar, border, clock text, connection settings and privacy masks in
 * step with the player control hosted in the view. Frame timestamps come from one of three hosted
 * controls: the PSAPI control in windowsFormsHost1, the EvAPI control for ASR500 in
 * windowsFormsHost2, or the ViAPI control for VISVR in windowsFormsHost3. The timer path
 * playtimer_Tick → setPlayTime → GetFrameTimeLocal → chgDateTime → NowTime turns each device
 * timestamp into formatted local text in the title. setPSAPI and savePSAPISettingData move
 * connection settings between ClsPSAPISetting and the view, and setPSAPI also reruns the
 * multicast/internet-mode decision. opeSetPrivacyMask stores the masks for an address and channel
 * in MaskData and mAspectRate; opeViewMask, getImageSize and getMaskPosition scale each mask to
 * the host area, and BoxOperation draws it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.EvApi;
using System.Text.RegularExpressions;
using System.Globalization;
using CALRIVEX.monitor.WriteLog;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using LogLevel = CALRIVEX.Lib.WriteLog.LogLevel;
using Lib_FaceTracking;
using CALRIVEX.Lib.Common;


using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor.InformationBar;
using CALRIVEX.Lib.RegistryAccess;

namespace CALRIVEX.monitor.ImageWindow
{
    public partial class UserView
    {
        /// <summary>
        /// Sets the title bar background from a color string that ColorConverter accepts, such as a
        /// name or a "#RRGGBB" value. Any failure, including a null or unrecognised string, lands
        /// in the catch, which logs it and leaves the previous title color in place.
        /// </summary>
        public void InformationBarColorChange(string str)
        {
            try
            {
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " InformationBarColorChange str[" + str + "]", LogLevel.DEBUG);
                Color color = new Color();
                ColorConverter cc = new ColorConverter();

                // "%23" is the URL-encoded form of '#', so "%23FF0000" becomes "#FF0000" before
                // conversion.
                if (str.Contains("%23"))
                {
                    str = str.Replace("%23", "#");
                }

                // ConvertFrom returns object, so it is cast to Color; text it cannot read throws
                // and goes to the catch below.
                color = (Color)cc.ConvertFrom(str);
				
                // A new brush is built and assigned as a whole, so the title control receives a
                // new UCTitleColor value.
                System.Windows.Media.SolidColorBrush pColorBrush = new System.Windows.Media.SolidColorBrush();
				pColorBrush.Color = color;
				    UsrViewTitle.UCTitleColor = pColorBrush;
            }
            catch (Exception ex)
            {
                lOutLog.OutputLog("[ERROR][usrViewWpf]viewNum:" + viewNum + " InformationBarColorChange:" + ex.Message, LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Switches the title's date/time text between black (normal true) and white (normal
        /// false); the reference checks skip the assignment when that brush is already set.
        /// </summary>
        public void InformationFontColorChange(bool normal)
        {
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " InformationFontColorChange bool[" + normal.ToString() + "]", LogLevel.DEBUG);
            if (normal)
            {
                if (UsrViewTitle.TimeDateForeColor != System.Windows.Media.Brushes.Black)
                {
                    UsrViewTitle.TimeDateForeColor = System.Windows.Media.Brushes.Black;
                }
            }
            else
            {
                if (UsrViewTitle.TimeDateForeColor != System.Windows.Media.Brushes.White)
                {
                    UsrViewTitle.TimeDateForeColor = System.Windows.Media.Brushes.White;
                }
            }
        }

        /// <summary>
        /// 0 selects gray, 1 black and 2 white, and each of these also makes the border visible.
        /// Any other value leaves both the visibility and the brush as they were, so it never hides
        /// the border.
        /// </summary>
        public void BorderColorChange(int nColor)
        {
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " BorderColorChange nColor[" + nColor.ToString() + "]", LogLevel.DEBUG);
            switch (nColor)
            {
                case 0:
                    viewBorder.Visibility = Visibility.Visible;
                    viewBorder.BorderBrush = System.Windows.Media.Brushes.Gray;
                    break;
                case 1:
                    viewBorder.Visibility = Visibility.Visible;
                    viewBorder.BorderBrush = System.Windows.Media.Brushes.Black;
                    break;
                case 2:
                    viewBorder.Visibility = Visibility.Visible;
                    viewBorder.BorderBrush = System.Windows.Media.Brushes.White;
                    break;
                default:
                    break;
            }
        }

        /// <summary>現在のタイムゾーンを取得する</summary>
        public void GetRecorderTime()
        {
            // Runs only when the PSAPI control exists in windowsFormsHost1; otherwise
            // TimeZonePSAPI and m_RecoderTime keep their earlier values.
            if (this.windowsFormsHost1.Child != null)
            {
                // When the active device is ASR500 or VISVR and its own host is populated, a
                // placeholder "0,0" status is stored whose first field is 0, so TimeZonePSAPI
                // becomes 0 without asking the PSAPI control.
                if (this.windowsFormsHost2.Child != null && this.DeviceType == DeviceType_ASR500)
                {
                    TimeZonePSAPI = 0;
                    m_RecoderTime = "0,0\r\n\r\n\r\n";
                    return;
                }
                else if (this.windowsFormsHost3.Child != null && this.DeviceType == DeviceType_VISVR)
                {
                    TimeZonePSAPI = 0;
                    m_RecoderTime = "0,0\r\n\r\n\r\n";
                    return;
                }

                m_RecoderTime = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).GetDevTimeZone;
                // The device reply is split into CRLF lines and the first line into comma fields,
                // so a reply such as "540,0\r\n..." gives 540. An empty reply gives a single empty
                // field, TryParse fails, and TimeZonePSAPI becomes 0.
                string[] strStatus = System.Text.RegularExpressions.Regex.Split(m_RecoderTime, "\r\n");
                string[] strStatus2 = strStatus[0].Split(',');
                Int32.TryParse(strStatus2[0], out TimeZonePSAPI);
            }
        }

        /// <summary>
        /// Returns the displayed frame's time as a string in local form, or string.Empty when no
        /// source control is present, the time is missing, or it is shorter than 19 characters.
        /// isSummerTime is true only when the device string contains "DST".
        /// </summary>
        private String GetFrameTimeLocal(out bool isSummerTime)
        {
            isSummerTime = false;
            string strTime = null;

            // ASR500 frame time is read from the EvAPI control in windowsFormsHost2. While
            // playing, MonitorInfoUpdate runs first, and the shared ASR500MonitorInfo value is
            // used only when its WindowHandle matches this view's control; otherwise the control's
            // own FrameTime is used.
            if (this.DeviceType == DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null)
                {
                    if (getPlayIconState == (int)OPEN_STOP.ON_PLAY)
                    {
                        MonitorInfoUpdate();

                        if (ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            strTime = ASR500MonitorInfo.FrameTime;
                        }
                        else
                        {
                            strTime = userEvAPI.FrameTime;
                        }
                    }
                    else
                    {
                        strTime = userEvAPI.FrameTime;
                    }
                }
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null)
                {
                    if (getPlayIconState == (int)OPEN_STOP.ON_PLAY)
                    {
                        if (VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            strTime = VISVRMonitorInfo.FrameTime;
                        }
                        else
                        {
                            strTime = userViAPI.FrameTime;
                        }
                    }
                    else
                    {
                        strTime = userViAPI.FrameTime;
                    }
                }
            }
            else
            {
                // Every other device type reads GetFrameTime from the PSAPI control in
                // windowsFormsHost1.
                if (this.windowsFormsHost1.Child != null)
                {
                    strTime = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).GetFrameTime;
                }
            }


            if (!String.IsNullOrEmpty(strTime))
            {
                if (strTime.Length >= "yyyy/MM/dd HH:mm:ss".Length)
                {
                    DateTime presentTime = new DateTime();
                    // Only the first 19 characters, date and time to the second, are parsed, using
                    // DateTime.Parse with the current culture. The resulting DateTime has Kind
                    // Unspecified.
                    presentTime = DateTime.Parse(strTime.Substring(0, "yyyy/MM/dd HH:mm:ss".Length));
                    int timeDiff = 0;
                    // The third space-separated token is the device's UTC offset. The sign is
                    // stripped, the rest is parsed as a time of day and turned into minutes:
                    // "+09:00" gives 540 and "-05:30" gives -330. An offset that cannot be parsed
                    // leaves timeDiff at 0.
                    string[] splitStr = strTime.Split(' ');

                    if (splitStr.Count() >= 3 && !string.IsNullOrEmpty(splitStr[2]))
                    {
                        if (splitStr[2].StartsWith("+"))
                        {
                            string diffstr = splitStr[2].Replace("+", "");
                            DateTime diffTime;
                            if (DateTime.TryParse(diffstr, out diffTime))
                            {
                                timeDiff = diffTime.Hour * 60 + diffTime.Minute;
                            }
                        }
                        else if (splitStr[2].StartsWith("-"))
                        {
                            string diffstr = splitStr[2].Replace("-", "");
                            DateTime diffTime;
                            if (DateTime.TryParse(diffstr, out diffTime))
                            {
                                timeDiff = diffTime.Hour * 60 + diffTime.Minute;
                                timeDiff = timeDiff * -1;
                            }
                        }
                    }

                    // Subtracting the offset turns device local time into UTC, and when "DST"
                    // appears anywhere in the string one more hour is removed. For example,
                    // 12:00:00 with "+09:00 DST" becomes 12:00 − 540 min − 60 min = 02:00:00.
                    if (strTime.Contains("DST"))
                    {
                        isSummerTime = true;
                        presentTime = presentTime - TimeSpan.FromMinutes(timeDiff);
                        presentTime = presentTime - TimeSpan.FromHours(1);
                    }
                    else
                    {
                        presentTime = presentTime - TimeSpan.FromMinutes(timeDiff);
                    }
                    // DeviceType 0 returns the shifted value as is. Other types call ToLocalTime,
                    // which treats the Unspecified value as UTC and converts it to the PC's time
                    // zone. Both use the current culture's default ToString form, which
                    // chgDateTime later reformats.
                    if (this.DeviceType == 0)
                        return presentTime.ToString();

                    return presentTime.ToLocalTime().ToString();
                }
                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the current frame time as a local DateTime with milliseconds, for synchronising
        /// views. It chooses the source control exactly as GetFrameTimeLocal does, including the
        /// handle match and MonitorInfoUpdate for ASR500.
        /// </summary>
        public DateTime GetFrameTimeForSync(out Boolean isEnd)
        {
            isEnd = false;
            string strTime = null;

            if (this.DeviceType == DeviceType_ASR500)
            {
                if (this.windowsFormsHost2.Child != null)
                {
                    if (getPlayIconState == (int)OPEN_STOP.ON_PLAY)
                    {
                        MonitorInfoUpdate();

                        if (ASR500MonitorInfo.WindowHandle == this.userEvAPI.Handle)
                        {
                            strTime = ASR500MonitorInfo.FrameTime;
                        }
                        else
                        {
                            strTime = userEvAPI.FrameTime;
                        }
                    }
                    else
                    {
                        strTime = userEvAPI.FrameTime;
                    }
                }
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                if (this.windowsFormsHost3.Child != null)
                {
                    if (getPlayIconState == (int)OPEN_STOP.ON_PLAY)
                    {
                        if (VISVRMonitorInfo.WindowHandle == this.userViAPI.Handle)
                        {
                            strTime = VISVRMonitorInfo.FrameTime;
                        }
                        else
                        {
                            strTime = userViAPI.FrameTime;
                        }
                    }
                    else
                    {
                        strTime = userViAPI.FrameTime;
                    }
                }
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    strTime = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).GetFrameTime;
                }
            }


            if (!String.IsNullOrEmpty(strTime))
            {
                // The string must be at least 23 characters in the "yyyy/MM/dd HH:mm:ss:fff" form,
                // with a colon before the milliseconds. ParseExact throws to the caller if those
                // characters do not match the pattern.
                if (strTime.Length >= "yyyy/MM/dd HH:mm:ss:fff".Length)
                {
                    DateTime presentTime = new DateTime();
                    presentTime = DateTime.ParseExact(strTime.Substring(0, "yyyy/MM/dd HH:mm:ss:fff".Length), "yyyy/MM/dd HH:mm:ss:fff", null);
                    int timeDiff = 0;

                    string[] splitStr = strTime.Split(' ');

                    if (splitStr.Count() >= 3 && !string.IsNullOrEmpty(splitStr[2]))
                    {
                        if (splitStr[2].StartsWith("+"))
                        {
                            string diffstr = splitStr[2].Replace("+", "");
                            DateTime diffTime;
                            if (DateTime.TryParse(diffstr, out diffTime))
                            {
                                timeDiff = diffTime.Hour * 60 + diffTime.Minute;
                            }
                        }
                        else if (splitStr[2].StartsWith("-"))
                        {
                            string diffstr = splitStr[2].Replace("-", "");
                            DateTime diffTime;
                            if (DateTime.TryParse(diffstr, out diffTime))
                            {
                                timeDiff = diffTime.Hour * 60 + diffTime.Minute;
                                timeDiff = timeDiff * -1;
                            }
                        }
                    }

                    // The offset and DST handling match GetFrameTimeLocal, for example "+09:00
                    // DST" subtracts 600 minutes in total. Here ToLocalTime is always applied,
                    // whatever the DeviceType, and no summer-time flag is returned.
                    if (strTime.Contains("DST"))
                    {
                        presentTime = presentTime - TimeSpan.FromMinutes(timeDiff);
                        presentTime = presentTime - TimeSpan.FromHours(1);
                    }
                    else
                    {
                        presentTime = presentTime - TimeSpan.FromMinutes(timeDiff);
                    }
                    return presentTime.ToLocalTime();
                }
                else
                {
                    // A time that is too short, or an empty one, sets isEnd to true and returns
                    // DateTime.Now, so callers must check isEnd before trusting the value.
                    isEnd = true;
                    return DateTime.Now;
                }
            }
            else
            {
                isEnd = true;
                return DateTime.Now;
            }
        }
        /// <summary>
        /// Opens the stream and returns the control's result. ASR500 and VISVR go straight to Open.
        /// For other types, -1 means there is no PSAPI control, -99 means name resolution failed or
        /// HlsState is not 0, and an already assigned UID is returned as is.
        /// </summary>
        public int OpenAny()
        {
            if (this.DeviceType == DeviceType_ASR500)
            {
                lOutLog.OutputLog("[CALL][usrViewWpf]ASR500 OpenAny", LogLevel.DEBUG);
                return this.Open();
            }
            else if (this.DeviceType == DeviceType_VISVR)
            {
                lOutLog.OutputLog("[CALL][usrViewWpf]VISVR OpenAny", LogLevel.DEBUG);
                return this.Open();
            }
            else
            {
                if (this.windowsFormsHost1.Child != null)
                {
                    lOutLog.OutputLog("[CALL][usrViewWpf]OpenAny", LogLevel.DEBUG);
                    lOutLog.OutputLog("Uid:" + ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).UID, LogLevel.DEBUG);
                    // A UID of -1 is the only case where a new connection attempt is made; any
                    // other UID is returned without reopening.
                    if (((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).UID == -1)
                    {
                        int ret = -1;
                        string hostip = "";
                        if (libResolveHost.ResolveHostName(this.IPAddr, 5000, ref hostip) == false)
                        {
                            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " OpenAny ResolveHostName: Error ret[" + ret + "]", LogLevel.DEBUG);
                            ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = "0.0.0.0";

                            return -99;
                        }
                        else
                        {
                            ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).IPAddr = hostip;
                            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " OpenAny ResolveHostName: Set IPAddr = [" + hostip + "] (Host=" + this.IPAddr + ")", LogLevel.DEBUG);
                        }

                        // A nonzero HlsState stops the open with -99 even though resolution
                        // succeeded.
                        if (HlsState != 0)
                        {
                            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " OpenAny ERROR: Health Check State NG ret[" + ret + "]", LogLevel.DEBUG);
                            return -99;
                        }
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).OnErrorEnable = 0;
                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType = 1;
                        // Open is tried with DeviceType 1, then 4, then 0. A result of 0 or more
                        // ends the sequence at once. OnErrorEnable stays 0 through the first two
                        // tries and is set to 1 when one of them succeeds or before the last try,
                        // whose result is returned whatever it is.
                        ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).Open();
                        lOutLog.OutputLog("devtype:" + ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType + "→" + ret, LogLevel.DEBUG);
                        if (ret >= 0)
                        {
                            ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).OnErrorEnable = 1;
                            return ret;
                        }

                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType = 4;
                        ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).Open();
                        lOutLog.OutputLog("devtype:" + ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType + "→" + ret, LogLevel.DEBUG);

                        if (ret >= 0)
                        {
                            ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).OnErrorEnable = 1;
                            return ret;
                        }

                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType = 0;

                        ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).OnErrorEnable = 1;
                        ret = ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).Open();
                        lOutLog.OutputLog("devtype:" + ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).DeviceType + "→" + ret, LogLevel.DEBUG);
                        return ret;
                    }
                    else
                    {
                        return ((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).UID;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// ボタンがクリックされた時に呼ばれるイベントハンドラ
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // イベントを発生させます
            if (this.OnInforBarClick != null)
            {
                // Raises OnInforBarClick with this view, not the clicked button, as sender, and
                // passes the original RoutedEventArgs on; with no subscribers nothing happens.
                this.OnInforBarClick(this, e);
            }
        }

        /// <summary>
        /// Copies the view's current connection properties, including user name and password, into
        /// ViewPSAPISet, which is the reverse of setPSAPI. Unlike setPSAPI, DeviceType and
        /// StreamFormat are copied even when they are -1.
        /// </summary>
        public void savePSAPISettingData()
        {
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " savePSAPISettingData", LogLevel.DEBUG);

            this.ViewPSAPISet.IPAddress = this.IPAddr;
            this.ViewPSAPISet.DeviceType = this.DeviceType;
            this.ViewPSAPISet.PortNo = this.HttpPort;
            this.ViewPSAPISet.USRName = this.UserName;
            this.ViewPSAPISet.PassWD = this.Password;
            this.ViewPSAPISet.StreamFormat = this.StreamFormat;
            this.ViewPSAPISet.CHNo = this.DispCH;
            this.ViewPSAPISet.MODEL = this.Model;
            this.ViewPSAPISet.HlsState = this.HlsState;
            this.ViewPSAPISet.INetMode = this.INetMode;
        }

        /// <summary>
        /// Applies a stored connection setting to this view. Nothing happens when the PSAPI host is
        /// empty or the setting is null. A DeviceType or StreamFormat of -1 keeps the view's
        /// current value.
        /// </summary>
        public void setPSAPI(ClsPSAPISetting lPSAPISet)
        {
            if (this.windowsFormsHost1.Child != null)
            {
                if (lPSAPISet != null)
                {
                    this.IPAddr = lPSAPISet.IPAddress;
                    if (lPSAPISet.DeviceType != -1)
                    {
                        DeviceType = lPSAPISet.DeviceType;
                    }
                    this.HttpPort = lPSAPISet.PortNo;
                    this.UserName = lPSAPISet.USRName;
                    this.Password = lPSAPISet.PassWD;
                    if (lPSAPISet.StreamFormat != -1)
                    {
                        this.StreamFormat = lPSAPISet.StreamFormat;
                    }
                    this.DispCH = lPSAPISet.CHNo;
                    this.Model = lPSAPISet.MODEL;

                    // INetMode and HlsState are assigned before setMulticastAutoStartAndInetMode,
                    // because that call copies INetMode into InternetMode and reads Model, which
                    // was set just above.
                    this.INetMode = lPSAPISet.INetMode;
                    this.HlsState = lPSAPISet.HlsState;

                    setMulticastAutoStartAndInetMode();

                    // After the settings change, drag zoom and crop zoom are cleared, the image
                    // info is reloaded for the new address and channel, the maximum channel is
                    // refreshed, and the quad PTZ selection is hidden.
                    opeClearDragzoom();
                    opeSetImageInfo(this.IPAddr, this.DispCH);
                    this.SetDevMaxChannel();
                    this.FCropZoomClear();
                    this.QuadPTZSelectAreaVisible = false;
                }
            }
        }
        /// <summary>
        /// Replaces every drawn privacy mask with the set stored for this address and channel.
        /// </summary>
        public void opeSetPrivacyMask(string strIPAddress, int Channel)
        {
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeSetPrivacyMask strIPAddress[" + strIPAddress + "] chnnel[" + Channel.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.DEBUG);

            ClsPrivacyMask lData = getPrivacyMask(strIPAddress, Channel);

            // Masks already shown are cleared from the display before the list is emptied. If no
            // entry matches, the view ends with no masks, and mAspectRate keeps its previous
            // value.
            if (this.MaskData.Count > 0)
            {
                this.OpeClearPrivacyMask();
            }
            this.MaskData.Clear();

            if (lData != null)
            {
                // The aspect-rate position holds the resolution the masks were defined in. Both
                // opeViewMask and a later opeSetPrivacyMaskOnPlay scale from it.
                this.mAspectRate = lData.AspectRate;
                if (DigitalZoom != MIN_TIMER_INTERVAL)
                {
                    DigitalZoom = MIN_TIMER_INTERVAL;
                }

                // Each mask is kept in MaskData so it can be redrawn later, and it is drawn at
                // once.
                foreach (MaskingData maskdata in lData.MaskingDataList)
                {
                    this.MaskData.Add(maskdata);
                    opeViewMask(maskdata);
                }
            }
        }

        /// <summary>
        /// Draws one mask over the PSAPI host, scaled from mAspectRate to the host's current pixel
        /// size, and marks MaskVisible for its MaskID when BoxOperation returns 0.
        /// </summary>
        private void opeViewMask(MaskingData lData)
        {
            if (this.windowsFormsHost1.Child == null)
            {
                return;
            }
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeViewMask", LogLevel.DEBUG);

            CALRIVEX.Lib.RemoteTransObject.Position viewPosition = new CALRIVEX.Lib.RemoteTransObject.Position();
            // With PictureFitMode 0, getImageSize allows for letterbox or pillarbox bars. In any
            // other mode the picture fills the host, so each axis is scaled straight to the host
            // size: x 320 of 640 in a 1280-wide host becomes 640.
            if (((CALRIVEX.Lib.ipropsapi.UserPsapi)(this.windowsFormsHost1.Child)).PictureFitMode == 0)
            {
                getImageSize(mAspectRate, lData.MaskTop, lData.MaskBottom, lData.MaskID, lData.Color,
                    this.windowsFormsHost1.ActualWidth, this.windowsFormsHost1.ActualHeight);
            }
            else
            {
                viewPosition.PosX = (int)this.windowsFormsHost1.ActualWidth;
                viewPosition.PosY = (int)this.windowsFormsHost1.ActualHeight;
                int MaskTopPosX = getMaskPosition(lData.MaskTop.PosX, mAspectRate.PosX, viewPosition.PosX);
                int MaskTopPosY = getMaskPosition(lData.MaskTop.PosY, mAspectRate.PosY, viewPosition.PosY);
                int MaskBottomPosX = getMaskPosition(lData.MaskBottom.PosX, mAspectRate.PosX, viewPosition.PosX);
                int MaskBottomPosY = getMaskPosition(lData.MaskBottom.PosY, mAspectRate.PosY, viewPosition.PosY);

                int ret = BoxOperation(lData.MaskID, 3, lData.Color, 1,
                    MaskTopPosX,
                    MaskTopPosY,
                    MaskBottomPosX,
                    MaskBottomPosY);

                if (ret == 0)
                {
                    this.MaskVisible[lData.MaskID] = true;
                }
            }
        }

        /// <summary>
        /// Redraws the stored MaskData at the host's current size with the last mAspectRate,
        /// without looking up PrivacyMaskInView again; with an empty list nothing is drawn.
        /// </summary>
        public void opeSetPrivacyMaskOnPlay()
        {
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " opeSetPrivacyMaskOnPlay", LogLevel.DEBUG);

            if (MaskData.Count > 0)
            {
                foreach (MaskingData maskdata in this.MaskData)
                {
                    opeViewMask(maskdata);
                }
            }
        }

        /// <summary>
        /// マスキングエリアの算出
        /// </summary>
        /// <param name="OriginalResolution">マスキングエリアのアスペクト比</param>
        /// <param name="MaskTop">マスキングエリアの左上の座標</param>
        /// <param name="MaskBottom">マスキングエリアの右下の座標</param>
        /// <param name="maskID">マスキングエリアのID</param>
        /// <param name="color">マスキングエリアの色</param>
        /// <param name="Width">WindowsFormHostの横幅</param>
        /// <param name="Height">WindowsFormHostの高さ</param>
        private void getImageSize(CALRIVEX.Lib.RemoteTransObject.Position OriginalResolution, CALRIVEX.Lib.RemoteTransObject.Position MaskTop, CALRIVEX.Lib.RemoteTransObject.Position MaskBottom, int maskID, int color, double Width, double Height)
        {
            // A zero width or height in the original resolution returns before anything is drawn,
            // so MaskVisible is not changed.
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " getImageSize", LogLevel.DEBUG);

            CALRIVEX.Lib.RemoteTransObject.Position viewPosition = new CALRIVEX.Lib.RemoteTransObject.Position();
            int padding = 0;

            if (OriginalResolution.PosX == 0)
            {
                return;
            }

            if (OriginalResolution.PosY == 0)
            {
                return;
            }

            double tmp_WindowsFormHost_Width = Width;
            // Works out the picture height that keeps the original aspect ratio at the full host
            // width. Comparing it with the host height chooses an exact fit, bars above and below,
            // or bars left and right.
            double tmp_WindowsFormHost_Height = (OriginalResolution.PosY * tmp_WindowsFormHost_Width / OriginalResolution.PosX);

            int MaskTopPosX, MaskTopPosY, MaskBottomPosX, MaskBottomPosY;

            // Exact fit: both axes are scaled straight to the host size with no padding.
            if (tmp_WindowsFormHost_Height == windowsFormsHost1.ActualHeight)
            {
                viewPosition.PosX = (int)Width;
                viewPosition.PosY = (int)Height;
                MaskTopPosX = getMaskPosition(MaskTop.PosX, OriginalResolution.PosX, viewPosition.PosX);
                MaskTopPosY = getMaskPosition(MaskTop.PosY, OriginalResolution.PosY, viewPosition.PosY);
                MaskBottomPosX = getMaskPosition(MaskBottom.PosX, OriginalResolution.PosX, viewPosition.PosX);
                MaskBottomPosY = getMaskPosition(MaskBottom.PosY, OriginalResolution.PosY, viewPosition.PosY);

            }
            else
            {
                // Bars above and below: the picture uses the full width and the computed height,
                // and half of the spare height shifts Y down. For 1920x1080 in a 1280x960 host the
                // picture height is 720, padding is 120, and a mask Y of 540 maps to 360 + 120 =
                // 480.
                if (tmp_WindowsFormHost_Height < windowsFormsHost1.ActualHeight)
                {
                    viewPosition.PosX = (int)Width;
                    viewPosition.PosY = (int)tmp_WindowsFormHost_Height;
                    padding = ((int)Height - viewPosition.PosY) / 2;
                    MaskTopPosX = getMaskPosition(MaskTop.PosX, OriginalResolution.PosX, viewPosition.PosX);
                    MaskTopPosY = getMaskPosition(MaskTop.PosY, OriginalResolution.PosY, viewPosition.PosY) + padding;
                    // A result below 0 is raised to 0 on the padded axis only.
                    if (MaskTopPosY < 0) MaskTopPosY = 0;
                    MaskBottomPosX = getMaskPosition(MaskBottom.PosX, OriginalResolution.PosX, viewPosition.PosX);
                    MaskBottomPosY = getMaskPosition(MaskBottom.PosY, OriginalResolution.PosY, viewPosition.PosY) + padding;
                    if (MaskBottomPosY < 0) MaskBottomPosY = 0;

                }
                else
                {

                    // Bars left and right: the picture uses the full height and a proportional
                    // width, and half of the spare width shifts X right. For 1920x1080 in a
                    // 1280x600 host the width is 1066, padding is 107, and a mask X of 960 maps to
                    // 533 + 107 = 640.
                    viewPosition.PosY = (int)Height;
                    viewPosition.PosX = (int)(OriginalResolution.PosX * ((double)Height / (double)OriginalResolution.PosY));
                    padding = ((int)Width - viewPosition.PosX) / 2;
                    MaskTopPosX = getMaskPosition(MaskTop.PosX, OriginalResolution.PosX, viewPosition.PosX) + padding;
                    if (MaskTopPosX < 0) MaskTopPosX = 0;
                    MaskTopPosY = getMaskPosition(MaskTop.PosY, OriginalResolution.PosY, viewPosition.PosY);
                    MaskBottomPosX = getMaskPosition(MaskBottom.PosX, OriginalResolution.PosX, viewPosition.PosX) + padding;
                    if (MaskBottomPosX < 0) MaskBottomPosX = 0;
                    MaskBottomPosY = getMaskPosition(MaskBottom.PosY, OriginalResolution.PosY, viewPosition.PosY);

                }

            }

            int ret = BoxOperation(maskID, 3, color, 1,
                MaskTopPosX,
                MaskTopPosY,
                MaskBottomPosX,
                MaskBottomPosY);

            // MaskVisible is set only on a return of 0; any other result leaves the flag as it
            // was.
            if (ret == 0)
            {
                this.MaskVisible[maskID] = true;
            }
        }


        /// <summary>
        /// プライバシーマスク情報の取得
        /// </summary>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="ch">チャンネル</param>
        /// <returns></returns>
        private ClsPrivacyMask getPrivacyMask(string IPA, Int32 ch)
        {
            // Returns the first PrivacyMaskInView entry whose IPAddress equals IPA exactly, with a
            // case-sensitive ordinal comparison, and whose Channel equals ch. It returns null when
            // IPA is null or empty, the list is null, or nothing matches.
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " getPrivacyMask IPA[" + IPA + "] ch[" + ch.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.DEBUG);
            ClsPrivacyMask mask = null;
            if (!string.IsNullOrEmpty(IPA))
            {
                if (this.PrivacyMaskInView != null)
                {
                    foreach (ClsPrivacyMask item in this.PrivacyMaskInView)
                    {
                        if (IPA.Equals(item.IPAddress) && ch == item.Channel)
                        {
                            mask = item;
                            break;
                        }
                    }
                }
            }
            return mask;
        }


        /// <summary>
        /// マスキングエリアの座標変換をおこなう。
        /// </summary>
        /// <param name="MaskPos">マスキングの座標</param>
        /// <param name="MaskImageSize">マスキング作成時の画像サイズ</param>
        /// <param name="ActualSize">WindowsFormHost表示サイズ</param>
        /// <returns>マスキングエリア</returns>
        private int getMaskPosition(int MaskPos, int MaskImageSize, int ActualSize)
        {
            // Scales a coordinate with integer arithmetic, multiplying before dividing and
            // truncating toward zero: 100 × 1280 / 1920 = 66. When the original size is 0, the
            // coordinate is returned unscaled instead of dividing by zero.
            int viewMaskSize;
            if (MaskImageSize == 0)
            {
                viewMaskSize = MaskPos;
            }
            else
            {
                viewMaskSize = (MaskPos * ActualSize) / MaskImageSize;
            }
            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture) + " getMaskPosition MaskPos[" + MaskPos.ToString(CultureInfo.InvariantCulture) + "] MaskImageSize[ " + MaskImageSize.ToString(CultureInfo.InvariantCulture) + "] ActualSize [" + ActualSize.ToString(CultureInfo.InvariantCulture) + "] result[" + viewMaskSize.ToString(CultureInfo.InvariantCulture) + "]", LogLevel.DEBUG);
            return viewMaskSize;
        }

        /// <summary>
        /// マルチキャストの自動受信の開始、インターネットモードの開始の条件チェック
        /// </summary>
        public void setMulticastAutoStartAndInetMode()
        {
            // Nothing is decided when Model is null or empty, so MulticastAutoConf and
            // InternetMode keep their earlier values.
            if (!string.IsNullOrEmpty(this.Model))
            {
                // The view with viewNum 0 skips the auto-receive check, so its MulticastAutoConf
                // is not reset here and only the InternetMode step below applies to it.
                if (viewNum != 0) //Main Viewのときには実施しない
                {
                    MulticastAutoConf = 1;//自動受信利用しない
                    //自動受信有効判定
                    if (m_MultiCastAutoStart.MultiCastAS > 0)//グローバル有効
                    {
                        switch (this.StreamNumber)
                        {
                            case 1://Stream1
                            case 2://Stream2
                            case 3://Stream3
                            case 4://Stream4
                                // Stream numbers 1 to 4 map to bits 1, 2, 4 and 8, so stream 3
                                // tests mask 4 in the global MultiCastAS value. Other stream
                                // numbers leave MulticastAutoConf at 1.
                                if ((m_MultiCastAutoStart.MultiCastAS & (int)Math.Pow(2, this.StreamNumber - 1)) != 0)//有効Stream
                                {
                                    foreach (string key in m_MultiCastAutoStart.IPROSUPPORT.Keys)
                                    { //モデル存在チェック
                                        // The first supported-model key that contains Model as a
                                        // substring, and whose own bitmask also has this stream's
                                        // bit, enables auto-receive. The result is 2 when
                                        // checkUniMultiMode returns 1 and 3 otherwise.
                                        if (!string.IsNullOrEmpty(key) && (key.Contains(this.Model))
                                            && ((m_MultiCastAutoStart.IPROSUPPORT[key] & (int)Math.Pow(2, this.StreamNumber - 1)) != 0))
                                        {
                                            if (checkUniMultiMode() == 1)
                                            {
                                                MulticastAutoConf = 2;//Viewer-MultiViewerのUnicast時に自動受信利用
                                            }
                                            else
                                            {
                                                MulticastAutoConf = 3;//Viewer-MultiViewerのMulticast時に自動受信利用
                                            }
                                            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " MulticastAutoConf [" + MulticastAutoConf + "]", LogLevel.DEBUG);
                                            break;
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // InternetMode takes INetMode only when auto-receive is not enabled
                // (MulticastAutoConf not 2 or 3); otherwise it is forced to 0.
                if (MulticastAutoConf != 3 &&
                    MulticastAutoConf != 2) //自動受信未設定
                {
                    InternetMode = INetMode;
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " InternetMode [" + InternetMode + "]", LogLevel.DEBUG);
                }
                else//自動受信設定済
                {
                    InternetMode = 0;//インターネットモード利用しない
                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum + " InternetMode [" + InternetMode + "]", LogLevel.DEBUG);
                }
            }
        }

        private void playtimer_Tick(object sender, EventArgs e)
        {
            // Each tick refreshes the title clock from the current frame time.
            setPlayTime();
        }

        private void setPlayTime()
        {
            bool summertime;

            // An empty frame time passes through chgDateTime unchanged, so the title clock is
            // cleared.
            string str = chgDateTime(GetFrameTimeLocal(out summertime), summertime);

            NowTime(str);
        }

        /// <summary>
        /// Reformats the DateTime.ToString text from GetFrameTimeLocal into the user's chosen date
        /// and time patterns under culture m_CaltureName, with '*' before the time during summer
        /// time. Null or empty input is returned unchanged, and any exception gives a single space.
        /// </summary>
        private string chgDateTime(string str, bool summertime)
        {
            string utfTime;

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    DateTime presentTime = new DateTime();
                    string[] str_split = str.Split(' ');
                    DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;

                    // In the date token (index 0) and time token (index 1), the current culture's
                    // separators are replaced with the invariant '/' and ':' before
                    // DateTime.Parse. An input with fewer than two tokens throws here and ends in
                    // the catch.
                    if (dtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                    {
                        str_split[0] = str_split[0].Replace(dtfi.DateSeparator,
                            DateTimeFormatInfo.InvariantInfo.DateSeparator);
                    }

                    if (dtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                    {
                        str_split[1] = str_split[1].Replace(dtfi.TimeSeparator,
                            DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                    }

                    str = string.Join(" ", str_split);

                    presentTime = DateTime.Parse(str);

                    string ymd = null;
                    // A custom pattern writes the given culture's separators for '/' and ':', and
                    // MMM and tt use its month names and AM/PM text. A DayFormat or TimeFormat
                    // value outside the listed cases leaves that part null, which joins as empty
                    // text.
                    switch (m_DayFormat)
                    {
                        case (int)MonitorComboBoxKindUCTop.DayFormat.Value1:
                            ymd = presentTime.Date.ToString("dd/MM/yyyy", new CultureInfo(m_CaltureName));
                            break;
                        case (int)MonitorComboBoxKindUCTop.DayFormat.Value2:
                            ymd = presentTime.Date.ToString("dd/MMM/yyyy", new CultureInfo(m_CaltureName));
                            break;
                        case (int)MonitorComboBoxKindUCTop.DayFormat.Value3:
                            ymd = presentTime.Date.ToString("MM/dd/yyyy", new CultureInfo(m_CaltureName));
                            break;
                        case (int)MonitorComboBoxKindUCTop.DayFormat.Value4:
                            ymd = presentTime.Date.ToString("MMM/dd/yyyy", new CultureInfo(m_CaltureName));
                            break;
                        case (int)MonitorComboBoxKindUCTop.DayFormat.Value5:
                            ymd = presentTime.Date.ToString("yyyy/MM/dd", new CultureInfo(m_CaltureName));
                            break;
                    }

                    string hms = null;
                    switch (m_TimeFormat)
                    {
                        case (int)MonitorComboBoxKindUCTop.TimeFormat.HOUR_24:
                            hms = presentTime.ToString("HH:mm:ss", new CultureInfo(m_CaltureName));
                            break;
                        case (int)MonitorComboBoxKindUCTop.TimeFormat.HOUR_12:
                            hms = presentTime.ToString("hh:mm:ss tt", new CultureInfo(m_CaltureName));
                            break;
                    }


                    // The summer-time marker is attached to the time, for example "*14:05:09", so
                    // the first space still separates date from time.
                    if (summertime)
                    {
                        utfTime = ymd + " *" + hms;
                    }
                    else
                    {
                        utfTime = ymd + " " + hms;
                    }

                    // The separators in the formatted date and time are brought back to the
                    // invariant '/' and ':'. A 12-hour AM/PM token is a third part and is left as
                    // it is.
                    string[] split;
                    split = utfTime.Split(' ');
                    if (dtfi.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                    {
                        split[1] = split[1].Replace(dtfi.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                    }
                    if (dtfi.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                    {
                        split[0] = split[0].Replace(dtfi.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                    }
                    utfTime = string.Join(" ", split);

                }
                else
                {
                    return str;
                }
            }
            catch
            {
                // Any parse or format error, including an unknown culture name, shows a single
                // space rather than stale or partial text.
                utfTime = " ";
            }
            return utfTime;
        }

        private void NowTime(string str)
        {
            // The text is stored in the title control, and getNowTime reads that same value back.
            UsrViewTitle.strTimeDate = str; 
        }

        public string getNowTime
        {
            get
            {
                return UsrViewTitle.strTimeDate; 
            }
        }
    }
}

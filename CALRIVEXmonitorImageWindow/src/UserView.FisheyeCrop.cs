/*
 * Drives the fisheye crop areas of the hosted view control. It reads and sets the crop output
 * style, zoom and position, maps the camera's image mode string to a number, draws a frame around
 * the selected quadrant, and turns pan/tilt input or a mouse click into a new crop position. Every
 * device-facing call goes through windowsFormsHost1.Child cast to UserPsapi, and most methods
 * return 0 at once for the ASR500 and VISVR device types. Device reads work in two steps: a Get
 * call fills properties such as FCropPosX or FCropZoomValue, which are read right after. Pan/tilt
 * and click centering both end in FCropPosMoveAtPanTilt, while QuadPTZSelectArea picks which of
 * crop IDs 1 to 4 the zoom, pan/tilt and centering calls act on.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using CALRIVEX.monitor.WriteLog;
using System.Windows;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RegistryAccess;
using System.Resources;
using System.Globalization;

namespace CALRIVEX.monitor.ImageWindow
{
    public partial class UserView : UserControl, IDisposable
    {
        /// <summary>
        /// FCrop位置情報取得
        /// </summary>
        /// <param name="cropID">切り出しエリアID</param>
        /// <param name="xPos">画像切り出し位置(draw時オフセット位置)X座標(画像左上を原点)(%)</param>
        /// <param name="yPos">画像切り出し位置(draw時オフセット位置)Y座標(画像左上を原点)(%)</param>
        /// <param name="imageWidth">画像切り出し位置の画像幅(%)</param>
        /// <param name="imageHeight">画像切り出し位置の画像高さ(%)</param>
        /// <returns></returns>
        public int GetFCropPos(int cropID, out int xPos, out int yPos, out int imageWidth, out int imageHeight)
        {
            // All four outs start at 0, so the ASR500, VISVR and no-child paths return 0 with an
            // all-zero rectangle and do not touch the device.
            int ret = 0;
            xPos = 0;
            yPos = 0;
            imageWidth = 0;
            imageHeight = 0;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    // GetFCropPos(cropID) fills the FCropPos* properties on the child, and they
                    // are only valid after this call. The four outs are copied even when ret
                    // reports a failure.
                    ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropPos(cropID);
                    xPos = ((UserPsapi)windowsFormsHost1.Child).FCropPosX;
                    yPos = ((UserPsapi)windowsFormsHost1.Child).FCropPosY;
                    imageWidth = ((UserPsapi)windowsFormsHost1.Child).FCropPosImageW;
                    imageHeight = ((UserPsapi)windowsFormsHost1.Child).FCropPosImageH;
                    lOutLog.OutputLog(
                        "[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                        + " GetFCropPos FCropPosX:[" + xPos.ToString()
                        + "] FCropPosY:[" + yPos.ToString()
                        + "] FCropPosImageW:[" + imageWidth.ToString()
                        + "] FCropPosImageH:[" + imageHeight.ToString()
                        + "] ret:[" + ret.ToString()
                        + "]");
                }
            }
            return ret;
        }

        /// <summary>
        /// FCrop出力モード切替
        /// </summary>
        /// <param name="Mode"></param>
        /// <returns></returns>
        public int SetFCropStyle(int Mode)
        {
            // Starts at -1, so a Mode outside 0 to 2 on a hosted control returns -1 and leaves the
            // style as it was. A missing child also returns -1, with no log line.
            int ret = -1;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if ( windowsFormsHost1.Child != null )
                {
                    // Mode is a caller index, not the raw style value: 0 and 1 pass through, and 2
                    // becomes style 7. GetFCropStyle applies the reverse mapping.
                    switch (Mode)
                    {
                    case 0:
                        ((UserPsapi)windowsFormsHost1.Child).FCropStyle = 0;
                        ret = 0;
                        break;
                    case 1:
                        ((UserPsapi)windowsFormsHost1.Child).FCropStyle = 1;
                        ret = 0;
                        break;
                    case 2:
                        ((UserPsapi)windowsFormsHost1.Child).FCropStyle = 7;
                        ret = 0;
                        break;
                    default:
                        break;
                    }

                    lOutLog.OutputLog(
                        "[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                        + " SetFCropStyle Mode:[" + Mode.ToString()
                        + "] ret:[" + ret.ToString()
                        + "]");
                }
            }

            return ret;
        }

        /// <summary>
        /// FCrop出力モード取得
        /// </summary>
        /// <returns></returns>
        public int GetFCropStyle()
        {
            // Starts at 0, so ASR500, VISVR, a missing child and any style other than 0, 1 or 7
            // all read back as mode 0.
            int ret = 0;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    int fcropstyle = ((UserPsapi)windowsFormsHost1.Child).FCropStyle;
                    // Reverse of SetFCropStyle: style 7 is reported as 2, so a value set through
                    // SetFCropStyle reads back unchanged here.
                    switch (fcropstyle)
                    {
                        case 0:         // primary
                            ret = 0;
                            break;
                        case 1:         // sub0
                            ret = 1;
                            break;
                        case 7:         // sub2
                            ret = 2;
                            break;
                        default:
                            break;
                    }

                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " GetFCropStyle fcropstyle:[" + fcropstyle.ToString()
                            + "] ret:[" + ret.ToString()
                            + "]");
                }
            }

            return ret;
        }

        /// <summary>
        /// カメラの撮影モード取得
        /// </summary>
        /// <returns></returns>
        public int GetFisheyeImageMode()
        {
            int ret = 0;
            // Stays empty on the paths that never query the child, so the log then shows an empty
            // mode string.
            string Mode = string.Empty;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    // The mode is read from the child as text under the key Fisheye_ImageMode and
                    // then turned into a number, so an unknown or empty string ends up as 19.
                    Mode = ((UserPsapi)windowsFormsHost1.Child).GetInfoString("Fisheye_ImageMode");
                    ret = FisheyeImageModeStringToInt(Mode);
                }
            }

            // Cached on every path. On the ASR500, VISVR and no-child paths the cache becomes 0, a
            // value FisheyeImageModeStringToInt never returns, so it can be told apart from a real
            // mode.
            FisheyeImageMode = ret;

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                                        + " GetFisheyeImageMode ret:[" + Mode + "]"
                                        + " FisheyeImageMode:[" + ret + "]");

            return ret;
        }

        /// <summary>カメラの撮影モード</summary>
        public int FisheyeImageMode
        {
            // Written by GetFisheyeImageMode and by opeSetImageInfo.
            get { return _FisheyeImageMode; }
            set { _FisheyeImageMode = value; }
        }

        /// <summary>
        /// 撮影モードを数値化
        /// </summary>
        /// <param name="imgmode"></param>
        /// <returns></returns>
        public int FisheyeImageModeStringToInt(string imgmode)
        {
            // Matching is exact and case-sensitive. A null string, an unlisted string and
            // "Disable" all give 19 through the shared default branch.
            int ret = 0;
            switch (imgmode)
            {
                // ID -> Is
                case "3m_fisheye":              // 0  -> 11 3m 魚眼のみ
                    ret = 11;
                    break;
                case "1.3m_fisheye":            // 17 -> 12 1.3m 魚眼のみ
                    ret = 12;
                    break;
                case "SinglePTZ":               // 18 -> 24 3m 90度 PTZ×1、4分割画面は常時拡大表示
                    ret = 24;
                    break;
                case "QuadPTZ":                 // 1  -> 23 3m  90度 PTZ×4
                    ret = 23;
                    break;
                case "panorama":                // 2  -> 31 3m  180度 パノラマ×1
                    ret = 31;
                    break;
                case "1m_panorama":             // 3  -> 8  1m  180度 パノラマ×1
                    ret = 8;
                    break;
                case "wpanorama":               // 4  -> 22 3m  90度 広角パノラマ×2
                    ret = 22;
                    break;
                case "1m_wpanorama":            // 5  -> 2  1m  90度 広角パノラマ×2
                    ret = 2;
                    break;
                case "panorama_SinglePTZ":      // 6  -> 10 3m  180度 パノラマ×1 + 90度 PTZ×1
                    ret = 10;
                    break;
                case "panorama_QuadPTZ":        // 7  -> 9  3m  180度 パノラマ×1 + 90度 PTZ×4
                    ret = 9;
                    break;
                case "wpanorama_SinglePTZ":     // 8  -> 6  3m  90度 広角パノラマ×2 + 90度 PTZ×1 
                    ret = 6;
                    break;
                case "wpanorama_QuadPTZ":       // 9  -> 5  3m  90度 広角パノラマ×2 + 90度 PTZ×4
                    ret = 5;
                    break;
                case "panorama_1.3m_fisheye":   // 10 -> 17 1.3m  180度 パノラマ×1 + 1.3m 魚眼のみ
                    ret = 17;
                    break;
                case "1m_panorama_1.3m_fisheye":// 11 -> 18 1m  180度 パノラマ×1 + 1.3m 魚眼のみ
                    ret = 18;
                    break;
                case "wpanorama_1.3m_fisheye":  // 12 -> 14 1.3m  90度 広角パノラマ×2 + 1.3m 魚眼のみ
                    ret = 14;
                    break;
                case "1m_wpanorama_1.3m_fisheye":   // 13 -> 15 1m 90度 広角パノラマ×2 + 1.3m 魚眼のみ
                    ret = 15;
                    break;
                case "1.3m_fisheye_QuadPTZ":    // 14 -> 16  1.3m  90度 PTZ×4
                    ret = 16;
                    break;
                case "4stream":                 // 15 -> 13  4 stream
                    ret = 13;
                    break;
                case "4m_fisheye":              // 21 -> 20  4m 魚眼のみ
                    ret = 20;
                    break;
                case "9m_fisheye":              // 22 -> 21  9m 魚眼のみ
                    ret = 21;
                    break;
                case "4m_fisheye_wpanorama":    // 33 -> 25  4m 90度 広角パノラマ×2
                    ret = 25;
                    break;
                case "4m_fisheye_QuadPTZ":      // 34 -> 26  4m 90度 PTZ×4
                    ret = 26;
                    break;
                case "4m_fisheye_panorama":     // 35 -> 27  4m 180度 パノラマ×1
                    ret = 27;
                    break;
                case "8m_fisheye_wpanorama":    // 36 -> 28  8m 90度 広角パノラマ×2  62A形式
                    ret = 28;
                    break;
                case "8m_fisheye_QuadPTZ":      // 37 -> 29  8m 90度 PTZ×4   62A形式
                    ret = 29;
                    break;
                case "8m_fisheye_panorama":     // 38 -> 30  8m 180度 パノラマ×1   62A形式
                    ret = 30;
                    break;
                case "Disable":                 // 19 -> 19 無効
                default:
                    ret = 19;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// JPEGタイプ
        /// </summary>
        public int JpegImageType
        {
            get { return _JpegImageType; }
            set { _JpegImageType = value; }
        }

        /// <summary>
        /// カメラの画像情報（画像モード情報）を取得する
        /// </summary>
        /// <returns></returns>
        public int GetDevCurrentInfo()
        {
            // Unlike its neighbours, this method does no device-type check: any hosted child is
            // queried. With no child, the result is 0 and no log line is written.
            int ret = -1;
            if (windowsFormsHost1.Child != null)
            {
                // GetDevCurrentInfo is a property on the child, so reading it performs the query.
                ret = ((UserPsapi)windowsFormsHost1.Child).GetDevCurrentInfo;
                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                                            + " GetDevCurrentInfo ret:[" + ret
                                            + "]");
            }
            else
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Quadrant index 0 to 3. FCropZoom, FCropPanTilt and FCropClickCentering map it to crop ID
        /// index+1, and any other value falls back to crop 1. Setting it does not redraw the frame;
        /// only an assignment to QuadPTZSelectAreaVisible or the retry timer does.
        /// </summary>
        public int QuadPTZSelectArea
        {
            get { return _QuadPTZSelectArea; }
            set { _QuadPTZSelectArea = value; }
        }

        public bool QuadPTZSelectAreaVisible
        {
            get { return _QuadPTZSelectAreaVisible; }
            set
            {
                // The field is stored before the redraw because SelectAreaFrameDispUpdate reads
                // the property back. The redraw runs on every assignment, even when the value is
                // the same.
                _QuadPTZSelectAreaVisible = value;

                SelectAreaFrameDispUpdate();
            }
        }

        /// <summary>
        /// Draws or clears the quadrant frame in drawing group 9 and returns the BoxOperation
        /// result. For error -1003 only, it schedules a retry one second later.
        /// </summary>
        private int SelectAreaFrameDispUpdate()
        {
            int ret = -1;

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " SelectAreaFrameDispUpdate");

            const int BOX_OPERATION_GROUP = 9;                      // 描画グループID

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                // This all-zero BoxOperation call is the form used on every path where no frame is
                // shown: these device types, a hidden frame and an out-of-range quadrant.
                ret = BoxOperation(BOX_OPERATION_GROUP, 0, 0, 0, 0, 0, 0, 0);
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = BoxOperation(BOX_OPERATION_GROUP, 0, 0, 0, 0, 0, 0, 0);
            }
            else
            {
                if (QuadPTZSelectAreaVisible)
                {
                    // Reading GetPicturePosition refreshes the PicturePos* corners used below. Its
                    // value in ret is later replaced by the BoxOperation result.
                    ret = GetPicturePosition;
                    int imageWidth = PicturePosBottomX - PicturePosTopX;
                    int imageHeight = PicturePosBottomY - PicturePosTopY;

                    // A zero or inverted picture extent falls back to ImageWidth/ImageHeight, so
                    // the quadrants still get a size.
                    if (imageWidth <= 0)
                    {
                        imageWidth = Convert.ToInt32(ImageWidth);
                    }
                    if (imageHeight <= 0)
                    {
                        imageHeight = Convert.ToInt32(ImageHeight);
                    }

                    // The midpoints split the picture into four quadrants. Example: top-left (0,0)
                    // and size 640x480 give midpoint (320,240), so quadrant 1 is the box
                    // (320,0)-(640,240) and quadrant 3 is (320,240)-(640,480).
                    int harfPicturePosX = PicturePosTopX + (imageWidth / 2);
                    int harfPicturePosY = PicturePosTopY + (imageHeight / 2);

                    int left_top_X = PicturePosTopX;
                    int left_top_Y = PicturePosTopY;
                    int right_bottom_X = PicturePosTopX + imageWidth;
                    int right_bottom_Y = PicturePosTopY + imageHeight;

                    // Quadrants are numbered left to right, then top to bottom: 0 top-left, 1
                    // top-right, 2 bottom-left, 3 bottom-right. Each is drawn with
                    // SelectAreaColor, and the value 3 is passed ahead of the corners.
                    switch (QuadPTZSelectArea)
                    {
                    case 0:
                        ret = BoxOperation(BOX_OPERATION_GROUP,
                            1, UserView.SelectAreaColor, 3,
                            left_top_X, left_top_Y, harfPicturePosX, harfPicturePosY);
                        break;
                    case 1:
                        ret = BoxOperation(BOX_OPERATION_GROUP,
                            1, UserView.SelectAreaColor, 3,
                            harfPicturePosX, PicturePosTopY, right_bottom_X, harfPicturePosY);
                        break;
                    case 2:
                        ret = BoxOperation(BOX_OPERATION_GROUP,
                            1, UserView.SelectAreaColor, 3,
                            left_top_X, harfPicturePosY, harfPicturePosX, right_bottom_Y);
                        break;
                    case 3:
                        ret = BoxOperation(BOX_OPERATION_GROUP,
                            1, UserView.SelectAreaColor, 3,
                            harfPicturePosX, harfPicturePosY, right_bottom_X, right_bottom_Y);
                        break;
                    default:
                        ret = BoxOperation(BOX_OPERATION_GROUP, 0, 0, 0, 0, 0, 0, 0);
                        break;
                    }
                }
                else
                {
                    ret = BoxOperation(BOX_OPERATION_GROUP, 0, 0, 0, 0, 0, 0, 0);
                }
            }

            if (ret != 0)
            {
                // The failure code is split into a group from the leading digits and the last
                // three digits. Example: ret = -10000003 gives group -1 and remainder -3, because
                // C# keeps the dividend's sign. So errCode = -1000 - 3 = -1003, which triggers a
                // retry.
                int syoriKekkaType = ret / 10000000;
                int errCode = syoriKekkaType * 1000 + ret % 1000;
                if (errCode == -1003)
                {
                    // Only -1003 is retried. Counting the first failure as 1, the timer is started
                    // while the count is 1 to 9, so at most nine retries follow. The tenth
                    // consecutive failure resets the count and stops retrying. Other errors
                    // neither retry nor change the count.
                    SelectAreaFrameDispUpdateRetryCount++;
                    if (SelectAreaFrameDispUpdateRetryCount < 10)
                    {
                        if (SelectAreaFrameDispUpdateTimer == null)
                        {
                            // The timer is created on this control's Dispatcher, so the retry runs
                            // on the UI thread after one second. The Tick handler nulls it again,
                            // so each retry gets a fresh timer.
                            SelectAreaFrameDispUpdateTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
                            SelectAreaFrameDispUpdateTimer.Interval = TimeSpan.FromMilliseconds(1000);
                            SelectAreaFrameDispUpdateTimer.Tick += new EventHandler(SelectAreaFrameDispUpdateTimer_Tick);
                        }

                        SelectAreaFrameDispUpdateTimer.Start();

                        Trace.WriteLine("[CALL]### SelectAreaFrameDispUpdate : error[" + errCode.ToString() + "]  Retry timer start.");
                    }
                    else
                    {
                        SelectAreaFrameDispUpdateRetryCount = 0;
                    }
                }
            }
            else
            {
                // A successful draw clears the count, so a later failure gets the full set of
                // retries again.
                SelectAreaFrameDispUpdateRetryCount = 0;
            }

            return ret;
        }

        /// <summary>
        /// One-shot retry: the timer is stopped, unhooked and dropped before the redraw, because
        /// the redraw may create and start a new timer if it fails again.
        /// </summary>
        private void SelectAreaFrameDispUpdateTimer_Tick(object sender, EventArgs e)
        {
            SelectAreaFrameDispUpdateTimer.Stop();
            SelectAreaFrameDispUpdateTimer.Tick -= new EventHandler(SelectAreaFrameDispUpdateTimer_Tick);
            SelectAreaFrameDispUpdateTimer = null;

            SelectAreaFrameDispUpdate();
        }

        /// <summary>
        /// Sets the channel count on the hosted child from DeviceType and Model and always returns
        /// 0. It casts windowsFormsHost1.Child directly, so the child must exist when this is
        /// called.
        /// </summary>
        public int SetDevMaxChannel()
        {
            // DeviceType 2 with one of the two listed models gets 4 channels, and any other model
            // of that type gets 1. Every other device type gets 0.
            if (DeviceType == 2)
            {
                if(ModelStr_Fisheye4Stream.Equals(Model)
                    || ModelStr_4KCropping.Equals(Model)
                    )
                {
                    ((UserPsapi)windowsFormsHost1.Child).DevMaxChannel = 4;
                }
                else
                {
                    ((UserPsapi)windowsFormsHost1.Child).DevMaxChannel = 1;
                }
            }
            else
            {
                ((UserPsapi)windowsFormsHost1.Child).DevMaxChannel = 0;
            }

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " SetDevMaxChannel:[" + ((UserPsapi)windowsFormsHost1.Child).DevMaxChannel
                            + "]");
            return 0;
        }


        #region 設置法対応

        /// <summary>
        /// 画像情報
        /// </summary>
        public List<ClsImageInfo> ImageInfoList { get; set; }

        private ClsImageInfo getImageInfo(string IPA, int ch)
        {
            // Linear search that returns the first entry whose IPAddress and Channel both match.
            // An empty or null address, a null ImageInfoList or no match gives null.
            ClsImageInfo param = null;
            
            if (!string.IsNullOrEmpty(IPA) && ImageInfoList != null)
            {
                foreach (ClsImageInfo info in ImageInfoList)
                {
                    if (IPA.Equals(info.IPAddress) && ch.Equals(info.Channel))
                    {
                        param=info;
                        break;
                    }
                }
            }

            return param;

        }

        /// <summary>
        /// カメラの情報を設定
        /// </summary>
        /// <param name="strIPAddress"></param>
        /// <param name="Channel"></param>
        public void opeSetImageInfo(string strIPAddress, int Channel)
        {
            // Copies mode, JPEG type and installation method from the matching ImageInfoList entry
            // into this view's properties, and uses fixed defaults when nothing matches.
            ClsImageInfo param = getImageInfo(strIPAddress, Channel);
            if (param != null)
            {
                // 撮影モード
                FisheyeImageMode = param.ImageMode;

                // JPEGタイプ
                JpegImageType = param.ImageType;
                // IsFisheyeCamera looks up CameraModel by this view's IPAddr and DispCH, not by
                // the strIPAddress and Channel passed here. The check therefore follows whatever
                // the view currently shows.
                if (IsFisheyeCamera() && JpegImageType == 0)
                {
                   // 画像種類 0(none) は指定不可の為 1に変更
                    JpegImageType = 1;
                }
                // 設置方法
                if (param.InstallationMethod == 0)
                {
                    InstallationMethod = InstallationMethodType.Ceiling;
                }
                else if (param.InstallationMethod == 1)
                {
                    InstallationMethod = InstallationMethodType.Wall;
                }
                else if (param.InstallationMethod == 2)
                {
                    InstallationMethod = InstallationMethodType.UpsideDown;
                }
                else
                {
                    InstallationMethod = InstallationMethodType.Ceiling;
                }
            }
            else
            {
                // No matching entry: mode 12 (the value FisheyeImageModeStringToInt gives for
                // "1.3m_fisheye"), JPEG type 1 and ceiling mount.
                FisheyeImageMode = 12;
                JpegImageType = 1;
                InstallationMethod = InstallationMethodType.Ceiling;
            }

            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString(CultureInfo.InvariantCulture)
                            + " opeSetImageInfo strIPAddress[" + strIPAddress
                            + "] channel[" + Channel.ToString(CultureInfo.InvariantCulture)
                            + "] ImageMode[" + FisheyeImageMode.ToString()
                            + "] ImageType[" + JpegImageType.ToString()
                            + "] InstallationMethod[" + InstallationMethod + "]");

        }

        /// <summary>
        /// 魚眼画像の方向変換 有効サポートモデル
        /// </summary>
        public List<string> FisheyeSupportModel { get; set; }

        /// <summary>
        /// 魚眼カメラ かどうか
        /// </summary>
        /// <returns></returns>
        public bool IsFisheyeCamera()
        {
            // Each read of CameraModel runs a fresh ImageInfoList search, so it is read once into
            // a local.
            string CammeraModel = CameraModel;
            // A null or empty model, or a null FisheyeSupportModel list, counts as not fisheye.
            // The list lookup is exact string equality.
            if (!string.IsNullOrEmpty(CammeraModel) 
                && FisheyeSupportModel != null 
                && FisheyeSupportModel.Contains(CammeraModel))
            {
                // 魚眼カメラ
                return true;
            }

            return false;
        }

        /// <summary>
        /// カメラモデル名
        /// </summary>
        public string CameraModel
        {
            get {
                // Returns an empty string when no entry matches IPAddr and DispCH. An entry whose
                // Model is null yields null, which IsFisheyeCamera also treats as not fisheye.
                string ret = string.Empty;
                ClsImageInfo param = getImageInfo(IPAddr, DispCH);
                if (param != null)
                {
                    ret = param.Model;
                }
                return ret;
            }
        }

        #endregion 設置法対応

        /// <summary>
        /// 切り出しエリアズーム
        /// </summary>
        /// <param name="zoomValue"></param>
        /// <returns></returns>
        public int FCropZoom(int zoomValue)
        {
            // ASR500 and VISVR return 0. A missing child leaves the initial -1.
            int ret = -1;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    // Zoom is kept between 10 and 80. Elsewhere in this class, sizes are
                    // multiplied by 10/zoom, so the drawn size at 10 equals the crop size and at
                    // 80 is one eighth of it.
                    const int ZOOM_MIN = 10;
                    const int ZOOM_MAX = 80;

                    int cropID;
                    // Quadrant index 0 to 3 selects crop ID 1 to 4; anything else uses crop 1.
                    switch (QuadPTZSelectArea)
                    {
                    case 0:
                        cropID = 1;
                        break;
                    case 1:
                        cropID = 2;
                        break;
                    case 2:
                        cropID = 3;
                        break;
                    case 3:
                        cropID = 4;
                        break;
                    default:
                        cropID = 1;
                        break;
                    }

                    int zoom = 0;

                    // Two sentinel values end the call before any device access and without
                    // logging: 1000 and 0 both return 0.
                    if (zoomValue == 1000)
                    {
                        // init
                        return 0;
                    }

                    if (zoomValue == 0)
                    {
                        return 0;
                    }

                    // zoomValue is a step added to the current zoom. The exception is exactly 10,
                    // which is taken as a reset to the minimum rather than a step of +10.
                    if (zoomValue == ZOOM_MIN)
                    {
                        zoom = ZOOM_MIN;
                    }
                    else
                    {
                        // A failing zoom read aborts with -1, so no step is applied to a stale
                        // FCropZoomValue.
                        ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropZoom(cropID);
                        if (ret != 0)
                        {
                            return -1;
                        }

                        zoom = ((UserPsapi)windowsFormsHost1.Child).FCropZoomValue;
                        zoom = zoom + zoomValue;
                    }

                    // Clamp the result. Example: current 30 and step 5 give 35; current 75 and
                    // step 20 give 95, clamped to 80; current 15 and step -20 give -5, clamped to
                    // 10.
                    if (zoom < ZOOM_MIN)
                    {
                        zoom = ZOOM_MIN;
                    }
                    else if (ZOOM_MAX < zoom)
                    {
                        zoom = ZOOM_MAX;
                    }

                    ((UserPsapi)windowsFormsHost1.Child).GetFCropZoom(cropID);
                    // The zoom is read again, and SetFCropZoom is sent only when the value
                    // differs. A clamped step that changes nothing therefore causes no device
                    // write and no log line.
                    if (((UserPsapi)windowsFormsHost1.Child).FCropZoomValue != zoom)
                    {
                        ret = ((UserPsapi)windowsFormsHost1.Child).SetFCropZoom(cropID, zoom);

                        lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " FCropZoom zoomValue:[" + zoomValue.ToString()
                            + "] cropID:[" + cropID.ToString()
                            + "] zoom:[" + zoom.ToString()
                            + "] ret:[" + ret.ToString()
                            + "]");
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 切り出しエリアズームクリア
        /// </summary>
        /// <returns></returns>
        public int FCropZoomClear()
        {
            // Resets all four crop IDs to zoom 10, writing only to those whose current zoom
            // differs. After the loop, ret holds the result of the last write made.
            int ret = -1;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                if (windowsFormsHost1.Child != null)
                {
                    const int ZOOM_MIN = 10;

                    int zoom = ZOOM_MIN;

                    // Crop IDs 1 to 4 match the four quadrants selected through QuadPTZSelectArea.
                    for (int cropID = 1; cropID <= 4; cropID++)
                    {
                        ((UserPsapi)windowsFormsHost1.Child).GetFCropZoom(cropID);
                        if (((UserPsapi)windowsFormsHost1.Child).FCropZoomValue != zoom)
                        {
                            ret = ((UserPsapi)windowsFormsHost1.Child).SetFCropZoom(cropID, zoom);
                            lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                                            + " SetFCropZoom(" + cropID.ToString() + "," + zoom.ToString() + ") ret:[" + ret.ToString()
                                            + "]");
                        }

                    }

                    lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " FCropZoomClear ret:[" + ret.ToString()
                            + "]");
                }
            }

            return ret;
        }

        /// <summary>
        /// クリックセンタリング.
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <param name="areaW">ズームエリアの幅</param>
        /// <param name="areaH">ズームエリアの高さ</param>
        /// <returns>エラーコード</returns>
        public int FCropClickCentering(int x, int y, int areaW, int areaH)
        {

            // Moves the crop by the click's offset from the centre of the zoom area, or of the
            // selected quadrant. The offset is scaled against the crop's drawn size and passed to
            // FCropPosMoveAtPanTilt as a pan/tilt move.
            Trace.WriteLine( "FCropClickCentering("
                    + x.ToString() + "," 
                    + y.ToString() + "," 
                    + areaW.ToString() + "," 
                    + areaH.ToString() + ")" );

            int ret = 0;

            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else if (windowsFormsHost1.Child != null)
            {
                // 付与情報
                int zoomW = areaW;
                int zoomH = areaH;

                // 付与情報を中央原点に変換
                int harfZoomW = zoomW / 2;
                // Integer halves; an odd size loses a pixel, e.g. 641 gives 320.
                int harfZoomH = zoomH / 2;

                // クリック位置を原点とした座標
                Point clickedPoint = new Point(x - harfZoomW, y - harfZoomH);

                int cropID;         //CropID

                // With the quadrant frame shown, the offset is taken from the selected quadrant's
                // centre and the zoom area is halved to the quadrant's size. With the frame
                // hidden, crop 1 and the whole area are used.
                if (QuadPTZSelectAreaVisible)
                {
                    switch (QuadPTZSelectArea)
                    {
                    case 0:
                        cropID = 1;
                        
                        //クリックした座標 (左上象限のセンター位置を原点としたクリック位置座標)
                        clickedPoint.X = x - harfZoomW/2;
                        clickedPoint.Y = y - harfZoomH/2;

                        //切出し高さ、幅は、象限の高さ、幅
                        zoomW /= 2;
                        zoomH /= 2;

                        break;

                    case 1:
                        // Example for quadrant 1 with a 640x480 area and a click at (500,100): X
                        // becomes (500-320)-160 = 20 and Y becomes 100-120 = -20. That is the
                        // offset from the top-right quadrant's centre (480,120).
                        cropID = 2;

                        //クリックした座標 (右上象限のセンター位置を原点としたクリック位置座標)
                        clickedPoint.X = clickedPoint.X - harfZoomW/2;    
                        clickedPoint.Y = y - harfZoomH/2;

                        //切出し高さ、幅は、象限の高さ、幅
                        zoomW /= 2;
                        zoomH /= 2;

                        break;

                    case 2:
                        cropID = 3;

                        //クリックした座標 (左下象限のセンター位置を原点としたクリック位置座標)
                        clickedPoint.X = x - harfZoomW/2;
                        clickedPoint.Y = clickedPoint.Y - harfZoomH/2;

                        //切出し高さ、幅は、象限の高さ、幅
                        zoomW /= 2;
                        zoomH /= 2;

                        break;

                    case 3:
                        cropID = 4;

                        //クリックした座標 (右下象限のセンター位置を原点としたクリック位置座標)
                        clickedPoint.X = clickedPoint.X - harfZoomW/2;
                        clickedPoint.Y = clickedPoint.Y - harfZoomH/2;

                        //切出し高さ、幅は、象限の高さ、幅
                        zoomW /= 2;
                        zoomH /= 2;

                        break;
                    default:
                        // An out-of-range quadrant index uses crop 1 but keeps the whole-area
                        // offset and size.
                        cropID = 1;
                        break;
                    }
                }
                else
                {
                    cropID = 1;
                }

                //切り出し画像サイズを取得する
                ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropSize();
                // GetFCropSize and GetFCropZoom fill FCropSizeCropW/H and FCropZoomValue. Only the
                // result of the final move is returned.
                int imageW = ((UserPsapi)windowsFormsHost1.Child).FCropSizeCropW;
                int imageH = ((UserPsapi)windowsFormsHost1.Child).FCropSizeCropH;

                //切出し画像のズーム値を取得する
                ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropZoom(cropID);
                int zoom = ((UserPsapi)windowsFormsHost1.Child).FCropZoomValue;	//ズーム値取得

                int drawW = imageW;
                int drawH = imageH;
                // The drawn size is the crop size scaled by 10/zoom, e.g. a 1280-wide crop at zoom
                // 20 is drawn 640 wide. A zoom of 0 or less keeps the crop size and avoids
                // dividing by zero.
                if (0 < zoom)
                {
                    drawW = drawW * 10 / zoom;
                    drawH = drawH * 10 / zoom;
                }

                //付与情報からの変換率算出
                Point convert = PointConvertOnImageRatio( clickedPoint, zoomW, zoomH, drawW, drawH);

                int convX = (int)convert.X;
                // Y is negated here and FCropPosMoveAtPanTilt negates tilt again, so the vertical
                // move keeps the sign of the converted offset.
                int convY = (int)convert.Y * -1;

                ret = FCropPosMoveAtPanTilt(convX, convY, cropID, (int)InstallationMethod);
            }

            return ret;
        }

        /// <summary>
        /// FCropエリアをパンチルトする
        /// </summary>
        /// <param name="panValue"></param>
        /// <param name="tiltValue"></param>
        /// <returns></returns>
        public int FCropPanTilt(int panValue, int tiltValue)
        {
            int ret = -1;
            
            const int CENTERING_MINIMUM = 64;
            const int CENTERING_PANTILT_MIN = -CENTERING_MINIMUM;
             
            // ASR500 and VISVR return 0 at once. On every other type, each path that reaches the
            // end assigns ret.
            if (DeviceType == UserView.DeviceType_ASR500)
            {
                ret = 0;
            }
            else if (DeviceType == UserView.DeviceType_VISVR)
            {
                ret = 0;
            }
            else
            {
                // 値を丸める.
                if (1000 == panValue)
                {
                    panValue = 0;
                }
                if (1000 == tiltValue)
                {
                    tiltValue = 0;
                }

                if (panValue < CENTERING_PANTILT_MIN)
                {
                    panValue = CENTERING_PANTILT_MIN;
                }
                else if (CENTERING_MINIMUM < panValue)
                {
                    panValue = CENTERING_MINIMUM;
                }

                if (tiltValue < CENTERING_PANTILT_MIN)
                {
                    tiltValue = CENTERING_PANTILT_MIN;
                }
                else if (CENTERING_MINIMUM < tiltValue)
                {
                    tiltValue = CENTERING_MINIMUM;
                }

                // With no movement left, the call returns 0 before any device access or logging.
                if (panValue == 0 && tiltValue == 0)
                {
                    return 0;
                }

                int cropID = 0;
                switch (QuadPTZSelectArea)
                {
                case 0:
                    cropID = 1;
                    break;
                case 1:
                    cropID = 2;
                    break;
                case 2:
                    cropID = 3;
                    break;
                case 3:
                    cropID = 4;
                    break;
                default:
                    cropID = 1;
                    break;
                }

                // FCropPanTilt_sub scales the clamped values into a position offset for the chosen
                // crop.
                ret = FCropPanTilt_sub(panValue, tiltValue, cropID);

                lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + viewNum.ToString()
                            + " FCropPanTilt panValue:[" + panValue.ToString()
                            + "] tiltValue:[" + tiltValue.ToString()
                            + "] ret:[" + ret.ToString()
                            + "]");
            }

            return ret;
        }

        /// <summary>
        /// FCropエリアをパンチルトする 
        /// MAX(64)lMIN(-64)のパンチルト値をFCropの座標値に変換する
        /// </summary>
        /// <param name="panValue"></param>
        /// <param name="tiltValue"></param>
        /// <param name="cropID"></param>
        /// <returns></returns>
        private int FCropPanTilt_sub(int panValue, int tiltValue, int cropID)
        {
            // Returns 0 when there is no child. A failing zoom read returns that error before any
            // move is made.
            int ret = 0;

            if (windowsFormsHost1.Child == null)
            {
                return ret;
            }

            //切り出し画像サイズを取得する
            ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropSize();
            Trace.WriteLine("GetFCropSize() : " + ret.ToString() );
            int imageW = ((UserPsapi)windowsFormsHost1.Child).FCropSizeCropW;
            int imageH = ((UserPsapi)windowsFormsHost1.Child).FCropSizeCropH;
            int orgImageW = ((UserPsapi)windowsFormsHost1.Child).FCropSizeImageW;
            int orgImageH = ((UserPsapi)windowsFormsHost1.Child).FCropSizeImageH;

            ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropZoom(cropID);
            Trace.WriteLine("GetFCropZoom(" + cropID.ToString() +") : " + ret.ToString());
            if (ret != 0)
            {
                return ret;
            }
            int zoom = ((UserPsapi)windowsFormsHost1.Child).FCropZoomValue;	//ズーム値取得

            // This uses the same tenths scale as FCropClickCentering. A zoom of 0 or less keeps
            // the full size.
            int drawW = imageW;
            int drawH = imageH;
            if (0 < zoom)
            {
                drawW = imageW * 10 / zoom;
                drawH = imageH * 10 / zoom;
            }

            // パンチルト移動比は実測値を採用した。
            int movingRatio = 16;   //パンチルト移動比(レジストリの値でオーバーライド)
            ClsRegAccess access = new ClsRegAccess();
            // The value getRegData returns for PanTiltMoveRatio, with 16 passed in the call,
            // replaces the initial 16 and becomes the divisor of the drawn size.
            movingRatio = access.getRegData(
                "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl",
                "PanTiltMoveRatio",
                                    16, 1, 256 );

            // Worked numbers: a drawn width of 640 with ratio 16 gives 40, and pan 32 then gives
            // 40*32/64 = 20. A full pan of 64 moves by the drawn size divided by the ratio.
            // Integer division truncates toward zero, so small values on a small crop can give 0.
            int convDrawW = drawW / movingRatio;
            int convDrawH = drawH / movingRatio;

            //value=64 でドットへの変換率算出
            int pantiltMaxValue = 64;

            int convPanValue = ((convDrawW * panValue) / pantiltMaxValue);
            int convTiltValue = ((convDrawH * tiltValue) / pantiltMaxValue);

            ret = FCropPosMoveAtPanTilt(convPanValue, convTiltValue, cropID,
                                        (int)InstallationMethod);

            return ret;
        }

        #region 設置設定対応
        public InstallationMethodType InstallationMethod
        {
            // Cast to int and passed as movingType to FCropPosMoveAtPanTilt, which handles 0 and 2
            // specially and treats every other value as a plain move.
            get { return _InstallationMethod; }
            set { _InstallationMethod = value; }
        }
        #endregion


        /// <summary>
        /// 切り出し位置の移動
        /// 
        /// 付与情報を切り出し位置に反映する.
        /// </summary>
        /// <param name="pan">パン値</param>
        /// <param name="tilt">チルト値</param>
        /// <param name="cropID">切り出しエリアID</param>
        /// <param name="movingType">設置方法</param>
        /// <returns></returns>
        private int FCropPosMoveAtPanTilt(int pan, int tilt, int cropID, int movingType)
        {
            Trace.WriteLine("FCropPosMoveAtPanTilt(" 
                + pan.ToString() + "," +
                tilt.ToString() + "," +
                cropID.ToString() + "," +
                movingType.ToString() + ")");
            
            int ret = 0;
            // Tilt is negated into movingPoint, so positive tilt moves toward smaller y. The crop
            // position is read, moved (rotated for movingType 0 and 2), passed through
            // PointConvertInsideFisheyeCircle and written only if something differs.
            if (windowsFormsHost1.Child != null)
            {

                //方向を作る
                Point movingPoint = new Point(pan, tilt * -1);
                
                //切り出し位置画像サイズを取得する
                ret = ((UserPsapi)windowsFormsHost1.Child).GetFCropPos( cropID );
                // posX/posY are updated below, while imageW/imageH stay as read and are written
                // back unchanged.
                int posX = ((UserPsapi)windowsFormsHost1.Child).FCropPosX;
                int posY = ((UserPsapi)windowsFormsHost1.Child).FCropPosY;
                int imageW = ((UserPsapi)windowsFormsHost1.Child).FCropPosImageW;
                int imageH = ((UserPsapi)windowsFormsHost1.Child).FCropPosImageH;


                //パン、チルトの回転補正。レジストリに書かれている値で受け取る
                ClsRegAccess access = new ClsRegAccess();
                // PanTiltComputationMethod selects the rotation. A value of 1 rotates the move
                // vector by the crop's angle around the image centre; any other value uses the
                // radius-and-angle method in the else branch.
                int rotationMethod = access.getRegData(
                    "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl",
                    "PanTiltComputationMethod",
                     0, 0, 1);

                //天井取付
                if (movingType == 0)
                {

                    // Offset of the crop position from the image centre. Atan2(valX, -valY) gives
                    // its angle measured from straight up, clockwise when y grows downward.
                    int valX = posX - imageW / 2;     //原点を切り出し位置中心へ
                    int valY = posY - imageH / 2;     //原点を切り出し位置中心へ

                    if (rotationMethod == 1)
                    {
                        // Rotating the move by that angle turns a local up/right move into the
                        // direction around the centre. Example: with the crop directly right of
                        // centre (90°), movingPoint (0,-10) becomes (10,0) and moves it outward to
                        // the right.
                        double rotDegree = Math.Atan2(valX, valY * -1);    //現在の回転角度

                        double newX = (movingPoint.X * Math.Cos(rotDegree)) - (movingPoint.Y * Math.Sin(rotDegree));       //回転変換 x座標
                        double newY = (movingPoint.X * Math.Sin(rotDegree)) + (movingPoint.Y * Math.Cos(rotDegree));       //回転変換 y座標

                        posX += Convert.ToInt32(newX);
                        posY += Convert.ToInt32(newY);
                    }
                    else        //カメラ初期表示位置から左へ90度（-90度）の位置基準で回転(内部的には2点のベクトルを当てはめて回転)
                    {
                        //画面中央から切り出し位置の座標
                        int setX = posX - imageW / 2;     //原点を切り出し位置中心へ
                        // The move is applied as if the crop sat straight above the centre at its
                        // current distance. The vertical part changes the radius, the horizontal
                        // part adds the angle atan2(nX, -nY), and the result is rotated back.
                        // Example: with the crop 100 above centre, movingPoint (10,0) gives nPoint
                        // (10,-100), an extra angle of 0.0997 rad and a new offset (9.95,-99.5),
                        // so the crop slides along the radius-100 circle.
                        int setY = posY - imageH / 2;     //原点を切り出し位置中心へ

                        //t点の現在の角度を算出
                        double setRotDegree = Math.Atan2(setX, setY * -1);

                        //m点とp点のベクトル距離
                        double oldDistance = Math.Sqrt(Math.Pow(setX, 2) + Math.Pow(setY, 2));

                        //カメラ初期表示位置から左へ90度（-90度）の位置に回転しているp点
                        Point rotPoint = new Point(0, -oldDistance);

                        //m点からp点座標
                        Point nPoint = new Point(rotPoint.X + movingPoint.X, rotPoint.Y + movingPoint.Y);
                        //m点から左に90度の座標
                        double setNewY = -nPoint.Y;

                        //m点からp点角度
                        double newRotDegree = Math.Atan2(nPoint.X, (nPoint.Y * -1));

                        //t点の回転後の角度を算出
                        double rot = setRotDegree + newRotDegree;

                        //m点から新しいt点座標
                        Point point = new Point(0, -setNewY);

                        //m点から新しいt点回転後の座標
                        double setX2 = (point.X * Math.Cos(rot)) - (point.Y * Math.Sin(rot));           //回転変換 x座標
                        // The point (0, nPoint.Y) has length -nPoint.Y, so only the vertical move
                        // changes the radius: movingPoint (0,-10) with the crop 100 above centre
                        // gives offset (0,-110), 10 further out.
                        double setY2 = (point.X * Math.Sin(rot)) + (point.Y * Math.Cos(rot));           //回転変換 y座標

                        // Unlike the other method, this rebuilds the position from the image
                        // centre instead of adding a delta. Convert.ToInt32 rounds to the nearest
                        // integer, with ties going to even.
                        posX = imageW / 2 + Convert.ToInt32(setX2);       //切り出し位置を原点から移動値のみに変換
                        posY = imageH / 2 + Convert.ToInt32(setY2);       //切り出し位置を原点から移動値のみに変換
                    }
                }

                //移動方向反転 --- パンチルトを回転補正
                else if (movingType == 2)
                {
                    // movingType 2 reverses both axes first and then applies the same two rotation
                    // methods as movingType 0.
                    movingPoint.X *= -1;
                    movingPoint.Y *= -1;

                    int valX = posX - imageW / 2;     //原点を切り出し位置中心へ
                    int valY = posY - imageH / 2;     //原点を切り出し位置中心へ

                    if (rotationMethod == 1)
                    {
                        double rotDegree = Math.Atan2(valX, valY * -1);        //現在の回転角度

                        double newX = (movingPoint.X * Math.Cos(rotDegree)) - (movingPoint.Y * Math.Sin(rotDegree));       //回転変換 x座標
                        double newY = (movingPoint.X * Math.Sin(rotDegree)) + (movingPoint.Y * Math.Cos(rotDegree));       //回転変換 y座標

                        posX += Convert.ToInt32(newX);
                        posY += Convert.ToInt32(newY);
                    }
                    else        //カメラ初期表示位置から左へ90度（-90度）の位置基準で回転(内部的には2点のベクトルを当てはめて回転)
                    {
                        //画面中央から切り出し位置の座標
                        int setX = posX - imageW / 2;     //原点を切り出し位置中心へ
                        int setY = posY - imageH / 2;     //原点を切り出し位置中心へ

                        //t点の現在の角度を算出
                        double setRotDegree = Math.Atan2(setX, setY * -1);

                        //m点とp点のベクトル距離
                        double oldDistance = Math.Sqrt(Math.Pow(setX, 2) + Math.Pow(setY, 2));

                        //カメラ初期表示位置から左へ90度（-90度）の位置に回転しているp点
                        Point rotPoint = new Point(0, -oldDistance);

                        //m点からp点座標
                        Point nPoint = new Point(rotPoint.X + movingPoint.X, rotPoint.Y + movingPoint.Y);
                        //m点から左に90度の座標
                        double setNewY = -nPoint.Y;

                        //m点からp点角度
                        double newRotDegree = Math.Atan2(nPoint.X, (nPoint.Y * -1));

                        //t点の回転後の角度を算出
                        double rot = setRotDegree + newRotDegree;

                        //m点から新しいt点座標
                        Point point = new Point(0, -setNewY);

                        //m点から新しいt点回転後の座標
                        double setX2 = (point.X * Math.Cos(rot)) - (point.Y * Math.Sin(rot));           //回転変換 x座標
                        double setY2 = (point.X * Math.Sin(rot)) + (point.Y * Math.Cos(rot));           //回転変換 y座標

                        posX = imageW / 2 + Convert.ToInt32(setX2);       //切り出し位置を原点から移動値のみに変換
                        posY = imageH / 2 + Convert.ToInt32(setY2);       //切り出し位置を原点から移動値のみに変換
                    }
                }
                else        //それ以外の通常の壁取付の場合
                {
                    // Any other movingType adds the move directly, with no rotation.
                    posX += Convert.ToInt32(movingPoint.X);
                    posY += Convert.ToInt32(movingPoint.Y);
                }

                //普通取付の場合でも、切り出し位置が撮影画像の内側の円の領域から外れないように切り出し位置を修正し、
                //撮影モード、切り出し位置、画像サイズが変化した場合のみ切り出し位置をセットする
                Point fixedPoint = PointConvertInsideFisheyeCircle(new Point(posX, posY), imageW, imageH);
                // The corrected point replaces the computed position, truncated to int.
                posX = (int)fixedPoint.X;
                posY = (int)fixedPoint.Y;

                ((UserPsapi)windowsFormsHost1.Child).GetFCropPos(cropID);   //現在の切り出し位置取得
                // The crop is read again, and SetFCropPos is called only if position or size
                // differ, so a move that changes nothing sends no write. In that case ret keeps
                // the result of the first GetFCropPos.
                if (((UserPsapi)windowsFormsHost1.Child).FCropPosX != posX
                    || ((UserPsapi)windowsFormsHost1.Child).FCropPosY != posY
                    || ((UserPsapi)windowsFormsHost1.Child).FCropPosImageW != imageW
                    || ((UserPsapi)windowsFormsHost1.Child).FCropPosImageH != imageH
                    )
                {
                    ret = ((UserPsapi)windowsFormsHost1.Child).SetFCropPos(cropID, posX, posY, imageW, imageH);
                    Trace.WriteLine("SetFCropPos("
                        + cropID.ToString() + "," 
                        + posX.ToString() + ","
                        + posY.ToString() + ","
                        + imageW.ToString() + ","
                        + imageH.ToString() + ") : " + ret.ToString() );

                }
            }
            return ret;
        }
    }
}

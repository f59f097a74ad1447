using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;
using CALRIVEX.monitor.ImageWindow.Supplement;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: visibility enhancement, fisheye crops, face tracking, 4K cropping, snapshot
    /// and print of the tiles.
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>Model of the 4K cameras whose picture can be cropped.</summary>
        private const string MODEL_4K_CROPPING = "4K:Cropping";

        #region visibility enhancement
        /// <summary>Hands the licence and authority to the tiles; every tile starts with enhancement chosen.</summary>
        private void VisibilityEnhancementInitialize(bool isVELicense, bool isVEAuthority)
        {
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                VESelected[i] = true;
                UserViewCtrls[i].VisibilityEnhancementInitialize(isVELicense, isVEAuthority);
            }
        }

        /// <summary>
        /// Starts enhancement on the tile with the settings file's parameters when it is licensed or
        /// authorised, chosen for the tile, the tile is not in a tour and no fatal enhancement error
        /// occurred. isShown: the tile already shows a picture, so it must still be connected.
        /// </summary>
        private void VEStart(int viewNum, bool isShown)
        {
            UserView uv = UserViewCtrls[viewNum];
            if (!(_isVisibilityEnhancementLicense || _isVisibilityEnhancementAuthority) || VEFatalErrorOccurred != 0
                || !VESelected[viewNum] || UsrViewTourStatus[viewNum] != 0 || (isShown && !uv.ConnectFlg))
            {
                return;
            }
            uv.VEStart(VESettings.Params, IniSettings.VEUseGPU);
        }

        private void VEStop(int viewNum)
        {
            UserViewCtrls[viewNum].VEStop();
        }

        /// <summary>Opens the window that switches enhancement of the selected tile on or off.</summary>
        private void ShowVESelectWindow()
        {
            int viewNum = NowSelectViewNum;
            if (viewNum < 0 || !(_isVisibilityEnhancementLicense || _isVisibilityEnhancementAuthority))
            {
                return;
            }
            closeVESelectWindow();
            VESelectWindow = new VESelectWindow(VESelected[viewNum]);
            VESelectWindow.Owner = this;
            VESelectWindow.Selected += delegate(object sender, EventArgs e)
            {
                VESelected[viewNum] = ((VESelectWindow)sender).IsEnhancementOn;
                if (VESelected[viewNum])
                {
                    VEStart(viewNum, true);
                }
                else
                {
                    VEStop(viewNum);
                }
            };
            VESelectWindow.Closed += delegate { VESelectWindow = null; };
            VESelectWindow.Show();
        }

        private void closeVESelectWindow()
        {
            if (VESelectWindow != null)
            {
                VESelectWindow.Close();
                VESelectWindow = null;
            }
        }

        /// <summary>Tells the operator about an enhancement error (closed with the window at shutdown).</summary>
        private void ShowVEErrorDialog(int errorCode, int errorCodeDetail)
        {
            msgDialog dialog = new msgDialog(iconSelect.Notice_Q, "OK", null, null,
                "Visibility enhancement error " + errorCode + (errorCodeDetail < 0 ? string.Empty : " (" + errorCodeDetail + ")"));
            dialog.Owner = this;
            dialog.Show();
        }

        /// <summary>The detail code of an enhancement error: the last number of its description; -1 when none.</summary>
        private int GetVEErrorDetailFromErrorDescriptionDialog(string errorDescription)
        {
            Match match = Regex.Match(errorDescription ?? string.Empty, @"(\d+)\D*$");
            int detail;
            return match.Success && int.TryParse(match.Groups[1].Value, out detail) ? detail : -1;
        }
        #endregion

        #region fisheye
        private void FisheyeInitialize(bool isFisheye)
        {
            foreach (UserView uv in UserViewCtrls)
            {
                uv.FisheyeInitialize(isFisheye);
            }
        }

        /// <summary>What the fisheye tile shows (Supplement.FISHEYE); -1 for a tile not in fisheye mode.</summary>
        private int FisheyeModeCheck(int viewNum)
        {
            UserView uv = UserViewCtrls[viewNum];
            return uv.IsFisheyeMode() ? uv.GetFCropStyle() : -1;
        }

        /// <summary>True while the tile shows a crop of a fisheye picture (not the whole fisheye).</summary>
        private bool IsFisheyeCropImageDisplay(UserView uv)
        {
            return uv.IsFisheyeMode() && uv.GetFCropStyle() != (int)Supplement.FISHEYE.SHAPETYPE_FISHEYE;
        }

        /// <summary>Menu "Style 1-3": the whole fisheye, one PTZ crop or four PTZ crops on the selected tile.</summary>
        private void SelectFCropStyle(int style)
        {
            if (0 <= NowSelectViewNum && UserViewCtrls[NowSelectViewNum].IsFisheyeMode())
            {
                setFisheyeCropStyle(NowSelectViewNum, style, true);
            }
        }

        /// <summary>
        /// Sets the crop style of the tile; null (a new picture on the tile) is the whole fisheye.
        /// The four-crop style shows the crop selection frames. isChosen: chosen by the operator,
        /// so the crop coordinates are shown again.
        /// </summary>
        private void setFisheyeCropStyle(int viewNum, int? style, bool isChosen)
        {
            UserView uv = UserViewCtrls[viewNum];
            int value = style ?? (int)Supplement.FISHEYE.SHAPETYPE_FISHEYE;
            uv.SetFCropStyle(value);
            uv.QuadPTZSelectAreaVisible = value == (int)Supplement.FISHEYE.SHAPETYPE_4PTZ;
            if (isChosen)
            {
                FisheyeCropInfoUpdateAfterPanTilt(uv);
            }
        }

        /// <summary>Keeps the crop of the tile (keep) at the given size, or clears its zoom and position.</summary>
        private void setFisheyeCropSizePos(int viewNum, bool keep, System.Drawing.Size? cropSize)
        {
            UserView uv = UserViewCtrls[viewNum];
            if (!keep)
            {
                uv.FCropZoomClear();
            }
            else if (cropSize.HasValue)
            {
                uv.SetFCropSize(cropSize.Value.Width, cropSize.Value.Height, (int)uv.ImageWidth, (int)uv.ImageHeight);
            }
        }

        /// <summary>Opens the pan/tilt/zoom window of the selected fisheye tile.</summary>
        private void ShowFisheyeControl()
        {
            if (NowSelectViewNum < 0 || !UserViewCtrls[NowSelectViewNum].IsFisheyeMode())
            {
                return;
            }
            if (fisheyeControl != null)
            {
                fisheyeControl.Close();
            }
            fisheyeControl = new FisheyeControl(UserViewCtrls[NowSelectViewNum]);
            fisheyeControl.Moved += delegate(object sender, EventArgs e) { FisheyeCropInfoUpdateAfterPanTilt(((FisheyeControl)sender).View); };
            fisheyeControl.FormClosed += delegate { fisheyeControl = null; };
            fisheyeControl.Show();
            FisheyeCropInfoUpdateAfterPanTilt(fisheyeControl.View);
        }

        /// <summary>Shows the crop position of the tile in its open fisheye control window.</summary>
        private void FisheyeCropInfoUpdateAfterPanTilt(UserView uv)
        {
            if (fisheyeControl == null || fisheyeControl.View != uv)
            {
                return;
            }
            int x, y, w, h;
            uv.GetFCropPos(1, out x, out y, out w, out h);
            fisheyeControl.ShowPosition(x, y, w, h);
        }

        /// <summary>After a division change: the fisheye control closes when its tile is no longer shown.</summary>
        private void DivChangeFisheye()
        {
            if (fisheyeControl != null && fisheyeControl.View.Visibility != Visibility.Visible)
            {
                fisheyeControl.Close();
            }
        }
        #endregion

        #region face
        private void FaceDetectInitialize(bool isFaceReg)
        {
            UserViewCtrls[0].FaceDetectInitialize(isFaceReg);
        }

        /// <summary>Face tracking on tile 1 (the face tile) in the given mode.</summary>
        private void StartFaceTrack(int mode)
        {
            bool ret = UserViewCtrls[0].StartFaceTrack(mode);
            OutputLog.OutputLog("[CALL]StartFaceTrack mode[" + mode + "] ret[" + ret + "]", LogLevel.INFO);
        }

        /// <summary>Tracking ended; the face tile has already listed the tracked faces for the operator.</summary>
        private void View_FaceTrackingEndEvent(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]View_FaceTrackingEndEvent", LogLevel.INFO);
        }

        /// <summary>
        /// A face chosen (from the list or the menu) goes to the control process for the search:
        /// FunctionNo 32 with the face picture, the operation in SnapShotMode and its size.
        /// </summary>
        private bool View_FaceThumbOperateEventHandler(byte[] image, int opeNo, int x, int y, int w, int h)
        {
            if (mc == null || image == null)
            {
                return false;
            }
            EventObj eo = new EventObj();
            eo.FunctionNo = 32;
            eo.MonViewNum = 0;
            eo.MonitorImageSnapShot = new ClsMonitorImageSnapShot();
            eo.MonitorImageSnapShot.SnapShotImage = image;
            eo.MonitorImageSnapShot.SnapShotMode = opeNo;
            eo.MonitorImageSnapShot.ImageWidth = w;
            eo.MonitorImageSnapShot.ImageHeight = h;
            eo.MonitorImageSnapShot.CameraIPA = UserViewCtrls[0].IPAddr;
            eo.MonitorImageSnapShot.CameraCh = UserViewCtrls[0].DispCH;
            eo.MonitorWindowNumber = MonitorWindowNumber;
            return mc.sendmessage(eo);
        }
        #endregion

        #region cropping
        /// <summary>Key of a camera in CroppingInfos: "IP channel".</summary>
        private static string CroppingKey(UserView uv)
        {
            return uv.IPAddr + " " + uv.DispCH;
        }

        /// <summary>New cropping settings from the control process; they apply to the tiles at once.</summary>
        private void UpdateCroppingInfos(Dictionary<string, ClsCroppingInfo> croppingInfos)
        {
            CroppingInfos = croppingInfos;
            UpdateCroppingInfoFromMonitor(string.Empty);
        }

        /// <summary>
        /// Shows the crop of each connected tile (of the camera key; every tile for an empty key)
        /// whose camera has cropping on and that is not in a tour: the first crop area of its mode.
        /// </summary>
        private void UpdateCroppingInfoFromMonitor(string cameraKey)
        {
            if (CroppingInfos == null)
            {
                return;
            }
            string[] modeNames = { null, "5A", "5B", "5C", "5D", "1" };
            foreach (UserView uv in UserViewCtrls)
            {
                string key = CroppingKey(uv);
                ClsCroppingInfo info;
                if ((cameraKey.Length > 0 && cameraKey != key) || !uv.ConnectFlg || UsrViewTourStatus[uv.viewNum] != 0
                    || !CroppingInfos.TryGetValue(key, out info) || !info.CropFlag || info.CropMode < 1 || info.CropMode >= modeNames.Length)
                {
                    continue;
                }
                ClsCroppingBaseInfo crop = typeof(ClsCroppingInfo).GetProperty("Crop" + modeNames[info.CropMode] + "_ID1").GetValue(info, null) as ClsCroppingBaseInfo;
                if (crop == null || crop.BaseWidth <= 0 || crop.BaseHeight <= 0)
                {
                    continue;
                }
                uv.SetFCropSize(crop.Width, crop.Height, crop.BaseWidth, crop.BaseHeight);
                uv.SetFCropPos(1, crop.X, crop.Y, crop.BaseWidth, crop.BaseHeight);
            }
        }

        /// <summary>The tile shows its whole picture again, and the control process is told (FunctionNo CroppingInfo, OnOff false).</summary>
        private void CroppingStopAndNotify(int viewNum)
        {
            OutputLog.OutputLog("[CALL]CroppingStopAndNotify viewNum[" + viewNum + "]", LogLevel.INFO);
            UserViewCtrls[viewNum].FCropZoomClear();
            if (mc != null)
            {
                EventObj eo = new EventObj();
                eo.FunctionNo = clsCommon.PROTOCOL.FunctionNo.CroppingInfo;
                eo.MonViewNum = viewNum;
                eo.OnOff = false;
                eo.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(eo);
            }
        }

        /// <summary>
        /// True when the cropping setup can be shown for the tile: it shows a live, non-fisheye
        /// picture of the aspect ratio cropping supports, of a supported model where models are checked.
        /// </summary>
        private bool CheckDisplayableCroppingSetup(int viewNum)
        {
            if (viewNum < 0 || MAX_COUNT_VIEW <= viewNum)
            {
                return false;
            }
            UserView uv = UserViewCtrls[viewNum];
            ClsCroppingCommonSettingBase common = CroppingCommonInfo ?? new ClsCroppingCommonSettingBase();
            if (!uv.ConnectFlg || uv.getPlayIconState != (int)ENUM_PLAYICON.STOP || uv.IsFisheyeCamera()
                || (common.IsCheckSupportModel != 0 && uv.Model != MODEL_4K_CROPPING))
            {
                return false;
            }
            int w = uv.ImageResolutionWidth;
            int h = uv.ImageResolutionHeight;
            return w > 0 && h > 0 && (long)w * common.SuportResolutionHeight == (long)h * common.SuportResolutionWidth;
        }
        #endregion

        #region snapshot and print
        /// <summary>Saves the picture of the tile (the selected one from the toolbar) as a JPEG file in the snapshot folder.</summary>
        private void BtnSnapShot_Click(object sender, RoutedEventArgs e)
        {
            UserView uv = sender as UserView ?? (0 <= NowSelectViewNum ? UserViewCtrls[NowSelectViewNum] : null);
            if (uv == null || !uv.ConnectFlg)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(IniSettings.SnapShotFolder);
                string file = Path.Combine(IniSettings.SnapShotFolder,
                    "Monitor" + MonitorWindowNumber + "_View" + (uv.viewNum + 1) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
                int ret = uv.SaveJpegImage(file);
                OutputLog.OutputLog("[CALL]BtnSnapShot_Click [" + file + "] ret[" + ret + "]", LogLevel.INFO);
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[Error]BtnSnapShot_Click " + ex.Message, LogLevel.ERROR);
            }
        }

        /// <summary>
        /// The picture of a tile as JPEG bytes, scaled down to dispWidth (0: no scaling) keeping
        /// its aspect ratio; null (and 0 x 0) when the tile has no picture.
        /// </summary>
        private byte[] GetByteArrayImage(int viewNum, int snapShotMode, int dispWidth, out int width, out int height)
        {
            width = 0;
            height = 0;
            System.Drawing.Image image = UserViewCtrls[viewNum].GetBitmapImage(snapShotMode);
            if (image == null)
            {
                return null;
            }
            int w = image.Width;
            int h = image.Height;
            if (0 < dispWidth && dispWidth < w)
            {
                h = (int)((long)h * dispWidth / w);
                w = dispWidth;
            }
            using (Bitmap bitmap = new Bitmap(image, w, h))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                width = w;
                height = h;
                return stream.ToArray();
            }
        }

        /// <summary>Opens the print preview of the selected tile's picture with its time and title.</summary>
        private void ShowPrintWindow()
        {
            if (NowSelectViewNum < 0)
            {
                return;
            }
            UserView uv = UserViewCtrls[NowSelectViewNum];
            System.Drawing.Image image = uv.GetBitmapImage();
            if (image == null)
            {
                return;
            }
            PrintImageWindow window = new PrintImageWindow();
            window.PreviewImage = image;
            window.PreviewImageDateTime = uv.getNowTime;
            window.PreviewImageTitle = uv.GetTitle(1);
            window.Owner = this;
            window.Show();
        }
        #endregion
    }
}

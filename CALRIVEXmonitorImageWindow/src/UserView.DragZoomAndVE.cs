/*
 * Handles four jobs for a video view: drag-to-zoom on cropped fisheye views, deciding whether
 * fisheye mode or drag zoom applies, running visibility enhancement (VE) with its on-screen
 * caption, and taking snapshots. Nearly every method works through the UserPsapi control hosted in
 * windowsFormsHost1, reading its state through Get calls and properties and writing through Set
 * calls; snapshots on one device type go through windowsFormsHost3 instead. FCropDragZoom turns a
 * drag rectangle into a pan/tilt move and then a new crop zoom value. VEStart keeps a fixed order:
 * stop VE if an enable flag changes, write the flags, start VE, show the caption, then sync the
 * parameter groups and the mask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.ResolveHost;
using CALRIVEX.Lib.RegistryAccess;

using CALRIVEX.monitor.InformationBar;
using System.Diagnostics;
using CALRIVEX.monitor.ImageWindow.Properties;
using System.Linq.Expressions;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// ユーザーインターフェース(映像領域)
    /// [ClassLib]UserView.xaml.cs
    /// </summary>
    public partial class UserView : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Scales a point from one image size to another, each axis separately. Example: (100,50)
        /// from 320x240 to 640x480 gives both ratios 2 and the result (200,100). If either width is
        /// zero or negative, the X ratio stays 0 and X comes back as 0 instead of the source X; Y
        /// behaves the same way with the heights.
        /// </summary>
        private System.Windows.Point PointConvertOnImageRatio(System.Windows.Point sourcePoint, int sourceImageW, int sourceImageH, int targetImageW, int targetImageH){
            System.Windows.Point TargetPos = new System.Windows.Point();
            double PosXRatio = 0.0;
            double PosYRatio = 0.0;
            if( (0 < sourceImageW) && ( 0 < targetImageW) ){
                PosXRatio = (double)targetImageW / (double)sourceImageW;
            }
            if( (0 < sourceImageH) && ( 0 < targetImageH) ){
                PosYRatio = (double)targetImageH / (double)sourceImageH;
            }
            if( 0.0 < PosXRatio){
                TargetPos.X = sourcePoint.X * PosXRatio;
            }
            if( 0.0 < PosYRatio){
                TargetPos.Y = sourcePoint.Y * PosYRatio;
            }
            return TargetPos;
        }

        /// <summary>
        /// 魚眼映像におけるIlixエリア座標をある映像サイズでの映像座標に変換する
        /// [前提条件] 4:3映像
        /// </summary>
        /// <param name="pos">Ilixエリア座標</param>
        /// <param name="areaW">Ilixエリアの幅</param>
        /// <param name="areaH">Ilixエリアの高さ</param>
        /// <returns>４：３映像におけるIlixエリア座標内のpos</returns>
        private System.Windows.Point PointConvertInsideFisheyeCircle(System.Windows.Point pos, int areaW, int areaH){
            // Clamps the point into the area. If the point lies outside a circle of radius r
            // centred at (cx, cy), it is moved onto a circle of radius r-1 along the same angle.
            // Example with 640x480: longerSide 640, triangleWidth 480, r 240, centre (320,240).
            // (0,0) lies outside, with cos -0.8 and sin -0.6; 239*-0.8=-191.2 becomes -191 and
            // 239*-0.6=-143.4 becomes -143, giving (129,97).
            System.Windows.Point TargetPos = new System.Windows.Point();
            // A non-positive area size falls back to 640 by 480, so the later radius and centre
            // are never zero.
            if(areaW < 1){
                areaW = 640;
            }
            if(areaH < 1){
                areaH = 480;
            }
            // Keeps each coordinate in 0..size-1, so a point past the right or bottom edge is
            // treated as sitting on the last pixel.
            if(pos.X < 0){
                pos.X = 0;
            } else if(areaW <= pos.X){
                pos.X = areaW - 1;
            }
            if(pos.Y < 0){
                pos.Y = 0;
            } else if(areaH <= pos.Y){
                pos.Y = areaH - 1;
            }
            // The circle's size and both centre coordinates depend only on the longer side. cx is
            // half of it, and cy and the radius are each half of three quarters of it.
            double longerSide = 0.0;
            double triangleWidth = 0.0;
            if(areaW > areaH){
                longerSide = areaW;
            } else {
                longerSide = areaH;
            }
            triangleWidth = longerSide * ( 3.0 / 4.0 ); // ４：３の映像の時の右側の黒帯を含んだ幅
            double r    = (double)triangleWidth / 2.0;
            double cx   = (double)longerSide / 2.0;
            double cy   = (double)triangleWidth / 2.0;
            double posX = pos.X - cx;
            double posY = pos.Y - cy; 
            // The test is strict, so a point exactly on the circle is still projected inward to
            // radius r-1.
            if( (Math.Pow(posX, 2.0) + Math.Pow(posY, 2.0)) < Math.Pow(r, 2.0) ){
                TargetPos.X = pos.X;
                TargetPos.Y = pos.Y;
            } else {
                // Atan2 keeps the quadrant of the offset, so the projected point stays on the same
                // side of the centre as the original.
                double theta = Math.Atan2(posY, posX);
                TargetPos.X = (r - 1) * Math.Cos(theta);
                TargetPos.Y = (r - 1) * Math.Sin(theta);
                // Rounding is always toward zero (floor when positive, ceiling when negative), so
                // rounding can only pull the point inward and never pushes it past r-1. A zero
                // component stays 0.
                if(0 < TargetPos.X){
                    TargetPos.X = Math.Floor(TargetPos.X); 
                } else if(TargetPos.X < 0){
                    TargetPos.X = Math.Ceiling(TargetPos.X); 
                }
                if(0 < TargetPos.Y){
                    TargetPos.Y = Math.Floor(TargetPos.Y); 
                } else if(TargetPos.Y < 0){
                    TargetPos.Y = Math.Ceiling(TargetPos.Y); 
                }
                // The offsets were computed relative to the circle centre, so the centre is added
                // back to return area coordinates.
                TargetPos.X += cx;
                TargetPos.Y += cy;
            }
            return TargetPos;
        }  

        /// <summary>
        /// ドラッグズームを実行する時にPTZ制御で映像中心を合わせたあとにFCropズームを実行する。
        /// </summary>
        /// <param name="DragZoomData">ドラック開始位置、終了位置(0 ～ 4:3映像</param>
        /// <returns>正常:0 異常:1</returns>
        public int FCropDragZoom(ClsDragZoom DragZoomData){
            // Flow: choose the base resolution, pick the camera and the centre of the selected
            // quadrant, read the current crop zoom and crop size, and pan/tilt by the drag
            // centre's offset. It then derives a zoom from how much of the area the drag covers
            // and sets it only if it changed. The returned value is the result of the last Get or
            // Set call that was assigned to ret.
            System.Diagnostics.Trace.WriteLine("ASM970.monitor.ImageWindow.UserView.FCropDragZoom : " + DragZoomData);
            int ret = 0;
            // The default is the normal-height resolution. The view size is the picture bounds,
            // and a zero width or height falls back to the image size.
            int resolutionW       = StdResX;
            int resolutionH       = StdResYNormal;
            int viewAreaW         = this.PicturePosBottomX - this.PicturePosTopX;
            if(viewAreaW == 0){viewAreaW = (int)this.ImageWidth;}
            int viewAreaH         = this.PicturePosBottomY - this.PicturePosTopY;
            if(viewAreaH == 0){viewAreaH = (int)this.ImageHeight;}
            ret         = this.GetImageResolution; // FCropZoom実行時にカスタム解像度だとズームが効かないのでカスタム解像度が幅が0だったら枠の幅を設定する。ライブ映像が最低限あることが前提条件
            int customW = this.ImageResolutionWidth;
            int customH = this.ImageResolutionHeight;
            // A non-positive custom resolution is replaced by the view size before the aspect test
            // below.
            if(customW <= 0){customW = viewAreaW;}
            if(customH <= 0){customH = viewAreaH;}
            // Integer-division aspect test. For 1920x1080, 120 == 120, so the wide height is used.
            // For 640x480, 40 != 53, so the height stays normal. Truncation makes the test loose,
            // so sizes close to 16:9 also pass.
            if((customW / 16) == (customH / 9)){resolutionH = UserView.StdResYWide;}
            
            int targetCamera    = 0;
            // Without a quad selection, the drag is measured against the centre of the whole
            // virtual coordinate space.
            int centerVirtualCoordinateX = resolutionW / 2;
            int centerVirtualCoordinateY = resolutionH / 2;
            int selectAreaW = resolutionW;
            int selectAreaH = resolutionH;
            int divideAreaW = selectAreaW / 2;
            int divideAreaH = selectAreaH / 2;
            // In quad mode the selected area is one quarter of the space. Its centre is shifted by
            // the full-space centre for the right and bottom quadrants. For example, if
            // resolutionW were 1000, top-left gives divideAreaW 250 and top-right gives
            // 250+500=750.
            if(this.QuadPTZSelectAreaVisible){
                switch(this.QuadPTZSelectArea){ //======= 選択エリアに対して中心仮想座標が異なる
                    case (int)QuadPTZSelectAreaOption.SetTopLeft:
                        targetCamera = (int)AddressToCameraID.TopLeft;
                        selectAreaW /= 2;
                        selectAreaH /= 2;
                        divideAreaW = selectAreaW / 2; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        divideAreaH = selectAreaH / 2; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        break;
                    case (int)QuadPTZSelectAreaOption.SetTopRight:
                        targetCamera = (int)AddressToCameraID.TopRight;
                        selectAreaW /= 2;
                        selectAreaH /= 2;
                        divideAreaW = selectAreaW / 2 + centerVirtualCoordinateX; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        divideAreaH = selectAreaH / 2; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        break;
                    case (int)QuadPTZSelectAreaOption.SetBottomLeft:
                        targetCamera = (int)AddressToCameraID.BottomLeft;
                        selectAreaW /= 2;
                        selectAreaH /= 2;
                        divideAreaW = selectAreaW / 2; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        divideAreaH = selectAreaH / 2 + centerVirtualCoordinateY; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        break;
                    case (int)QuadPTZSelectAreaOption.SetBottomRight:
                        targetCamera = (int)AddressToCameraID.BottomRight;
                        selectAreaW /= 2;
                        selectAreaH /= 2;
                        divideAreaW = selectAreaW / 2 + centerVirtualCoordinateX; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        divideAreaH = selectAreaH / 2 + centerVirtualCoordinateY; // 選択エリアで中心仮想座標を表す仮想座標が異なっているのでここで再度計算し直す。
                        break;
                    // An unknown selection targets the top-left camera but keeps full-space sizes
                    // and the full-space centre.
                    default:
                        targetCamera = (int)AddressToCameraID.TopLeft;
                        break;
                }
            } else {
                targetCamera = (int)AddressToCameraID.TopLeft;
            }
            // Each Get call runs right before the matching property read, and the value read is
            // taken as the current zoom and crop size. The ret values from these calls are
            // overwritten later.
            ret = ((UserPsapi)this.windowsFormsHost1.Child).GetFCropZoom(targetCamera);
            int currentZoomValue = ((UserPsapi)this.windowsFormsHost1.Child).FCropZoomValue;
            ret = ((UserPsapi)this.windowsFormsHost1.Child).GetFCropSize();
            int currentCropW     = ((UserPsapi)this.windowsFormsHost1.Child).FCropSizeCropW;
            int currentCropH     = ((UserPsapi)this.windowsFormsHost1.Child).FCropSizeCropH;
            
            int dragCenterVirtualCoordinateX = 0;
            int dragCenterVirtualCoordinateY = 0;
            // The midpoint is taken as the smaller end plus half the span, so it does not matter
            // which way the user dragged. Example: start 100 and end 300, or start 300 and end
            // 100, both give 200. The integer division truncates odd spans.
            if(DragZoomData.StartPosition.PosX < DragZoomData.EndPosition.PosX){
                dragCenterVirtualCoordinateX = DragZoomData.StartPosition.PosX + (DragZoomData.EndPosition.PosX - DragZoomData.StartPosition.PosX) / 2;
            } else {
                dragCenterVirtualCoordinateX = DragZoomData.EndPosition.PosX + (DragZoomData.StartPosition.PosX - DragZoomData.EndPosition.PosX) / 2;
            }
            if(DragZoomData.StartPosition.PosY < DragZoomData.EndPosition.PosY){
                dragCenterVirtualCoordinateY = DragZoomData.StartPosition.PosY + (DragZoomData.EndPosition.PosY - DragZoomData.StartPosition.PosY) / 2;
            } else {
                dragCenterVirtualCoordinateY = DragZoomData.EndPosition.PosY + (DragZoomData.StartPosition.PosY - DragZoomData.EndPosition.PosY) / 2;
            }
            // This is the drag centre's offset from the selected area's centre in virtual
            // coordinates: positive means right or down.
            int movedVirtualCoordinateX = dragCenterVirtualCoordinateX - divideAreaW;
            int movedVirtualCoordinateY = dragCenterVirtualCoordinateY - divideAreaH;

            // The move range in picture pixels is the crop size scaled by MIN_TIMER_INTERVAL
            // divided by the current zoom, so a higher zoom gives a smaller move for the same
            // offset. Example: crop width 800 with zoom equal to twice MIN_TIMER_INTERVAL gives
            // 400. A zoom of zero or less leaves the raw crop size.
            int moveActualPicturePixelW = currentCropW;
            int moveActualPicturePixelH = currentCropH;
            if(0 < currentZoomValue){
                moveActualPicturePixelW = moveActualPicturePixelW * UserView.MIN_TIMER_INTERVAL / currentZoomValue;
                moveActualPicturePixelH = moveActualPicturePixelH * UserView.MIN_TIMER_INTERVAL / currentZoomValue;
            }
            // The offset is rescaled from selected-area units into those pixel units. Y is negated
            // before the pan/tilt call, so a drag below centre is sent as a negative value.
            System.Windows.Point ptTargetMovedPos = PointConvertOnImageRatio(new System.Windows.Point(movedVirtualCoordinateX, movedVirtualCoordinateY), selectAreaW, selectAreaH, moveActualPicturePixelW, moveActualPicturePixelH);
            this.FCropPosMoveAtPanTilt((int)ptTargetMovedPos.X,(int)(ptTargetMovedPos.Y * (-1)), targetCamera,(int)InstallationMethod);

            // The new zoom factor is how much larger the selected area is than the drag, times
            // MIN_TIMER_INTERVAL, measured on the axis that dominates for the aspect (4:3 at
            // normal height, 16:9 otherwise). Example at 4:3: a 200x300 drag gives 50 < 100, so
            // the height governs and the factor is selectAreaH*MIN_TIMER_INTERVAL/300.
            int zoomTimerInterval = MIN_TIMER_INTERVAL;
            int dragZoomW         = Math.Abs(DragZoomData.StartPosition.PosX - DragZoomData.EndPosition.PosX);
            int dragZoomH         = Math.Abs(DragZoomData.StartPosition.PosY - DragZoomData.EndPosition.PosY);
            if(resolutionH == UserView.StdResYNormal){
                if((dragZoomW / 4) < (dragZoomH / 3)){ // 高さが長い指定
                    zoomTimerInterval = selectAreaH * UserView.MIN_TIMER_INTERVAL / dragZoomH;
                } else { // 横が長い
                    // A zero-width drag on this branch keeps the factor at MIN_TIMER_INTERVAL,
                    // which leaves the zoom unchanged below.
                    zoomTimerInterval = (0 < dragZoomW) ? selectAreaW * UserView.MIN_TIMER_INTERVAL / dragZoomW : UserView.MIN_TIMER_INTERVAL; // 現状の値はズーム操作請け元の値なので縦と横で除算が逆転するのは問題ない
                }
            } else {
                if((dragZoomW / 16) < (dragZoomH / 9)){ // 高さか長い ワイド解像度は必然的にこの条件になる
                    zoomTimerInterval = selectAreaH * UserView.MIN_TIMER_INTERVAL / dragZoomH;
                } else {
                    zoomTimerInterval = (0 < dragZoomW) ? selectAreaW * UserView.MIN_TIMER_INTERVAL / dragZoomW : UserView.MIN_TIMER_INTERVAL; 
                }
            }
            
            // Only the gain over the MIN_TIMER_INTERVAL baseline is added to the current zoom.
            // Example: current zoom equal to MIN_TIMER_INTERVAL and a drag covering half the
            // area's height gives a factor of twice the baseline, so the zoom becomes twice the
            // baseline. The result is clamped to MIN_TIMER_INTERVAL..80.
            int zoomValue = currentZoomValue + (zoomTimerInterval - UserView.MIN_TIMER_INTERVAL);
            System.Diagnostics.Trace.WriteLine("ASM970.monitor.ImageWindow.UserView.FCropDragZoom 　zoom : " + zoomValue);
            if(zoomValue < UserView.MIN_TIMER_INTERVAL){
                zoomValue = UserView.MIN_TIMER_INTERVAL;
            } else if(80 < zoomValue){
                zoomValue = 80;
            }
            ((UserPsapi)this.windowsFormsHost1.Child).GetFCropZoom(targetCamera);
            int beforeFisheyeZoom = ((UserPsapi)this.windowsFormsHost1.Child).FCropZoomValue;
            if(beforeFisheyeZoom != zoomValue){
                ret = ((UserPsapi)this.windowsFormsHost1.Child).SetFCropZoom(targetCamera, zoomValue);
            }
            return ret;
        }

        /// <summary>
        /// 自身の状態を調べて現在のドラッグズームの有効性を調べる
        /// </summary>
        /// <returns>true:ドラッグズーム可能, false:ドラッグズーム不可</returns>
        public bool IsDragZoomForFisheyeCamera(){
            // Returns true at once when fisheye mode is on and the crop style is not
            // OriginalStyle. Otherwise a fisheye camera is judged by its image mode, and any other
            // camera always allows drag zoom.
            bool ret = true;
            if(this.IsFisheyeMode() && this.GetFCropStyle() != (int)CALRIVEX.Lib.ipropsapi.UserPsapi.FCropStyleNum.OriginalStyle){
                ret = true; // 魚眼単面(カスタム構成含む)で切出し枠の大きさによって可変映像解像度になっている
                return ret;
            }
            if(this.IsFisheyeCamera()){ // 自身のモニタが魚眼ならドラッグズーム有効性を調べる
                switch(this.FisheyeImageMode){
                    case 0: // JPEG
                        ret = true;
                        break;
                    case 3:
                    case 4:
                    case 23:
                    case 24:
                        ret = true;
                        break;
                    // For these modes the answer depends on the stream: a JPEG stream needs
                    // JpegImageType 2, and any other stream needs StreamNumber 2.
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 16:
                    case 26:
                    case 29:
                        if(this.StreamFormat == (int)StreamFormatType.JPEGStream){
                            if(this.JpegImageType == 2){
                                ret = true;
                            } else {
                                ret = false;
                            }
                        }else {
                            if(this.StreamNumber == 2){
                                ret = true;
                            } else {
                                ret = false;
                            }
                        }
                        break;
                    // Image modes not listed above turn drag zoom off on a fisheye camera.
                    default:
                        ret = false;
                        break;
                }
            } else { // 自身のモニタが魚眼でないなら常にドラッグズーム有効
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// 現在のモードが魚眼モードかどうかを調べる
        /// このメソッドは魚眼カメラの接続有無にかかわらず魚眼モードかどうかを調べる
        /// </summary>
        /// <returns>true:魚眼映像, false:単面映像</returns>
        public bool IsFisheyeMode(){
            // A negative viewNum, or a view not on a fisheye camera, always returns false.
            bool ret = false;
            if(0 <= this.viewNum){
                if(!this.IsFisheyeCamera()){ // 魚眼モードかどうかは魚眼カメラに接続されていないと正確に判定できる
                    return false;
                }
                switch(this.FisheyeImageMode){
                    case 0: // JPEG単面
                        ret = false;
                        break;
                    case 11:
                    case 12:
                    case 20:
                    case 21:
                        ret = true;
                        break;
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                        // For this group, a JPEG stream counts as fisheye only with JpegImageType
                        // 3.
                        if (this.StreamFormat == (int)StreamFormatType.JPEGStream)
                        {
                            if(this.JpegImageType == 3){
                                ret = true; // 全面投影のみ魚眼映像
                            } else {
                                ret = false;
                            }
                        } else { // H.264映像はストリーム数で判定
                            // On a non-JPEG stream only DeviceType 2 can report fisheye. Within
                            // that device type, the listed modes need StreamNumber 1 and the rest
                            // of the group need StreamNumber 2. Every other device type gets
                            // false.
                            if(this.DeviceType == 2){ // SVR
                                switch(this.FisheyeImageMode){
                                    case 16:
                                    case 25:
                                    case 26:
                                    case 27:
                                    case 28:
                                    case 29:
                                    case 30:
                                        if(this.StreamNumber == 1){
                                            ret = true;
                                        } else {
                                            ret = false;
                                        }
                                        break;
                                    default:
                                        if(this.StreamNumber == 2){
                                            ret = true;
                                        } else {
                                            ret = false;
                                        }
                                        break;
                                }
                            } else {
                                ret = false;
                            }
                        }
                        break;
                    default:
                        ret = false; // それ以外の映像モードは全面魚眼ではないので全部falseにする
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Passes straight through to the hosted control. Reading returns -1 when no control is
        /// hosted, and writing is silently dropped in that case.
        /// </summary>
        public int DigitalZoomMode{
            get{
                if(this.windowsFormsHost1.Child != null){
                    return ((UserPsapi)this.windowsFormsHost1.Child).DigitalZoomMode;
                }
                return -1;
            }
            set{
                if(this.windowsFormsHost1.Child != null){
                    ((UserPsapi)this.windowsFormsHost1.Child).DigitalZoomMode = value;
                }
            }
        }

        public void VEStart(ClsVisibilityEnhancementSettings.VEParams param,int useGPU) {
            // With no hosted control, only the two log lines run. If all three enable flags are
            // disabled, VEStop runs and the method returns before its end log.
            lOutLog.OutputLog("[CALL][usrViewWpf]"+"viewNum:"+viewNum.ToString()+" VEStart()",CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
            int ret;
            UserPsapi psapi;
            if (this.windowsFormsHost1.Child != null) {
                psapi = (UserPsapi)this.windowsFormsHost1.Child;
                // 現在ストリーム受信中で表示中の場合VE動作を行う
                ret = 0;

                int nStatus = 0;

                // VE有効／無効設定
                if (param.SnowEnable == (int)ClsVisibilityEnhancementSettings.EnableFlagType.SetDisable &&
                    param.DtccEnable == (int)ClsVisibilityEnhancementSettings.EnableFlagType.SetDisable &&
                    param.FrmEnable == (int)ClsVisibilityEnhancementSettings.EnableFlagType.SetDisable)
                {
                    // VE動作停止指示
                    VEStop();
                    return;
                }

                // A change to any enable flag or to the processing mode first stops a running VE
                // (nonzero status). A negative stop result aborts before any flag is written. Only
                // the flags that differ are written afterward.
                if ((psapi.VESnowEnable != param.SnowEnable) ||
                    (psapi.VEDtccEnable != param.DtccEnable) ||
                    (psapi.VEFrmsynEnable != param.FrmEnable) ||
                    (psapi.VEProcMode != useGPU))
                {
                    // 変更がある場合は、一度動作中のVE機能を停止させる

                    // 状態取得
                    nStatus = psapi.GetVEStatus();

                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.GetVEStatus:[] ret:[" + nStatus.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);

                    // 稼動中の場合は停止
                    if (nStatus != 0)
                    {
                        ret = psapi.VEStop();  //停止
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEStop:[] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                        if (ret < 0)
                        {
                            return;
                        }
                    }

                    if (psapi.VESnowEnable != param.SnowEnable)
                    {
                        psapi.VESnowEnable = param.SnowEnable;
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VESnowEnable:[" + param.SnowEnable.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                    }
                    if (psapi.VEDtccEnable != param.DtccEnable)
                    {
                        psapi.VEDtccEnable = param.DtccEnable;
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEDtccEnable:[" + param.DtccEnable.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                    }
                    if (psapi.VEFrmsynEnable != param.FrmEnable)
                    {
                        psapi.VEFrmsynEnable = param.FrmEnable;
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEFrmsynEnable:[" + param.FrmEnable.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                    }
                    if (psapi.VEProcMode != useGPU)
                    {
                        psapi.VEProcMode = useGPU;
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEProcMode:[" + useGPU.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                    }
                }
                // The decode max rate is driven to 0 on every call but written only when the
                // control holds a different value.
                int nValue = 0;
                if (psapi.VEDecMaxRate != nValue)
                {
                    psapi.VEDecMaxRate = nValue;
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEDecMaxRate:[" + nValue.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                }


                // 状態取得
                nStatus = psapi.GetVEStatus();

                lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.GetVEStatus:[] ret:[" + nStatus.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);

                // 不活動の場合起動を行う
                if (nStatus == 0)
                {                   
                    // VE is started only when the status reads 0. A negative start result returns
                    // before the caption, parameters or mask are touched.
                    ret = psapi.VEStart();  //動作開始
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.VEStart:[] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);

                    if (ret < 0) {
                        return;
                    }
                }

                // The caption is shown before parameters are synced. Failures of the Set calls
                // below are logged but never stop the later steps.
                VETextDisp(true);
                // Each parameter group is fetched first and then compared field by field, so the
                // Set call runs only when at least one value differs.
                psapi.GetVESnowParameter();
                if(psapi.VESnowMode != param.SnowMode ||
                    psapi.VESnowLv != param.SnowLevel ) {
                    ret = psapi.SetVESnowParameter(param.SnowMode,param.SnowLevel);
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.SetVESnowParameter:[" + param.SnowMode.ToString() + "," + param.SnowLevel.ToString() + "] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                }
                psapi.GetVEDtccParameter();
                if (    psapi.VEDtccMode != param.DtccMode ||
                        psapi.VEDtccLv != param.DtccLevel ||
                        psapi.VEDtccBrightness != param.DtccBrightness ||
                        psapi.VEDtccColor != param.DtccColorLevel ||
                        psapi.VEDtccSize != param.DtccCSize) {
                    ret = psapi.SetVEDtccParameter( param.DtccMode,
                                            param.DtccLevel,
                                            param.DtccBrightness,
                                            param.DtccColorLevel,
                                            param.DtccCSize);
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.SetVEDtccParameter:[" + param.DtccMode.ToString() + "," + param.DtccLevel.ToString() + "," + param.DtccBrightness.ToString() + "," + param.DtccColorLevel.ToString() + "," + param.DtccCSize.ToString() + "] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                }
                psapi.GetVEFrmsynParameter();
                if (    psapi.VEFrmType != param.FrmType ||
                        psapi.VEFrmPrecision != param.FrmPrecision ||
                        psapi.VEFrmRange != param.FrmRange ||
                        psapi.VEFrmDetectMode != param.FrmDetectMode ||
                        psapi.VEFrmDetectLv != param.FrmDetectLevel ||
                        psapi.VEFrmNoiseLv != param.FrmNoiseLevel ) {
                    ret = psapi.SetVEFrmsynParameter(   param.FrmType,
                                    param.FrmPrecision,
                                    param.FrmRange,
                                    param.FrmDetectMode,
                                    param.FrmDetectLevel,
                                    param.FrmNoiseLevel );
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.SetVEFrmsynParameter:[" + param.FrmType.ToString() + "," + param.FrmPrecision.ToString() + "," + param.FrmRange.ToString() + "," + param.FrmDetectMode.ToString() + "," + param.FrmDetectLevel.ToString() + "," + param.FrmNoiseLevel.ToString() + "] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                }

                // Only mask area 1 is managed here.
                int nAreaNo = 1;    //エリア番号

                // A disabled mask, or one with zero width or height, deletes area 1. Otherwise the
                // area is rewritten when its position, size or reference image size differs.
                if (param.MaskEnable == (int)ClsVisibilityEnhancementSettings.EnableFlagType.SetDisable ||
                    param.MaskArea.Width == 0 || param.MaskArea.Height == 0)
                {
                    ret = psapi.DeleteVEMaskArea(nAreaNo);
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.DeleteVEMaskArea:[" + nAreaNo.ToString() + "] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                }else{
                    psapi.GetVEMaskArea(nAreaNo);
                    if (psapi.VEMaskXPos != param.MaskArea.X ||
                        psapi.VEMaskYPos != param.MaskArea.Y ||
                        psapi.VEMaskWidth != param.MaskArea.Width ||
                        psapi.VEMaskHeight != param.MaskArea.Height ||
                        psapi.VEMaskImageWidth != param.MaskAreaImageSize.Width ||
                        psapi.VEMaskImageHeight != param.MaskAreaImageSize.Height )
                    {
                        ret = psapi.SetVEMaskArea(nAreaNo, param.MaskArea.X, param.MaskArea.Y, param.MaskArea.Width, param.MaskArea.Height,
                                                param.MaskAreaImageSize.Width, param.MaskAreaImageSize.Height);
                        lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStart UserPsapi.SetVEMaskArea:[" + nAreaNo.ToString() + "," + param.MaskArea.X + "," + param.MaskArea.Y + "," + param.MaskArea.Width + "," + param.MaskArea.Height + "," + param.MaskAreaImageSize.Width + "," + param.MaskAreaImageSize.Height + "] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
                    }
                }
            }
            lOutLog.OutputLog("[CALL][usrViewWpf]"+"viewNum:"+viewNum.ToString()+" VEStart() end",CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
        }

        public void VEStop() {
            // The caption is cleared before the status check, so it disappears even if VE is not
            // running or the stop fails. A negative stop result returns before the end log.
            lOutLog.OutputLog("[CALL][usrViewWpf]"+"viewNum:"+viewNum.ToString()+" VEStop()",CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
            int ret;
            UserPsapi psapi;
            if (this.windowsFormsHost1.Child != null) {
                psapi = (UserPsapi)this.windowsFormsHost1.Child;
                // 現在ストリーム受信中で表示中の場合VE動作を停止する
                ret = 0;

                // VE文字表示を消去
                VETextDisp(false);

                // 状態取得
                int nStatus = psapi.GetVEStatus();

                lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStop UserPsapi.GetVEStatus:[] ret:[" + nStatus.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);

                // 稼動中の場合は停止
                if (nStatus != 0)
                {
                    ret = psapi.VEStop();  //停止
                    lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + viewNum.ToString() + " VEStop UserPsapi.VEStop:[] ret:[" + ret.ToString() + "]", CALRIVEX.Lib.WriteLog.LogLevel.TRACE);

                    if (ret < 0)
                    {
                        return;
                    }
                }
            }
            lOutLog.OutputLog("[CALL][usrViewWpf]"+"viewNum:"+viewNum.ToString()+" VEStop() end",CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
        }

        /// <summary>
        /// Shows or clears the VE caption through TitleOperation under the VE info-bar id, using
        /// the TextDisp and DispPos registry values.
        /// </summary>
        private void VETextDisp(bool show) {
            if (this.windowsFormsHost1.Child != null) {
                UserPsapi psapi = (UserPsapi)this.windowsFormsHost1.Child;
                
                ClsRegAccess registrycls = new ClsRegAccess();
                int nTextDisp = registrycls.getRegData("SOFTWARE\\Lorvolin\\ASM970\\VisibilityEnhancement", "TextDisp", 1, 0, 1);
                int nDispPos = registrycls.getRegData("SOFTWARE\\Lorvolin\\ASM970\\VisibilityEnhancement", "DispPos", 0, 0, 2);
                
                string strText = CALRIVEX.monitor.ImageWindow.Properties.Resources.msg2054;

                int id = (int)CALRIVEX.monitor.InformationBar.ClsInfoBar.IttDispType.VE;
                int fdisp = 0;
                int text_x = 0;
                int text_y = 0;
                int blink = 0;
                string fontName = "Arial";
                int fontsize    = osdFontSize;
                int forecol     = 0xffffff;
                int backcol     = 0;
                int backattr    = 0;

                // The caption is drawn only when show is true and TextDisp is nonzero. Otherwise
                // fdisp 0 and empty text are still sent, so a previously shown caption is removed.
                if ( ( show == true ) && ( nTextDisp != 0 ) ) {
                    try {
                        fdisp = 1;
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, psapi.Width, psapi.Height);

                        Font font = new System.Drawing.Font( fontName, (float)osdFontSize );
                        //文字数分の幅取得
                        System.Drawing.Size strSize = System.Windows.Forms.TextRenderer.MeasureText(strText, font);
                        
                        // Position from DispPos: 1 is right-aligned and 2 is centred; any other
                        // value is left-aligned. Example: a 640-wide control with 100-pixel text
                        // gives x 540 for right and 270 for centre.
                        if( nDispPos == 1 ) {  // 右上
                            text_x = rect.Width - strSize.Width;
                            text_y = 0;
                        }else if( nDispPos == 2 ) {   // 中央上
                            text_x = (rect.Width / 2) - (strSize.Width / 2);
                            text_y = 0;
                        }else {  //左上
                            text_x = 0;
                            text_y = 0;
                        }
                        // Text wider than the control would give a negative x, so x is clamped to
                        // the left edge.
                        if(text_x < 0){
                            text_x = 0;
                        }
                        if(text_y < 0){
                            text_y = 0;
                        }
                    } catch (Exception ex) {
                        Trace.WriteLine(ex.ToString());
                    }
                }else {
                    fdisp = 0;
                    strText = String.Empty;
                }
                this.TitleOperation(id, fdisp, strText, text_x, text_y, blink, fontName, fontsize, forecol, backcol, backattr);
            }
        }

        /// 　機　能　 ： すべてのストリームの仮想イメージ最大表示レートをクリアする.
        /// 　入　力　 ： なし
        /// 　出　力　 ： なし
        /// 　戻り値　 ： なし
        public void ClearAllH264DecMaxRate() {
            // Both loops are inclusive, so they cover every StreamNumType value from StreamNum1 to
            // StreamNum4 and from Panoramic to Panocatch, passing -1 and -1 for each.
            for( int i = (int)StreamNumType.StreamNum1; i <= (int)StreamNumType.StreamNum4; i++ ) {
                this.SetH264DecMaxRate( i, -1, -1);
            }
            for( int i = (int)StreamNumType.Panoramic; i <= (int)StreamNumType.Panocatch; i++ ) {
                this.SetH264DecMaxRate( i, -1, -1);
            }
        }

        public System.Drawing.Image GetBitmapImage(int snapshotmode = (int)UserPsapi.SnapShotMode.None) {
            // Returns null when capture is inhibited, when the device is ASR500, or when the
            // control for the device type is not hosted.
            if(this._InhibitGetBitmapImage == true){
                return null;
            }
            this.lOutLog.OutputLog("[CALL][usrViewWpf]" + "viewNum:" + this.viewNum.ToString() + " GetBitmapImage:[SnapShotExMode:" + snapshotmode.ToString() + "]" , CALRIVEX.Lib.WriteLog.LogLevel.TRACE);
            if(this.DeviceType == (int)UserView.DeviceType_ASR500){
                return null;
            }
            else if(this.DeviceType == (int)UserView.DeviceType_VISVR){
                // VISVR devices capture through the VIAPI control in windowsFormsHost3 and ignore
                // snapshotmode.
                if(this.windowsFormsHost3.Child != null){
                    return ((UserVIAPI)this.windowsFormsHost3.Child).SnapShot();
                }
            } else {
                if(this.windowsFormsHost1.Child != null){
                    ((UserPsapi)this.windowsFormsHost1.Child).SnapShotExMode = snapshotmode;
                    System.Drawing.Image bmp = ((UserPsapi)this.windowsFormsHost1.Child).getBitmapImage();
                    ((UserPsapi)this.windowsFormsHost1.Child).SnapShotExMode = (int)UserPsapi.SnapShotMode.None;
                    return bmp;
                }
            }
            return null;
        }
    }
}

/*
 * Builds the view in code: an outer border holds an auto-height information bar above an image
 * grid with three WindowsFormsHost children, and an alarm border and a button are layered over it.
 * Cropping works through the UserPsapi control hosted in windowsFormsHost1, which is the shared
 * state for every step here. CroppingStart scales the layout areas into that control's pixel size
 * and derives a reference rectangle from the first area. When fit mode is on, it shrinks that
 * rectangle to the base aspect ratio, then maps the crop areas into it and finally turns cropping
 * on. Each value is read from the control before it is written, so the setters and log lines run
 * only on a change. CroppingStop and SetVIImageSamplingSkip follow the same change-only rule for a
 * single value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RemoteTransObject;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.Drawing;
namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// usrViewWpf.xaml の相互作用ロジック
    /// </summary>
    public partial class UserView : UserControl, IDisposable
    {
        #region enum
        public enum InstallationMethodType { Ceiling, Wall, UpsideDown, Other };
        #endregion

        /// <summary>
        /// 画面レイアウト構築
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            UsrView = this;
            UsrView.SizeChanged += new SizeChangedEventHandler(UsrView_SizeChanged);

            viewBorder = new Border();
            AlarmBorder = new Border();
            Dummy_Button = new Button();
            Dummy_Button.Click += new RoutedEventHandler(Button_Click);

            InformationBar = new Grid();
            UsrViewTitle = new global::CALRIVEX.monitor.InformationBar.UserViewTitle();
            InformationBar.Children.Add(UsrViewTitle);

            ImageWindow = new Grid();
            windowsFormsHost1 = new WindowsFormsHost();
            windowsFormsHost2 = new WindowsFormsHost();
            windowsFormsHost3 = new WindowsFormsHost();
            ImageWindow.Children.Add(windowsFormsHost1);
            ImageWindow.Children.Add(windowsFormsHost2);
            ImageWindow.Children.Add(windowsFormsHost3);

            Grid viewGrid = new Grid();
            viewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(InformationBar, 0);
            Grid.SetRow(ImageWindow, 1);
            viewGrid.Children.Add(InformationBar);
            viewGrid.Children.Add(ImageWindow);
            viewBorder.Child = viewGrid;

            Grid rootGrid = new Grid();
            rootGrid.Children.Add(viewBorder);
            rootGrid.Children.Add(AlarmBorder);
            rootGrid.Children.Add(Dummy_Button);
            this.Content = rootGrid;
        }

        #region Cropping対応
        /// <summary>
        /// Crop切出し通知
        /// </summary>
        /// <param name="cropArea"></param>
        /// <param name="layoutArea"></param>
        public void CroppingStart(ClsCroppingBaseInfo[] cropArea, ClsCroppingBaseInfo[] layoutArea)
        {
            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart()", LogLevel.Info);

            // This is an explicit cast, so a null Child stays null and is stopped by the check
            // below, while a Child of any other type throws InvalidCastException.
            UserPsapi usrViewHdrl = (UserPsapi)this.windowsFormsHost1.Child;
            if (usrViewHdrl != null)
            {
                // ret keeps only the result of the latest UserPsapi setter, and it is used just
                // for logging.
                int ret = 0;
                ClsCroppingBaseInfo baseInfo = new ClsCroppingBaseInfo();
                // These hold the base size of layoutArea[0], which the fit correction uses as the
                // target aspect ratio, and they stay 0 when that entry is null.
                int psapiViewBaseWidth = 0;
                int psapiViewBaseHeight = 0;

                //UserPsapi座標基準ビューエリア取得
                int psapiViewWidth = usrViewHdrl.Width;
                int psapiViewHeight = usrViewHdrl.Height;

                this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " UserPsapi.Width:[" + psapiViewWidth.ToString() + "] UserPsapi.Height:[" + psapiViewHeight.ToString() + "]", LogLevel.Info);

                //レイアウトエリア設定(Large用)
                if (layoutArea != null)
                {
                    // The index i selects the drawing slot in UserPsapi, and null entries leave
                    // their slot's rectangle untouched.
                    for (int i = 0; i < layoutArea.Length; i++)
                    {
                        if (layoutArea[i] != null)
                        {
                            // Scales from the area's own base size to the control size. For
                            // example, X=100 and Y=50 on a 1920x1080 base with a 960x540 control
                            // give (50,25).
                            System.Windows.Point layoutAreaLT = ConvPointOnSizeRatio(new System.Windows.Point(layoutArea[i].X, layoutArea[i].Y),
                                                                        new System.Windows.Size(layoutArea[i].BaseWidth, layoutArea[i].BaseHeight),
                                                                            new System.Windows.Size(psapiViewWidth, psapiViewHeight));
                            // The bottom-right corner is X+Width and Y+Height, scaled the same
                            // way. For example, with Width 800 and Height 450 the point (900,500)
                            // becomes (450,250).
                            System.Windows.Point layoutAreaRB = ConvPointOnSizeRatio(new System.Windows.Point(layoutArea[i].X + layoutArea[i].Width, layoutArea[i].Y + layoutArea[i].Height),
                                                                        new System.Windows.Size(layoutArea[i].BaseWidth, layoutArea[i].BaseHeight),
                                                                            new System.Windows.Size(psapiViewWidth, psapiViewHeight));
                            // Math.Round has already made these values whole, so Convert.ToInt32
                            // only changes their type.
                            int startx = Convert.ToInt32(layoutAreaLT.X);
                            int starty = Convert.ToInt32(layoutAreaLT.Y);
                            int lastx = Convert.ToInt32(layoutAreaRB.X);
                            int lasty = Convert.ToInt32(layoutAreaRB.Y);
                            // This call comes before CropDrawRectLtX through CropDrawRectRbY are
                            // read, so the comparison uses slot i's current rectangle.
                            usrViewHdrl.GetCroppingDrawRect(i);
                            if ((startx != usrViewHdrl.CropDrawRectLtX) || (starty != usrViewHdrl.CropDrawRectLtY) || (lastx != usrViewHdrl.CropDrawRectRbX) || (lasty != usrViewHdrl.CropDrawRectRbY))
                            {
                                ret = usrViewHdrl.SetCroppingDrawRect(i, startx, starty, lastx, lasty);
                                this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart UserPsapi.SetCroppingDrawRect:[" +
                                    i.ToString() + "," + startx.ToString() + "," + starty.ToString() + "," + lastx.ToString() + "," + lasty.ToString() +
                                    "] ret:[" + ret.ToString() + "]", LogLevel.Info);
                            }

                            //一番最初の領域をユーザビュー基準サイズにする。
                            if (i == 0)
                            {
                                // In the example above, this gives a reference rectangle of X=50,
                                // Y=25, Width=400, Height=225 in control pixels.
                                baseInfo.X = startx;
                                baseInfo.Y = starty;
                                baseInfo.Width = lastx - startx;
                                baseInfo.Height = lasty - starty;
                                psapiViewBaseWidth = layoutArea[0].BaseWidth;
                                psapiViewBaseHeight = layoutArea[0].BaseHeight;
                            }
                        }
                    }
                }

                //切出しOSD有効無効設定
                if (layoutArea != null)
                {
                    // A second pass over every index, null ones included, so a slot whose entry is
                    // null gets mode 0 and present entries get mode 1.
                    for (int i = 0; i < layoutArea.Length; i++)
                    {
                        int mode = 0;
                        if (layoutArea[i] != null)
                        {
                            mode = 1;
                        }
                        usrViewHdrl.GetCroppingDrawEnabled(i);
                        if (usrViewHdrl.CropDrawMode != mode)
                        {
                            ret = usrViewHdrl.SetCroppingDrawEnabled(i, mode);
                            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart UserPsapi.SetCroppingDrawEnabled:[" + i.ToString() + "," + mode.ToString() + "] ret:[" + ret.ToString() + "]", LogLevel.Info);
                        }
                    }
                }

                //切出しエリア設定
                if (cropArea != null && (baseInfo.Width > 0 && baseInfo.Height > 0))
                {
                    //切出し映像領域補正
                    if (usrViewHdrl.PictureFitMode == 0)    //FitMode有効
                    {
                        // The integer divisions below throw DivideByZeroException when the base
                        // size is zero; the catch writes the exception to Trace and leaves
                        // baseInfo uncorrected.
                        try
                        {
                            // Comparing the two width/height ratios decides which side of the
                            // reference rectangle is trimmed, so the image area keeps the base
                            // aspect ratio and stays centred.
                            double layoutArea_Ratio = (double)baseInfo.Width / (double)baseInfo.Height;
                            double BasaArea_Ratio = (double)psapiViewBaseWidth / (double)psapiViewBaseHeight;
                            if (BasaArea_Ratio > layoutArea_Ratio)
                            {
                                // The base is wider than the rectangle, so height is trimmed. With
                                // a 1920x1080 base and a 400x400 rectangle, sa = 400 -
                                // 400*1080/1920 = 175, Y moves down by 87 (integer half) and
                                // Height becomes 225.
                                int sa = baseInfo.Height - (baseInfo.Width * psapiViewBaseHeight / psapiViewBaseWidth);
                                baseInfo.Y = baseInfo.Y + sa / 2;
                                baseInfo.Height = baseInfo.Height - sa;
                            }
                            else if (BasaArea_Ratio < layoutArea_Ratio)
                            {
                                // The base is narrower than the rectangle, so width is trimmed.
                                // With a 1920x1080 base and an 800x225 rectangle, sa = 800 -
                                // 225*1920/1080 = 400, X moves right by 200 and Width becomes 400.
                                int sa = baseInfo.Width - (baseInfo.Height * psapiViewBaseWidth / psapiViewBaseHeight);
                                baseInfo.X = baseInfo.X + sa / 2;
                                baseInfo.Width = baseInfo.Width - sa;
                            }
                        }
                        catch (System.Exception e)
                        {
                            Trace.WriteLine(e.ToString());
                        }
                    }

                    // The loop starts at 1, so cropArea[0] is never applied; index 0 of layoutArea
                    // only supplies the reference rectangle.
                    for (int i = 1; i < cropArea.Length; i++)
                    {
                        if (cropArea[i] != null)
                        {
                            //計算
                            System.Windows.Point cropAreaLT = ConvPointOnSizeRatio(new System.Windows.Point(cropArea[i].X, cropArea[i].Y),
                                                                                    new System.Windows.Size(cropArea[i].BaseWidth, cropArea[i].BaseHeight),
                                                                                        new System.Windows.Size(baseInfo.Width, baseInfo.Height));
                            // Crop corners are scaled from the crop's base size into the size of
                            // the reference rectangle, not into the whole control.
                            System.Windows.Point cropAreaRB = ConvPointOnSizeRatio(new System.Windows.Point(cropArea[i].X + cropArea[i].Width, cropArea[i].Y + cropArea[i].Height),
                                                                                    new System.Windows.Size(cropArea[i].BaseWidth, cropArea[i].BaseHeight),
                                                                                        new System.Windows.Size(baseInfo.Width, baseInfo.Height));
                            // The reference origin is added afterwards. For example, a crop of
                            // (960,540) with size 960x540 on a 1920x1080 base, in a rectangle at
                            // (0,87) sized 400x225, gives LT Y = Round(112.5) = 112 (ties go to
                            // even), so the result is (200,199) to (400,312).
                            int startx = Convert.ToInt32(cropAreaLT.X) + baseInfo.X;
                            int starty = Convert.ToInt32(cropAreaLT.Y) + baseInfo.Y;
                            int lastx = Convert.ToInt32(cropAreaRB.X) + baseInfo.X;
                            int lasty = Convert.ToInt32(cropAreaRB.Y) + baseInfo.Y;
                            // This loads slot i's current crop rectangle into CropRectLtX through
                            // CropRectRbY for the comparison that follows.
                            usrViewHdrl.GetCroppingRect(i);
                            //変更がある場合。
                            if ((startx != usrViewHdrl.CropRectLtX) || (starty != usrViewHdrl.CropRectLtY) || (lastx != usrViewHdrl.CropRectRbX) || (lasty != usrViewHdrl.CropRectRbY))
                            {
                                ret = usrViewHdrl.SetCroppingRect(i, startx, starty, lastx, lasty);
                                this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart UserPsapi.SetCroppingRect:[" +
                                    i.ToString() + "," + startx.ToString() + "," + starty.ToString() + "," + lastx.ToString() + "," + lasty.ToString() +
                                    "] ret:[" + ret.ToString() + "]", LogLevel.Info);
                            }
                        }
                    }
                }

                //変更がある場合のみセットする
                if (usrViewHdrl.CroppingEnabled != 1)
                {
                    // Enabling is the last step, after all rectangles and flags are written, and
                    // it runs even when both arrays are null, so a call with no areas still turns
                    // cropping on.
                    usrViewHdrl.CroppingEnabled = 1;
                    this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart UserPsapi.CroppingEnabled:[" +
                        1.ToString() + "]", LogLevel.Info);
                }
            }
            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStart() end", LogLevel.Info);
        }

        /// <summary>
        /// Crop切出し終了通知
        /// </summary>
        public void CroppingStop()
        {
            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStop()", LogLevel.Info);

            // The same cast and null handling as in CroppingStart, and the same hosted control.
            UserPsapi usrViewHdrl = (UserPsapi)this.windowsFormsHost1.Child;
            if (usrViewHdrl != null)
            {
                //変更がある場合のみセットする
                if (usrViewHdrl.CroppingEnabled != 0)
                {
                    usrViewHdrl.CroppingEnabled = 0;
                    // Logs the value read back from the control after the write.
                    this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStop UserPsapi.CroppingEnabled:[" + usrViewHdrl.CroppingEnabled.ToString() + "]", LogLevel.Info);
                }
            }
            this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " CroppingStop() end", LogLevel.Info);
        }

        /// <summary>
        /// ビューの基準位置を変換する
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="srcSize"></param>
        /// <param name="dstSize"></param>
        /// <returns></returns>
        private System.Windows.Point ConvPointOnSizeRatio(System.Windows.Point pos, System.Windows.Size srcSize, System.Windows.Size dstSize)
        {
            // Each axis is scaled by dst/src and rounded with Math.Round's default ties-to-even. A
            // zero source size gives Infinity or NaN, which the callers' Convert.ToInt32 rejects
            // with OverflowException.
            return new System.Windows.Point
            {
                X = Math.Round(pos.X * dstSize.Width / srcSize.Width),
                Y = Math.Round(pos.Y * dstSize.Height / srcSize.Height)
            };
        }
        #endregion

        /// <summary>
        /// iVision側に画像間引き通知する
        /// </summary>
        public void SetVIImageSamplingSkip(int val)
        {
            // Skipped entirely, with no write and no log, when userViAPI is null or already holds
            // this value.
            if (userViAPI != null && userViAPI.ImageSamplingSkip != val)
            {
                userViAPI.ImageSamplingSkip = val;
                this.lOutLog.OutputLog("[CALL][usrViewWpf]viewNum:" + this.viewNum.ToString() + " SetVIImageSamplingSkip[" + val.ToString() + "]", LogLevel.Info);
            }
        }
    }
}

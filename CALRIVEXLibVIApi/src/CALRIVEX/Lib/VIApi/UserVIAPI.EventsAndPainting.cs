/*
 * Turns internal events into outgoing notifications and paints decoded video frames for the
 * control. Most setEvent methods write a trace line. Each one returns early when its target is
 * null or its Enable property is off, and otherwise invokes the target with a newly built argument
 * object, catching and tracing any exception the invocation throws. On the video side,
 * ShowImageManageTask drains a pair of frame lists, paces frames by their timestamps and hands
 * each frame handle to DispImage or to a matching monitor entry. OnPaint and ShowImage then draw
 * that handle with Direct3D9, GDI+ or GDI around the CritDispImage section, and StopShowImage
 * cancels the tasks and frees any frames still buffered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Collections.Concurrent;

using UA = Videoinsight.LIB.UA;

namespace CALRIVEX.Lib.VIApi
{
    public partial class UserVIAPI : System.Windows.Forms.UserControl
    {
        #region ErrorReporting

        /// <summary>
        /// Returns the error code as an int on every path, so callers can return its result
        /// directly. The trace line is always written. The notification is raised only when cu is
        /// not null and ErrorEnable equals E_TRUE. The message sent is the enum name, followed by a
        /// space and str when str is not empty. IPAddr and the optional CameraIDs array are passed
        /// along unchanged.
        /// </summary>
        private int setEventError(ErrorType err, string str, uint[] CameraIDs = null)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventError");
            try
            {
                // A null or empty str gives the short trace form: numeric code, colon, enum name,
                // with no parenthesised detail.
                if (string.IsNullOrEmpty(str))
                {
                    Trace.WriteLine("CALRIVEX.Lib.VIApi Error occured : " + ((int)err).ToString() + " : " + err.ToString());
                }
                else
                {
                    Trace.WriteLine("CALRIVEX.Lib.VIApi Error occured : " + ((int)err).ToString() + " : " + err.ToString() + " (" + str + ")");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // Both early exits return the same code the caller passed in, so a missing or disabled
            // receiver changes nothing except that no event is sent.
            if (this.cu == null)
            {
                return (int)err;
            }

            if (ErrorEnable != (int)ErrorReportStatus.E_TRUE)
            {
                return (int)err;
            }

            string str2 = err.ToString();
            if (!string.IsNullOrEmpty(str))
            {
                str2 += " ";
                str2 += str;
            }
            try
            {
                // The argument object carries the numeric code alongside the composed text. An
                // exception thrown while invoking is traced and swallowed, so error reporting does
                // not throw out of this method.
                cu.Invoke(this, new ErrorArgs((int)err, str2, IPAddr, CameraIDs));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            CameraIDs = null;
            return (int)err;
        }
        #endregion
        #region MouseReporting


        /// <summary>
        /// Reports a wheel turn by reusing the mouse argument slots: the wheel delta, cast to
        /// short, travels in the button slot, and state describes which buttons are held at the
        /// moment of the call. For example, a delta of 120 with only the left button held gives
        /// state MOUSE_LEFT_PRESSED and button 120.
        /// </summary>
        private void setEventMouseWheel(MouseEventArgs e)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventMouseWheel");
            if (this.db == null)
            {
                return;
            }

            if (MouseWheelEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short shift = this.ToMouseEventShiftType();
            short button = (short)e.Delta;
            short state = 0;
            // State comes from the static Control.MouseButtons, the current global button state,
            // not from e.Button. Left plus right is tested first, because the single-button
            // branches would otherwise match it. Any other combination reports the first single
            // match in the order left, right, middle, so left plus middle reports
            // MOUSE_LEFT_PRESSED. With no button held, state stays 0.
            if ((Control.MouseButtons & MouseButtons.Left) != 0 && (Control.MouseButtons & MouseButtons.Right) != 0)
            {
                state = (short)MouseStateType.MOUSE_BOTH_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Left) != 0)
            {
                state = (short)MouseStateType.MOUSE_LEFT_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Right) != 0)
            {
                state = (short)MouseStateType.MOUSE_RIGHT_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Middle) != 0)
            {
                state = (short)MouseStateType.MOUSE_MIDDLE_PRESSED;
            }
            try
            {
                db.Invoke(this, new MouseArgs(state, shift, button, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Same argument layout as the wheel report, but it writes no trace line. The button slot
        /// is always 0 and the held buttons go in state.
        /// </summary>
        private void setEventMouseMove(MouseEventArgs e)
        {
            if (this.dc == null)
            {
                return;
            }

            if (MouseMoveEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short shift = this.ToMouseEventShiftType();
            short button = 0;
            short state = 0;
            // Uses the same priority order as the wheel report, so both reports give the same
            // state for the same held buttons.
            if ((Control.MouseButtons & MouseButtons.Left) != 0 && (Control.MouseButtons & MouseButtons.Right) != 0)
            {
                state = (short)MouseStateType.MOUSE_BOTH_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Left) != 0)
            {
                state = (short)MouseStateType.MOUSE_LEFT_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Right) != 0)
            {
                state = (short)MouseStateType.MOUSE_RIGHT_PRESSED;
            }
            else if ((Control.MouseButtons & MouseButtons.Middle) != 0)
            {
                state = (short)MouseStateType.MOUSE_MIDDLE_PRESSED;
            }
            try
            {
                dc.Invoke(this, new MouseArgs(state, shift, button, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Reports a button press. Here the first slot holds the button converted from e by
        /// ToMouseEventButtonType, and the third slot is fixed at 0. This differs from the wheel
        /// and move reports, where the first slot is the held-button state.
        /// </summary>
        private void setEventMouseDown(MouseEventArgs e)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventMouseDown");
            if (this.cv == null)
            {
                return;
            }

            if (MouseDownEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short button = this.ToMouseEventButtonType(e);
            short shift = this.ToMouseEventShiftType();
            try
            {
                cv.Invoke(this, new MouseArgs(button, shift, 0, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Release counterpart of setEventMouseDown, with the same slot layout and MouseUpEnable as
        /// its switch.
        /// </summary>
        private void setEventMouseUp(MouseEventArgs e)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventMouseUp");
            if (this.cw == null)
            {
                return;
            }

            if (MouseUpEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short button = this.ToMouseEventButtonType(e);
            short shift = this.ToMouseEventShiftType();
            try
            {
                cw.Invoke(this, new MouseArgs(button, shift, 0, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Same slot layout as press and release, gated by ClickEnable.
        /// </summary>
        private void setEventClick(MouseEventArgs e)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventClick");
            if (this.cz == null)
            {
                return;
            }

            if (ClickEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short button = this.ToMouseEventButtonType(e);
            short shift = this.ToMouseEventShiftType();
            try
            {
                cz.Invoke(this, new MouseArgs(button, shift, 0, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Double-click counterpart of setEventClick, gated by DblclickEnable, with button and
        /// shift converted the same way.
        /// </summary>
        private void setEventDblClk(MouseEventArgs e)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventDblClk");
            if (this.da == null)
            {
                return;
            }

            if (DblclickEnable != (int)MouseReportStatus.MOUSE_REPORT_TRUE)
            {
                return;
            }

            int x = e.X;
            int y = e.Y;
            short button = this.ToMouseEventButtonType(e);
            short shift = this.ToMouseEventShiftType();
            try
            {
                da.Invoke(this, new MouseArgs(button, shift, 0, x, y));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        #endregion
        #region VAPIConnectAPIReporting

        /// <summary>
        /// PlayStatus is updated before the null and enable checks, so the property holds the
        /// latest status even when no notification goes out.
        /// </summary>
        private void setEventPlayStatus(PlayStatusArgs.statusValue st)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventPlayStatus[" + st.ToString() + "]");
            PlayStatus = (int)st;
            if (this.dd == null)
            {
                return;
            }

            if (PlayStatusEnable != (int)PlayStatusReportStatus.E_TRUE)
            {
                return;
            }

            try
            {
                dd.Invoke(this, new PlayStatusArgs((int)st));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// PSAPIPlayStatus is stored before any check, as in setEventPlayStatus. camid is passed
        /// through unchanged with the status.
        /// </summary>
        private void setEventPSAPIPlayStatus(PSAPIPlayStatusArgs.StatusValue st, uint camid)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventPSAPIPlayStatus[" + st.ToString() + "," + camid.ToString() + "]");
            PSAPIPlayStatus = (int)st;
            if (this.de == null)
            {
                return;
            }

            if (PSAPIPlayStatusEnable != (int)PSAPIPlayStatusReportStatus.E_TRUE)
            {
                return;
            }

            try
            {
                de.Invoke(this, new PSAPIPlayStatusArgs((int)st, camid));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Both dates are formatted before any check, so the trace line always shows them.
        /// DateTime.MinValue marks an absent date and becomes an empty string. Otherwise the
        /// YYYYMMDDHHMMSS format is used, and if formatting throws, the default ToString output is
        /// the fallback.
        /// </summary>
        private void setEventRecordStatus(RecordStatus.recTypeValue st, DateTime recDT, DateTime nextRecDT)
        {
            string strRec = "";
            string strNext = "";
            if (recDT != DateTime.MinValue)
            {
                try
                {
                    strRec = recDT.ToString(YYYYMMDDHHMMSS);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventRecordStatus  Exception caught. [" + ex.ToString() + "] ");
                    strRec = recDT.ToString();
                }
            }
            if (nextRecDT != DateTime.MinValue)
            {
                try
                {
                    strNext = nextRecDT.ToString(YYYYMMDDHHMMSS);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventRecordStatus  Exception caught. [" + ex.ToString() + "] ");
                    strNext = nextRecDT.ToString();
                }
            }
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventRecordStatus  [" + st.ToString() + "," + strRec + "," + strNext + "]");

            if (this.df == null)
            {
                return;
            }

            if (RecordStatusEnable != (int)RecordStatusReportStatus.E_TRUE)
            {
                return;
            }

            try
            {
                // The record type is widened to long and both companion long values are passed as
                // 0, so only the two formatted strings carry the times.
                df.Invoke(this, new RecordStatus((long)st,
                                                   strRec, (long)0,
                                                   strNext, (long)0));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// audio defaults to 0 when a caller omits it, and it is passed through unchanged next to
        /// the status code.
        /// </summary>
        private void setEventDownloadStatus(DownloadStatus.statusValue st, int audio = 0)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventDownloadStatus");
            if (this.dg == null)
            {
                return;
            }

            if (DownloadStatusEnable != (int)DownloadStatusReportStatus.STATUS_TRUE)
            {
                return;
            }

            try
            {
                dg.Invoke(this, new DownloadStatus((int)st, audio));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Builds an AlarmType from the raw alarm fields and raises it. camera must not be null,
        /// because its Length is read outside the try block, so a null array throws out of this
        /// method.
        /// </summary>
        private void setEventAlarm(int param, int value, uint length,
                                    uint[] camera, int time, ushort ms, byte type, byte flags, uint trigger, int time_end, ushort ms_end)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventAlarm");
            if (this.dh == null)
            {
                return;
            }

            if (AlarmEnable != (int)AlarmEventReportStatus.E_TRUE)
            {
                return;
            }

            // camstatus gets one zeroed slot per camera, so the status array handed to the alarm
            // object matches the camera array in length.
            int[] camstatus = new int[camera.Length];
            AlarmType at = new AlarmType(param, value, length,
                                         camera, time, ms, type, flags, trigger, time_end, ms_end, camstatus);
            try
            {
                dh.Invoke(this, at);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            camstatus = null;
            at = null;
        }
        /// <summary>
        /// Wraps the search status code in a SearchStatus and raises it only when di is not null
        /// and SearchStatusEnable equals E_TRUE.
        /// </summary>
        private void setEventSearchStatus(SearchStatus.SearchStatusType st)
        {
            Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.setEventSearchStatus");
            if (this.di == null)
            {
                return;
            }

            if (SearchStatusEnable != (int)SearchStatusReportStatus.E_TRUE)
            {
                return;
            }

            try
            {
                di.Invoke(this, new SearchStatus((int)st));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Draws one frame handle into WindowHandle. It first builds OSD entries from the current
        /// title table, then tries the renderer chosen by _DispMode. Direct3D9 returns on success,
        /// the GDI+ branch returns after its attempt whatever the outcome, and every other path
        /// ends in the GDI renderer.
        /// </summary>
        private void ShowImage(IntPtr hdc, IntPtr WindowHandle, ref IntPtr hBmp)
        {
            // Debug timing: when DebuggingShowImageCallInterval is N > 0, the gap since the
            // previous call is appended to strShowImage, and the collected list is traced every N
            // calls. With N = 3 and gaps of 33, 34 and 32 ms, one trace line lists those three
            // values and the counter resets.
            if(DebuggingShowImageCallInterval > 0)
            {
                swShowImage.Stop();
                strShowImage += swShowImage.ElapsedMilliseconds.ToString();
                strShowImage += ", ";
                cntShowImage++;
                if (cntShowImage >= DebuggingShowImageCallInterval)
                {
                    Trace.WriteLine("ShowImage call interval [ms] : " + strShowImage);
                    strShowImage = string.Empty;
                    cntShowImage = 0;
                }
                swShowImage.Restart();
            }
            // OSD entries are rebuilt on every call, so a title change shows on the next frame.
            // GetOSDInfoArray never returns null, so osdInfos.Length below is read without a
            // check.
            Dictionary<Int32, TitleOperaionInfo> toiTable = GetTitleOperationInfo();
            UA.OSDInfo[] osdInfos = GetOSDInfoArray(toiTable);

            if (_DispMode == (int)DispModeType.Direct3D9)
            {
                try
                {
                    // A false result means the Direct3D object, the present parameters or the
                    // device could not be created, or drawing threw. Either way control drops to
                    // the GDI path below, as it also does when an exception escapes here.
                    bool drawingDirectXResult = ShowImageDirectXGraphics(WindowHandle, hdc, ref hBmp, osdInfos);
                    if (drawingDirectXResult)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            else if (_DispMode == (int)DispModeType.GDIplus)
            {
                // The whole GDI+ composition holds CritDispImage, the same section
                // ShowImageManageTask enters before it deletes or replaces DispImage, so a
                // replacement cannot overlap this copy of the frame.
                UA.EnterCriticalSection(ref CritDispImage);
                try
                {
                    // Composition is double-buffered. The frame and text are drawn into bmp, which
                    // is sized to the client area, and only the finished bitmap is copied to the
                    // window in a single DrawImage call.
                    Graphics g = Graphics.FromHwnd(WindowHandle);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
                    Control ctrl = Control.FromHandle(WindowHandle);
                    Bitmap bmp = new Bitmap(ctrl.ClientSize.Width, ctrl.ClientSize.Height, g); // ここはGraphicsのフォーマットに合わせる
                    Graphics g2 = Graphics.FromImage(bmp);
                    g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;// このパターンでは Graphics.FromImage しないとだめ。 | g2.DrawImage(のImageに対してFromImageしてもだめっぽい
                    Bitmap bmp2 = Image.FromHbitmap(hBmp);

                    //レイアウトの大きさ
                    var cx = ctrl.ClientSize.Width;
                    var cy = ctrl.ClientSize.Height;
                    //bmp2の大きさ
                    var x = bmp2.Width;
                    var y = bmp2.Height;
                    //描画先を計算
                    var dx = 0;
                    var dy = 0;
                    var dw = cx;
                    var dh = cy;
                    //OSD情報を描画(とりあえず固定)
                    string testStr = "これはGDI+で描画してます。";
                    Font font = new Font("メイリオ", 20);
                    SizeF sizeF = g2.MeasureString(testStr, font);
                    var pt = new Point(0, 0);

                    // Fit mode 0 keeps the aspect ratio: the target rectangle is centred and the
                    // bars around it are filled black. Any other fit mode keeps dx, dy, dw and dh
                    // at 0, 0 and the client size, so the frame is stretched to fill the area.
                    if (_PictureFitMode == 0)
                    {
                        //描画先の場所を算出して、画像以外の箇所を塗りつぶす
                        CalcKeepRatioPosSize(x, y, cx, cy, out dx, out dy, out dw, out dh);
                        // A Region built with no arguments is infinite, so excluding the image
                        // rectangle from it leaves exactly the surrounding bars to fill.
                        Region rect1 = new Region();
                        Region rect2 = new Region(new Rectangle(dx, dy, dw, dh));
                        rect1.Exclude(rect2);
                        g2.FillRegion(Brushes.Black, rect1);
                        rect1.Dispose();
                        rect2.Dispose();
                    }
                    //画像を描画
                    g2.DrawImage(bmp2, dx, dy, dw, dh);
                    // The text is a fixed sample string in a fixed font, drawn at the top-left
                    // corner after the image so it stays on top of it.
                    g2.DrawString(testStr, font, Brushes.Orange, pt.X, pt.Y);

                    g.DrawImage(bmp, 0, 0);

                    bmp.Dispose();
                    g.Dispose();
                    g2.Dispose();
                    font.Dispose();
                    bmp2.Dispose();
                    g.Dispose();

                }
                catch(Exception ex)
                {
                    Trace.WriteLine("GDI+: " + ex.ToString());
                }
                finally
                {
                    UA.LeaveCriticalSection(ref CritDispImage);
                }
                return;
            }
            // DispModeが以下の場合はGDIで描画
            // - DirectVideo(3) 以上の場合
            // - DirectXGraphicsで描画失敗
            // - GDI+で描画失敗
            try
            {
                // releaseRequired is passed by reference to DrawGDI together with the section
                // itself. When it comes back true, this code does not leave CritDispImage; the
                // finally leaves the section only when it is still false. A zero hBmp skips
                // drawing, and the section is left at once.
                int ret = 0;
                bool releaseRequired = false;
                try
                {
                    UA.EnterCriticalSection(ref CritDispImage);
                    if (hBmp != System.IntPtr.Zero)
                    {
                        ret = UA.GDI.DrawGDI(WindowHandle, hdc, hBmp, _PictureFitMode, osdInfos, osdInfos.Length, ref CritDispImage, ref releaseRequired);
                    }
                }
                finally
                {
                    if (false == releaseRequired)
                    {
                        UA.LeaveCriticalSection(ref CritDispImage);
                    }
                }
                // A non-zero return from DrawGDI is only traced, and the frame is not drawn again.
                if (ret != 0)
                {
                    Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.ShowImage() : GDI drawing error[" + ret + "].");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // Reaching this point in any mode other than GDI, including after a failed Direct3D9
            // attempt, sets the mode to GDI. Later calls then skip the Direct3D9 attempt until
            // _DispMode is changed again.
            if (_DispMode != (int)DispModeType.GDI)
            {
                Trace.WriteLine("CALRIVEX.Lib.VIApi.UserVIAPI.ShowImage()  Change DispImage property DirectXGraphics => GDI (1 -> 0 ).");
                _DispMode = (int)DispModeType.GDI;
            }
        }

        /// <summary>
        /// Draws with Direct3D9 using per-window state cached in DirectXGraphicsInfoTable. The
        /// whole method holds lockObjDrawingDirectX, so device creation and resets for different
        /// windows never run at the same time. It returns false when the Direct3D object, the
        /// present parameters or the device cannot be created, or when drawing throws. Otherwise it
        /// returns true, including when hBmp is zero and nothing is drawn.
        /// </summary>
        private bool ShowImageDirectXGraphics(IntPtr hWnd, IntPtr hDC, ref IntPtr hBmp, UA.OSDInfo[] osd)
        {
            object lockThis = null;
            bool lockTaken = false;
            try
            {
                // lockThis records the object actually locked, so the finally releases that same
                // object. Monitor.Enter sets lockTaken only once the lock is held.
                Monitor.Enter(lockThis = lockObjDrawingDirectX, ref lockTaken);
                // The first call for a window adds a fresh D3D9Info. The steps below create
                // whichever of its handles are still IntPtr.Zero.
                if (!DirectXGraphicsInfoTable.ContainsKey(hWnd))
                {
                    DirectXGraphicsInfoTable.Add(hWnd, new D3D9Info());
                }

                D3D9Info info = DirectXGraphicsInfoTable[hWnd];

                UA.RECT rc = new UA.RECT();
                UA.GetClientRect(hWnd, out rc);
                int Width = rc.right - rc.left;
                int Height = rc.bottom - rc.top;
                if (info.pDevice != System.IntPtr.Zero)
                {
                    // A change in client size releases the off-screen surface, the device and the
                    // Direct3D object. The next block creates a new device sized to the window
                    // whenever info.pDevice is zero after that release. For example, resizing from
                    // 640x480 to 800x600 leads to one release and one rebuild on the next frame.
                    if (info.lastWidth != Width || info.lastHeight != Height)
                    {
                        UA.D3D9.ReleaseDirectXGraphics(ref info.pOffScreen,
                                               ref info.pDevice,
                                               ref info.pD3D9);
                    }
                }
                if (info.pDevice == System.IntPtr.Zero)
                {
    System.Diagnostics.Trace.WriteLine("Create Direct3DDevice");
                    // The Direct3D object and the present parameters are created only when missing
                    // and then reused. Each failure returns false at once, which sends ShowImage
                    // to its GDI fallback.
                    if (info.pD3D9 == System.IntPtr.Zero)
                    {
                        info.pD3D9 = UA.D3D9.InitDirectXGraphics();
                        if (info.pD3D9 == System.IntPtr.Zero)
                        {
                            //Failed InitDirectXGraphics
                            return false;
                        }
                    }
                    if (info.pD3DPresent == System.IntPtr.Zero)
                    {
                        info.pD3DPresent = UA.D3D9.GetD3DPresentParameters();
                        if (info.pD3DPresent == System.IntPtr.Zero)
                        {
                            //Failed GetD3DPresentParameters
                            return false;
                        }
                    }

                    info.pDevice = UA.D3D9.CreateD3DDevice(ref info.pD3D9,
                                                            info.pD3DPresent,
                                                            hWnd,
                                                            (uint)Width,
                                                            (uint)Height);

                    if (info.pDevice == System.IntPtr.Zero)
                    {
                        //Failed CreateDevice
                        return false;
                    }
                }

                // The size is stored only once a device exists, and it is what the next call
                // compares against to decide whether to reset.
                info.lastWidth = Width;
                info.lastHeight = Height;

                try
                {
                    // Same section protocol as the GDI path: when DrawDirectXGraphics sets
                    // releaseRequired, this code skips LeaveCriticalSection. d3dlost is passed by
                    // reference along with the device, so the callee can both read and update it.
                    bool releaseRequired = false;
                    try
                    {
                        UA.EnterCriticalSection(ref CritDispImage);
                        if (hBmp != System.IntPtr.Zero)
                        {
                            UA.D3D9.DrawDirectXGraphics(
                                     hDC,
                                     ref d3dlost,
                                     info.pDevice,
                                     ref info.pOffScreen,
                                     info.pD3DPresent,
                                     hBmp,
                                     _PictureFitMode,
                                    osd, osd.Length,
                                     ref CritDispImage, ref releaseRequired);
                        }
                    }
                    finally
                    {
                        if (false == releaseRequired)
                        {
                            UA.LeaveCriticalSection(ref CritDispImage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while drawing returns false, and the outer finally still
                    // releases the monitor lock.
                    Trace.WriteLine(ex.ToString());
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockThis);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Paints through the BeginPaint and EndPaint calls on this.Handle. The live frame is drawn
        /// only when there are no monitor entries and viServer is set. With monitor entries, with
        /// no server, or before any frame has arrived, ShowDummyImage draws instead.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            UA.PAINTSTRUCT ps = new UA.PAINTSTRUCT();
            UA.BeginPaint(this.Handle, out ps);
            if ((MonitorInfoList.Count < 1) && (viServer != null))
            {
                if (DispImage != System.IntPtr.Zero)
                {
                    // Drawing uses a separate DC obtained from GetDC, released straight after
                    // ShowImage and still inside the paint pair.
                    IntPtr dspdc = UA.GetDC(this.Handle);
                    ShowImage(dspdc, this.Handle, ref DispImage);
                    UA.ReleaseDC(this.Handle, dspdc);
                }
                else
                {
                    ShowDummyImage(this.Handle);
                }
            }
            else
            {
                ShowDummyImage(this.Handle);
            }
            UA.EndPaint(this.Handle, ref ps);
        }

        /// <summary>
        /// Left empty so WinForms does not clear the client area before OnPaint draws.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Fits an image into an area without distorting it. It first tries the full area height,
        /// uses the full width instead if the resulting width overflows, and then centres the
        /// result. Example: 640x480 into 800x400 gives a ratio of 0.75, w = 533, h = 400, x = 133,
        /// y = 0. Into 800x800 the width 1066 overflows, so w = 800, h = 600, x = 0, y = 100.
        /// </summary>
        private void CalcKeepRatioPosSize(int imgW, int imgH, int areaW, int areaH, out int x, out int y, out int w, out int h)
        {
            var aspectRatio = (double)imgH / (double)imgW;//縦÷横
            w = (int)((double)areaH / aspectRatio);
            h = areaH;
            if (w > areaW)
            {
                w = areaW;
                h = (int)((double)areaW * aspectRatio);
            }
            //描画先の場所を決める。
            x = (areaW - w) / 2;
            y = (areaH - h) / 2;
        }

        /// <summary>
        /// Chooses the title table used for OSD. With no monitor entries, the control's own
        /// TitleOperationInfoTable is used. Otherwise it is the table of the entry whose Current
        /// flag is true, and when several are current the last one wins. If none is current the
        /// result is null, which GetOSDInfoArray turns into an empty array.
        /// </summary>
        private Dictionary<Int32, TitleOperaionInfo> GetTitleOperationInfo()
        {
            Dictionary<Int32, TitleOperaionInfo> toiTable = null;
            if (MonitorInfoList.Count < 1)
            {
                toiTable = TitleOperationInfoTable;
            }
            else
            {
                for (int i = 0; i < MonitorInfoList.Count; i++)
                {
                    MonitorInfoInternal info = MonitorInfoList[i];
                    if (true == info.BaseInfo.Current)
                    {
                        toiTable = info.TitleOperationInfoTable;
                    }
                }
            }
            return toiTable;
        }

        /// <summary>
        /// Copies each title entry into a UA.OSDInfo, taking the text and font lengths from the
        /// strings. The array is sized from the table's count, and the idx guard stops the copy if
        /// enumeration yields more values than that. An exception during the copy, such as one from
        /// a null text or font, is traced, and the partly filled array is returned with its
        /// remaining slots at their default values.
        /// </summary>
        private UA.OSDInfo[] GetOSDInfoArray(Dictionary<Int32, TitleOperaionInfo> toiTable)
        {
            UA.OSDInfo[] osdInfos = null;
            if (toiTable != null && toiTable.Count > 0)
            {
                try
                {
                    osdInfos = new UA.OSDInfo[toiTable.Count];
                    int idx = 0;
                    foreach (TitleOperaionInfo info in toiTable.Values)
                    {
                        if (idx >= osdInfos.Length) break;
                        osdInfos[idx].text = info.text;
                        osdInfos[idx].textLen = info.text.Length;
                        osdInfos[idx].xPosition = info.xPosition;
                        osdInfos[idx].yPosition = info.yPosition;
                        osdInfos[idx].align = info.align;
                        osdInfos[idx].font = info.font;
                        osdInfos[idx].fontLen = info.font.Length;
                        osdInfos[idx].fontSize = info.fontSize;
                        osdInfos[idx].foreColor = info.foreColor;
                        osdInfos[idx].borderColor = info.borderColor;
                        osdInfos[idx].style = info.style;
                        osdInfos[idx].baseAreaWidth = 640;
                        osdInfos[idx].baseAreaHeight = 480;
                        //  UDP OSD GetOSD APIと合わせ、
                        //  drawArea の 640x480 を基準とした座標のまま UA.OSDInfo に設定するよう変更(2021/05/31)
                        osdInfos[idx].drawAreaWidth = 640;
                        osdInfos[idx].drawAreaHeight = 480;
                        idx++;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            // A null or empty table yields a zero-length array rather than null, so the renderers
            // can pass osdInfos.Length directly.
            if (osdInfos == null)
            {
                osdInfos = new UA.OSDInfo[0];
            }
            return osdInfos;
        }

        /// <summary>
        /// Stops frame display. It cancels the monitoring task's token, then the drawing task's
        /// token, each with a wait capped at 100 ms. It then disposes and clears both sources and
        /// frees every buffered frame handle. Calling it again skips both cancellations, because
        /// each source is set to null after disposal.
        /// </summary>
        private void StopShowImage()
        {
            //ShowImage監視用Taskに終了要求を送信
            if (ctsShowImageManageTask != null)
            {
                try
                {
                    // Cancel(true) rethrows the first exception from a registered callback. Any
                    // exception here is swallowed, so the Dispose below still runs.
                    ctsShowImageManageTask.Cancel(true);
                    CancellationToken ctShowImageManageTask = ctsShowImageManageTask.Token;
                    ctShowImageManageTask.WaitHandle.WaitOne(100);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
                ctsShowImageManageTask.Dispose();
                ctsShowImageManageTask = null;
            }

            //描画Taskに終了要求を送信
            if (ctsShowImageTask != null)
            {
                try
                {
                    ctsShowImageTask.Cancel(true);
                    CancellationToken ctShowImageTask = ctsShowImageTask.Token;
                    ctShowImageTask.WaitHandle.WaitOne(100);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
                ctsShowImageTask.Dispose();
                ctsShowImageTask = null;
            }

            //フレームバッファの解放
            bool lockTaken = false;
            object lockThis = null;
            try
            {
                // The lists are emptied under lockObjFrameBuffersSwitch, the same lock
                // ShowImageManageTask holds while it removes a frame from a list. Each handle is
                // deleted and the entry's frame field is zeroed before its list is cleared.
                Monitor.Enter(lockThis = lockObjFrameBuffersSwitch, ref lockTaken);
                foreach (List<FrameInfo> list in FrameBuffers)
                {
                    foreach (FrameInfo frameInfo in list)
                    {
                        IntPtr p = frameInfo.frame;
                        UA.DeleteObject(frameInfo.frame);
                        frameInfo.frame = IntPtr.Zero;
                    }
                    list.Clear();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockThis);
                }
            }
        }

        /// <summary>
        /// Consumer loop for the two frame lists in FrameBuffers. FrameBuffersAccessibleIdx picks
        /// the list being drained. When that list is empty, the loop switches to the other list if
        /// it holds frames, and otherwise waits briefly. Frames are taken one at a time from the
        /// front, paced by their timestamps, and handed to DispImage or to matching monitor
        /// entries, after which areShowImage is set. It runs until ct is cancelled, and an
        /// exception in any pass is traced before the loop continues.
        /// </summary>
        private void ShowImageManageTask(CancellationToken ct, IntPtr hWnd)
        {
            Trace.WriteLine("UserVIAPI.ShowImageManageTask Start");
            DateTime prevFrameTime = DateTime.MinValue;
            Stopwatch sw = new Stopwatch();
            long swTotalMilliSec = 0;

            while (false == ct.IsCancellationRequested)
            {
                try
                {
                    // This first count check reads the current list without the lock. The lock is
                    // taken only to record the index, and again for each removal.
                    if (FrameBuffers[FrameBuffersAccessibleIdx].Count > 0)
                    {
                        int openedIdx = 0;
                        bool lockTaken = false;
                        object lockThis = null;
                        try
                        {
                            Monitor.Enter(lockThis = lockObjFrameBuffersSwitch, ref lockTaken);
                            // openedIdx remembers which list this pass started on, so a later
                            // mismatch means the lists were switched while draining.
                            openedIdx = FrameBuffersAccessibleIdx;
                        }
                        finally
                        {
                            if (true == lockTaken)
                            {
                                Monitor.Exit(lockThis);
                            }
                        }
                        while (FrameBuffers[FrameBuffersAccessibleIdx].Count > 0)
                        {
                            if (ct.IsCancellationRequested) break;

                            //バッファ切り替わり検出
                            if (openedIdx != FrameBuffersAccessibleIdx)
                            {
                                // On a switch the pacing anchor is cleared, so the next frame is
                                // shown without delay and starts a new timeline.
                                Trace.WriteLine("switch buffer detected.");
                                prevFrameTime = DateTime.MinValue;
                                sw.Stop();
                                sw.Reset();
                                break; //CancellationTokenをチェックするため最外周のループに戻る
                            }

                            // releaseInMonitorLocked becomes true when this frame emptied the
                            // list. It then moves the pacing anchor to this frame and ends the
                            // inner loop after drawing.
                            bool releaseInMonitorLocked = false;
                            // The fields are copied out of the list entry under the lock, so the
                            // entry can be removed and the lock released before the slower pacing
                            // and drawing steps.
                            FrameInfo frameInfo = new FrameInfo();
                            lockTaken = false;
                            try
                            {
                                Monitor.Enter(lockThis = lockObjFrameBuffersSwitch, ref lockTaken);
                                if (FrameBuffers[FrameBuffersAccessibleIdx].Count > 0)
                                {
                                    FrameInfo frameInfoQ = FrameBuffers[FrameBuffersAccessibleIdx][0];
                                    frameInfo.frame = frameInfoQ.frame;
                                    frameInfo.frameTime = frameInfoQ.frameTime;
                                    frameInfo.cameraID = frameInfoQ.cameraID;
                                    frameInfo.width = frameInfoQ.width;
                                    frameInfo.height = frameInfoQ.height;
                                    FrameBuffers[FrameBuffersAccessibleIdx].RemoveAt(0);
                                    if (FrameBuffers[FrameBuffersAccessibleIdx].Count == 0)
                                    {
                                        releaseInMonitorLocked = true;//退出時に、Monitor.Exit()を実行してほしい。
                                    }
                                }
                                else
                                {
                                    //バッファに残りがなくなった場合は、次の処理を実行させない。
                                    break;
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(lockThis);
                                }
                            }

                            //ミリ秒精度でスリープ
                            if (prevFrameTime != DateTime.MinValue)
                            {
                                //前フレームとのフレーム時刻差 と経過時間を算出
                                int diff = (int)(frameInfo.frameTime - prevFrameTime).TotalMilliseconds;
                                swTotalMilliSec = sw.ElapsedMilliseconds;
                                // Pacing is measured against an anchor rather than the previous
                                // frame: prevFrameTime and sw are reset only on the first frame or
                                // when a list runs dry. diff is therefore this frame's offset from
                                // the anchor, sw is the real time elapsed since it, and the
                                // shortfall is slept. Example: a frame 66 ms after the anchor,
                                // with 40 ms already elapsed, sleeps 26 ms.
                                int requiredSleepSec = (int)(diff - swTotalMilliSec);

                                // When DebuggingFrameTimeDiffAndSleep is N > 0, each diff and its
                                // requested sleep are collected as diff(sleep) and traced every N
                                // frames.
                                if (DebuggingFrameTimeDiffAndSleep > 0)
                                {
                                    strFrameTimeDiffAndSleep += diff;
                                    strFrameTimeDiffAndSleep += "(" + requiredSleepSec + ")";
                                    strFrameTimeDiffAndSleep += ",";
                                    cntFrameTimeDiffAndSleep++;
                                    if (cntFrameTimeDiffAndSleep >= DebuggingFrameTimeDiffAndSleep)
                                    {
                                        Trace.WriteLine("ShowImageManageTask frame diff(sleep req) : " + strFrameTimeDiffAndSleep);
                                        strFrameTimeDiffAndSleep = string.Empty;
                                        cntFrameTimeDiffAndSleep = 0;
                                    }
                                }

                                if (DebuggingSleepingTime > 0)
                                {
                                    swSleepingTime.Restart();
                                }

                                // A shortfall over 2000 ms is not slept, and a zero or negative
                                // one means the frame is already due or late. Both cases are only
                                // traced, and the frame is shown at once.
                                if (requiredSleepSec > 2000)
                                {
                                    Trace.WriteLine("not call Sleep(" + requiredSleepSec + ")(diff:" + diff + ",elapsed:" + swTotalMilliSec + ")");
                                }
                                else if (requiredSleepSec > 0)
                                {
                                    // usleep receives the millisecond shortfall multiplied by
                                    // 1000.
                                    UA.Func.usleep(requiredSleepSec * 1000);
                                }
                                else
                                {
                                    Trace.WriteLine("not call Sleep(" + requiredSleepSec + ")(diff:" + diff + ",elapsed:" + swTotalMilliSec + ")");
                                }

                                if (DebuggingSleepingTime > 0)
                                {
                                    swSleepingTime.Stop();
                                    strSleepingTime += swSleepingTime.ElapsedMilliseconds;
                                    strSleepingTime += "(" + requiredSleepSec + ")";
                                    strSleepingTime += ", ";
                                    cntSleepingTime++;
                                    if (cntSleepingTime >= DebuggingSleepingTime)
                                    {
                                        Trace.WriteLine("SleepingTime (reqired) [ms] : " + strSleepingTime);
                                        strSleepingTime = string.Empty;
                                        cntSleepingTime = 0;
                                    }
                                }

                                // The anchor moves only when this frame emptied the list, so
                                // frames arriving later are timed from this one.
                                if (releaseInMonitorLocked)
                                {
                                    prevFrameTime = frameInfo.frameTime;
                                    sw.Restart();
                                }
                            }
                            else
                            {
                                //初回映像受信
                                prevFrameTime = frameInfo.frameTime;
                                sw.Restart();
                            }

                            // With no monitor entries, the frame becomes the control's single
                            // DispImage. The old handle is deleted and replaced inside
                            // CritDispImage, so the swap cannot overlap a draw that holds the same
                            // section.
                            if (MonitorInfoList.Count < 1)
                            {
                                //映像描画
                                try
                                {
                                    UA.EnterCriticalSection(ref CritDispImage);
                                    if (DispImage != System.IntPtr.Zero)
                                    {
                                        UA.DeleteObject(DispImage);
                                        DispImage = System.IntPtr.Zero;
                                    }
                                    DispImage = frameInfo.frame;
                                }
                                finally
                                {
                                    UA.LeaveCriticalSection(ref CritDispImage);
                                }
                                // Frame time and resolution are published outside the section, and
                                // LastDispTime uses UTC.
                                _FrameTime = frameInfo.frameTime.ToString(YYYYMMDDHHMMSSFFF);
                                _ResolutionWidth = frameInfo.width;
                                _ResolutionHeight = frameInfo.height;
                                LastDispTime = DateTime.UtcNow;
                            }
                            else
                            {
                                //映像描画
                                bool frameStored = false;
                                for (int i = 0; i < MonitorInfoList.Count; i++)
                                {
                                    MonitorInfoInternal info = MonitorInfoList[i];
                                    // A frame goes only to monitors whose CameraID matches. A
                                    // frame with no matching monitor is not stored, and its handle
                                    // is deleted after the loop.
                                    if (frameInfo.cameraID == info.BaseInfo.CameraID)
                                    {
                                        try
                                        {
                                            UA.EnterCriticalSection(ref CritDispImage);
                                            if (info.DispImage != System.IntPtr.Zero)
                                            {
                                                UA.DeleteObject(info.DispImage);
                                                info.DispImage = System.IntPtr.Zero;
                                            }
                                            // Ownership: the first matching monitor takes the
                                            // frame handle itself, and every further match gets
                                            // its own copy made through a Bitmap, so each monitor
                                            // can delete its handle independently. With two
                                            // monitors on camera 5, the first keeps the original
                                            // handle and the second holds a copy.
                                            if (frameStored)
                                            {
                                                using (Bitmap copy = Image.FromHbitmap(frameInfo.frame))
                                                {
                                                    info.DispImage = copy.GetHbitmap();
                                                }
                                            }
                                            else
                                            {
                                                info.DispImage = frameInfo.frame;
                                                frameStored = true;
                                            }
                                        }
                                        finally
                                        {
                                            UA.LeaveCriticalSection(ref CritDispImage);
                                        }
                                        info.LastDispTime = DateTime.UtcNow;
                                        info.BaseInfo.FrameTime = frameInfo.frameTime.ToString(YYYYMMDDHHMMSSFFF);
                                        info.BaseInfo.ResolutionHeight = frameInfo.height;
                                        info.BaseInfo.ResolutionWidth = frameInfo.width;
                                        // The updated entry is written back at index i, which
                                        // keeps the changes when MonitorInfoInternal is a value
                                        // type.
                                        MonitorInfoList[i] = info;
                                    }
                                }
                                if (!frameStored && frameInfo.frame != System.IntPtr.Zero)
                                {
                                    UA.DeleteObject(frameInfo.frame);
                                }
                                // DispImage_CameraID records the camera of the last frame
                                // processed, whether or not any monitor matched it.
                                DispImage_CameraID = frameInfo.cameraID;
                            }
                            // Set once per frame after the handle has been stored or deleted, in
                            // both display modes.
                            areShowImage.Set();

                            //描画間隔を計測
                            if (DebuggingDispImageSetInterval > 0)
                            {
                                // When DebuggingDispImageSetInterval is N > 0, the time between
                                // successive hand-overs is collected and traced every N frames.
                                swDispImageSetInterval.Stop();
                                strDispImageSetInterval += swDispImageSetInterval.ElapsedMilliseconds;
                                strDispImageSetInterval += ", ";
                                cntDispImageSetInterval++;
                                if (cntDispImageSetInterval >= DebuggingDispImageSetInterval)
                                {
                                    Trace.WriteLine("DispImageSetInterval [ms] : " + strDispImageSetInterval);
                                    strDispImageSetInterval = string.Empty;
                                    cntDispImageSetInterval = 0;
                                }
                                swDispImageSetInterval.Restart();
                            }
                            // After the frame that emptied the list, control returns to the outer
                            // loop. There cancellation is checked and, if the list is still empty,
                            // the other list is considered.
                            if (releaseInMonitorLocked) break;
                        }
                    }
                    else
                    {
                        bool lockTaken = false;
                        object lockThis = null;
                        try
                        {
                            Monitor.Enter(lockThis = lockObjFrameBuffersSwitch, ref lockTaken);
                            // The modulo toggles between the two lists, 0 to 1 and 1 to 0. The
                            // switch happens only when the other list already holds frames.
                            // Otherwise the loop waits briefly, still holding the lock, and then
                            // checks again.
                            int next = (FrameBuffersAccessibleIdx + 1) % 2;
                            if (FrameBuffers[next].Count > 0)
                            {
                                FrameBuffersAccessibleIdx = next;
                            }
                            else
                            {
                                UA.Func.usleep(1000);
                            }
                        }
                        finally
                        {
                            if (true == lockTaken)
                            {
                                Monitor.Exit(lockThis);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            Trace.WriteLine("UserVIAPI.ShowImageManageTask End");
        }
    }
}

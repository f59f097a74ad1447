using System;
using System.Collections.Generic;
using System.Windows;
using CALRIVEX.Lib.ipropsapi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: screen division, tile selection, maximise and zoom, the toolbar and the tiles'
    /// mouse and state events.
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        #region toolbar
        /// <summary>The snapshot button (enabled while the selected tile shows a picture).</summary>
        private bool Btn_SnapshotIsEnable
        {
            get { return BtnSnapShot.IsEnabled; }
            set { BtnSnapShot.IsEnabled = value; }
        }

        /// <summary>The audio-reception mark (shown while the camera of tile 1 can send audio).</summary>
        private Visibility Btn_AudioRcvMarkVisible
        {
            get { return AudioRcvMark.Visibility; }
            set { AudioRcvMark.Visibility = value; }
        }

        /// <summary>The audio-send buttons (shown while the camera of tile 1 can receive audio).</summary>
        private Visibility Btn_AudioSndMarkVisible
        {
            get { return AudioSndPanel.Visibility; }
            set { AudioSndPanel.Visibility = value; }
        }

        /// <summary>Split: the next division (1, 4, 9, 16, 1 ...), keeping the first tile shown.</summary>
        private void SplitScreen_Click(object sender, RoutedEventArgs e)
        {
            DIV[] order = { DIV.DIV_1, DIV.DIV_4, DIV.DIV_9, DIV.DIV_16 };
            DIV next = order[(Array.IndexOf(order, Now_Div_Id) + 1) % order.Length];
            int first = ClsMonitorLayout.ShownViews(Now_Div_Id, Now_Disp_Pattern)[0];
            maxScreenRestore = null;
            ApplyLayout(next, ClsMonitorLayout.PatternOf(next, first));
        }

        /// <summary>Logout: synchronised playback ends and every tile is stopped and blanked.</summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]BtnLogout_Click", LogLevel.INFO);
            List<int> all = new List<int>();
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                all.Add(i);
            }
            opeSyncPlayStop();
            MonitorOff(all);
            opeMonitorSelectAction(-1, 0);
        }

        private void MonitorGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            LayoutViews();
        }
        #endregion

        #region division
        /// <summary>The division with the given ID; the current one for an unknown ID.</summary>
        private DIV chgDIVID(int divId)
        {
            return ClsMonitorLayout.ToDiv(divId, Now_Div_Id);
        }

        /// <summary>Shows the division (ending a maximised tile) with the pattern that keeps the first tile shown now.</summary>
        private void Div_Show(DIV div)
        {
            OutputLog.OutputLog("[CALL]Div_Show div[" + div + "]", LogLevel.INFO);
            maxScreenRestore = null;
            int first = ClsMonitorLayout.ShownViews(Now_Div_Id, Now_Disp_Pattern)[0];
            ShowViews(div, ClsMonitorLayout.PatternOf(div, first));
        }

        /// <summary>Shows another pattern of the current division; nothing for an unchanged or invalid one.</summary>
        private void Chg_DispPattern(string pattern, bool isChgDivide)
        {
            OutputLog.OutputLog("[CALL]Chg_DispPattern pattern[" + pattern + "] isChgDivide[" + isChgDivide + "]", LogLevel.INFO);
            int p;
            if (!int.TryParse(pattern, out p) || ClsMonitorLayout.ShownViews(Now_Div_Id, p) == null)
            {
                return;
            }
            if (isChgDivide || p != Now_Disp_Pattern)
            {
                ShowViews(Now_Div_Id, p);
            }
        }

        /// <summary>Stops the tiles the pattern hides (they restart when shown again) and lays the window out.</summary>
        private void ShowViews(DIV div, int pattern)
        {
            int[] shown = ClsMonitorLayout.ShownViews(div, pattern);
            if (shown == null)
            {
                return;
            }
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                if (Array.IndexOf(shown, i) < 0 && UserViewCtrls[i].Visibility == Visibility.Visible)
                {
                    opeStopDispView(i);
                }
            }
            Now_Div_Id = div;
            Now_Disp_Pattern = pattern;
            LayoutViews();
        }

        /// <summary>Places the shown tiles in a square grid filling MonitorGrid and hides the others.</summary>
        private void LayoutViews()
        {
            if (UserViewCtrls == null)
            {
                return;
            }
            int[] shown = ClsMonitorLayout.ShownViews(Now_Div_Id, Now_Disp_Pattern);
            int cols = ClsMonitorLayout.Columns(Now_Div_Id);
            double w = MonitorGrid.ActualWidth / cols;
            double h = MonitorGrid.ActualHeight / cols;
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                UserView uv = UserViewCtrls[i];
                int k = Array.IndexOf(shown, i);
                if (k < 0)
                {
                    uv.Visibility = Visibility.Hidden;
                    continue;
                }
                uv.Width = w;
                uv.Height = h;
                uv.Margin = new Thickness(k % cols * w, k / cols * h, 0, 0);
                uv.Visibility = Visibility.Visible;
            }
        }

        /// <summary>A division and pattern chosen in this window, applied as one from the CGI is.</summary>
        private void ApplyLayout(DIV div, int pattern)
        {
            ShowViews(div, pattern);
            if (CgiDecoeder != null && CgiDecoeder.MonDivInfo != null)
            {
                CgiDecoeder.MonDivInfo.SCREEN = ((int)div).ToString();
                CgiDecoeder.MonDivInfo.PATTERN = pattern.ToString();
            }
            CallUpdateLayout();
            DivChangeFisheye();
            DivChangedSetup();
            opeStartDispView();
        }

        /// <summary>After a division change: the OSD font size of the division on every tile.</summary>
        private void DivChangedSetup()
        {
            int size = _intOsdFontSize[ClsMonitorLayout.DivIndex(Now_Div_Id)];
            foreach (UserView uv in UserViewCtrls)
            {
                uv.osdFontSize = size;
            }
        }

        /// <summary>Maximise (mode 0) the tile, or restore (mode 1) the division it was maximised from.</summary>
        private void MaxScreen_Click_Pre(object sender, RoutedEventArgs e, int mode)
        {
            OutputLog.OutputLog("[CALL]MaxScreen_Click_Pre mode[" + mode + "]", LogLevel.INFO);
            if (mode == 0)
            {
                UserView uv = sender as UserView;
                int viewNum = uv != null ? uv.viewNum : NowSelectViewNum;
                if (viewNum < 0)
                {
                    return;
                }
                if (maxScreenRestore == null)
                {
                    maxScreenRestore = new int[] { (int)Now_Div_Id, Now_Disp_Pattern };
                }
                ApplyLayout(DIV.DIV_1, viewNum + 1);
            }
            else if (maxScreenRestore != null)
            {
                int[] restore = maxScreenRestore;
                maxScreenRestore = null;
                ApplyLayout((DIV)restore[0], restore[1]);
            }
        }
        #endregion

        #region selection and zoom
        /// <summary>
        /// Selects (State 1) tile ChNo and deselects the others, or deselects all (State 0). A
        /// selected tile's bar turns orange; an alarm colour stays (states 2/3 are 0/1 with alarm).
        /// </summary>
        private void opeMonitorSelectAction(int ChNo, int State)
        {
            OutputLog.OutputLog("[CALL]opeMonitorSelectAction ChNo[" + ChNo + "] State[" + State + "]", LogLevel.INFO);
            flgNoticeMonSelect = false;
            bool select = State == 1 && 0 <= ChNo && ChNo < MAX_COUNT_VIEW;
            for (int i = 0; i < MAX_COUNT_VIEW; i++)
            {
                UserView uv = UserViewCtrls[i];
                if (select && i == ChNo)
                {
                    if (uv.SelectState == 0)
                    {
                        uv.InformationBarColorChange("#FFFF7C00");
                        uv.InformationFontColorChange(true);
                        uv.SelectState = 1;
                    }
                    else if (uv.SelectState == 2)
                    {
                        uv.SelectState = 3;
                    }
                }
                else if (uv.SelectState == 1)
                {
                    uv.InformationBarColorChange("#FF808080");
                    uv.InformationFontColorChange(false);
                    uv.SelectState = 0;
                }
                else if (uv.SelectState == 3)
                {
                    uv.SelectState = 2;
                }
            }
            NowSelectViewNum = select ? ChNo : -1;
            Btn_SnapshotIsEnable = select && UserViewCtrls[ChNo].ConnectFlg;
        }

        /// <summary>A click selects the tile; under the control process the selection is sent to it a moment later.</summary>
        private void SelectViewByClick(UserView uv)
        {
            if (uv == null)
            {
                return;
            }
            opeMonitorSelectAction(uv.viewNum, 1);
            if (flgUseMonToCon)
            {
                NoticeMonitorTimer.Stop();
                NoticeMonitorTimer.Tag = uv.viewNum;
                NoticeMonitorTimer.Start();
            }
        }

        /// <summary>Zoom x1/x2/x4/x8 of the selected tile: its fisheye crop, or else the digital zoom.</summary>
        private void zoom(int factor)
        {
            if (NowSelectViewNum < 0)
            {
                return;
            }
            UserView uv = UserViewCtrls[NowSelectViewNum];
            if (IsFisheyeCropImageDisplay(uv))
            {
                uv.FCropZoom(factor * 10);
            }
            else
            {
                uv.DigitalZoom = factor * 10;
            }
        }
        #endregion

        #region tile events
        private void FrmMonitor_MyUserViewClicked(object sender, OnMouseArgs e)
        {
            SelectViewByClick(sender as UserView);
        }

        /// <summary>The right button opens the tile's menu, whose actions work on the selected tile.</summary>
        private void FrmMonitor_MyUserViewRButtonClicked(object sender, OnMouseArgs e)
        {
            SelectViewByClick(sender as UserView);
        }

        /// <summary>A double click maximises the tile, or restores the division.</summary>
        private void FrmMonitor_MyUserViewDblClicked(object sender, OnMouseArgs e)
        {
            MaxScreen_Click_Pre(sender, null, maxScreenRestore == null ? 0 : 1);
        }

        private void FrmMonitor_OnInforBarClick(object sender, RoutedEventArgs e)
        {
            SelectViewByClick(sender as UserView);
        }

        /// <summary>The wheel doubles or halves the zoom of the tile (x1 to x8).</summary>
        private void FrmMonitor_MyUserViewMouseWheel(object sender, OnMouseWArgs e)
        {
            UserView uv = sender as UserView;
            if (uv == null || e.wheel == 0)
            {
                return;
            }
            SelectViewByClick(uv);
            int current = Math.Max(1, uv.DigitalZoom / 10);
            int next = e.wheel > 0 ? Math.Min(current * 2, 8) : Math.Max(current / 2, 1);
            if (next != current)
            {
                zoom(next);
            }
        }

        /// <summary>A drag box zooms a fisheye crop to the box; the box is then erased.</summary>
        private void View_MyDragZoom(object sender, ClsDragZoom e)
        {
            UserView uv = sender as UserView;
            if (uv == null)
            {
                return;
            }
            if (IsFisheyeCropImageDisplay(uv))
            {
                uv.FCropDragZoom(e);
                FisheyeCropInfoUpdateAfterPanTilt(uv);
            }
            uv.opeClearDragzoom();
        }

        /// <summary>A new picture arrived: the snapshot button follows the selected tile's connection.</summary>
        private void FrmMonitor_MyUserViewImageRefresh(object sender, NONEArgs e)
        {
            UserView uv = sender as UserView;
            if (uv != null && uv.viewNum == NowSelectViewNum)
            {
                Btn_SnapshotIsEnable = uv.ConnectFlg;
            }
        }

        /// <summary>The camera changed its resolution: the live tile is restarted with it.</summary>
        private void FrmMonitor_MyOccuredChangeResolution(object sender, EventArgs e)
        {
            UserView uv = sender as UserView;
            if (uv == null || !uv.ConnectFlg || uv.getPlayIconState != (int)ENUM_PLAYICON.STOP)
            {
                return;
            }
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyOccuredChangeResolution viewNum[" + uv.viewNum + "]", LogLevel.INFO);
            opeStopDispView(uv.viewNum);
            opeStartDispView();
        }

        /// <summary>
        /// Recording status of a synchronised tile. A tile reaching a gap keeps the time of the next
        /// recording; once every playing tile of the group waits at a gap, the group moves on to the
        /// nearest of those times (the earliest forward, the latest in reverse).
        /// </summary>
        private void View_MyUserRecordStates(object sender, OnRecordStatusArg e)
        {
            UserView uv = sender as UserView;
            if (uv == null || uv.getSyncMarkVisible != Visibility.Visible)
            {
                return;
            }
            if (string.IsNullOrEmpty(e.nextRecTime))
            {
                nextDateDic.Remove(uv.viewNum);
                return;
            }
            nextDateDic[uv.viewNum] = e.nextRecTime;
            if (OnSyncPlayViewList.Count == 0 || OnSyncPlayViewList.Exists(n => !nextDateDic.ContainsKey(n)))
            {
                return;
            }
            bool reverse = uv.getPlayIconState == (int)ENUM_PLAYICON.REVERSE || uv.getPlayIconState == (int)ENUM_PLAYICON.REVERSESTEP;
            string next = null;
            foreach (int n in OnSyncPlayViewList)
            {
                int cmp = next == null ? 0 : string.CompareOrdinal(nextDateDic[n], next);
                if (next == null || (reverse ? cmp > 0 : cmp < 0))
                {
                    next = nextDateDic[n];
                }
            }
            OutputLog.OutputLog("View_MyUserRecordStates: sync group moves to [" + next + "]", LogLevel.INFO);
            foreach (int n in OnSyncPlayViewList)
            {
                UserViewCtrls[n].MultiSyncTime(next.Replace(' ', 'U'), 0);
            }
            nextDateDic.Clear();
        }

        /// <summary>
        /// The tile's delayed stop finished: its live connection is released, and a tile that still
        /// has a camera (and was not switched off) starts live again.
        /// </summary>
        private void FrmMonitor_OnStopLive(object sender, EventArgs e)
        {
            UserView uv = sender as UserView;
            if (uv == null || uv.getPlayIconState != (int)ENUM_PLAYICON.STOP)
            {
                return;
            }
            OutputLog.OutputLog("[EVENT]FrmMonitor_OnStopLive viewNum[" + uv.viewNum + "]", LogLevel.INFO);
            DisConnectHDR(uv.viewNum);
            uv.ClearImage();
            uv.ConnectFlg = false;
            if (!uv.blackPicture && uv.IsVisible && !string.IsNullOrEmpty(uv.ViewPSAPISet.IPAddress))
            {
                restartLive(uv.viewNum);
            }
        }

        /// <summary>Starts live view of the tile's saved camera, with the settings of the current division.</summary>
        private void restartLive(int viewNum)
        {
            UserView uv = UserViewCtrls[viewNum];
            setResolutionALL(viewNum);
            setStreamNum(Now_Div_Id, viewNum, uv.ViewPSAPISet.StreamFormat, uv.ViewPSAPISet.IPAddress, uv.ViewPSAPISet.CHNo);
            setQuickSyncVideo(viewNum);
            setDispMode(viewNum);
            setH264ColorRangeMode(viewNum);
            uv.setPSAPI(uv.ViewPSAPISet);
            setDecResolutionMode(viewNum);
            setLiveRate(viewNum);
            setMpeg4H264Port(viewNum);
            if (viewNum == 0)
            {
                opeAudioCheck(viewNum);
            }
            usrViewWrap_opeSetPrivacyMask(uv, uv.IPAddr, uv.DispCH);
            opeLiveLocal(viewNum);
        }
        #endregion
    }
}

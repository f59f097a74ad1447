using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALRIVEX.Lib.EvApi;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.XML;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// FrmMonitor: redundant recorders in synchronised playback, and the live view of ASR500
    /// recorders, whose tiles hand it to the window (one recorder stream per camera, shared by
    /// every tile that shows the camera).
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        #region redundant recorders
        /// <summary>New redundant-recorder lists of a unit from the control process.</summary>
        private void RecRdd_UpdateInfo(int unitNumber, string xmlMainRecorder, string xmlRecRddStatus, string xmlRecRddHistory, string xmlBackupRecorder)
        {
            OutputLog.OutputLog("[CALL]RecRdd_UpdateInfo unit[" + unitNumber + "]", LogLevel.INFO);
            ClsRecRdd.UpdateTables(unitNumber, xmlMainRecorder, xmlRecRddStatus, xmlRecRddHistory, xmlBackupRecorder,
                _RecRddStatusTable, _RecRddHistoryTable, _MainRecorderList);
        }

        /// <summary>
        /// Before a synchronised group starts: a tile whose main recorder was replaced by its backup
        /// at the play time plays from the backup. Each tile keeps its request and the range its
        /// recorder stays right for; RecRddControlTimer watches that range.
        /// </summary>
        private void RecRdd_SetRedundant(ref List<clsSyncPlaySetNotification> syncPlaySetList)
        {
            List<clsSyncPlaySetNotification> result = new List<clsSyncPlaySetNotification>(syncPlaySetList.Count);
            bool watch = false;
            foreach (clsSyncPlaySetNotification notice in syncPlaySetList)
            {
                clsSyncPlaySetNotification play = notice;
                ClsPlaybackList range = (0 <= notice.ChNo && notice.ChNo < MAX_COUNT_VIEW) ? _RecRddPlaybackList[notice.ChNo] : new ClsPlaybackList();
                range.Notice = notice;
                range.fromDateTime = DateTime.MinValue;
                range.toDateTime = DateTime.MaxValue;
                DateTime time;
                if (_MainRecorderList.ContainsKey(notice.IPAddress + ":" + notice.PortNum) && ClsRecRdd.ParseTime(notice.PlayDateTime, out time))
                {
                    DataRow backup = ClsRecRdd.FindBackup(_RecRddHistoryTable, notice.IPAddress, notice.PortNum, time);
                    if (backup != null)
                    {
                        int port;
                        play = new clsSyncPlaySetNotification
                        {
                            ChNo = notice.ChNo, DeviceType = notice.DeviceType, DispCH = notice.DispCH, PlayDateTime = notice.PlayDateTime,
                            IPAddress = backup["BackupIPA"] as string,
                            PortNum = int.TryParse(backup["BackupPort"] as string, out port) ? port : notice.PortNum,
                            UserName = backup["BackupUsername"] as string,
                            PassWD = backup["BackupPassword"] as string,
                        };
                        range.fromDateTime = (DateTime)backup["StartTime"];
                        range.toDateTime = (DateTime)backup["EndTime"];
                        OutputLog.OutputLog("RecRdd_SetRedundant ChNo[" + notice.ChNo + "] plays from backup [" + play.IPAddress + ":" + play.PortNum + "]", LogLevel.INFO);
                    }
                    else
                    {
                        ClsRecRdd.MainRange(_RecRddHistoryTable, notice.IPAddress, notice.PortNum, time, out range.fromDateTime, out range.toDateTime);
                    }
                    watch |= range.fromDateTime != DateTime.MinValue || range.toDateTime != DateTime.MaxValue;
                }
                result.Add(play);
            }
            syncPlaySetList = result;
            if (watch)
            {
                RecRddControlTimer.Start();
            }
        }

        /// <summary>
        /// When the time a tile of the group shows leaves the range of its recorder, the group
        /// starts again from that time with the tiles' requests, so each gets the right recorder.
        /// </summary>
        private void RecRddControlTimer_Tick(object sender, EventArgs e)
        {
            bool watched = false;
            foreach (int viewNum in OnSyncPlayViewList)
            {
                ClsPlaybackList range = _RecRddPlaybackList[viewNum];
                if (range.Notice == null || (range.fromDateTime == DateTime.MinValue && range.toDateTime == DateTime.MaxValue))
                {
                    continue;
                }
                watched = true;
                DateTime shown = new DateTime();
                if (opeGetPlayTimeInView(viewNum, ref shown) != 0 || range.Contains(shown.ToUniversalTime()))
                {
                    continue;
                }
                string time = shown.ToUniversalTime().ToString("yyyy/MM/dd'U'HH:mm:ss", CultureInfo.InvariantCulture);
                OutputLog.OutputLog("RecRddControlTimer_Tick: viewNum[" + viewNum + "] left its recorder's range at [" + time + "]", LogLevel.INFO);
                List<clsSyncPlaySetNotification> restart = new List<clsSyncPlaySetNotification>();
                foreach (int n in OnSyncPlayViewList)
                {
                    clsSyncPlaySetNotification notice = _RecRddPlaybackList[n].Notice;
                    if (notice != null)
                    {
                        restart.Add(new clsSyncPlaySetNotification
                        {
                            ChNo = notice.ChNo, IPAddress = notice.IPAddress, DeviceType = notice.DeviceType, PortNum = notice.PortNum,
                            DispCH = notice.DispCH, UserName = notice.UserName, PassWD = notice.PassWD, PlayDateTime = time,
                        });
                    }
                }
                RecRddControlTimer.Stop();
                SyncPlayTimer.Tag = restart;
                SyncPlayTimer.Start();
                return;
            }
            if (!watched)
            {
                RecRddControlTimer.Stop();
            }
        }

        /// <summary>The VI server camera ID of a channel (VISVRCamID) of a main or backup recorder at the time.</summary>
        private int RecRdd_GetVISVRCamID(string ipAddress, int port, int channel, DateTime utcTime)
        {
            return ClsRecRdd.GetVISVRCamID(_RecRddHistoryTable, VISVRCamID, ipAddress, port, channel, utcTime);
        }
        #endregion

        #region ASR500 live
        /// <summary>Key of an ASR500 live stream: recorder address and camera channel.</summary>
        private static string ASR500Key(UserView uv)
        {
            return uv.IPAddr + "/" + uv.DispCH;
        }

        /// <summary>True while the tile is one of the tiles of an ASR500 live stream.</summary>
        private bool ASR500IsRegistered(UserView uv)
        {
            return ASR500MultiLiveCtrls.ContainsKey(ASR500Key(uv)) && uv.ASR500MonitorInfo.WindowHandle == uv.GetUserControlHandle();
        }

        /// <summary>
        /// Live view of an ASR500 tile: the camera's stream is opened once and the tile joins it,
        /// showing the stream's picture in its own control; a failed open or start leaves the
        /// tile's play status at -1, which PlayLive reports.
        /// </summary>
        private void ASR500_PlayLive(object sender, EventArgs e)
        {
            UserView uv = (UserView)sender;
            string key = ASR500Key(uv);
            UserEvAPI live;
            if (!ASR500MultiLiveCtrls.TryGetValue(key, out live))
            {
                live = new UserEvAPI();
                live.IPAddr = uv.IPAddr;
                live.Port = (ushort)uv.HttpPort;
                live.UserName = uv.UserName;
                live.Password = uv.Password;
                live.HttpTimeout = uv.HttpTimeout;
                live.FastLiveMode = uv.FastLiveMode;
                live.ErrorEnable = 1;
                live.PSAPIPlayStatusEnable = 1;
                live.evError += new EventHandler<ErrorArgs>(ASR500_OnError);
                live.evPSAPIPlayStatus += new EventHandler<PSAPIPlayStatusArgs>(ASR500_OnPlayStatus);
                int ret = live.Open();
                uint camIdx = (uint)Math.Max(uv.DispCH - 1, 0);
                string xmlCameraID = XMLServerInfo.getASR500CameraID((short)uv.DispCH, uv.IPAddr, ASR500CamID);
                uint cameraID;
                if (uint.TryParse(xmlCameraID, out cameraID))
                {
                    camIdx = live.CameraID2Index(cameraID);
                }
                if (ret < 0 || live.StartLive(camIdx) < 0)
                {
                    OutputLog.OutputLog("[Error]ASR500_PlayLive [" + key + "] open/start failed", LogLevel.ERROR);
                    live.Close();
                    live.Dispose();
                    uv.ASR500PlayStatus = -1;
                    return;
                }
                ASR500MultiLiveCtrls[key] = live;
            }
            uv.ASR500MonitorInfo.WindowHandle = uv.GetUserControlHandle();
            System.Windows.Forms.Control.FromHandle(uv.ASR500MonitorInfo.WindowHandle).BackgroundImage = live.SnapShot();
            ASR500_MonitorInfoUpdate(sender, e);
        }

        /// <summary>A command for a live ASR500 tile (pause/stop): the tile leaves its stream, the last tile ends it.</summary>
        private void ASR500_PlayControl(object sender, PlayControlArgs e)
        {
            UserView uv = (UserView)sender;
            string key = ASR500Key(uv);
            UserEvAPI live;
            if (!ASR500IsRegistered(uv) || !ASR500MultiLiveCtrls.TryGetValue(key, out live))
            {
                return;
            }
            System.Windows.Forms.Control.FromHandle(uv.ASR500MonitorInfo.WindowHandle).BackgroundImage = null;
            uv.ASR500MonitorInfo.WindowHandle = IntPtr.Zero;
            uv.ASR500PlayStatus = -1;
            foreach (UserView other in UserViewCtrls)
            {
                if (other != uv && other.DeviceType == DeviceType_ASR500 && ASR500IsRegistered(other) && ASR500Key(other) == key)
                {
                    return;
                }
            }
            live.PlayControl(e.CommandB, e.Speed);
            live.Close();
            live.Dispose();
            ASR500MultiLiveCtrls.Remove(key);
        }

        /// <summary>The stream's errors and play status go to each tile of the stream.</summary>
        private void ASR500_OnError(object sender, ErrorArgs e)
        {
            foreach (UserView uv in ASR500Tiles(sender))
            {
                uv.ASR500_OnErrorDirectCall(sender, e);
            }
        }

        private void ASR500_OnPlayStatus(object sender, PSAPIPlayStatusArgs e)
        {
            foreach (UserView uv in ASR500Tiles(sender))
            {
                uv.ASR500_OnPlayStatusDirectCall(sender, e);
            }
        }

        private List<UserView> ASR500Tiles(object live)
        {
            return UserViewCtrls.FindAll(uv => uv.DeviceType == DeviceType_ASR500 && ASR500IsRegistered(uv) && ASR500MultiLiveCtrls[ASR500Key(uv)] == live);
        }

        /// <summary>Copies the stream's frame time, picture size and position and play status to the tile.</summary>
        private void ASR500_MonitorInfoUpdate(object sender, EventArgs e)
        {
            UserView uv = (UserView)sender;
            UserEvAPI live;
            if (!ASR500MultiLiveCtrls.TryGetValue(ASR500Key(uv), out live))
            {
                return;
            }
            uv.ASR500MonitorInfo.FrameTime = live.FrameTime;
            uv.ASR500MonitorInfo.ResolutionWidth = live.ResolutionWidth;
            uv.ASR500MonitorInfo.ResolutionHeight = live.ResolutionHeight;
            uv.ASR500PlayStatus = live.PSAPIPlayStatus;
            ASR500_GetPicturePosition(sender, e);
        }

        private void ASR500_GetPicturePosition(object sender, EventArgs e)
        {
            UserView uv = (UserView)sender;
            UserEvAPI live;
            if (!ASR500MultiLiveCtrls.TryGetValue(ASR500Key(uv), out live))
            {
                return;
            }
            live.GetPicturePosition();
            uv.ASR500MonitorInfo.PicturePosTopX = live.PicturePosTopX;
            uv.ASR500MonitorInfo.PicturePosTopY = live.PicturePosTopY;
            uv.ASR500MonitorInfo.PicturePosBottomX = live.PicturePosBottomX;
            uv.ASR500MonitorInfo.PicturePosBottomY = live.PicturePosBottomY;
        }

        /// <summary>Answers the tile whether its requests go to a shared stream.</summary>
        private void ASR500_CheckMonitorInfoRegisterd(object sender, EventArgs e)
        {
            UserView uv = (UserView)sender;
            uv.ASR500MulitLiveMonitorInfoRegisterd = ASR500IsRegistered(uv);
        }

        private void ASR500_SaveImage(object sender, EventArgsString e)
        {
            UserEvAPI live;
            if (ASR500MultiLiveCtrls.TryGetValue(ASR500Key((UserView)sender), out live))
            {
                live.SaveImage(e.StringParam);
            }
        }

        private void ASR500_ClearImage(object sender, EventArgs e)
        {
            UserEvAPI live;
            if (ASR500MultiLiveCtrls.TryGetValue(ASR500Key((UserView)sender), out live))
            {
                live.ClearImage();
            }
        }

        /// <summary>The mute of tile 1 goes to its stream.</summary>
        private void ASR500_Mute(object sender, EventArgs e)
        {
            UserView uv = (UserView)sender;
            UserEvAPI live;
            if (ASR500MultiLiveCtrls.TryGetValue(ASR500Key(uv), out live))
            {
                live.Mute = uv.AudioRcvMute;
            }
        }
        #endregion
    }
}

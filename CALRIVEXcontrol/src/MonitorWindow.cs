using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using CALRIVEX.control.GUI.CPanel;
using CALRIVEX.control.GUI.IPanel;
using CALRIVEX.control.GUI.LPanel;
using CALRIVEX.control.GUI.WriteLog;
using CALRIVEX.Lib.Common;
using CALRIVEX.Lib.RegistryAccess;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.VIApi;
using CALRIVEX.Lib.WriteLog;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control
{
    /// <summary>
    /// Main window of the control program: the left panel (areas, monitors, cameras, monitor-wall
    /// window), the camera control panel and its info panel, fed from the logged-in server
    /// information. A camera chosen in the left panel becomes the info panel's camera and the
    /// camera control panel's preset list. It starts the monitor windows and passes the panels'
    /// monitor requests to them (ClsMonitorLink). The panels' events that only the configuration
    /// server's command protocol carries out (not in the tree) and the windows' messages that have
    /// no panel method go to the control program's log.
    /// </summary>
    public class MonitorWindow : Window
    {
        private readonly XMLServerInfo m_info;
        private readonly MainLeftPanel m_leftPanel = new MainLeftPanel();
        private readonly CameraControlPanel m_cameraPanel = new CameraControlPanel();
        private readonly UserCtrlInfoPart m_infoPanel = new UserCtrlInfoPart();
        /// <summary>Area whose monitors the tree shows (the client's start-up area).</summary>
        private short m_area;
        /// <summary>Unit of the camera control panel's camera list when cameras are numbered per unit.</summary>
        private short m_listUnit;
        private readonly ClsMonitorLink m_link;
        private readonly ClsCroppingSettings m_cropping = new ClsCroppingSettings();
        private DataTable m_visvrCamIDs;
        /// <summary>The monitor window whose tile is selected (0: none).</summary>
        private int m_selectedWindow;
        /// <summary>The chosen camera's video server (null when the camera is on none) and its camera ID there.</summary>
        private LibVIAPILight m_viapi;
        private uint m_viCameraID;

        public MonitorWindow(XMLServerInfo info)
        {
            m_info = info;
            m_area = info.startupGPAreaID;
            Title = "CALRIVEX control";
            Width = 1320;
            Height = 820;
            DockPanel dock = new DockPanel();
            m_leftPanel.Width = 260;
            DockPanel.SetDock(m_leftPanel, Dock.Left);
            dock.Children.Add(m_leftPanel);
            DockPanel.SetDock(m_cameraPanel, Dock.Bottom);
            dock.Children.Add(m_cameraPanel);
            dock.Children.Add(m_infoPanel);
            Content = dock;

            m_leftPanel.SimpleOperationWindowMonitorControlSettings.Load();
            m_leftPanel.CroppingCommonSettings.Load();
            m_cropping.Load();
            m_leftPanel.CroppingInfos = m_cropping.Infos;
            m_leftPanel.XML_INFO = info;
            m_leftPanel.CCNumber = info.CCNumber;
            m_leftPanel.AreaChgRight = info.AreaChange;
            m_leftPanel.GetAreaNumberCall = () => m_area;
            m_infoPanel.GlobalCamNumbering = info.GlobalCamNumbering;
            m_cameraPanel.InfoPanel = m_infoPanel;
            m_cameraPanel.setInfo(info);
            Build();
            m_leftPanel.onCameraSelect += leftPanel_onCameraSelect;
            m_leftPanel.onAreaSelect += leftPanel_onAreaSelect;
            m_leftPanel.onMonitorSelect += (sender, e) => SelectMonitor(((MonitorItem)sender).LogicalID);
            m_leftPanel.onMonitorSelectFromSimpleOperationWindow += (sender, lid) => SelectMonitor(lid.ToString("D4"));
            m_leftPanel.onRequireImage += leftPanel_onRequireImage;
            m_leftPanel.onNotifyCroppingSetting += leftPanel_onNotifyCroppingSetting;
            m_leftPanel.onCheckDisplayableCroppingSetting += leftPanel_onCheckDisplayableCroppingSetting;
            m_leftPanel.onNotifyLogMessage += (sender, e) => new ClsOutputCtrLog().OutputLog(e.Message, e.Level);
            m_leftPanel.onXmlAnalzeException += (sender, e) => new ClsOutputCtrLog().OutputLog(e.Message, LogLevel.ERROR);
            m_leftPanel.onMonitorLock += (sender, e) => LogCommand("monitor lock");
            m_leftPanel.onMonitorRelease += (sender, e) => LogCommand("monitor release");
            m_leftPanel.onSeparateChange += (sender, e) => LogCommand("monitor split");
            m_leftPanel.onDVRMultiScreenSelect += (sender, e) => LogCommand("recorder multi-screen");
            m_leftPanel.onUnitTitleClicked += (sender, e) => LogCommand("unit title");
            m_leftPanel.MapChange += (sender, e) => LogCommand("map " + e.Message);
            m_leftPanel.onCameraSelectFromSimpleOperationWindow += (sender, cameraLID) => LogCommand("camera " + cameraLID + " on the selected monitor");
            m_cameraPanel.onPositionEvent += cameraPanel_onPositionEvent;
            m_cameraPanel.onCameraCtlElemEvent += cameraPanel_onCameraCtlElemEvent;
            m_cameraPanel.onCamPresetEvent += cameraPanel_onCamPresetEvent;
            m_cameraPanel.AuxButtonEvent += (sender, e) => LogCommand("aux");
            m_cameraPanel.onCameraMenuEvent += (sender, e) => LogCommand("camera menu");
            m_cameraPanel.onPBMenu += (sender, e) => LogCommand("playback menu");
            m_cameraPanel.BackFocusEvent += (sender, e) => LogCommand("back focus");
            m_cameraPanel.CameraImageSetupEvent += (sender, e) => LogCommand("camera image setup");
            m_cameraPanel.FogCompEvent += (sender, e) => LogCommand("fog compensation");
            // A change of the server's lists is downloaded again, the trees rebuilt and the windows given the new tables.
            info.onDBupdate += (sender, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_info.isLatest() == 0)
                {
                    Build();
                    m_link.SendTables(m_info, ClsServerTables.CameraIDs(m_info, false), m_visvrCamIDs);
                }
            }));
            info.DBCheckerLocal = true;
            info.DBChecker = true;

            // The monitor windows: one per enabled monitor of this controller.
            m_link = new ClsMonitorLink(window => (List<EventObj>)Dispatcher.Invoke(new Func<List<EventObj>>(() =>
                ClsMonitorLink.ViewSettings(m_info, window, ConfigurationManager.AppSettings["LocalAddress"], ClsServerTables.CameraIDs(m_info, false), m_visvrCamIDs,
                    m_cropping.Infos, m_leftPanel.CroppingCommonSettings.Info, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OpeLogFolder"])))));
            m_link.Received += e => Dispatcher.BeginInvoke(new Action(() => WindowMessage(e)));
            m_link.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CALRIVEX.monitor.exe"),
                new ClsRegAccess().getRegData(@"SOFTWARE\Lorvolin\ASM970\System", "Monitor Enabled", 1, 0, info.portNoOnXML.Length));
        }

        /// <summary>The trees and the camera list from the server's lists, and the tables the panels take.</summary>
        private void Build()
        {
            DataTable history = ClsServerTables.RecorderHistory(m_info);
            m_visvrCamIDs = ClsServerTables.CameraIDs(m_info, true);
            m_leftPanel.ScreenBuild_AreaPanel();
            m_leftPanel.selectAreaItem(m_area);
            m_leftPanel.ScreenBuild_MonitorTreePanel(m_area, 0);
            m_leftPanel.ScreenBuild_CameraTreePanel(0);
            m_leftPanel.SetupOneShotImageObj();
            m_leftPanel.SetRecorderHistory(history);
            m_leftPanel.SetASR500CamID(ClsServerTables.CameraIDs(m_info, false));
            m_leftPanel.SetVISVRCamID(m_visvrCamIDs);
            if (m_info.isGlobal)
            {
                m_cameraPanel.InitCameraList();
            }
            else
            {
                m_listUnit = m_info.UnitID;
                m_cameraPanel.InitCameraList(m_listUnit);
            }
            m_cameraPanel.SetRecorderHistory(history);
            m_cameraPanel.SetVISVRCamID(m_visvrCamIDs);
        }

        /// <summary>Writes a command that only the configuration server's command protocol carries out to the log.</summary>
        private static void LogCommand(string command)
        {
            new ClsOutputCtrLog().OutputLog("[" + command + "] carried out by the configuration server's command protocol (not in this program)", LogLevel.INFO);
        }

        /// <summary>The sender is the area's item; its monitors are shown.</summary>
        private void leftPanel_onAreaSelect(object sender, RoutedEventArgs e)
        {
            AreaItem item = sender as AreaItem;
            short area;
            if (item == null || !short.TryParse(item.ID, out area))
            {
                return;
            }
            m_area = area;
            m_leftPanel.releaseNotSelectedItem(sender);
            m_leftPanel.selectAreaItem(area);
            m_leftPanel.ScreenBuild_MonitorTreePanel(area, 0);
        }

        /// <summary>The monitor window and its tile (from 1; the tree's channel key is the tile - 1) that show the monitor of this logical ID.</summary>
        private bool FindTile(string logicalID, out int window, out int ch)
        {
            for (window = 1; window <= m_info.portNoOnXML.Length; window++)
            {
                for (ch = 1; ch <= 16; ch++)
                {
                    if (m_leftPanel.HomeMonitorId(ch - 1, window).ToString("D4") == logicalID)
                    {
                        return true;
                    }
                }
            }
            window = ch = 0;
            return false;
        }

        /// <summary>A monitor chosen in the tree or the monitor-wall window: selected there and on its monitor window.</summary>
        private void SelectMonitor(string logicalID)
        {
            m_leftPanel.setMonItemBorderVisibility(logicalID, false, m_area.ToString());
            int window, ch;
            if (FindTile(logicalID, out window, out ch))
            {
                SendSelection(new EventObj { MonitorWindowNumber = window, MonSelectNotice = new clsMonitorSelectNotification { MonitorCh = ch, MonitorSelectState = 1 } });
            }
        }

        /// <summary>Every window gets the selection: the one it names selects the tile, the others release theirs.</summary>
        private void SendSelection(EventObj selection)
        {
            m_selectedWindow = selection.MonitorWindowNumber;
            foreach (int window in m_link.Windows)
            {
                m_link.Send(window, new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.MonSelectNotice, MonitorWindowNumber = selection.MonitorWindowNumber, MonSelectNotice = selection.MonSelectNotice });
            }
        }

        /// <summary>A message of a monitor window (on this window's thread).</summary>
        private void WindowMessage(EventObj e)
        {
            switch (e.FunctionNo)
            {
                case clsCommon.PROTOCOL.FunctionNo.MonSelectNotice:
                    short lid = m_leftPanel.HomeMonitorId(e.MonSelectNotice.MonitorCh - 1, e.MonitorWindowNumber);
                    if (lid >= 0)
                    {
                        m_leftPanel.setMonItemBorderVisibility(lid.ToString("D4"), false, m_area.ToString());
                    }
                    SendSelection(e);
                    break;
                case clsCommon.PROTOCOL.FunctionNo.MonitorImageSnapShot:
                    m_leftPanel.SetImage(e.MonitorImageSnapShot);
                    break;
                case clsCommon.PROTOCOL.FunctionNo.IsDisplayableAllCroppingSetupRequest:
                    if (e.IsDisplayableCroppingSetup) m_leftPanel.showSimpleOperationCroppingTab(); else m_leftPanel.hideSimpleOperationCroppingTab();
                    break;
                default:
                    new ClsOutputCtrLog().OutputLog("[Monitor" + e.MonitorWindowNumber + "] EventNo " + e.EventNo + " FunctionNo " + e.FunctionNo
                        + (e.ErrorNotice != null ? " error " + e.ErrorNotice.ErrorCode + " " + e.ErrorNotice.ErrorMes : string.Empty)
                        + ": carried out by the configuration server's command protocol (not in this program)", e.EventNo == 1 ? LogLevel.ERROR : LogLevel.INFO);
                    break;
            }
        }

        /// <summary>The cropping setup asks for the picture of a monitor's tile; the answer reaches SetImage.</summary>
        private void leftPanel_onRequireImage(object sender, RequireImageEventArgs e)
        {
            int window, ch;
            if (FindTile(e.MonitorLID, out window, out ch))
            {
                m_link.Send(window, new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.MonitorImageSnapShot, MonitorImageSnapShot = new ClsMonitorImageSnapShot { MonitorPos = ch - 1, SnapShotMode = e.SnapShotMode } });
            }
        }

        /// <summary>The cropping setup saved a change: every window gets the settings.</summary>
        private void leftPanel_onNotifyCroppingSetting(object sender, CroppingSettingEventArgs e)
        {
            m_cropping.Infos = e.CroppingInfos;
            m_leftPanel.CroppingInfos = e.CroppingInfos;
            foreach (int window in m_link.Windows)
            {
                m_link.Send(window, new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.CroppingInfo, CroppingInfos = e.CroppingInfos });
            }
        }

        /// <summary>Whether the monitor's tile can take a cropping setup: its window answers, else the tab is hidden.</summary>
        private void leftPanel_onCheckDisplayableCroppingSetting(object sender, MonitorIDEventArgs e)
        {
            int window, ch;
            if (!FindTile(e.monitorID, out window, out ch) || !m_link.Send(window, new EventObj
                { FunctionNo = clsCommon.PROTOCOL.FunctionNo.IsDisplayableAllCroppingSetupRequest, MonitorImageSnapShot = new ClsMonitorImageSnapShot { MonitorPos = ch - 1 } }))
            {
                m_leftPanel.hideSimpleOperationCroppingTab();
            }
        }

        /// <summary>The sender is the camera's tree item (unit and camera logical ID).</summary>
        private void leftPanel_onCameraSelect(object sender, RoutedEventArgs e)
        {
            CameraItem item = sender as CameraItem;
            short unit;
            if (item == null || !short.TryParse(item.UnitID, out unit))
            {
                return;
            }
            // Numbered per unit, the camera list holds one unit's cameras.
            if (!m_info.isGlobal && unit != m_listUnit)
            {
                m_listUnit = unit;
                m_cameraPanel.InitCameraList(unit);
            }
            m_infoPanel.setCameraNumber(unit, item.CameraLID);
            m_cameraPanel.SetPresetComboBox(unit, item.CameraLID, false);
            m_leftPanel.setCamItemVisibility(item.CameraLID, -1, unit, false);
            m_leftPanel.setCameraSelected();
            // The pad steers the fisheye crop of the selected tile when the camera is a fisheye model.
            m_infoPanel.AvailableFisheyeCropCameraControl = (m_info.getFisheyeSupportModel ?? new List<string>()).Any(model => !string.IsNullOrEmpty(item.Model) && item.Model.Contains(model));
            OpenVideoServer(unit, item.CameraLID);
        }

        /// <summary>
        /// Opens the video server that records the camera (a recorder of model VideoInsight), for the
        /// pad, lens and preset commands; other cameras have no command path here.
        /// </summary>
        private void OpenVideoServer(short unit, int cameraLID)
        {
            if (m_viapi != null)
            {
                m_viapi.Close();
                m_viapi.Dispose();
                m_viapi = null;
            }
            XElement channel = XElement.Parse(m_info.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 0, unit).XmlData ?? "<RecorderList/>")
                .Descendants("VideoChnl").FirstOrDefault(c => (string)c.Attribute("CameraLID") == cameraLID.ToString()
                    && ((string)c.Parent.Attribute("Model") ?? string.Empty).Contains(CameraControlPanel.VISvrName));
            if (channel == null)
            {
                return;
            }
            // The server in use now (main or backup, from the recorder history), its credentials and the camera ID there.
            string address = (string)channel.Parent.Attribute("IPA"), user = (string)channel.Parent.Attribute("Username"), password = (string)channel.Parent.Attribute("Password");
            int port = (int)channel.Parent.Attribute("Port");
            uint cameraID = 0;
            if (!m_cameraPanel.RecRdd_GetVISVRInfo(address, port, (int)channel.Attribute("Chnl"), ref cameraID, ref address, ref port, ref user, ref password))
            {
                return;
            }
            m_viapi = new LibVIAPILight { IPAddr = address, Port = (ushort)port, UserName = user, Password = password, HttpTimeout = 3 };
            m_viapi.Open();
            m_viCameraID = cameraID;
        }

        /// <summary>The pad (-64..64 each way; 0, 0 stops): the selected tile's fisheye crop, or the video-server camera.</summary>
        private void cameraPanel_onPositionEvent(object sender, MousePointEventArg e)
        {
            if (m_infoPanel.AvailableFisheyeCropCameraControl && m_selectedWindow > 0)
            {
                m_link.Send(m_selectedWindow, new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.CameraControl, CameraControlInfo = new clsCameraControlNotification { Pan = e.Pan, Tilt = e.Tilt } });
            }
            else if (m_viapi != null)
            {
                LibVIAPILight.PTZControl[,] dirs = {
                    { LibVIAPILight.PTZControl.LeftDown, LibVIAPILight.PTZControl.PanLeft, LibVIAPILight.PTZControl.LeftUp },
                    { LibVIAPILight.PTZControl.TiltDown, LibVIAPILight.PTZControl.Stop, LibVIAPILight.PTZControl.TiltUp },
                    { LibVIAPILight.PTZControl.RightDown, LibVIAPILight.PTZControl.PanRight, LibVIAPILight.PTZControl.RightUp } };
                m_viapi.PanTilt(m_viCameraID, (int)dirs[Math.Sign(e.Pan) + 1, Math.Sign(e.Tilt) + 1], Math.Max(Math.Abs((int)e.Pan), Math.Abs((int)e.Tilt)) * 100 / 64);
            }
            else
            {
                LogCommand("pan " + e.Pan + " tilt " + e.Tilt);
            }
        }

        /// <summary>Zoom, focus and iris of a video-server camera: 1/-1 drive (tele/far/open, wide/near/close), all 0 (release) stops.</summary>
        private void cameraPanel_onCameraCtlElemEvent(object sender, CameraCtlElemEventArg e)
        {
            if (m_viapi == null)
            {
                LogCommand("zoom " + e.Zoom + " focus " + e.Focus + " iris " + e.iris);
                return;
            }
            if (e.Zoom == 0 && e.Focus == 0 && e.iris == 0)
            {
                m_viapi.PanTilt(m_viCameraID, (int)LibVIAPILight.PTZControl.Stop, 0);
            }
            if (Math.Abs((int)e.Zoom) == 1)
            {
                m_viapi.Zoom(m_viCameraID, (int)(e.Zoom > 0 ? LibVIAPILight.PTZControl.ZoomIn : LibVIAPILight.PTZControl.ZoomOut));
            }
            if (Math.Abs((int)e.Focus) == 1)
            {
                m_viapi.Focus(m_viCameraID, (int)(e.Focus > 0 ? LibVIAPILight.PTZControl.FocusFar : LibVIAPILight.PTZControl.FocusNear));
            }
            if (Math.Abs((int)e.iris) == 1)
            {
                m_viapi.Iris(m_viCameraID, (int)(e.iris > 0 ? LibVIAPILight.PTZControl.ShutterOpen : LibVIAPILight.PTZControl.ShutterClose));
            }
        }

        /// <summary>A preset recall of a video-server camera; registering goes through the panel's own video-server list.</summary>
        private void cameraPanel_onCamPresetEvent(object sender, CamPresetElemEventArg e)
        {
            if (m_viapi != null && !e.PositionSet)
            {
                m_viapi.PresetSet(m_viCameraID, (uint)e.PresetNumber, string.Empty);
            }
            else
            {
                LogCommand("preset mode " + e.PresetMode + " number " + e.PresetNumber);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            m_link.Finish();
            if (m_viapi != null)
            {
                m_viapi.Close();
                m_viapi.Dispose();
            }
            m_leftPanel.Dispose();
            m_cameraPanel.Dispose();
            base.OnClosed(e);
        }
    }
}

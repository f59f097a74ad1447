using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using CALRIVEX.control.GUI.CPanel;
using CALRIVEX.control.GUI.IPanel;
using CALRIVEX.control.GUI.LPanel;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control
{
    /// <summary>
    /// Main window of the control program: the left panel (areas, monitors, cameras, monitor-wall
    /// window), the camera control panel and its info panel, fed from the logged-in server
    /// information. A camera chosen in the left panel becomes the info panel's camera and the
    /// camera control panel's preset list. The panels' other events belong to the controlling
    /// logic, which is not part of this program.
    /// </summary>
    public class MonitorWindow : Window
    {
        private readonly XMLServerInfo m_info;
        private readonly MainLeftPanel m_leftPanel = new MainLeftPanel();
        private readonly CameraControlPanel m_cameraPanel = new CameraControlPanel();
        private readonly UserCtrlInfoPart m_infoPanel = new UserCtrlInfoPart();
        /// <summary>Area whose monitors the tree shows (the client's start-up area).</summary>
        private readonly short m_area;
        /// <summary>Unit of the camera control panel's camera list when cameras are numbered per unit.</summary>
        private short m_listUnit;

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

            DataTable history = ClsServerTables.RecorderHistory(info);
            DataTable visvrCamIDs = ClsServerTables.CameraIDs(info, true);

            m_leftPanel.SimpleOperationWindowMonitorControlSettings.Load();
            m_leftPanel.CroppingCommonSettings.Load();
            ClsCroppingSettings cropping = new ClsCroppingSettings();
            cropping.Load();
            m_leftPanel.CroppingInfos = cropping.Infos;
            m_leftPanel.XML_INFO = info;
            m_leftPanel.CCNumber = info.CCNumber;
            m_leftPanel.AreaChgRight = info.AreaChange;
            m_leftPanel.GetAreaNumberCall = () => m_area;
            m_leftPanel.ScreenBuild_AreaPanel();
            m_leftPanel.ScreenBuild_MonitorTreePanel(m_area, 0);
            m_leftPanel.ScreenBuild_CameraTreePanel(0);
            m_leftPanel.SetupOneShotImageObj();
            m_leftPanel.SetRecorderHistory(history);
            m_leftPanel.SetASR500CamID(ClsServerTables.CameraIDs(info, false));
            m_leftPanel.SetVISVRCamID(visvrCamIDs);
            m_leftPanel.onCameraSelect += leftPanel_onCameraSelect;

            m_infoPanel.GlobalCamNumbering = info.GlobalCamNumbering;
            m_cameraPanel.InfoPanel = m_infoPanel;
            m_cameraPanel.setInfo(info);
            if (info.isGlobal)
            {
                m_cameraPanel.InitCameraList();
            }
            else
            {
                m_listUnit = info.UnitID;
                m_cameraPanel.InitCameraList(m_listUnit);
            }
            m_cameraPanel.SetRecorderHistory(history);
            m_cameraPanel.SetVISVRCamID(visvrCamIDs);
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
        }

        protected override void OnClosed(EventArgs e)
        {
            m_leftPanel.Dispose();
            m_cameraPanel.Dispose();
            base.OnClosed(e);
        }
    }
}

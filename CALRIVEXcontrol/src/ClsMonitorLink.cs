using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Threading;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.XML;
using CALRIVEX.monitor.RemoteTransObject;

namespace CALRIVEX.control
{
    /// <summary>
    /// The control program as the controlling process of the monitor windows: publishes its
    /// ClsServer on ClsClient's channel (CALRIVEXcontrol), starts the windows
    /// (CALRIVEX.monitor.exe CALRIVEXmonitor{n} {n-1}), answers each window's start notice with its
    /// settings and hands the windows' other messages to Received (on a remoting thread).
    /// </summary>
    public class ClsMonitorLink
    {
        /// <summary>Channel of window n is this prefix and n.</summary>
        public const string MonitorChannelPrefix = "CALRIVEXmonitor";

        /// <summary>A window's start notice (EventNo 2, FunctionNo 1).</summary>
        private const int EVENT_MONITOR_WINDOW_NUMBER = 2;
        private const int MONITOR_WINDOW_NUMBER_INITIALIZE = 1;

        public event CallEventHandler Received;

        private readonly ClsServer m_server = new ClsServer();
        private readonly Dictionary<int, ClsClient> m_windows = new Dictionary<int, ClsClient>();
        /// <summary>The messages a started window gets first: LoadViewSetting, then the tables.</summary>
        private readonly Func<int, List<EventObj>> m_settings;
        /// <summary>Held while the windows are sent their settings or tables: one start notice at a time, no table serialized twice at once.</summary>
        private readonly object m_sending = new object();

        public ClsMonitorLink(Func<int, List<EventObj>> settings)
        {
            m_settings = settings;
        }

        /// <summary>Publishes the server and starts windows 1..count from monitorExe.</summary>
        public void Start(string monitorExe, int count)
        {
            m_server.SendReceiveMessage += Server_SendReceiveMessage;
            m_server.create_server_channel(new ClsClient().ServerChannelName);
            for (int n = 1; n <= count; n++)
            {
                Process.Start(monitorExe, MonitorChannelPrefix + n + " " + (n - 1));
            }
        }

        private void Server_SendReceiveMessage(EventObj eventObj)
        {
            if (eventObj.EventNo == EVENT_MONITOR_WINDOW_NUMBER && eventObj.FunctionNo == MONITOR_WINDOW_NUMBER_INITIALIZE)
            {
                // The window waits in its send until this returns, and handles messages on its own
                // thread: the settings go from another thread.
                int window = eventObj.MonitorWindowNumber;
                ThreadPool.QueueUserWorkItem(state => SendSettings(window));
                return;
            }
            CallEventHandler handler = Received;
            if (handler != null) handler(eventObj);
        }

        private void SendSettings(int window)
        {
            lock (m_sending)
            {
                ClsClient client = new ClsClient();
                client.ServerChannelName = MonitorChannelPrefix + window;
                client.make_client_channel();
                lock (m_windows)
                {
                    m_windows[window] = client;
                }
                foreach (EventObj message in m_settings(window))
                {
                    Send(window, message);
                }
            }
        }

        /// <summary>
        /// After a change of the server's lists: every started window gets each unit's
        /// redundant-recorder lists and the two camera-ID tables (sent from another thread, after
        /// any settings being sent).
        /// </summary>
        public void SendTables(XMLServerInfo info, DataTable asr500CamID, DataTable visvrCamID)
        {
            List<EventObj> messages = RecRddNotices(info);
            messages.Add(new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.ASR500CamIDNotify, ASR500CamID = asr500CamID });
            messages.Add(new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.VISVRCamIDNotify, VISVRCamID = visvrCamID });
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (m_sending)
                {
                    foreach (int window in Windows)
                    {
                        foreach (EventObj message in messages)
                        {
                            message.MonitorWindowNumber = window;
                            Send(window, message);
                        }
                    }
                }
            });
        }

        /// <summary>Sends a request to window n; false when it is not started or cannot be reached.</summary>
        public bool Send(int window, EventObj message)
        {
            ClsClient client;
            lock (m_windows)
            {
                if (!m_windows.TryGetValue(window, out client)) return false;
            }
            message.EventNo = clsCommon.PROTOCOL.EventNo.REQ;
            message.MonitorWindowNumber = message.MonitorWindowNumber == 0 ? window : message.MonitorWindowNumber;
            return client.sendmessage(message);
        }

        /// <summary>The started windows' numbers.</summary>
        public List<int> Windows
        {
            get { lock (m_windows) return new List<int>(m_windows.Keys); }
        }

        /// <summary>
        /// What window n gets at its start: LoadViewSetting with its StartNotice (its CGI port from
        /// this controller's list, the local and server addresses, the user), the server's view
        /// settings, licences and the window's last division, the tables and cropping settings
        /// given; then the redundant-recorder lists of each unit (RecRddNotify).
        /// </summary>
        public static List<EventObj> ViewSettings(XMLServerInfo info, int window, string localAddress, DataTable asr500CamID, DataTable visvrCamID,
            Dictionary<string, ClsCroppingInfo> croppingInfos, ClsCroppingCommonSettingBase croppingCommonInfo, string opeLogFolderPath)
        {
            EventObj load = new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.LoadViewSetting };
            int port;
            int.TryParse(info.portNoOnXML[window - 1], out port);
            load.StartNotice = new clsStartNotification { PortNo = port, LocalIPAddress = localAddress, ASC970ServerIPAddress = info.IpAddr, UserID = info.UserID };
            load.MultiCastAutoStart = new clsMultiCastAutoStart { MultiCastAS = info.MultiCastAutoStart, IPROSUPPORT = info.getIPROSUPPORT };
            Dictionary<string, string> audioRecep = new Dictionary<string, string>(), audioTrans = new Dictionary<string, string>();
            info.getIPROAudio(ref audioRecep, ref audioTrans);
            load.AudioRecep = audioRecep;
            load.AudioTrans = audioTrans;
            load.PrivacyMask = info.getPrivacyMask;
            load.IproForDragzoom = info.getIProForDragzoom;
            load.FisheyeSupportModelList = info.getFisheyeSupportModel;
            load.ImageInfoList = info.getImageInfoList;
            load.ASR500CamID = asr500CamID;
            load.VISVRCamID = visvrCamID;
            load.CroppingInfos = croppingInfos;
            load.CroppingCommonInfo = croppingCommonInfo;
            // The control program gives its operation log no fields (Init), so only the folder is passed on.
            load.OperationLogParam = string.Empty;
            load.OpeLogFolderPath = opeLogFolderPath;
            load.IsFace = info.IsFaceMatchingControl;
            load.IsFaceSearch = info.IsFaceSearchControl;
            load.IsFaceReg = info.IsFaceRegControl;
            load.IsFaceKnowWho = info.IsFaceKnowWhoSearch;
            load.IsFisheyeCamera = info.IsFisheyeControl;
            load.IsVisibilityEnhancementLicense = info.IsVisibilityEnhancementLicense;
            load.IsVisibilityEnhancementAuthority = info.IsVisibilityEnhancementAuthority;
            MonitorState state = info.getMonitorState;
            load.MonDivNotice = new clsMonitorDivNotification { MonitorDivID = state.ViewDiv[window - 1], MonitorDispPattern = state.DispPatern[window - 1] };
            List<EventObj> messages = new List<EventObj> { load };
            messages.AddRange(RecRddNotices(info));
            return messages;
        }

        /// <summary>The redundant-recorder lists of each unit (RecRddNotify).</summary>
        private static List<EventObj> RecRddNotices(XMLServerInfo info)
        {
            List<EventObj> messages = new List<EventObj>();
            foreach (short unit in info.UnitIdList)
            {
                messages.Add(new EventObj
                {
                    FunctionNo = clsCommon.PROTOCOL.FunctionNo.RecRddNotify,
                    RecRddNotify = new clsRecRddNotification
                    {
                        xml_unitNumber = unit,
                        xmlStr_MainRecorder = info.getStructureList((int)XMLServerInfo.TABLE_TYPE.StructureInfo_Recorder, 0, unit).XmlData,
                        xmlStr_RecRddStatus = info.getLatestRecorderStatus(unit),
                        xmlStr_RecRddHistory = info.getRecorderHistory(unit),
                        xmlStr_BackupRecorder = info.getBackupRecorder(unit),
                    },
                });
            }
            return messages;
        }

        /// <summary>Ends control of every started window (Finish), which then closes.</summary>
        public void Finish()
        {
            foreach (int window in Windows)
            {
                Send(window, new EventObj { FunctionNo = clsCommon.PROTOCOL.FunctionNo.Finish });
            }
        }
    }
}

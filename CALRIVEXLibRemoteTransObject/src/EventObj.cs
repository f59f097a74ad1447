using System;
using System.Collections.Generic;
using System.Data;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The message passed over .NET Remoting between the control process and the monitor
    /// windows. EventNo and FunctionNo say what it carries (clsCommon.PROTOCOL); the other members
    /// are the payloads of the different functions and stay null when unused.
    /// </summary>
    [Serializable]
    public class EventObj
    {
        public int EventNo { get; set; }
        public int FunctionNo { get; set; }
        public int MonitorWindowNumber { get; set; }
        public int MonViewNum { get; set; }
        public bool OnOff { get; set; }

        public string IniFileDirPath { get; set; }
        public string ServerIPA { get; set; }
        public string RegistryName { get; set; }
        public List<string> RegistryNameList { get; set; }
        public string OperationLogParam { get; set; }
        public string OpeLogFolderPath { get; set; }
        public List<int> SyncTargetMonList { get; set; }

        public clsErrorNotification ErrorNotice { get; set; }
        public clsMonitorStateNotification MonitorStateNotice { get; set; }
        public clsStartNotification StartNotice { get; set; }
        public clsMonitorSelectNotification MonSelectNotice { get; set; }
        public clsCameraControlNotification CameraControlInfo { get; set; }
        public clsMonitorDivNotification MonDivNotice { get; set; }
        public clsTimeNotification PlayTimeNotice { get; set; }
        // The monitor reads the Count of these two lists without a null check, so they start empty.
        public List<clsSyncPlaySetNotification> SyncPlayNoticeList { get; set; } = new List<clsSyncPlaySetNotification>();
        public clsSyncPlayCmdNotification SyncPlayCmdNotice { get; set; }
        public ClsHealthStatus HealthStatusNotice { get; set; }
        public List<ClsHealthStatus> HealthStatusNoticeList { get; set; }
        public clsRecRddNotification RecRddNotify { get; set; }
        public ClsMonitorImageSnapShot MonitorImageSnapShot { get; set; }

        // View settings handed to the tiles with LoadViewSetting
        public clsMultiCastAutoStart MultiCastAutoStart { get; set; }
        public Dictionary<string, string> AudioRecep { get; set; }
        public Dictionary<string, string> AudioTrans { get; set; }
        public List<ClsPrivacyMask> PrivacyMask { get; set; } = new List<ClsPrivacyMask>();
        public List<string> IproForDragzoom { get; set; }
        public List<string> FisheyeSupportModelList { get; set; }
        public List<ClsImageInfo> ImageInfoList { get; set; }
        public DataTable ASR500CamID { get; set; }
        public DataTable VISVRCamID { get; set; }
        public Dictionary<string, ClsCroppingInfo> CroppingInfos { get; set; }
        public ClsCroppingCommonSettingBase CroppingCommonInfo { get; set; }

        public bool IsFace { get; set; }
        public bool IsFaceSearch { get; set; }
        public bool IsFaceReg { get; set; }
        public bool IsFaceKnowWho { get; set; }
        public bool IsFisheyeCamera { get; set; }
        public bool IsVisibilityEnhancementLicense { get; set; }
        public bool IsVisibilityEnhancementAuthority { get; set; }
        public bool IsDisplayableCroppingSetup { get; set; }
    }
}

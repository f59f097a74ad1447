namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Numbers of the remoting protocol (EventObj.EventNo and EventObj.FunctionNo). They are case
    /// labels, so they are constants. The monitor also sends function numbers of its own as
    /// literals below 100 (2, 3, 11-13, 18, 19, 28-30, 32; 99 closes the playback controller) and
    /// error events with EventNo 1, so these start at 100.
    /// </summary>
    public static class clsCommon
    {
        public static class PROTOCOL
        {
            public static class EventNo
            {
                // A request from the control process to a monitor window
                public const int REQ = 100;
            }

            public static class FunctionNo
            {
                public const int LoadViewSetting = 101;
                public const int Finish = 102;
                public const int RegistryNameChanged = 103;
                public const int LngChanged = 104;
                public const int MonSelectNotice = 105;
                public const int SyncPlayNotice = 106;
                public const int PlayTimeRequest = 107;
                public const int SyncPlayCmdNotice = 108;
                public const int MonDivRequest = 109;
                public const int HealthStatusNotice = 110;
                public const int HealthStatusNoticeList = 111;
                public const int ASMAddressNotice = 112;
                public const int RecRddNotify = 113;
                public const int ASR500CamIDNotify = 114;
                public const int VISVRCamIDNotify = 115;
                public const int CameraControl = 116;
                public const int MonitorImageSnapShot = 117;
                public const int CroppingInfo = 118;
                public const int IsDisplayableAllCroppingSetupRequest = 119;
            }
        }
    }
}

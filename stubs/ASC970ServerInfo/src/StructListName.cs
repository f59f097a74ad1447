// Stand-in for the configuration server client's list numbers (the client library is not in the tree).
// The values are the indices of XMLServerInfo's cache file list (FNList).
namespace CALRIVEX.Lib.ASC970ServerInfo
{
    public enum StructListName
    {
        Units = 0,
        Areas = 1,
        Maps = 2,
        MonitorWindows = 3,
        Cameras = 4,
        Recorders = 5,
        TourSequence = 6,
        Alarms = 7,
        SupportFuncInfo = 8,
        HealthMonitor = 9,
        OperatorInfo = 10,
        BackupRecorders = 11,
        FireAlarmInfo = 14,
        FaceMatchingInfo = 15,
        ClientListInfo = 16,
        MonitorDevice = 17
    }
}

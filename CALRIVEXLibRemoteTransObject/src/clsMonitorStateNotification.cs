using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The state of one view of a monitor window ("LIVE", "SYNC", ...).
    /// </summary>
    [Serializable]
    public class clsMonitorStateNotification
    {
        public int chNo { get; set; }
        public string MonitorState { get; set; }
    }
}

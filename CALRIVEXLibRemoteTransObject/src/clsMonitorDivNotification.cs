using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The screen division of a monitor window and its display pattern.
    /// </summary>
    [Serializable]
    public class clsMonitorDivNotification
    {
        public short MonitorDivID { get; set; }
        public short MonitorDispPattern { get; set; }
    }
}

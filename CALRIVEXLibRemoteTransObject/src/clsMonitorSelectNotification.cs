using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The view (MonitorCh, from 1) selected on a monitor window and its selection state.
    /// </summary>
    [Serializable]
    public class clsMonitorSelectNotification
    {
        public int MonitorCh { get; set; }
        public int MonitorSelectState { get; set; }
    }
}

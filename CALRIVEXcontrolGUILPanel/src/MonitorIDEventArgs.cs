using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Names the monitor (logical ID) whose cropping setup the host is asked about.
    /// </summary>
    public class MonitorIDEventArgs : EventArgs
    {
        public string monitorID;
    }
}

using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Asks for a layout of the monitor group whose first monitor is MonID in area AreaID.
    /// </summary>
    public class MonitorControlAddLayoutEventArgs : EventArgs
    {
        public int AreaID { get; set; } = -1;
        public int MonID { get; set; } = -1;
    }
}

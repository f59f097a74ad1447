using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A monitor chosen in the monitor-wall window.
    /// </summary>
    public class MonitorControlMonSelEventArgs : EventArgs
    {
        public int AreaID { get; private set; }
        public int MonID { get; private set; }

        public MonitorControlMonSelEventArgs(int area, int mon)
        {
            AreaID = area;
            MonID = mon;
        }
    }
}

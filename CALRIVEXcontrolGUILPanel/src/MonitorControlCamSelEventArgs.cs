using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A camera put on a monitor in the monitor-wall window.
    /// </summary>
    public class MonitorControlCamSelEventArgs : EventArgs
    {
        public int AreaID { get; private set; }
        public int MonID { get; private set; }
        public int CameraLogicalID { get; private set; }

        public MonitorControlCamSelEventArgs(int area, int mon, int cam)
        {
            AreaID = area;
            MonID = mon;
            CameraLogicalID = cam;
        }
    }
}

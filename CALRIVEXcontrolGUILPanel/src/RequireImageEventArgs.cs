using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Asks the host for a snapshot of the monitor MonitorLID (a ClsMonitorImageSnapShot request
    /// with SnapShotMode), to be handed back through MainLeftPanel.SetImage.
    /// </summary>
    public class RequireImageEventArgs : EventArgs
    {
        public string MonitorLID { get; private set; }
        public int SnapShotMode { get; private set; }

        public RequireImageEventArgs(string monitorLID, int snapShotMode)
        {
            MonitorLID = monitorLID;
            SnapShotMode = snapShotMode;
        }
    }
}

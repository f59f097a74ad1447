using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Asks to swap the places of two layouts of the monitor-wall window.
    /// </summary>
    public class MonitorControlLayoutSwapEventArgs : EventArgs
    {
        public MonitorControlLayout Source { get; set; }
        public MonitorControlLayout Target { get; set; }
    }
}

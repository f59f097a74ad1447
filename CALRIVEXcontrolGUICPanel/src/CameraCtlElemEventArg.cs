using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Zoom, focus and brightness: -1/1 drive, 0 stop, 10 zoom x1, 999 one-shot auto/reset, 1000 untouched.</summary>
    public class CameraCtlElemEventArg : EventArgs
    {
        public short Focus { get; set; }
        public short Zoom { get; set; }
        public short iris { get; set; }
    }
}

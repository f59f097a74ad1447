using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Fog compensation: Consts.FOGCOMP_CONTROL and the level.</summary>
    public class CameraCtlFogCompEventArg : EventArgs
    {
        public short Control { get; set; }
        public short Level { get; set; }
    }
}

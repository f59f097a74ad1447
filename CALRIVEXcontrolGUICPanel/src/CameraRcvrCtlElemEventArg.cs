using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Aux, wiper, defroster, black/white and auto modes: control type and on (true) / off (false).</summary>
    public class CameraRcvrCtlElemEventArg : EventArgs
    {
        public short ControlType { get; set; }
        public bool ControlCode { get; set; }
    }
}

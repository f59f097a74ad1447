using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Back focus and image setup: Consts.BACKFOCUSCONTROL type and its code.</summary>
    public class CameraBackFocusCtlElemEventArg : EventArgs
    {
        public short ControlType { get; set; }
        public short ControlCode { get; set; }
    }
}

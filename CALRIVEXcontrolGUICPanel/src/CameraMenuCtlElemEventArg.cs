/*
 * Event data that carries a single camera menu key code.
 */
using System;

namespace CALRIVEX.control.GUI.CPanel
{
    /// <summary>Camera menu key (Consts.CAMERAMENUCONTROL).</summary>
    public class CameraMenuCtlElemEventArg : EventArgs
    {
        public short MenuCode { get; set; }
    }
}

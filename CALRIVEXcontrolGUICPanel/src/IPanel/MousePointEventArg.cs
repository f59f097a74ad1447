using System;

namespace CALRIVEX.control.GUI.IPanel
{
    /// <summary>Pan/tilt from the pad: -64..64 each, 0,0 = stop.</summary>
    public class MousePointEventArg : EventArgs
    {
        public short Pan { get; set; }
        public short Tilt { get; set; }
    }
}

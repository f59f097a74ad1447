// Shared by the stand-ins for the camera/recorder video controls (ipropsapi, EvApi): mouse input as
// the vendor controls report it, compiled into each of them.
using System.Windows.Forms;

namespace CALRIVEX.Stubs
{
    internal static class MouseBits
    {
        /// <summary>1 left, 2 right, 4 middle.</summary>
        public static short Button(MouseButtons b)
        {
            return (short)(((b & MouseButtons.Left) != 0 ? 1 : 0) | ((b & MouseButtons.Right) != 0 ? 2 : 0) | ((b & MouseButtons.Middle) != 0 ? 4 : 0));
        }

        /// <summary>1 Shift, 2 Ctrl.</summary>
        public static short Shift()
        {
            Keys k = Control.ModifierKeys;
            return (short)(((k & Keys.Shift) != 0 ? 1 : 0) | ((k & Keys.Control) != 0 ? 2 : 0));
        }
    }
}

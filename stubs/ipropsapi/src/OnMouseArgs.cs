// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>Mouse button, modifier keys (bits: 1 Shift, 2 Ctrl) and client position.</summary>
    public class OnMouseArgs : EventArgs
    {
        public short button;
        public short shift;
        public int x;
        public int y;

        public OnMouseArgs(short button, short shift, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.x = x;
            this.y = y;
        }
    }
}

// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>Wheel turn; x and y are screen coordinates.</summary>
    public class OnMouseWArgs : EventArgs
    {
        public short button;
        public short shift;
        public short wheel;
        public int x;
        public int y;

        public OnMouseWArgs(short button, short shift, short wheel, int x, int y)
        {
            this.button = button;
            this.shift = shift;
            this.wheel = wheel;
            this.x = x;
            this.y = y;
        }
    }
}

// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.ipropsapi
{
    public class OnErrorArgs : EventArgs
    {
        public int errorCode;
        public string description;

        public OnErrorArgs(int errorCode, string description)
        {
            this.errorCode = errorCode;
            this.description = description;
        }
    }
}

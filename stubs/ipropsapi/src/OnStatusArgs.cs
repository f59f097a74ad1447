// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>Play status of a channel: -1 none, 0 live, 1 playback.</summary>
    public class OnStatusArgs : EventArgs
    {
        public int channel;
        public int status;
    }
}

// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
using System;

namespace CALRIVEX.Lib.EvApi
{
    /// <summary>Status -1 none, 0 live, 1 playback, as the tiles read the PSAPI status.</summary>
    public class PSAPIPlayStatusArgs : EventArgs
    {
        public PSAPIPlayStatusArgs(int status, uint cameraIndex)
        {
            Status = status;
            CameraIndex = cameraIndex;
        }

        public int Status { get; private set; }
        public uint CameraIndex { get; private set; }
    }
}

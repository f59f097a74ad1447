/*
 * Event-argument types carrying a playback status with a camera index, and a frame status with a
 * frame time, each set once in the constructor and exposed read-only.
 */
using System;
using System.Windows.Forms;

using System.Diagnostics.Eventing;

namespace CALRIVEX.Lib.VIApi
{
    public class PSAPIPlayStatusArgs : System.EventArgs
    {
        private uint _CameraIndex;
        /// <summary>
        /// The -1 default matches StatusValue.Invalid, though the constructor always overwrites it.
        /// </summary>
        private int _Status = -1;
        public PSAPIPlayStatusArgs(int status, uint cameraid)
        {
            _Status = status;
            _CameraIndex = cameraid;
        }
        public int Status { get { return _Status; } }
        public uint CameraIndex { get { return _CameraIndex; } }
        /// <summary>
        /// Status is exposed as a plain int, so callers must cast to compare it with these values.
        /// </summary>
        public enum StatusValue : int { Invalid = -1, Live = 0, Pause = 1, Play = 2, }
    }
    public class FrameStatus : System.EventArgs
    {
        private int _Status;
        private string _FrameTime = "";
        public FrameStatus(int st, string time)
        {
            _Status = st; _FrameTime = time;
        }
        public int Status { get { return _Status; } }
        public string FrameTime { get { return _FrameTime; } }
        public enum StatusType : int { Oldest = 0, Newest = 1 }
    }
  
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A snapshot request (view position and mode) and the monitor's answer: the image bytes, their
    /// size and the camera shown in that view.
    /// </summary>
    [Serializable]
    public class ClsMonitorImageSnapShot
    {
        public int MonitorPos { get; set; }
        public int SnapShotMode { get; set; }
        public byte[] SnapShotImage { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public string CameraIPA { get; set; }
        public int CameraCh { get; set; }
    }
}

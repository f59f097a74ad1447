using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Zoom and pan/tilt for the fisheye crop of the selected view. The monitor skips a value of
    /// 1000 as "no change", so that is what a member not set carries.
    /// </summary>
    [Serializable]
    public class clsCameraControlNotification
    {
        public int Zoom { get; set; } = 1000;
        public int Pan { get; set; } = 1000;
        public int Tilt { get; set; } = 1000;
    }
}

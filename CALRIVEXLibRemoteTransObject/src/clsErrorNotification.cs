using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// An error raised by a tile: the code shown to the user, the device's full code and text, and
    /// the view number and address the monitor window stamps on it before passing it on.
    /// </summary>
    [Serializable]
    public class clsErrorNotification
    {
        public int OccurredError { get; set; }
        public int ErrorCode { get; set; }
        public int ErrorCodeFull { get; set; }
        public string ErrorMes { get; set; }
        public int MonitorNo { get; set; }
        public string IPAddress { get; set; }
    }
}

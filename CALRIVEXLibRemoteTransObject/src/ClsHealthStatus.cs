using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The video health state of one recorder line, keyed by "IP address:port".
    /// </summary>
    [Serializable]
    public class ClsHealthStatus
    {
        public string IPAPort { get; set; }
        public int HlsState { get; set; }
    }
}

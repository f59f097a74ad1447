using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Start data sent with LoadViewSetting: where the monitor's CGI server listens and which
    /// configuration server and user it works for.
    /// </summary>
    [Serializable]
    public class clsStartNotification
    {
        public int PortNo { get; set; }
        public string LocalIPAddress { get; set; }
        public string ASC970ServerIPAddress { get; set; }
        public int UserID { get; set; }
    }
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The recorder channel a camera is recorded on.
    /// </summary>
    [Serializable]
    public class clsRecorder
    {
        public int DeviceType { get; set; }
        public string IPAddr { get; set; }
        public int PortNo { get; set; }
        public int ChNo { get; set; }
        public string UserName { get; set; }
        public string PassWD { get; set; }
    }
}

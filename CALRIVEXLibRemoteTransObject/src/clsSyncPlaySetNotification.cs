using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// One view of a synchronised playback group: the view (ChNo), the recorder to play from and
    /// the start time in the form UserView.Play takes.
    /// </summary>
    [Serializable]
    public class clsSyncPlaySetNotification
    {
        public int ChNo { get; set; }
        public string IPAddress { get; set; }
        public int DeviceType { get; set; }
        public int PortNum { get; set; }
        public int DispCH { get; set; }
        public string UserName { get; set; }
        public string PassWD { get; set; }
        public string PlayDateTime { get; set; }
    }
}

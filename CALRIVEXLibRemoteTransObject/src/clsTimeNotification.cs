using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Play-time request and answer for one view (chNo). PlayMode: 0 live, 1 playback,
    /// 2 synchronised playback; SyncMode 1 asks for the synchronised group.
    /// </summary>
    [Serializable]
    public class clsTimeNotification
    {
        public int SyncMode { get; set; }
        public int chNo { get; set; }
        public int PlayMode { get; set; }
        public DateTime PlayDateTime { get; set; }
    }
}

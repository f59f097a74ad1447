using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A playback command for the synchronised group (one of the monitor's STR_* command strings),
    /// with its step and, for a jump, the time.
    /// </summary>
    [Serializable]
    public class clsSyncPlayCmdNotification
    {
        public string PlayCmd { get; set; }
        public int STEP { get; set; }
        public string PlayDateTime { get; set; }
    }
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Screen division (ViewDiv) and display pattern (DispPatern) of each of the four monitor
    /// windows, indexed by window number - 1.
    /// </summary>
    [Serializable]
    public class MonitorState
    {
        public short[] ViewDiv { get; set; }
        public short[] DispPatern { get; set; }

        public MonitorState()
        {
            ViewDiv = new short[4];
            DispPatern = new short[4];
        }
    }
}

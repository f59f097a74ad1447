using System;
using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// The recorder a tile plays from in synchronised playback and the time range it stays right
    /// for: a redundant recorder's history can hand the same time range to its backup recorder.
    /// </summary>
    public class ClsPlaybackList
    {
        /// <summary>Start of the range (inclusive); MinValue when open.</summary>
        public DateTime fromDateTime;
        /// <summary>End of the range (exclusive); MaxValue when open.</summary>
        public DateTime toDateTime;
        /// <summary>The tile's request as the control process sent it (the main recorder); null when none.</summary>
        public clsSyncPlaySetNotification Notice;

        /// <summary>True while the time lies in the range.</summary>
        public bool Contains(DateTime time)
        {
            return fromDateTime <= time && time < toDateTime;
        }
    }
}

using System;
using System.Collections.Generic;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Multicast auto-start: MultiCastAS has bit n-1 set for each stream n it is on for, and
    /// IPROSUPPORT gives the same kind of stream mask per camera model.
    /// </summary>
    [Serializable]
    public class clsMultiCastAutoStart
    {
        public int MultiCastAS { get; set; }
        public Dictionary<string, int> IPROSUPPORT { get; set; } = new Dictionary<string, int>();
    }
}

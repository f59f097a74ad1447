using System.Collections.Generic;

namespace CALRIVEX.monitor
{
    /// <summary>Tour state of views (view number to TR/GR or another value).</summary>
    public delegate void MyTourStatusHandler(object sender, Dictionary<int, string> tourStatus);
}

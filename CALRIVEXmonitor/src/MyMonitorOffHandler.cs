using System.Collections.Generic;

namespace CALRIVEX.monitor
{
    /// <summary>Views a LIVE request switches off.</summary>
    public delegate void MyMonitorOffHandler(object sender, List<int> offMonList);
}

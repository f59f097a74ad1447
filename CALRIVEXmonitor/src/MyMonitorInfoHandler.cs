using System.Collections.Generic;

namespace CALRIVEX.monitor
{
    /// <summary>Titles and alarm colours of views (view number to texts).</summary>
    public delegate void MyMonitorInfoHandler(object sender, Dictionary<int, clsMonDisp> monDispInfo);
}

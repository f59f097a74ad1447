using System.Collections.Generic;
using CALRIVEX.monitor.ImageWindow;

namespace CALRIVEX.monitor
{
    /// <summary>Cameras or recorders assigned to views (view number to settings) by a LIVE/PLAY request.</summary>
    public delegate void MyPSAPISetHandler(object sender, Dictionary<int, ClsPSAPISetting> monSetInf);
}

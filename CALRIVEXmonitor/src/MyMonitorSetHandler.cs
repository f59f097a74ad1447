namespace CALRIVEX.monitor
{
    /// <summary>Screen division and pattern of a LIVE request.</summary>
    public delegate void MyMonitorSetHandler(object sender, clsCGIParts monDiv);
}

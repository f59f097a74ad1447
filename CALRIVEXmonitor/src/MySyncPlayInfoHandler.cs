namespace CALRIVEX.monitor
{
    /// <summary>Synchronised playback start/stop of an ASMCTRL request.</summary>
    public delegate void MySyncPlayInfoHandler(object sender, clsSyncPlayInfo syncPlayInfo);
}

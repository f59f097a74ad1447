namespace CALRIVEX.monitor
{
    /// <summary>ASMCTRL request: target monitors (one '0'/'1' a monitor) and the SYNCPLAY command.</summary>
    public class clsSyncPlayInfo
    {
        public string targetMon;
        public string SYNCPLAY;
    }
}

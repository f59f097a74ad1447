namespace CALRIVEX.monitor
{
    /// <summary>
    /// Screen division of a monitor window. The value is the number of tiles shown at once and is
    /// the division ID of the protocol (MonDivNotice.MonitorDivID, the CGI SCREEN parameter).
    /// </summary>
    public enum DIV : short
    {
        DIV_1 = 1,
        DIV_4 = 4,
        DIV_9 = 9,
        DIV_16 = 16,
    }
}

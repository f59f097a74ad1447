namespace CALRIVEX.monitor
{
    /// <summary>Screen division of a LIVE request (SCREEN, PATTERN); also the division the CGI server reports.</summary>
    public class clsCGIParts
    {
        public string SCREEN;
        public string PATTERN;
    }
}

namespace CALRIVEX.monitor
{
    /// <summary>Kind of CGI request whose parameters ClsCGIDecode checks.</summary>
    public enum State
    {
        Live,
        Play,
        AVMD,
        Sync
    }
}

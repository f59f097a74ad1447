namespace CALRIVEX.Lib.WriteLog
{
    /// <summary>
    /// Level of a log line. The parts spell the same levels in several ways; every spelling they
    /// use is a member, and the log writers print the name as it was given.
    /// </summary>
    public enum LogLevel
    {
        CRITICAL,
        ERROR,
        Error,
        Err,
        INFO,
        Info,
        CALL,
        Api,
        TRACE,
        Trace,
        DEBUG,
        Debug,
        debug,
        LV_DEBUG,
        DETAIL,
        DBG_USERVIEW,
    }
}

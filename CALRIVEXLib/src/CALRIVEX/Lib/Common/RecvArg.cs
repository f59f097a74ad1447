using System;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.Lib.Common
{
    /// <summary>
    /// A message a panel hands up to its host: a log message with its level, or a notice (such as
    /// "MapChange") together with the event arguments that caused it.
    /// </summary>
    public class RecvArg : EventArgs
    {
        public string Message { get; private set; }

        public LogLevel Level { get; private set; }

        public EventArgs Args { get; private set; }

        public RecvArg(string msg, LogLevel level)
        {
            Message = msg;
            Level = level;
        }

        public RecvArg(EventArgs e, string msg)
        {
            Args = e;
            Message = msg;
        }
    }
}

using System;
using System.IO;
using System.Text;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.control.GUI.WriteLog
{
    /// <summary>
    /// Log of the control program: appends "time [level] message" lines to one file a day,
    /// CtrlLog_yyyyMMdd.log, in LogDir.
    /// </summary>
    public class ClsOutputCtrLog
    {
        private static readonly object lockObj = new object();

        /// <summary>Folder of the log files; by default Log beside the program.</summary>
        public static string LogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public void OutputLog(string message, LogLevel level)
        {
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level + "] " + message + "\r\n";
            try
            {
                lock (lockObj)
                {
                    Directory.CreateDirectory(LogDir);
                    File.AppendAllText(Path.Combine(LogDir, "CtrlLog_" + now.ToString("yyyyMMdd") + ".log"), line, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Logging never stops the caller.
            }
        }
    }
}

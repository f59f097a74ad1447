using System;
using System.IO;
using System.Text;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.monitor.WriteLog
{
    /// <summary>
    /// Log of one monitor window: appends "time [level] message" lines to one file a day,
    /// MonitorLog{window}_yyyyMMdd.log, in LogDir. The tiles of a window share the file.
    /// </summary>
    public class ClsOutputLog
    {
        private static readonly object lockObj = new object();

        /// <summary>Folder of the log files; by default Log beside the program.</summary>
        public static string LogDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        private readonly int monitorWindowNumber;

        public ClsOutputLog(int monitorWindowNumber)
        {
            this.monitorWindowNumber = monitorWindowNumber;
        }

        /// <summary>The folder the log is written to (published in the registry by the monitor window).</summary>
        public string getToolLogDir()
        {
            return LogDir;
        }

        public void OutputLog(string message)
        {
            OutputLog(message, LogLevel.INFO);
        }

        public void OutputLog(string message, LogLevel level)
        {
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level + "] " + message + "\r\n";
            try
            {
                lock (lockObj)
                {
                    Directory.CreateDirectory(LogDir);
                    string file = Path.Combine(LogDir, "MonitorLog" + monitorWindowNumber + "_" + now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(file, line, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // Logging never stops the caller.
            }
        }
    }
}

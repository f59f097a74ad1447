using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CALRIVEX.Lib.OperationLog
{
    /// <summary>
    /// Operation log shared by the monitor and control programs: appends lines to one file a day,
    /// OpeLog_yyyyMMdd.csv, in the folder set. Each line holds quoted fields: time, the five fields
    /// given to Init, screen, operation, target, flag (1/0) and detail. Nothing is written while no
    /// folder is set.
    /// </summary>
    public abstract class clsOpeLog
    {
        private static readonly object lockObj = new object();
        private static string[] initFields = { "", "", "", "", "" };
        private static string folderPath;

        public static void Init(string field1, string field2, string field3, string field4, string field5)
        {
            initFields = new[] { field1, field2, field3, field4, field5 };
        }

        public static void SetOpeLogFolderPath(string path)
        {
            folderPath = path;
        }

        internal static void Write(string screen, string operation, string target, bool flag, string detail)
        {
            string dir = folderPath;
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            DateTime now = DateTime.Now;
            string[] fields = new[] { now.ToString("yyyy/MM/dd HH:mm:ss") }
                .Concat(initFields)
                .Concat(new[] { screen, operation, target, flag ? "1" : "0", detail })
                .ToArray();
            string line = string.Join(",", fields.Select(f => "\"" + (f ?? "").Replace("\"", "\"\"") + "\"")) + "\r\n";
            lock (lockObj)
            {
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, "OpeLog_" + now.ToString("yyyyMMdd") + ".csv");
                // The monitor processes and the control program may share the folder, so the file
                // is opened shared.
                using (FileStream stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    writer.Write(line);
                }
            }
        }
    }
}

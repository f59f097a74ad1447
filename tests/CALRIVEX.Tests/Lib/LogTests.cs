/*
 * Writes one control-log line and two operation-log lines into a temp folder, then reads back that
 * day's files. Each logger's folder is set through a static member before any write, so these
 * tests point the loggers at their own directory. Dispose deletes that directory with everything
 * in it.
 */
using System;
using System.IO;
using CALRIVEX.control.GUI.WriteLog;
using CALRIVEX.Lib.OperationLog;
using CALRIVEX.Lib.WriteLog;
using Xunit;

namespace CALRIVEX.Tests.Lib
{
    public class LogTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "logtest" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ControlLogLineIsWrittenInTheLogFolder()
        {
            ClsOutputCtrLog.LogDir = dir;
            new ClsOutputCtrLog().OutputLog("[Call][Cpanel]InitCameraList Global", LogLevel.DEBUG);

            // The expected file name is built from the current date in yyyyMMdd form, under the
            // folder given to LogDir.
            string text = File.ReadAllText(Path.Combine(dir, "CtrlLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("[DEBUG] [Call][Cpanel]InitCameraList Global", text);
        }

        [Fact]
        public void OperationLogLinesAreWrittenInTheFolderSet()
        {
            clsCtrlOpeLog.SetOpeLogFolderPath(dir);
            // The second value holds a double quote, which the CSV line must escape by doubling
            // it, as the first assertion checks.
            clsCtrlOpeLog.Init("1", "op\"1", "3", "4", "5");
            clsCtrlOpeLog.CamCtl.CamCtlPanel.Write(clsCtrlOpeLog.CamCtl.CamCtlPanel.OpeType.OPE_Camera_Zoom, 300012, false);
            clsMonOpeLog.SetOpeLogFolderPath(dir);
            clsMonOpeLog.Mon.Menu.Write(clsMonOpeLog.Mon.Menu.OpeType.fd_zoom, false, "2");

            string text = File.ReadAllText(Path.Combine(dir, "OpeLog_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"));
            // The camera-panel line writes false as "0", and leaves the last field as an empty
            // quoted string because no detail was passed.
            Assert.Contains(",\"1\",\"op\"\"1\",\"3\",\"4\",\"5\",\"CamCtl.CamCtlPanel\",\"OPE_Camera_Zoom\",\"300012\",\"0\",\"\"\r\n", text);
            // EndsWith shows that the monitor line comes last in the same file. It also shows that
            // the values given to the control-side Init appear on it ("5" before "Mon.Menu"), and
            // that its third operation field is empty.
            Assert.EndsWith(",\"5\",\"Mon.Menu\",\"fd_zoom\",\"\",\"0\",\"2\"\r\n", text);
        }
    }
}

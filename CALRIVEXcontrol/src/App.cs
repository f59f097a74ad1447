using System;
using System.Configuration;
using System.IO;
using System.Windows;
using CALRIVEX.Lib.OperationLog;
using CALRIVEX.Lib.XML;

namespace CALRIVEX.control
{
    /// <summary>
    /// Start of the control program: logs in to the configuration server that App.config names
    /// (ServerAddress, UserID, ControllerID), brings its lists into the cache and opens the main
    /// window. The operation log goes to the folder OpeLogFolder.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static int Main()
        {
            Application app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            clsCtrlOpeLog.SetOpeLogFolderPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OpeLogFolder"]));

            // Runs on this (dispatcher) thread: XMLServerInfo keeps DispatcherTimers.
            XMLServerInfo info = new XMLServerInfo();
            info.IpAddr = ConfigurationManager.AppSettings["ServerAddress"];
            info.UserID = int.Parse(ConfigurationManager.AppSettings["UserID"]);
            info.ControllerID = int.Parse(ConfigurationManager.AppSettings["ControllerID"]);
            info.makePathXMLFiles();
            int result = info.isLatest();
            if (result != 0)
            {
                MessageBox.Show("Login to the configuration server " + info.IpAddr + " failed (" + result + ").", "CALRIVEX control");
                return result;
            }
            return app.Run(new MonitorWindow(info));
        }
    }
}

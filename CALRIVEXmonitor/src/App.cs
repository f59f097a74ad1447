using System;
using System.Windows;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// Start of the monitor program: one process per monitor window. The last command-line argument
    /// is the window index (0-based), args[1] the remoting channel name of the window's server.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            new Application { ShutdownMode = ShutdownMode.OnMainWindowClose }.Run(new FrmMonitor());
        }
    }
}

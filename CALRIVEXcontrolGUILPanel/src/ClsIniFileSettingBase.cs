using System;
using System.IO;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Base of the settings kept in INI files (read and written through IniFileHandler). The
    /// cropping settings use the base file; the monitor-wall settings keep their own file below
    /// the base folder.
    /// </summary>
    public abstract class ClsIniFileSettingBase
    {
        /// <summary>Folder of the settings files; by default Setting beside the program.</summary>
        public static string SettingDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting");

        protected virtual string dirPath
        {
            get { return SettingDir; }
        }

        protected virtual string filePath
        {
            get { return dirPath + @"\" + "ControlSetting.ini"; }
        }
    }
}

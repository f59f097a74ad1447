using System;
using System.Collections.Generic;
using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Reports a changed cropping setup: the monitor it was made on, the camera section
    /// ("IP channel") that changed and all cropping settings, as the monitors receive them
    /// (EventObj.CroppingInfos).
    /// </summary>
    public class CroppingSettingEventArgs : EventArgs
    {
        public string MonitorLID { get; private set; }
        public string CameraSection { get; private set; }
        public Dictionary<string, ClsCroppingInfo> CroppingInfos { get; private set; }

        public CroppingSettingEventArgs(string monitorLID, string cameraSection, Dictionary<string, ClsCroppingInfo> croppingInfos)
        {
            MonitorLID = monitorLID;
            CameraSection = cameraSection;
            CroppingInfos = croppingInfos;
        }
    }
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Redundant-recorder information of one unit, as the XML strings of its lists.
    /// </summary>
    [Serializable]
    public class clsRecRddNotification
    {
        public int xml_unitNumber { get; set; }
        public string xmlStr_MainRecorder { get; set; }
        public string xmlStr_RecRddStatus { get; set; }
        public string xmlStr_RecRddHistory { get; set; }
        public string xmlStr_BackupRecorder { get; set; }
    }
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A fire alarm unit as the configuration server lists it.
    /// </summary>
    [Serializable]
    public class FireAlarmUnitInfo
    {
        public int fireAlarmUnitID { get; set; }
        public string unitName { get; set; }
        public string IPA { get; set; }
        public int port { get; set; }
        public string LicenseKey { get; set; }
        public int originID { get; set; }
        public int ASC970UnitID { get; set; }
        public string Version { get; set; }
    }
}

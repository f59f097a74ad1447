using System;
using System.Collections.Generic;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A zone/address of a fire alarm unit and the logical IDs of the cameras linked to it.
    /// </summary>
    [Serializable]
    public class ZoneAddressInfo
    {
        public int zone { get; set; }
        public int addr { get; set; }
        public string zaName { get; set; }
        public int fireAlarmUnitID { get; set; }
        public int ASC970UnitID { get; set; }
        public List<string> camLIDList { get; set; }
    }
}

using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A home monitor of a controller (ClientMon): logical ID, channel shown one-based and model.
    /// Sorted by channel, then logical ID.
    /// </summary>
    public class ControllerItemInfo : IComparable
    {
        public string C_LogicalID;
        public string C_Chnl;
        public string C_Model;

        public int CompareTo(object obj)
        {
            ControllerItemInfo other = (ControllerItemInfo)obj;
            int ret = MonitorItemInfo.CompareNumbers(C_Chnl, other.C_Chnl);
            return ret != 0 ? ret : MonitorItemInfo.CompareNumbers(C_LogicalID, other.C_LogicalID);
        }
    }
}

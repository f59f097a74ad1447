using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A monitor of the monitor tree sorted by ID (MonitorStyle tree): sorted by logical ID.
    /// </summary>
    public class MonitorItemInfo_IDsort : MonitorItemInfo, IComparable
    {
        public new int CompareTo(object obj)
        {
            return CompareNumbers(M_LogicalID, ((MonitorItemInfo_IDsort)obj).M_LogicalID);
        }
    }
}

using System;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A monitor of a monitor device (Monitor list), as the monitor tree groups it by DevId.
    /// Sorted by channel, then logical ID, so the first item is the device's first output.
    /// </summary>
    public class MonitorItemInfo : IComparable
    {
        public string M_LogicalID;
        public string M_Chnl;
        public string M_AreaID;
        public string M_SWType;
        public string M_Model;
        public string M_DevId;
        public string M_Title;

        public int CompareTo(object obj)
        {
            MonitorItemInfo other = (MonitorItemInfo)obj;
            int ret = CompareNumbers(M_Chnl, other.M_Chnl);
            return ret != 0 ? ret : CompareNumbers(M_LogicalID, other.M_LogicalID);
        }

        /// <summary>
        /// Compares two numbers kept as text; text that is no number sorts after numbers, by its
        /// characters.
        /// </summary>
        internal static int CompareNumbers(string a, string b)
        {
            int na, nb;
            bool isA = int.TryParse(a, out na);
            bool isB = int.TryParse(b, out nb);
            if (isA && isB)
            {
                return na.CompareTo(nb);
            }
            if (isA != isB)
            {
                return isA ? -1 : 1;
            }
            return string.CompareOrdinal(a, b);
        }
    }
}

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>Date and time formats of the registry values "Day Format" (0-4) and "Time Format" (0-1).</summary>
    public class MonitorComboBoxKindUCTop
    {
        /// <summary>dd/MM/yyyy, dd/MMM/yyyy, MM/dd/yyyy, MMM/dd/yyyy, yyyy/MM/dd.</summary>
        public enum DayFormat { Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4 }

        public enum TimeFormat { HOUR_24 = 0, HOUR_12 = 1 }
    }
}

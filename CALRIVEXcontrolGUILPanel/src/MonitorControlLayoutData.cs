namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// One layout (monitor group) of the monitor-wall window: its area, the logical ID of its first
    /// monitor and the number of monitors, the split shown (DivNum screens, group SelectNum) and
    /// the device's model and title. A MonID below 0 marks an empty placeholder layout.
    /// </summary>
    public class MonitorControlLayoutData
    {
        public int Area = -1;
        public int MonID = -1;
        public int MonNum = 0;
        public int DivNum = 1;
        public int SelectNum = 0;
        public string Model = string.Empty;
        public string Title = string.Empty;

        public MonitorControlLayoutData()
        {
        }

        public MonitorControlLayoutData(MonitorControlLayoutData src)
        {
            CopyFrom(src);
        }

        public void CopyFrom(MonitorControlLayoutData src)
        {
            Area = src.Area;
            MonID = src.MonID;
            MonNum = src.MonNum;
            DivNum = src.DivNum;
            SelectNum = src.SelectNum;
            Model = src.Model;
            Title = src.Title;
        }
    }
}

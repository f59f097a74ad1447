namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// One monitor tile of a layout: its area, monitor logical ID and the camera it shows. -1 means
    /// none.
    /// </summary>
    public class MonitorControlItemData
    {
        public int Area = -1;
        public int MonID = -1;
        public int CamID = -1;

        public MonitorControlItemData()
        {
        }

        public MonitorControlItemData(MonitorControlItemData src)
        {
            CopyFrom(src);
        }

        public void CopyFrom(MonitorControlItemData src)
        {
            Area = src.Area;
            MonID = src.MonID;
            CamID = src.CamID;
        }
    }
}

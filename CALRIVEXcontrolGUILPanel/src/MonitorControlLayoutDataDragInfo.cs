namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Drag payload of a layout: a monitor group dragged from the monitor tree (source null, a
    /// request to add it) or a layout dragged within the monitor-wall window (a swap).
    /// </summary>
    public class MonitorControlLayoutDataDragInfo
    {
        public MonitorControlLayoutData data;
        public MonitorControlLayout source;
    }
}

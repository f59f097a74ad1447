namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Drag payload of a camera: a camera dragged from the camera tree (source null, with the
    /// thumbnail fetched meanwhile in img) or a monitor tile dragged onto another (a swap).
    /// </summary>
    public class MonitorControlItemDataDragInfo
    {
        public MonitorControlItemData data;
        public MonitorControlItem source;
        public System.Drawing.Image img;
    }
}

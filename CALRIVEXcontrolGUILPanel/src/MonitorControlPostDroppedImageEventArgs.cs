/*
 * Carries the area, monitor and camera IDs plus the image of a drop that MonitorControlItem passes
 * on instead of showing it.
 */
namespace CALRIVEX.control.GUI.LPanel
{
    using System;
    using System.Drawing;

    public class MonitorControlPostDroppedImageEventArgs : EventArgs
    {
        public int AreaID;
        public int CamID;
        public int MonID;
        public System.Drawing.Image Img;
        /// <summary>
        /// Arguments come in the order area, mon, cam, unlike the field order.
        /// </summary>
        public MonitorControlPostDroppedImageEventArgs(int area, int mon, int cam, System.Drawing.Image img)
        {
            this.AreaID = area;
            this.MonID = mon;
            this.CamID = cam;
            this.Img = img;
        }
    }
}

using System;
using System.Windows;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Drag state of a tree item, layout or tile: where the button went down, whether a drag is
    /// running, the preview window that follows the cursor and the payload.
    /// </summary>
    public class DragStart
    {
        public Point origin;
        public bool isButtonDown = false;
        public bool isDragging = false;
        public TransparentWindow draggingWindow = null;
        public object dragData = null;

        /// <summary>
        /// True when the pointer has moved from origin by the system's minimum drag distance.
        /// </summary>
        public bool CheckDistance(Point pos, Point origin)
        {
            return Math.Abs(pos.X - origin.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(pos.Y - origin.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }
    }
}

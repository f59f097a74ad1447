using System.Windows;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// Cursor position on the screen, also while a drag loop runs (when WPF reports no mouse moves).
    /// </summary>
    public static class CursorInfo
    {
        public static Point GetNowScreenPos()
        {
            System.Drawing.Point pt = System.Windows.Forms.Cursor.Position;
            return new Point(pt.X, pt.Y);
        }
    }
}

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>Camera of a quad-PTZ fisheye image, by quarter.</summary>
    public enum AddressToCameraID { TopLeft = 1, TopRight = 2, BottomLeft = 3, BottomRight = 4 }
}

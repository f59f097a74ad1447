namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>Select frame of a quad-PTZ fisheye image, by quarter.</summary>
    public enum QuadPTZSelectAreaOption { SetTopLeft = 0, SetTopRight = 1, SetBottomLeft = 2, SetBottomRight = 3 }
}

using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A point, or a size/aspect ratio, in pixels.
    /// </summary>
    [Serializable]
    public class Position
    {
        public int PosX { get; set; }
        public int PosY { get; set; }
    }
}

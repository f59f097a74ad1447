using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The rectangle dragged on a tile for a drag zoom. Both ends stay null when no mouse data came.
    /// </summary>
    [Serializable]
    public class ClsDragZoom
    {
        public Position StartPosition { get; set; }
        public Position EndPosition { get; set; }
    }
}

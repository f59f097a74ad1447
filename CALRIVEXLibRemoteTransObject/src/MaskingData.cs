using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// One mask rectangle (top-left and bottom-right corners) with its id and colour.
    /// </summary>
    [Serializable]
    public class MaskingData
    {
        public int MaskID { get; set; }
        public int Color { get; set; }
        public Position MaskTop { get; set; }
        public Position MaskBottom { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// The privacy masks of one camera channel. AspectRate is the image size the mask coordinates
    /// were made against.
    /// </summary>
    [Serializable]
    public class ClsPrivacyMask
    {
        public string IPAddress { get; set; }
        public int Channel { get; set; }
        public Position AspectRate { get; set; }
        // The tiles walk this list without a null check, and a privacy area may hold no mask.
        public List<MaskingData> MaskingDataList { get; set; } = new List<MaskingData>();
    }
}

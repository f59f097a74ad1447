using System;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// Image settings of one camera channel: fisheye image mode and type, installation method
    /// (0, 1 or 2), and the number of streams its model has.
    /// </summary>
    [Serializable]
    public class ClsImageInfo
    {
        public short UnitID { get; set; }
        public string IPAddress { get; set; }
        public string Port { get; set; }
        public int Channel { get; set; }
        public string Model { get; set; }
        public string Title { get; set; }
        public int ImageMode { get; set; }
        public int ImageType { get; set; }
        public int InstallationMethod { get; set; }
        public int MaxStreamNum { get; set; }
    }
}

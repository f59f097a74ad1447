using System;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace CALRIVEX.Lib.RemoteTransObject
{
    /// <summary>
    /// A map image read from the map cache: as a WPF image (biMap, created here and filled by the
    /// reader) and as a Bitmap, with its format, size in bytes and error code (0 when read).
    /// </summary>
    [Serializable]
    public class ResMap
    {
        // BitmapImage cannot be serialized; the Bitmap carries the image across.
        [NonSerialized]
        private BitmapImage _biMap = new BitmapImage();

        public BitmapImage biMap { get { return _biMap; } set { _biMap = value; } }

        public int ErrorCode { get; set; }
        public Bitmap MapData { get; set; }

        // The configuration-server client's ResultMap.ImgDataFormat value. That client sits above
        // this library, so the value is held as its enum base type; cast it back to read it.
        public Enum MapDataFormat { get; set; }
        public int MapDataSize { get; set; }
    }
}

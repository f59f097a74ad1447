// Stand-in for the configuration server client's map image reply (the client library is not in the tree).
using System.Drawing;

namespace CALRIVEX.Lib.ASC970ServerInfo
{
    public class ResultMap
    {
        public enum ImgDataFormat
        {
            JPG,
            PNG,
            BMP
        }

        public Bitmap MapData { get; set; }
        public int ErrorCode { get; set; }
        public ImgDataFormat MapDataFormat { get; set; }
        public int MapDataSize { get; set; }

        public ResultMap()
        {
            ErrorCode = -1;
        }
    }
}

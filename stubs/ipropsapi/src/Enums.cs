// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
// Only the members the callers name. StreamFormatType.JPEGStream and PSAPIStreamFormat.JPEG are the
// same StreamFormat value (3 is H.264, as 006 reads it); each StreamNumType range is contiguous.
namespace CALRIVEX.Lib.ipropsapi
{
    public enum PSAPIResult { ERR_NO_INSTANCE = -1, PASR_NOTSUPPORT = -2 }

    public enum PSAPIStreamFormat { JPEG = 1 }

    public enum StreamFormatType { JPEGStream = 1 }

    public enum PSAPISendFrRate { Rate6_10 = 0 }

    public enum TransIntervalModes { NORMAL = 0 }

    public enum StreamNumType { StreamNum1 = 1, StreamNum4 = 4, Panoramic = 5, Panocatch = 6 }
}

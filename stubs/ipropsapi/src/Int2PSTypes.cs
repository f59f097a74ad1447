// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
namespace CALRIVEX.Lib.ipropsapi
{
    /// <summary>Fisheye correction types of the decoder.</summary>
    public static class Int2PSTypes
    {
        public enum VACORRECTTYPE { }

        public enum CORRECTTYPE { }
    }
}

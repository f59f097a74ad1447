// Stand-in for the i-PRO decoder-renderer SDK (PSAPI) that the tiles and thumbnails drive; the vendor control cannot be had.
namespace CALRIVEX.Lib.ipropsapi
{
    public delegate void MouseEventHandler(object sender, OnMouseArgs e);
}

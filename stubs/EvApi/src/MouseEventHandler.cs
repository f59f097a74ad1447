// Stand-in for the ASR-500 recorder decoder-renderer SDK (EvAPI); the vendor control cannot be had.
namespace CALRIVEX.Lib.EvApi
{
    public delegate void MouseEventHandler(object sender, MouseArgs e);
}

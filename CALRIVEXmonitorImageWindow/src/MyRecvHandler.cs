using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>An error of a tile's video control, relayed to the monitor window (UserView.MyOnError).</summary>
    public delegate void MyRecvHandler(object sender, EventObj e);
}

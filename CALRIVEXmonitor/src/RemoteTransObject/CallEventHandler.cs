using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.monitor.RemoteTransObject
{
    /// <summary>A message received from the other process (ClsServer.SendReceiveMessage).</summary>
    public delegate void CallEventHandler(EventObj eventObj);
}

using CALRIVEX.Lib.RemoteTransObject;

namespace CALRIVEX.monitor
{
    /// <summary>An error of the CGI server, passed on to the controlling process.</summary>
    public delegate void MyErrorHandler(object sender, EventObj sendMes);
}

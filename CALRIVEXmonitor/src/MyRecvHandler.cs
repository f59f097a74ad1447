namespace CALRIVEX.monitor
{
    /// <summary>A request line received by the CGI server (ClsCGIReception.MyRecved).</summary>
    public delegate void MyRecvHandler(object sender, string recvCGI);
}

namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>
    /// Connection settings of one tile, as a CGI request gives them (ClsCGIDecode) and as
    /// UserView.setPSAPI takes them. DeviceType and StreamFormat -1 keep the tile's own value.
    /// </summary>
    public class ClsPSAPISetting
    {
        public string IPAddress;
        public int DeviceType = -1;
        public int PortNo;
        public string USRName;
        public string PassWD;
        /// <summary>0 JPEG, 1 MPEG-4, 3 H.264; -1 keeps the tile's format.</summary>
        public int StreamFormat = -1;
        public int CHNo;
        public string MODEL;
        /// <summary>0 connected, 1 disconnected.</summary>
        public int HlsState;
        /// <summary>1 internet mode on, 0 off.</summary>
        public int INetMode;
        public string PLAYCMD;
        public string TIME;
        public int STEP;
    }
}

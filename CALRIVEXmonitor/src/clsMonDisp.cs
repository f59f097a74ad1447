namespace CALRIVEX.monitor
{
    /// <summary>On-screen texts and alarm colour of one view from a LIVE/PLAY request (TITLE, DISPINFO, ALARM).</summary>
    public class clsMonDisp
    {
        public string TITLE;
        public string ScreenID;
        public string CameraTitle;
        public string ALARM;
    }
}

namespace CALRIVEX.monitor
{
    /// <summary>AUDIO parameter of a LIVE/PLAY request: the view (-1 while none was given) and "start"/"stop".</summary>
    public class clsAudio
    {
        public int chnl = -1;
        public string AudioOnOff;
    }
}

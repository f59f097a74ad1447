namespace CALRIVEX.monitor
{
    /// <summary>Audio start/stop of a LIVE/PLAY request.</summary>
    public delegate void MyAudioHandler(object sender, clsAudio audio);
}

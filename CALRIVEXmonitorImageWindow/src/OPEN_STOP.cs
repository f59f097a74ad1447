namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>Play icon state of the title bar (UserViewTitle.PlayStatus): 0 is live.</summary>
    public enum OPEN_STOP { ON_PLAY = 0 }
}

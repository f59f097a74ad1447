namespace CALRIVEX.monitor.ImageWindow.Supplement
{
    /// <summary>Values that go with the tiles: the picture shapes of a fisheye tile.</summary>
    public class Supplement
    {
        /// <summary>What a fisheye tile shows; the values are the tile's crop styles (UserView.GetFCropStyle).</summary>
        public enum FISHEYE
        {
            SHAPETYPE_FISHEYE = 0,
            SHAPETYPE_1PTZ = 1,
            SHAPETYPE_4PTZ = 2,
        }
    }
}

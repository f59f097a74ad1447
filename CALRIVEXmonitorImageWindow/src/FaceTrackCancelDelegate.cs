namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>Cancel of the face tracking shown in FaceDetectWindow.</summary>
    public delegate void FaceTrackCancelDelegate();
}

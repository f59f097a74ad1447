namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>A face thumbnail chosen for an operation: image, operation number and the face's rectangle.</summary>
    public delegate bool UCSetFaceImageCallDelegate(byte[] img, int opeNo, int x, int y, int w, int h);
}

// Stand-in for the face detection and tracking engine; the vendor engine cannot be had.
using System;

namespace Lib_FaceTracking
{
    /// <summary>A detected face with its thumbnail.</summary>
    public class DetectResult_ex : IDisposable
    {
        public CMCTImageContainerAsm dispThumb = new CMCTImageContainerAsm();

        public void Dispose()
        {
            dispThumb.Dispose();
        }
    }
}

// Stand-in for the face detection and tracking engine; the vendor engine cannot be had.
using System;
using System.Drawing;

namespace Lib_FaceTracking
{
    /// <summary>Face detector and tracker. It finds no face.</summary>
    public class CMultiCameraTrackingAsm : IDisposable
    {
        public bool Init()
        {
            return true;
        }

        /// <summary>
        /// Takes the picture into the container and reports the faces found: none. Fails only
        /// without a picture.
        /// </summary>
        public bool ExecDetectWrap(Image image, int mode, ref CMCTImageContainerAsm container, ref DetectResultAsm[] results, ref int count)
        {
            count = 0;
            if (image == null) return false;
            container.SetSize(image.Width, image.Height);
            return true;
        }

        public void Dispose()
        {
        }
    }
}

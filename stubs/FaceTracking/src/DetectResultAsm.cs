// Stand-in for the face detection and tracking engine; the vendor engine cannot be had.
namespace Lib_FaceTracking
{
    /// <summary>A detected face: its rectangle (x, y, width, height) in the picture and tracking ID.</summary>
    public class DetectResultAsm : DetectResult_ex
    {
        public int[] dispRect = new int[4];
        public int trackingID;

        public int GetFacePosX() { return dispRect[0]; }

        public int GetFacePosY() { return dispRect[1]; }

        public int GetFacePosW() { return dispRect[2]; }

        public int GetFacePosH() { return dispRect[3]; }

        /// <summary>The engine scores no face.</summary>
        public static float GetDetectScore(DetectResultAsm result)
        {
            return 0f;
        }
    }
}

/*
 * Packed frame header: Pack=1 removes padding, so its fields fill 18 bytes in declared order.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct DATA_FRAME_HEADER
{
    public byte V;
    public byte A;
    public int TotalLength;
    public int CameraID;
    public byte StreamingMode;
    public byte KeyFlag;
    public short FrameWidth;
    public short FrameHeight;    
    public short MotionTime;
}

/*
 * Packed, unpadded player frame header: 10 bytes, with field order fixing each offset.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct PLAYER_FRAME_HEADER
{
    public byte V;
    public byte A;
    public byte V2;
    public byte I;
    public short infoLength;        // Info length
    public int dataLength;          // Frame length
}

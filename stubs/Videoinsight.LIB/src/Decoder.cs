// Stand-in for the video-server SDK's decoder (Videoinsight.LIB): frames are still images
// (JPEG); a decoder turns one into 24-bit pixels (bytes B, G, R, as Format24bppRgb), rows padded to 4 bytes, in a buffer it owns.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Videoinsight.LIB
{
    public static class MediaShare
    {
        public enum FourCCValue { FOURCC_DONT_USE = 0, FOURCC_MJPG = 1 }
        public enum ScalableQuality { Q_FULL_RESOLUTION = 0 }

        public static FourCCValue StreamingMode2Fourcc(VITypes.StreamingMode mode)
        {
            return mode == VITypes.StreamingMode.JPEG ? FourCCValue.FOURCC_MJPG : FourCCValue.FOURCC_DONT_USE;
        }

        /// <summary>A decoder for the input FourCC, or null when there is none for it.</summary>
        public static VI_Decoder GetDecoder(int width, int height, short inBits, short outBits, FourCCValue inFourcc, FourCCValue outFourcc,
            short fps, short scale, VI_Decoder.CodecsType codecs, bool deinterlace, bool useHWCodec = false)
        {
            return inFourcc == FourCCValue.FOURCC_MJPG ? new VI_Decoder() : null;
        }
    }

    public class VI_Decoder
    {
        public enum CodecsType { VI_INTERNAL_CODEC = 0 }

        private IntPtr m_buffer = IntPtr.Zero;
        private int m_bufferLength;

        /// <summary>Returns the decoded length; image stays valid until the next call or Close.</summary>
        public int DecodingOneFrm(byte[] frame, int length, out IntPtr image, ref bool keyFrame, out int imageLength,
            ref int width, ref int height, bool isSplitMode, MediaShare.ScalableQuality qualityMode)
        {
            image = IntPtr.Zero;
            imageLength = 0;
            try
            {
                using (MemoryStream ms = new MemoryStream(frame, 0, length))
                using (Image src = Image.FromStream(ms))
                using (Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(src, 0, 0, src.Width, src.Height);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    int stride = ((bmp.Width * 24 + 31) / 32) * 4;
                    int size = stride * bmp.Height;
                    if (m_bufferLength < size)
                    {
                        Close();
                        m_buffer = Marshal.AllocHGlobal(size);
                        m_bufferLength = size;
                    }
                    byte[] row = new byte[stride];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, Math.Min(stride, Math.Abs(data.Stride)));
                        Marshal.Copy(row, 0, m_buffer + y * stride, stride);
                    }
                    bmp.UnlockBits(data);
                    width = bmp.Width;
                    height = bmp.Height;
                    image = m_buffer;
                    imageLength = size;
                }
            }
            catch (ArgumentException)
            {
                // not an image: nothing decoded
            }
            return imageLength;
        }

        public void Close()
        {
            if (m_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_buffer);
                m_buffer = IntPtr.Zero;
                m_bufferLength = 0;
            }
        }
    }
}

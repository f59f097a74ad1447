// Stand-in for the video-server SDK's clip download client (Videoinsight.LIB). It asks the server
// for the recordings in the range, then fetches the clip's frames (GetVideoClip: [int32 count]
// [int32 width][int32 height] then count x [int32 length][JPEG]) and writes them as an MJPEG AVI.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Videoinsight.LIB
{
    public class TimeRangeClipWebClientNonActiveX
    {
        protected List<KeyValuePair<DateTime, DateTime>> m_VideoFileList = new List<KeyValuePair<DateTime, DateTime>>();
        private readonly int m_camID, m_port;
        private readonly string m_user, m_pass, m_ip, m_dstFile;
        private readonly DateTime m_start, m_end;
        private TcpClient m_client;
        private volatile int m_progress;

        /// <summary>0-100; 100 once the file is written or the clip has ended.</summary>
        public int Progress { get { return m_progress; } }

        public TimeRangeClipWebClientNonActiveX(int camID, string user, string pass, long UID, string ip, int port, DateTime s, DateTime e,
            string dstFile, bool forceJPG, bool timeStampWatermark)
        {
            m_camID = camID; m_user = user; m_pass = pass; m_ip = ip; m_port = port; m_start = s; m_end = e; m_dstFile = dstFile;
            try
            {
                byte[] reply = ReadAll(Request(VITypes.CommandCodes.GetRecordingInfo));
                DataSet ds = VISerialization.DeserializeObject(reply, 0, reply.Length) as DataSet;
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        m_VideoFileList.Add(new KeyValuePair<DateTime, DateTime>((DateTime)row["StartTime"], (DateTime)row["EndTime"]));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        public void StartClipping()
        {
            m_progress = 0;
            new Thread(Clip) { IsBackground = true }.Start();
        }

        public void TerminateClipping()
        {
            TcpClient c = m_client;
            if (c != null) c.Close();
        }

        public void Close()
        {
            TerminateClipping();
        }

        private Stream Request(VITypes.CommandCodes cmd)
        {
            CommonCMDHeader h = new CommonCMDHeader { IntParameter1 = m_camID, StrParameter1 = m_start.ToString("o"), StrParameter2 = m_end.ToString("o") };
            byte[] req = VI.SetRequestHeaderObj(VITypes.ClientType.clVMSPlayer, cmd, m_user, m_pass, new Random().Next(), h);
            TcpClient c = new TcpClient();
            if (!c.ConnectAsync(m_ip, m_port).Wait(5000)) throw new IOException("connect timeout");
            c.ReceiveTimeout = 10000;
            m_client = c;
            Stream st = c.GetStream();
            st.Write(req, 0, req.Length);
            return st;
        }

        private static byte[] ReadAll(Stream st)
        {
            using (st)
            using (MemoryStream ms = new MemoryStream())
            {
                st.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private void Clip()
        {
            try
            {
                using (BinaryReader r = new BinaryReader(Request(VITypes.CommandCodes.GetVideoClip)))
                {
                    int count = r.ReadInt32(), width = r.ReadInt32(), height = r.ReadInt32();
                    List<byte[]> frames = new List<byte[]>();
                    for (int i = 0; i < count; i++)
                    {
                        frames.Add(r.ReadBytes(r.ReadInt32()));
                        m_progress = 99 * (i + 1) / count;
                    }
                    WriteAvi(m_dstFile, width, height, frames);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
            finally
            {
                m_progress = 100;
            }
        }

        /// <summary>RIFF AVI with one MJPEG video stream at 1 frame per second and an idx1 index.</summary>
        private static void WriteAvi(string path, int width, int height, List<byte[]> frames)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                int maxFrame = 0;
                foreach (byte[] f in frames) maxFrame = Math.Max(maxFrame, f.Length);
                long riff = Chunk(w, "RIFF", "AVI ");
                long hdrl = Chunk(w, "LIST", "hdrl");
                Tag(w, "avih"); w.Write(56);
                foreach (int v in new[] { 1000000, maxFrame, 0, 0x10, frames.Count, 0, 1, maxFrame, width, height, 0, 0, 0, 0 }) w.Write(v);
                long strl = Chunk(w, "LIST", "strl");
                Tag(w, "strh"); w.Write(56); Tag(w, "vids"); Tag(w, "MJPG");
                foreach (int v in new[] { 0, 0, 0, 1, 1, 0, frames.Count, maxFrame, -1, 0 }) w.Write(v);
                w.Write((short)0); w.Write((short)0); w.Write((short)width); w.Write((short)height);
                Tag(w, "strf"); w.Write(40);
                w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24); Tag(w, "MJPG");
                foreach (int v in new[] { width * height * 3, 0, 0, 0, 0 }) w.Write(v);
                End(w, strl); End(w, hdrl);
                long movi = Chunk(w, "LIST", "movi");
                List<int> offsets = new List<int>();
                foreach (byte[] f in frames)
                {
                    offsets.Add((int)(w.BaseStream.Position - movi - 4));
                    Tag(w, "00dc"); w.Write(f.Length); w.Write(f);
                    if ((f.Length & 1) != 0) w.Write((byte)0);
                }
                End(w, movi);
                Tag(w, "idx1"); w.Write(frames.Count * 16);
                for (int i = 0; i < frames.Count; i++)
                {
                    Tag(w, "00dc"); w.Write(0x10); w.Write(offsets[i]); w.Write(frames[i].Length);
                }
                End(w, riff);
            }
        }

        private static void Tag(BinaryWriter w, string fourcc) { w.Write(Encoding.ASCII.GetBytes(fourcc)); }

        /// <summary>Starts a chunk with a size to be filled by End; returns the position of the size field.</summary>
        private static long Chunk(BinaryWriter w, string id, string type)
        {
            Tag(w, id);
            long pos = w.BaseStream.Position;
            w.Write(0);
            Tag(w, type);
            return pos;
        }

        private static void End(BinaryWriter w, long sizePos)
        {
            long end = w.BaseStream.Position;
            w.BaseStream.Position = sizePos;
            w.Write((int)(end - sizePos - 4));
            w.BaseStream.Position = end;
        }
    }
}

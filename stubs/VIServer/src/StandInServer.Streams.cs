// Stand-in for the video server (see StandInServer.cs): live frames behind DATA_FRAME_HEADER, the
// playback session (data connection with PLAYER_FRAME_HEADER packets, command connection with
// packed commands) and download clips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Videoinsight.LIB;

namespace VIServer
{
    public partial class StandInServer
    {
        private const int FrameIntervalMs = 200;

        private class PlaybackSession
        {
            public Socket Data, Cmd;
            public List<int> Cams;
            public DateTime Pos;
            public float Speed = 1f;
            public bool Started, Paused;
        }

        private readonly Dictionary<int, PlaybackSession> sessions = new Dictionary<int, PlaybackSession>();

        /// <summary>[DATA_FRAME_HEADER: V, A, TotalLength, CameraID, StreamingMode, KeyFlag, FrameWidth, FrameHeight, MotionTime][JPEG]</summary>
        private void StreamLive(Socket s, int[] cameraList)
        {
            int[] cams = (cameraList ?? new int[0]).Where(frameSizes.ContainsKey).ToArray();
            try
            {
                while (!stopped && cams.Length > 0)
                {
                    foreach (int cam in cams)
                    {
                        byte[] jpeg = Frame(cam, DateTime.UtcNow.AddMinutes(int.Parse(((string)data.Attribute("timeZone")).Split(';')[1])));
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        w.Write((byte)'V'); w.Write((byte)'A'); w.Write(18 + jpeg.Length); w.Write(cam);
                        w.Write((byte)VITypes.StreamingMode.JPEG); w.Write((byte)1);
                        w.Write((short)frameSizes[cam].Width); w.Write((short)frameSizes[cam].Height); w.Write((short)0);
                        w.Write(jpeg);
                        Send(s, ms.ToArray());
                    }
                    Thread.Sleep(100);
                }
            }
            catch (SocketException)
            {
                // the client ended the live stream
            }
        }

        /// <summary>[int32 count][int32 width][int32 height] then count x [int32 length][JPEG], one frame per recorded second.</summary>
        private void SendClip(Socket s, int cam, DateTime from, DateTime to)
        {
            List<DateTime> seconds = new List<DateTime>();
            for (DateTime t = from; t < to; t = t.AddSeconds(1))
            {
                if (recordings.Any(x => x.Camera == cam && x.Start <= t && t < x.End)) seconds.Add(t);
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(seconds.Count); w.Write(frameSizes[cam].Width); w.Write(frameSizes[cam].Height);
            foreach (DateTime t in seconds)
            {
                byte[] jpeg = Frame(cam, t);
                w.Write(jpeg.Length); w.Write(jpeg);
            }
            Send(s, ms.ToArray());
        }

        /// <summary>SPF_CMD: the data connection is kept for the session; the command connection reads packed commands.</summary>
        private bool Playback(Socket s, BinaryReader r, int token, VISPlayer.SPCommandRequest req)
        {
            PlaybackSession ps;
            lock (sessions)
            {
                if (req.CommandRequestCode == VISPlayer.SPCommandRequestCode.SPCR_CPP_CHANNLE_REQUEST)
                {
                    sessions[token] = new PlaybackSession { Data = s, Cams = (List<int>)req.RequestObject };
                    Monitor.PulseAll(sessions);
                    return true;
                }
                DateTime until = DateTime.UtcNow.AddSeconds(5);
                while (!sessions.TryGetValue(token, out ps) && DateTime.UtcNow < until) Monitor.Wait(sessions, 200);
                if (ps == null) return false;
                sessions.Remove(token);
            }
            ps.Cmd = s;
            Send(s, VISerialization.SerializeToArray(new GeneralResponse { ResponseCode = 200 }));
            new Thread(() => Pump(ps)) { IsBackground = true }.Start();
            try
            {
                s.ReceiveTimeout = 0;
                while (!stopped)
                {
                    byte[] b = ReadExactly(r, r.ReadInt32());
                    VISPlayer.SPCommandRequest c = (VISPlayer.SPCommandRequest)VISerialization.DeserializeObject(b, 0, b.Length);
                    lock (playbackCommands) playbackCommands.Add(c.CommandRequestCode + ":" + c.PlaySpeed);
                    lock (ps)
                    {
                        VISPlayer.SPCommandRequest_ServerControl sc = c.RequestObject as VISPlayer.SPCommandRequest_ServerControl;
                        if (sc != null)
                        {
                            ps.Pos = sc.StartTime;
                            ps.Started = true;
                            ps.Paused = false;
                        }
                        if (c.CommandRequestCode == VISPlayer.SPCommandRequestCode.SPCR_PAUSE) ps.Paused = true;
                        if (c.CommandRequestCode == VISPlayer.SPCommandRequestCode.SPCR_PLAY) ps.Paused = false;
                        if (c.CommandRequestCode != VISPlayer.SPCommandRequestCode.SPCR_PAUSE) ps.Speed = c.PlaySpeed;
                    }
                }
            }
            catch (IOException)
            {
                // the client closed the command connection
            }
            catch (ObjectDisposedException)
            {
            }
            return false;
        }

        /// <summary>Sends a frame of each camera every FrameIntervalMs at the session position, moving over gaps; FINISHED past the last recording.</summary>
        private void Pump(PlaybackSession ps)
        {
            try
            {
                while (!stopped)
                {
                    Thread.Sleep(FrameIntervalMs);
                    DateTime? pos;
                    lock (ps)
                    {
                        if (!ps.Started || ps.Paused || ps.Speed == 0f) continue;
                        pos = Recorded(ps.Cams, ps.Pos, ps.Speed > 0);
                        if (pos != null) ps.Pos = pos.Value.AddMilliseconds(FrameIntervalMs * ps.Speed);
                    }
                    if (pos == null)
                    {
                        Send(ps.Data, PlayerPacket(PacketInfoType.FINISHED, new byte[0], new byte[0]));
                        break;
                    }
                    foreach (int cam in ps.Cams.Where(frameSizes.ContainsKey))
                    {
                        VISPlayer.SPHeader_Video vh = new VISPlayer.SPHeader_Video
                        {
                            FrameWidth = frameSizes[cam].Width, FrameHeight = frameSizes[cam].Height, IsKey = true, CameraID = cam,
                            FrameTime = pos.Value, StreamingMode = (byte)VITypes.StreamingMode.JPEG
                        };
                        Send(ps.Data, PlayerPacket(PacketInfoType.KeyAndDeltaInfo, StructBytes(vh), Frame(cam, pos.Value)));
                    }
                }
            }
            catch (SocketException)
            {
                // the client closed the data connection
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                Close(ps.Data);
                if (ps.Cmd != null) Close(ps.Cmd);
            }
        }

        /// <summary>t when a recording of the cameras holds it, else the nearest recorded time in the direction; null when none.</summary>
        private DateTime? Recorded(List<int> cams, DateTime t, bool forward)
        {
            List<Span> spans = recordings.Where(x => cams.Contains(x.Camera)).ToList();
            if (spans.Any(x => x.Start <= t && t < x.End)) return t;
            Span next = forward ? spans.Where(x => t < x.Start).OrderBy(x => x.Start).FirstOrDefault()
                                : spans.Where(x => x.End <= t).OrderByDescending(x => x.End).FirstOrDefault();
            if (next == null) return null;
            return forward ? next.Start : next.End.AddMilliseconds(-1);
        }

        /// <summary>[PLAYER_FRAME_HEADER: V, A, V2, I, infoLength, dataLength][int16 PacketInfoType][info][frame]; dataLength counts it all.</summary>
        private static byte[] PlayerPacket(PacketInfoType type, byte[] info, byte[] frame)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            short infoLength = (short)(2 + info.Length);
            w.Write((byte)'V'); w.Write((byte)'A'); w.Write((byte)'V'); w.Write((byte)'I');
            w.Write(infoLength); w.Write(10 + infoLength + frame.Length);
            w.Write((short)type); w.Write(info); w.Write(frame);
            return ms.ToArray();
        }

        private static byte[] StructBytes(VISPlayer.SPHeader_Video vh)
        {
            byte[] b = new byte[Marshal.SizeOf(typeof(VISPlayer.SPHeader_Video))];
            GCHandle h = GCHandle.Alloc(b, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(vh, h.AddrOfPinnedObject(), false);
            }
            finally
            {
                h.Free();
            }
            return b;
        }
    }
}

// Stand-in for the video-server SDK's protocol types (Videoinsight.LIB): request headers, the
// serializer and packer that define the byte layout, and the playback command objects.
// Request packet: [byte ClientType][int32 LE = body length + 4][body]; for clVMSPlayer the body is
// a serialized ClientRequestHeader. Packed command: [int32 LE length][serialized object].
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace Videoinsight.LIB
{
    public class VITypes
    {
        public enum ClientType : byte { clVMSPlayer = 1, dbInfo = 2 }

        public enum CommandCodes
        {
            Established = 1, GET_LIVE_VIDEO, VISCA_GROUP, SPF_CMD, ExecuteCMD, GetCamerasMetadata,
            GetVilogServerInfo, GetDayMinuteTicker, GetRecordingInfo, GetMotionDetectInfo, GetVideoClip
        }

        public enum StreamingMode : byte { JPEG = 1 }
    }

    [Serializable]
    public class ClientRequestHeader
    {
        public VITypes.CommandCodes CommandCode;
        public string UID;
        public string PWD;
        public int CookieID;
        public object m_obj;
    }

    [Serializable]
    public class DataRequestHeader
    {
        public VITypes.StreamingMode StreamingMode;
        public int[] CameraList;
        public bool Use2ndStream;
    }

    [Serializable]
    public class CommonCMDHeader
    {
        public int IntParameter1, IntParameter2, IntParameter3;
        public string StrParameter1, StrParameter2, StrParameter3;
    }

    [Serializable]
    public class GeneralResponse
    {
        public int ResponseCode;
    }

    public enum PacketInfoType : short
    {
        Undefined, KeyAndDeltaInfo, DataConnectionError, CommandConnectionError, StreamConnectionEstablished,
        FINISHED, SendDataAfterDisconnect, FatalErrorAndCloseConnection
    }

    public class VISPlayer
    {
        public enum SPCommandRequestCode
        {
            SPCR_SET_PLAY_SPEED, SPCR_PAUSE, SPCR_PLAY, SPCR_RESTART_PLAYBACK_WITH_NEW_TIME, SPCR_PLAYBACK_START_WITH_TIME,
            SPCR_CS_CHANNLE_REQUEST, SPCR_CPP_CHANNLE_REQUEST
        }

        [Serializable]
        public class SPCommandRequest
        {
            public SPCommandRequestCode CommandRequestCode;
            public float PlaySpeed;
            public object RequestObject;
        }

        [Serializable]
        public class SPCommandRequest_ServerControl
        {
            public DateTime StartTime;
            public bool KeyOnly;
            public List<int> CameraList;
        }

        /// <summary>Video info block of a playback packet, read with Marshal.PtrToStructure.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPHeader_Video
        {
            public int FrameWidth;
            public int FrameHeight;
            [MarshalAs(UnmanagedType.U1)] public bool IsKey;
            public int CameraID;
            public long FrameTimeTicks;
            public byte StreamingMode;
            public DateTime FrameTime { get { return new DateTime(FrameTimeTicks); } set { FrameTimeTicks = value.Ticks; } }
        }
    }

    public static class VI
    {
        public static byte[] SetRequestHeaderObj(VITypes.ClientType cltype, VITypes.CommandCodes cmd, string user, string pass, int connToken, object payload)
        {
            byte[] body = VISerialization.SerializeToArray(new ClientRequestHeader { CommandCode = cmd, UID = user, PWD = pass, CookieID = connToken, m_obj = payload });
            byte[] pkt = new byte[body.Length + 5];
            pkt[0] = (byte)cltype;
            BitConverter.GetBytes(body.Length + 4).CopyTo(pkt, 1);
            body.CopyTo(pkt, 5);
            return pkt;
        }

        public static IPAddress GetFirstIPv4(IPAddress[] list)
        {
            foreach (IPAddress ip in list)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork) return ip;
            }
            return null;
        }

        /// <summary>Key frames only when the frames asked for exceed four cameras at normal speed.</summary>
        public static bool SPKeyFrameOnly(int cameraCount, float speed)
        {
            return Math.Abs(speed) * cameraCount > 4f;
        }
    }

    public static class VISerialization
    {
        public static byte[] SerializeToArray(object o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, o);
                return ms.ToArray();
            }
        }

        public static object DeserializeObject(byte[] buf, int off, int len)
        {
            using (MemoryStream ms = new MemoryStream(buf, off, len))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }
    }

    public class GeneralPacker
    {
        /// <summary>Writes [int32 LE len][src bytes] into dst; offset is then the number of bytes to send.</summary>
        public void PackData(byte[] src, int off, int len, ref byte[] dst, ref int length, ref int offset)
        {
            if (dst == null || dst.Length < len + 4) dst = new byte[len + 4];
            BitConverter.GetBytes(len).CopyTo(dst, 0);
            Array.Copy(src, off, dst, 4, len);
            length = dst.Length;
            offset = len + 4;
        }
    }

    public static class DayMinuteTicker
    {
        /// <summary>Bit (i % 8) of byte (i / 8) tells whether minute i of the day has video.</summary>
        public static bool[] ParseDayMinuteTickerToBooleanAry(byte[] ticker)
        {
            bool[] minutes = new bool[ticker.Length * 8];
            for (int i = 0; i < minutes.Length; i++)
            {
                minutes[i] = (ticker[i / 8] & (1 << (i % 8))) != 0;
            }
            return minutes;
        }
    }
}

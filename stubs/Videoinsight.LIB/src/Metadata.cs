// Stand-in for the video-server SDK's metadata types (Videoinsight.LIB): the server and camera
// list sent at login, the server information read by XmlSerializer, presets and video spans.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Videoinsight.LIB
{
    [Serializable]
    public class Server
    {
        public int DefaultPort;
        public string ServerName;
        public string Version;
        public Cameras Cameras = new Cameras();
    }

    [Serializable]
    public class Camera
    {
        public int CameraID;
    }

    [Serializable]
    public class RegistrationInformation
    {
        public string MACAddress;
    }

    [Serializable]
    public class Cameras : IEnumerable
    {
        private List<Camera> m_cameras = new List<Camera>();
        public RegistrationInformation RegistrationInformation = new RegistrationInformation();

        public int Count { get { return m_cameras.Count; } }

        public void Add(Camera cam) { m_cameras.Add(cam); }

        /// <summary>The camera with this id, or null when the server has none.</summary>
        public object GetCameraID(int id)
        {
            return m_cameras.Find(c => c.CameraID == id);
        }

        public IEnumerator GetEnumerator() { return m_cameras.GetEnumerator(); }
    }

    public class ServerInformation
    {
        /// <summary>"GMT09:00;540": the second field is the offset from UTC in minutes.</summary>
        public string TimeZoneInfo;
        public long ID;
    }

    [Serializable]
    public class IPCPreset
    {
        public int PresetID;
        public string PresetName;
    }

    public class CommandChannel
    {
        public class VideoSpan
        {
            public string StartingFile;
            public string EndingFile;
        }
    }
}

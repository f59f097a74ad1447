// Stand-in for the video server that VISvr (part 008) talks to: a loopback TCP server on one port
// speaking the layout of the Videoinsight.LIB stand-in. It answers login, camera metadata and
// server information from its data file, keeps presets in memory, records PTZ and playback
// commands, serves recording spans, the 192-byte day-minute map, live and playback frames (and
// clips for download) showing the camera's name and ID and the frame time on a colour of the
// camera's own, and the SOAP/dbInfo requests in XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Videoinsight.LIB;

namespace VIServer
{
    public partial class StandInServer : IDisposable
    {
        private class Span
        {
            public int Camera;
            public DateTime Start, End;
        }

        private readonly XElement data;
        private readonly List<Span> recordings, motions;
        private static readonly object drawing = new object();
        private static readonly Color[] cameraColors = { Color.FromArgb(0, 90, 160), Color.FromArgb(150, 40, 0), Color.FromArgb(0, 120, 50), Color.FromArgb(110, 0, 120) };
        private readonly Dictionary<int, string> cameraNames = new Dictionary<int, string>();
        private readonly Dictionary<int, Size> frameSizes = new Dictionary<int, Size>();
        private readonly Dictionary<int, SortedDictionary<int, string>> presets = new Dictionary<int, SortedDictionary<int, string>>();
        private readonly List<string> ptzCommands = new List<string>();
        private readonly List<string> playbackCommands = new List<string>();
        private readonly List<Socket> openSockets = new List<Socket>();
        private readonly TcpListener listener;
        private volatile bool stopped;

        /// <summary>Starts on 127.0.0.1:port (0 = a free port) with the data file, or the built-in data when null.</summary>
        public StandInServer(string dataFile = null, int port = 0)
        {
            if (dataFile != null)
            {
                data = XElement.Load(dataFile);
            }
            else
            {
                using (Stream s = typeof(StandInServer).Assembly.GetManifestResourceStream("VIServer.xml"))
                {
                    data = XElement.Load(s);
                }
            }
            recordings = ReadSpans("Recording");
            motions = ReadSpans("Motion");
            foreach (XElement cam in data.Element("ArrayOfCameraInformation").Elements("CameraInformation"))
            {
                cameraNames[(int)cam.Element("ID")] = (string)cam.Element("Name");
                frameSizes[(int)cam.Element("ID")] = new Size((int?)cam.Element("FrameWidth") ?? 160, (int?)cam.Element("FrameHeight") ?? 120);
            }
            listener = Listen(port);
            new Thread(AcceptLoop) { IsBackground = true, Name = "VIServer accept" }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>Port 0 takes a free port below 32768, since the client passes ports as a short.</summary>
        private static TcpListener Listen(int port)
        {
            Random rnd = new Random();
            for (int attempt = 0; ; attempt++)
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, port != 0 ? port : rnd.Next(20000, 32768));
                try
                {
                    l.Start();
                    return l;
                }
                catch (SocketException)
                {
                    if (port != 0 || attempt > 50) throw;
                }
            }
        }

        /// <summary>PTZ and preset-recall commands received, as "camera,command,speed".</summary>
        public string[] PtzCommands { get { lock (ptzCommands) return ptzCommands.ToArray(); } }

        /// <summary>Playback commands received on command connections, as "code:speed".</summary>
        public string[] PlaybackCommands { get { lock (playbackCommands) return playbackCommands.ToArray(); } }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (openSockets)
            {
                foreach (Socket s in openSockets) s.Close();
                openSockets.Clear();
            }
        }

        private List<Span> ReadSpans(string name)
        {
            return data.Elements(name).Select(e => new Span
            {
                Camera = (int)e.Attribute("camera"),
                Start = DateTime.Parse((string)e.Attribute("start"), CultureInfo.InvariantCulture),
                End = DateTime.Parse((string)e.Attribute("end"), CultureInfo.InvariantCulture)
            }).OrderBy(s => s.Start).ToList();
        }

        private void AcceptLoop()
        {
            while (!stopped)
            {
                Socket s;
                try
                {
                    s = listener.AcceptSocket();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (openSockets) openSockets.Add(s);
                new Thread(() => Serve(s)) { IsBackground = true }.Start();
            }
        }

        private void Serve(Socket s)
        {
            bool keepOpen = false;
            try
            {
                s.ReceiveTimeout = 10000;
                NetworkStream ns = new NetworkStream(s);
                BinaryReader r = new BinaryReader(ns);
                byte type = r.ReadByte();
                byte[] body = ReadExactly(r, r.ReadInt32() - 4);
                if (type == (byte)VITypes.ClientType.dbInfo)
                {
                    Send(s, Encoding.UTF8.GetBytes(AnswerSoap(Encoding.ASCII.GetString(body))));
                    return;
                }
                ClientRequestHeader req = (ClientRequestHeader)VISerialization.DeserializeObject(body, 0, body.Length);
                if (req.UID != (string)data.Attribute("user") || req.PWD != (string)data.Attribute("password"))
                {
                    Send(s, VISerialization.SerializeToArray(new GeneralResponse { ResponseCode = 401 }));
                    return;
                }
                keepOpen = Answer(s, r, req);
            }
            catch (Exception ex)
            {
                if (!stopped) Console.Error.WriteLine("VIServer: " + ex.Message);
            }
            finally
            {
                if (!keepOpen) Close(s);
            }
        }

        private void Close(Socket s)
        {
            lock (openSockets) openSockets.Remove(s);
            s.Close();
        }

        private static byte[] ReadExactly(BinaryReader r, int count)
        {
            byte[] b = r.ReadBytes(count);
            if (b.Length != count) throw new EndOfStreamException();
            return b;
        }

        private static void Send(Socket s, byte[] b)
        {
            s.Send(b);
        }

        /// <summary>Answers one request; returns true when the socket stays open for a playback session.</summary>
        private bool Answer(Socket s, BinaryReader r, ClientRequestHeader req)
        {
            CommonCMDHeader cmd = req.m_obj as CommonCMDHeader;
            switch (req.CommandCode)
            {
                case VITypes.CommandCodes.Established:
                    Send(s, VISerialization.SerializeToArray(Metadata()));
                    break;
                case VITypes.CommandCodes.GET_LIVE_VIDEO:
                    StreamLive(s, ((DataRequestHeader)req.m_obj).CameraList);
                    break;
                case VITypes.CommandCodes.VISCA_GROUP:
                    Visca(s, cmd);
                    break;
                case VITypes.CommandCodes.GetRecordingInfo:
                case VITypes.CommandCodes.GetMotionDetectInfo:
                    Send(s, VISerialization.SerializeToArray(SpanTable(req.CommandCode == VITypes.CommandCodes.GetRecordingInfo ? recordings : motions,
                        cmd.IntParameter1, DateTime.Parse(cmd.StrParameter1), DateTime.Parse(cmd.StrParameter2))));
                    break;
                case VITypes.CommandCodes.GetDayMinuteTicker:
                    Send(s, DayMinuteTicker(cmd.IntParameter1, DateTime.ParseExact(cmd.StrParameter1, "M.d.yyyy", CultureInfo.InvariantCulture)));
                    break;
                case VITypes.CommandCodes.GetVideoClip:
                    SendClip(s, cmd.IntParameter1, DateTime.Parse(cmd.StrParameter1), DateTime.Parse(cmd.StrParameter2));
                    break;
                case VITypes.CommandCodes.SPF_CMD:
                    return Playback(s, r, req.CookieID, (VISPlayer.SPCommandRequest)req.m_obj);
            }
            return false;
        }

        private Server Metadata()
        {
            Server svr = new Server { DefaultPort = Port, ServerName = (string)data.Attribute("name"), Version = (string)data.Attribute("version") };
            svr.Cameras.RegistrationInformation.MACAddress = (string)data.Attribute("mac");
            foreach (XElement cam in data.Element("ArrayOfCameraInformation").Elements("CameraInformation"))
            {
                svr.Cameras.Add(new Camera { CameraID = (int)cam.Element("ID") });
            }
            return svr;
        }

        private void Visca(Socket s, CommonCMDHeader cmd)
        {
            int cam = cmd.IntParameter1;
            lock (presets)
            {
                if (!presets.ContainsKey(cam)) presets[cam] = new SortedDictionary<int, string>();
                switch (cmd.StrParameter1)
                {
                    case "GetPresets":
                        ArrayList list = new ArrayList();
                        foreach (KeyValuePair<int, string> p in presets[cam]) list.Add(new IPCPreset { PresetID = p.Key, PresetName = p.Value });
                        Send(s, VISerialization.SerializeToArray(list));
                        return;
                    case "SetPreset":
                        presets[cam][int.Parse(cmd.StrParameter2)] = cmd.StrParameter3;
                        return;
                    case "DeletePreset":
                        presets[cam].Remove(int.Parse(cmd.StrParameter2));
                        return;
                }
            }
            string what = cmd.StrParameter1 == "PTZAction" ? cmd.StrParameter2 : cmd.StrParameter1 + ":" + cmd.StrParameter2;
            lock (ptzCommands) ptzCommands.Add(cam + "," + what + "," + cmd.IntParameter2);
        }

        /// <summary>The camera's spans overlapping [from, to), times as DateTimeKind.Unspecified.</summary>
        private static DataSet SpanTable(List<Span> spans, int cam, DateTime from, DateTime to)
        {
            DataTable t = new DataTable("VideoFiles");
            t.Columns.Add("StartTime", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            t.Columns.Add("EndTime", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            foreach (Span sp in spans.Where(x => x.Camera == cam && x.Start < to && from < x.End)) t.Rows.Add(sp.Start, sp.End);
            DataSet ds = new DataSet();
            ds.Tables.Add(t);
            return ds;
        }

        /// <summary>Bit (i % 8) of byte (i / 8) is set when minute i of the day holds a recording.</summary>
        private byte[] DayMinuteTicker(int cam, DateTime day)
        {
            byte[] map = new byte[192];
            for (int i = 0; i < 1440; i++)
            {
                DateTime m = day.Date.AddMinutes(i);
                if (recordings.Any(x => x.Camera == cam && x.Start < m.AddMinutes(1) && m < x.End)) map[i / 8] |= (byte)(1 << (i % 8));
            }
            return map;
        }

        /// <summary>The JPEG frame of the camera at time (server-local): its name, ID and the time in white on the camera's colour.</summary>
        public byte[] Frame(int cam, DateTime time)
        {
            Size size;
            if (!frameSizes.TryGetValue(cam, out size)) size = new Size(160, 120);
            string name;
            cameraNames.TryGetValue(cam, out name);
            using (Bitmap bmp = new Bitmap(size.Width, size.Height))
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(size.Height / 12, 8), GraphicsUnit.Pixel))
            using (MemoryStream ms = new MemoryStream())
            {
                // libgdiplus's text drawing (pango) breaks when threads draw at once: the streams of every server draw in turn
                lock (drawing)
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(cameraColors[cam % cameraColors.Length]);
                    g.DrawString(name + " (" + cam + ")\n" + time.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture), font, Brushes.White, 8, size.Height / 4);
                }
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        private string AnswerSoap(string soap)
        {
            XElement env = XElement.Parse(soap);
            Func<string, string> field = n => (string)env.Descendants().FirstOrDefault(e => e.Name.LocalName == n);
            if (field("UID") != (string)data.Attribute("user") || field("PWD") != (string)data.Attribute("password"))
            {
                return "<Fault>401</Fault>";
            }
            switch (field("CommandCode"))
            {
                case "GetCamerasMetadata":
                    return data.Element("ArrayOfCameraInformation").ToString();
                case "GetVilogServerInfo":
                    return ToXml(new ServerInformation { TimeZoneInfo = (string)data.Attribute("timeZone"), ID = (long)data.Attribute("id") });
                case "ExecuteCMD":
                    DataTable t = new DataTable("Cameras");
                    t.Columns.Add("CameraID", typeof(int));
                    t.Columns.Add("CameraNumber", typeof(int));
                    string sql = field("StrParameter1") ?? "";
                    if (sql.Contains("FROM dbo.Cameras WHERE serverID=" + (string)data.Attribute("id")))
                    {
                        foreach (XElement c in data.Element("Cameras").Elements("Camera")) t.Rows.Add((int)c.Attribute("ID"), (int)c.Attribute("CameraNumber"));
                    }
                    DataSet ds = new DataSet();
                    ds.Tables.Add(t);
                    return ToXml(ds);
            }
            return "<Fault>unknown command</Fault>";
        }

        private static string ToXml(object o)
        {
            StringWriter sw = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(o.GetType()).Serialize(w, o);
            }
            return sw.ToString();
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.Lib.WriteLog;

namespace CALRIVEX.monitor
{
    /// <summary>
    /// The monitor window's CGI server: an HTTP listener on localAddr:PortNum. It takes requests
    /// only from IPAddr (the configuration server named in LoadViewSetting), hands each request
    /// line to MyRecved and answers with the division and the per-view states (MonStatus).
    /// </summary>
    public class ClsCGIReception
    {
        /// <summary>Request paths ClsCGIDecode dispatches on (the part before '?').</summary>
        public readonly string LIVEMES = "/cgi-bin/LIVE";
        public readonly string PLAYMES = "/cgi-bin/PLAY";
        public readonly string AVMDMES = "/cgi-bin/AVMD";
        public readonly string ASMCTRLMES = "/cgi-bin/ASMCTRL";

        private const int MAX_COUNT_VIEW = 16;
        private const int TIMEOUT_MSEC = 5000;

        public int PortNum;
        /// <summary>Address (or host name) of the only client whose requests are taken.</summary>
        public string IPAddr;
        /// <summary>Local address listened on; empty listens on all.</summary>
        public string localAddr;
        public clsCGIParts MonDivInfo = new clsCGIParts();
        /// <summary>Play state of each view (ClsCGIDecode.CGIPLAYStatus), reported in every answer.</summary>
        public string[] MonStatus = new string[MAX_COUNT_VIEW];

        public event MyRecvHandler MyRecved;
        public event MyErrorHandler OnError;

        private TcpListener listener;
        private WriteLog.ClsOutputLog OutputLog;

        public ClsCGIReception(int monitorWindowNumber)
        {
            OutputLog = new WriteLog.ClsOutputLog(monitorWindowNumber);
            for (int i = 0; i < MonStatus.Length; i++) MonStatus[i] = "STOP";
        }

        /// <summary>Listens on the set address and port; a running listener is restarted.</summary>
        public void Start()
        {
            stop();
            TcpListener l;
            try
            {
                IPAddress local = string.IsNullOrEmpty(localAddr) ? IPAddress.Any : IPAddress.Parse(localAddr);
                l = new TcpListener(local, PortNum);
                l.Start();
            }
            catch (Exception ex)
            {
                raiseError(ex);
                return;
            }
            listener = l;
            OutputLog.OutputLog("[CGIReception]Start " + localAddr + ":" + PortNum, LogLevel.INFO);
            Thread thread = new Thread(acceptLoop);
            thread.IsBackground = true;
            thread.Start(l);
        }

        public void stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l != null) l.Stop();
        }

        private void acceptLoop(object state)
        {
            TcpListener l = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = l.AcceptTcpClient();
                }
                catch (Exception ex)
                {
                    // stop() ends the loop this way; any other failure is reported.
                    if (l == listener) raiseError(ex);
                    return;
                }
                try
                {
                    using (client) receive(client);
                }
                catch (Exception ex)
                {
                    OutputLog.OutputLog("[CGIReception]receive " + ex.Message, LogLevel.ERROR);
                }
            }
        }

        private void receive(TcpClient client)
        {
            client.ReceiveTimeout = TIMEOUT_MSEC;
            client.SendTimeout = TIMEOUT_MSEC;
            IPAddress remote = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string requestLine = reader.ReadLine();
            try
            {
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            }
            catch (IOException)
            {
                // A client that sends no header end is answered after the timeout.
            }

            string answer;
            if (!isAllowed(remote))
            {
                OutputLog.OutputLog("[CGIReception]refused " + remote, LogLevel.ERROR);
                answer = "HTTP/1.0 403 Forbidden\r\n\r\n";
            }
            else
            {
                MyRecvHandler recved = MyRecved;
                if (requestLine != null && recved != null) recved(this, requestLine);
                StringBuilder sb = new StringBuilder("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n");
                sb.Append("SCREEN=").Append(MonDivInfo.SCREEN).Append("\r\n");
                sb.Append("PATTERN=").Append(MonDivInfo.PATTERN).Append("\r\n");
                for (int i = 0; i < MonStatus.Length; i++)
                {
                    sb.Append("STATUS").Append(i + 1).Append('=').Append(MonStatus[i]).Append("\r\n");
                }
                answer = sb.ToString();
            }
            byte[] bytes = Encoding.ASCII.GetBytes(answer);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>True when the client is IPAddr (an address or a host name of it).</summary>
        private bool isAllowed(IPAddress remote)
        {
            if (string.IsNullOrEmpty(IPAddr)) return false;
            try
            {
                return Array.IndexOf(Dns.GetHostAddresses(IPAddr), remote) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void raiseError(Exception ex)
        {
            OutputLog.OutputLog("[CGIReception]" + ex.Message, LogLevel.ERROR);
            EventObj eo = new EventObj();
            eo.EventNo = 1;
            eo.ErrorNotice = new clsErrorNotification();
            SocketException se = ex as SocketException;
            eo.ErrorNotice.ErrorCode = se != null ? se.ErrorCode : -1;
            eo.ErrorNotice.ErrorMes = ex.Message;
            eo.ErrorNotice.IPAddress = localAddr;
            MyErrorHandler onError = OnError;
            if (onError != null) onError(this, eo);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CALRIVEX.Lib.RemoteTransObject;
using CALRIVEX.monitor;
using CALRIVEX.monitor.ImageWindow;
using Xunit;

namespace CALRIVEX.Tests.Monitor
{
    /// <summary>HTTP/CGI requests over loopback through ClsCGIReception into ClsCGIDecode, started as LoadViewSetting starts it.</summary>
    public class CgiReceptionTests : IDisposable
    {
        private readonly ClsCGIDecode decoder = new ClsCGIDecode(0);
        /// <summary>
        /// Event names in firing order, so a test can check both which events a request raised and
        /// their sequence; the test clears it before each group of requests.
        /// </summary>
        private readonly List<string> raised = new List<string>();

        public CgiReceptionTests()
        {
            decoder.PSAPISettingEvent += (s, e) => raised.Add("PSAPI");
            decoder.MonDivEvent += (s, e) => raised.Add("DIV");
            decoder.MonInfoEvent += (s, e) => raised.Add("INFO");
            decoder.SyncPlayInfoEvent += (s, e) => raised.Add("SYNC");
            decoder.AVMDInfoEvent += (s, e) => raised.Add("AVMD");
            decoder.MonitorOffEvent += (s, e) => raised.Add("OFF");
            decoder.AudioEvent += (s, e) => raised.Add("AUDIO");
            decoder.TourStatusEvent += (s, e) => raised.Add("TOUR");
        }

        public void Dispose()
        {
            decoder.CGIServerStop();
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port; the listener is stopped at once so
        /// the CGI server can bind the same number.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// allowedClient becomes CGIServerIPAddress, the only client address whose requests are
        /// decoded; other clients get a 403 reply, as the end of the test shows.
        /// </summary>
        private int Start(string allowedClient)
        {
            int port = FreePort();
            decoder.CGIServerPortNum = port;
            decoder.CGIServerLocalIPA = "127.0.0.1";
            decoder.CGIServerIPAddress = allowedClient;
            decoder.CGIServerStart();
            return port;
        }

        private static string Get(int port, string path)
        {
            using (TcpClient c = new TcpClient())
            {
                // Ten-second timeouts make a server that never answers or never closes fail the
                // test with an IOException instead of hanging it.
                c.ReceiveTimeout = c.SendTimeout = 10000;
                c.Connect(IPAddress.Loopback, port);
                NetworkStream ns = c.GetStream();
                byte[] req = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                ns.Write(req, 0, req.Length);
                // ReadToEnd returns only when the server closes the connection, so this relies on
                // the server closing after each reply.
                return new StreamReader(ns, Encoding.ASCII).ReadToEnd();
            }
        }

        private static string B64(string s)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(s));
        }

        [Fact]
        public void LivePlayAvmdAndAsmctrlRequestsRaiseTheirEventsAndOtherClientsAreRefused()
        {
            int port = Start("127.0.0.1");
            Dictionary<int, ClsPSAPISetting> set = null;
            Dictionary<int, clsMonDisp> disp = null;
            clsCGIParts div = null;
            // The decoder empties both after raising them, as the handlers take them at once.
            decoder.PSAPISettingEvent += (s, e) => set = new Dictionary<int, ClsPSAPISetting>(e);
            decoder.MonInfoEvent += (s, e) => disp = new Dictionary<int, clsMonDisp>(e);
            decoder.MonDivEvent += (s, e) => div = e;
            decoder.setPlayState(1, decoder.CGIPLAYStatus[0]);
            decoder.MonDivInfo.SCREEN = "4";

            string answer = Get(port, "/cgi-bin/LIVE?USR2=" + B64("operator") + "&SCREEN=4&PATTERN=1&POS2IP4=127.0.0.1/3&PORT2=8080"
                + "&VCODEC2=H264&PASSWD2=" + B64("s3cret") + "&TITLE2=Gate%20A&ALARM2=red&MODEL2=NDR-HD3");

            Assert.StartsWith("HTTP/1.0 200 OK", answer);
            Assert.Contains("SCREEN=4\r\n", answer);
            Assert.Contains("STATUS1=STOP\r\nSTATUS2=LIVE\r\n", answer);
            ClsPSAPISetting v = set[1];
            Assert.Equal(new object[] { "127.0.0.1", 3, 8080, 3, "operator", "s3cret", 1 },
                new object[] { v.IPAddress, v.CHNo, v.PortNo, v.StreamFormat, v.USRName, v.PassWD, v.DeviceType });
            Assert.Equal("Gate A", disp[1].TITLE);
            Assert.Equal("red", disp[1].ALARM);
            Assert.Equal("1", div.PATTERN);

            Dictionary<int, ClsPSAPISetting> play = null;
            clsAVMDInfo avmd = null;
            clsSyncPlayInfo sync = null;
            decoder.PSAPISettingEvent += (s, e) => play = e;
            decoder.AVMDInfoEvent += (s, e) => avmd = e;
            decoder.SyncPlayInfoEvent += (s, e) => sync = e;
            raised.Clear();

            // PB_POS2IP4 has no "/channel" part and its view gets channel 1; PLAYCMD and STEP have
            // no suffix and reach both views, and TIME is kept as sent, with its U separator.
            Get(port, "/cgi-bin/PLAY?PB_POS1IP4=127.0.0.1/2&PORT1=80&PB_POS2IP4=127.0.0.1&PLAYCMD=FF&STEP=4"
                + "&TIME=2024/01/02U03:04:05&MODEL1=HD6&MODEL2=VideoInsight&PASSWD1=" + B64("pa=ss"));
            Assert.Equal(new object[] { "127.0.0.1", 2, 80, "FF", 4, "2024/01/02U03:04:05", 4 },
                new object[] { play[0].IPAddress, play[0].CHNo, play[0].PortNo, play[0].PLAYCMD, play[0].STEP, play[0].TIME, play[0].DeviceType });
            // A decoded password keeps its '='.
            Assert.Equal("pa=ss", play[0].PassWD);
            // Each MODEL<n> belongs to its own view.
            Assert.Equal(new object[] { 1, "FF", 600 }, new object[] { play[1].CHNo, play[1].PLAYCMD, play[1].DeviceType });

            Get(port, "/cgi-bin/AVMD?ch=1&det1=TRUE&det2=FALSE");
            // ch is one-based in the request and zero-based in chnl; det has five entries, and the
            // ones not sent are left empty.
            Assert.Equal(0, avmd.chnl);
            Assert.Equal(new[] { "TRUE", "FALSE", "", "", "" }, avmd.det);

            // SYNCPLAY holds "PLAY", yet the request is an ASMCTRL one.
            Get(port, "/cgi-bin/ASMCTRL?targetmon=0101&SYNCPLAY=start");
            Assert.Equal("0101", sync.targetMon);
            Assert.Equal("start", sync.SYNCPLAY);
            // PLAY raises only the PSAPI event, with no division or display info, so three
            // requests give exactly three names.
            Assert.Equal(new[] { "PSAPI", "AVMD", "SYNC" }, raised);

            // Malformed requests raise no event.
            raised.Clear();
            // A path outside /cgi-bin still gets a 200 reply but decodes nothing; the next three
            // requests are an unknown parameter, an unknown command and a PLAY without a query.
            Assert.StartsWith("HTTP/1.0 200 OK", Get(port, "/index.html"));
            Get(port, "/cgi-bin/LIVE?BOGUS1=1");
            Get(port, "/cgi-bin/STATUS?POS1IP4=127.0.0.1");
            Get(port, "/cgi-bin/PLAY");
            Assert.Empty(raised);

            // Requests come only from the configuration server named in LoadViewSetting.

            decoder.CGIServerIPAddress = "127.0.0.2";
            Assert.StartsWith("HTTP/1.0 403", Get(port, "/cgi-bin/LIVE?SCREEN=4"));
            Assert.Empty(raised);

            // A port in use is reported as an error.
            EventObj error = null;
            decoder.CGIErrorEvent += (s, e) => error = e;
            // Holding a listener on the port makes CGIServerStart fail to bind, which it reports
            // through CGIErrorEvent rather than by throwing.
            TcpListener busy = new TcpListener(IPAddress.Loopback, FreePort());
            busy.Start();
            try
            {
                decoder.CGIServerPortNum = ((IPEndPoint)busy.LocalEndpoint).Port;
                decoder.CGIServerStart();
            }
            finally
            {
                busy.Stop();
            }
            Assert.NotNull(error.ErrorNotice.ErrorMes);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CALRIVEX.Tests.Cu950
{
    /// <summary>
    /// Test side of the keypad link: a loopback client of the library's port 7001 that sends
    /// STX..ETX frames (with the "@CU650" keep-alive once a second if asked) and keeps the frames
    /// the library writes back.
    /// </summary>
    internal sealed class KeypadClient : IDisposable
    {
        private readonly TcpClient _tcp = new TcpClient();
        private readonly List<string> _frames = new List<string>();
        private readonly Timer _keepAlive;
        private volatile bool _closedByHost;

        public KeypadClient(bool keepAlive)
        {
            _tcp.NoDelay = true;
            _tcp.Connect("127.0.0.1", 7001);
            new Thread(ReadFrames) { IsBackground = true }.Start();
            if (keepAlive)
                _keepAlive = new Timer(_ => Send("@CU650"), null, 0, 1000);
        }

        public bool ClosedByHost
        {
            get { return _closedByHost; }
        }

        public void Send(string payload)
        {
            SendRaw("\x02" + payload + "\x03");
        }

        /// <summary>Bytes as they are, e.g. a part of a frame.</summary>
        public void SendRaw(string bytes)
        {
            byte[] data = Encoding.ASCII.GetBytes(bytes);
            lock (_tcp)
            {
                try { _tcp.GetStream().Write(data, 0, data.Length); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Latest frame received whose payload starts with the command letter, e.g. 'a' for LCD
        /// line 1 (payload without the letter), or null.
        /// </summary>
        public string Last(char command)
        {
            lock (_frames)
            {
                string frame = _frames.FindLast(f => f.Length > 0 && f[0] == command);
                return frame == null ? null : frame.Substring(1);
            }
        }

        public int Count(string payload)
        {
            lock (_frames)
            {
                return _frames.FindAll(f => f == payload).Count;
            }
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not met within " + timeoutMs + " ms");
                Thread.Sleep(20);
            }
        }

        public void WaitLine(char command, Func<string, bool> condition, int timeoutMs = 3000)
        {
            WaitFor(() => Last(command) != null && condition(Last(command)), timeoutMs);
        }

        private void ReadFrames()
        {
            StringBuilder frame = null;
            try
            {
                NetworkStream ns = _tcp.GetStream();
                int b;
                while ((b = ns.ReadByte()) >= 0)
                {
                    if (b == 0x02)
                        frame = new StringBuilder();
                    else if (b == 0x03 && frame != null)
                    {
                        lock (_frames) _frames.Add(frame.ToString());
                        frame = null;
                    }
                    else if (frame != null)
                        frame.Append((char)b);
                }
                _closedByHost = true;
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (_keepAlive != null)
                _keepAlive.Dispose();
            _tcp.Close();
        }
    }
}

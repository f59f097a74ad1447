// Stands in for the CU-950 keypad device: a loopback TCP client of the CU-950 link (port 7001)
// that sends the frames it is given and prints the LCD, LED and buzzer frames it receives.
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cu950Device
{
    /// <summary>
    /// Cu950Device [ITEM ...], then the same items on the input, one a line.
    /// An item is a frame payload (keys A&lt;k&gt;+ / A&lt;k&gt;-, joystick B..., jog/shuttle C...) or
    /// wait:MS. Every frame goes out as STX payload ETX; "@CU650" is sent once a second.
    /// </summary>
    internal static class Program
    {
        private static TcpClient _tcp;

        private static int Main(string[] args)
        {
            _tcp = new TcpClient { NoDelay = true };
            _tcp.Connect("127.0.0.1", 7001);
            Console.WriteLine("connected to 127.0.0.1:7001");
            new Thread(Receive) { IsBackground = true }.Start();
            using (new Timer(_ => Send("@CU650"), null, 0, 1000))
            {
                foreach (string arg in args)
                    Do(arg);
                string line;
                while ((line = Console.ReadLine()) != null)
                    Do(line.Trim());
                // Lets the last answers arrive before leaving.
                Thread.Sleep(1500);
            }
            _tcp.Close();
            return 0;
        }

        private static void Do(string item)
        {
            if (item.Length == 0)
                return;
            if (item.StartsWith("wait:"))
            {
                Thread.Sleep(int.Parse(item.Substring(5)));
                return;
            }
            Send(item);
            Console.WriteLine("sent " + item);
            // One frame per read on the other side, as a person would press keys.
            Thread.Sleep(100);
        }

        private static void Send(string payload)
        {
            byte[] data = Encoding.ASCII.GetBytes("\x02" + payload + "\x03");
            lock (_tcp)
            {
                try
                {
                    _tcp.GetStream().Write(data, 0, data.Length);
                }
                catch (Exception)
                {
                    // The link is gone; Receive reports it.
                }
            }
        }

        private static readonly string[] _last = new string[3];

        /// <summary>
        /// LCD line 1 ('a'), line 2 ('b') and LED ('c') frames come again with each keep-alive and
        /// are printed when they change; buzzer ('d') and other frames always.
        /// </summary>
        private static void Print(string f)
        {
            int kind = f.Length > 0 ? "abc".IndexOf(f[0]) : -1;
            if (kind >= 0 && f == _last[kind])
                return;
            if (kind >= 0)
                _last[kind] = f;
            if (kind == 0 || kind == 1)
                Console.WriteLine("LCD" + (kind + 1) + "   |" + f.Substring(1) + "|");
            else if (kind == 2 && f.Length >= 3)
                Console.WriteLine("LED    alarm=" + f[1] + " shuttle-hold=" + f[2]);
            else if (f.StartsWith("d"))
                Console.WriteLine("BUZZER " + f.Substring(1));
            else
                Console.WriteLine("FRAME  " + f);
        }

        private static void Receive()
        {
            NetworkStream ns = _tcp.GetStream();
            StringBuilder frame = null;
            int b;
            try
            {
                while ((b = ns.ReadByte()) >= 0)
                {
                    if (b == 0x02)
                    {
                        frame = new StringBuilder();
                    }
                    else if (b == 0x03 && frame != null)
                    {
                        Print(frame.ToString());
                        frame = null;
                    }
                    else if (frame != null)
                    {
                        frame.Append((char)b);
                    }
                }
            }
            catch (Exception)
            {
            }
            Console.WriteLine("closed by the host");
            Environment.Exit(0);
        }
    }
}

/*
 * Subscribes every controller event to a printer that stamps each line with the time, then starts
 * the controller. It then reads the input one line at a time until end of input or "quit". Each
 * line is split on spaces, and its first word picks RecvMpuStatus, RecvMpuError or RecvMpuAlarm,
 * with the arguments parsed from the remaining words. A parse failure or unknown word is printed
 * and the loop carries on. Stop runs after the loop, and the using block disposes the controller
 * on every path.
 */
using System;
using System.Collections.Generic;
using CALRIVEX.Lib.Cu950;

namespace Cu950Example
{
    /// <summary>
    /// Starts the CU-950 link (port 7001), prints every event it raises, and hands in the MPU
    /// notices typed on the input, one a line:
    ///   status mon=2 cam=15 dvr=0 dvrplay=0 ndrplay=0 tour=-1 pause=0 osd=0 lock=0 alarm=3 alarmstatus=2
    ///   error CODE [REQUESTTYPE]
    ///   alarm ID=STATE [ID=STATE ...]        (state 2 or 3: alarm on)
    ///   quit
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // The using block disposes the controller even on the early return when Start fails.
            using (Cu950Controller controller = new Cu950Controller())
            {
                controller.KeyPressEX += (s, e) => PrintKey("KeyPressEX", e);
                controller.KeyDownEX += (s, e) => PrintKey("KeyDownEX", e);
                controller.KeyUpEX += (s, e) => PrintKey("KeyUpEX", e);
                controller.JoystickMove += (s, e) =>
                    Print("JoystickMove pan=" + e.Pan + " tilt=" + e.Tilt + " zoom=" + e.Zoom + " direction=" + e.Direction);
                controller.Error += (s, e) => Print("Error " + e.ErrorType);

                // A failed Start ends the program with exit code 1, before anything is read.
                if (!controller.Start())
                    return 1;
                Print("listening on port 7001");

                string line;
                // End of input (null) ends the loop like "quit". The Trim also accepts "quit" with
                // surrounding spaces.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // Any exception from a line is printed, and the next line is read.
                    try
                    {
                        Handle(controller, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception ex)
                    {
                        Print("bad input: " + ex.Message);
                    }
                }
                controller.Stop();
            }
            return 0;
        }

        private static void Handle(Cu950Controller controller, string[] words)
        {
            // A blank or all-space line splits to nothing and is ignored, without a "handed in"
            // line.
            if (words.Length == 0)
                return;
            switch (words[0])
            {
                case "status":
                    // Keys left out of the line keep whatever a new Cu950MpuStatus holds.
                    Cu950MpuStatus status = new Cu950MpuStatus();
                    foreach (KeyValuePair<string, string> pair in Pairs(words))
                        SetStatus(status, pair.Key, pair.Value);
                    controller.RecvMpuStatus(status);
                    break;
                case "error":
                    // The third argument is always -1, and the request type is -1 when omitted.
                    // For example, "error 5" gives (5, -1, -1) and "error 5 2" gives (5, 2, -1).
                    controller.RecvMpuError(new Cu950MpuError(int.Parse(words[1]),
                        words.Length > 2 ? int.Parse(words[2]) : -1, -1));
                    break;
                case "alarm":
                    // ids and states stay parallel. For example, "alarm 3=2 4=0" gives ids [3, 4]
                    // and states [2, 0], always with 0 as the first argument.
                    List<int> ids = new List<int>();
                    List<short> states = new List<short>();
                    foreach (KeyValuePair<string, string> pair in Pairs(words))
                    {
                        ids.Add(int.Parse(pair.Key));
                        states.Add(short.Parse(pair.Value));
                    }
                    controller.RecvMpuAlarm(0, ids.ToArray(), states.ToArray());
                    break;
                default:
                    // Ends up in Main's catch as "bad input: unknown notice …".
                    throw new ArgumentException("unknown notice " + words[0]);
            }
            // Printed only after the notice was handed in without an exception.
            Print("handed in: " + string.Join(" ", words));
        }

        private static IEnumerable<KeyValuePair<string, string>> Pairs(string[] words)
        {
            // Starts at 1 to skip the notice word. A word without '=' makes kv[1] throw, and in
            // "a=b=c" only "b" is kept. Pairs is lazy, so a bad word throws in the middle of the
            // caller's foreach, before RecvMpuStatus or RecvMpuAlarm is called.
            for (int i = 1; i < words.Length; i++)
            {
                string[] kv = words[i].Split('=');
                yield return new KeyValuePair<string, string>(kv[0], kv[1]);
            }
        }

        private static void SetStatus(Cu950MpuStatus status, string key, string value)
        {
            switch (key)
            {
                case "mon": status.MonitorID = int.Parse(value); break;
                case "cam": status.CameraID = long.Parse(value); break;
                case "dvr": status.DvrID = long.Parse(value); break;
                // Only the exact text "1" sets a flag. Any other value, such as "yes", clears it.
                case "dvrplay": status.DvrPlay = value == "1"; break;
                case "ndrplay": status.NdrPlay = value == "1"; break;
                case "tour": status.TourType = int.Parse(value); break;
                case "pause": status.TourPause = value == "1"; break;
                case "osd": status.OsdAllOn = value == "1"; break;
                case "lock": status.MonitorLocked = value == "1"; break;
                case "alarm": status.AlarmID = int.Parse(value); break;
                // The number is cast without a range check, so any integer is accepted.
                case "alarmstatus": status.AlarmStatus = (EAlarmStatus)int.Parse(value); break;
                default: throw new ArgumentException("unknown status value " + key);
            }
        }

        private static void PrintKey(string name, Cu950KeyEventArgs e)
        {
            // The search time is appended only for DateTimeSearch.
            Print(name + " " + e.Function + " number=" + e.Number
                + (e.Function == Cu950Function.DateTimeSearch ? " time=" + e.SearchDateTime.ToString("yyyy-MM-dd HH:mm") : string.Empty));
        }

        private static void Print(string text)
        {
            // Hours down to milliseconds, so events close together can be told apart.
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }
    }
}
